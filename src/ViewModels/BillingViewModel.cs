/*
 * Shows the billing summary for one customer account and starts payment or navigation from it. The
 * constructor registers with the MVVM Light messenger for two message types, both keyed to this
 * instance. A LoginModel message picks the customer at its Index in CustBillingQuickLookupList and
 * fills every display property: name, address, balance text and colour, payment button visibility
 * and the aging buckets. A string message names another view to move to and forwards the stored
 * login model to that view's view model. MakePayment and the string handler both rely on
 * _loginModel, so until a LoginModel message arrives they forward null.
 */
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.Views;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using GalaSoft.MvvmLight.Messaging;

namespace phoneApp.ViewModels
{
    public class BillingViewModel : BaseViewModel
    {
        #region Members
        /// <summary>
        /// Built with a reference to this view model; ReceiveMessage uses it here only to read a
        /// system setting value.
        /// </summary>
        private BillingModel _model;
        private LoginModel _loginModel;
        /// <summary>
        /// Copied from the incoming LoginModel.Index and used to select the customer entry
        /// throughout ReceiveMessage.
        /// </summary>
        private int _index;
        private bool _paymentVisible;

        private string _accountNumber = "";
        private string _name = "";
        private string _address = "";
        private string _location="";
        private string _message="";
        private string _balance = "";
        private string _pastDueMsg="";
        /// <summary>
        /// Starts light green, so a view shown before any message arrives uses the no-balance
        /// colour.
        /// </summary>
        private Color _balanceColor= Color.LightGreen;
        private string _currentBalance = "";
        private string _thirtyDay = "";
        private string _sixtyDay = "";
        private string _ninetyDay = "";
        private string _oneTwentyDay = "";
        private string _balanceMessage = "";
        #endregion

        #region Public Properties
        public DelegateCommand MakePaymentCommand => new DelegateCommand(MakePayment);

        public Color BalanceColor
        {
            get => _balanceColor;
            set
            {
                _balanceColor = value;
                InvokePropertyChanged("BalanceColor");
            }
        }

        public string AccountNumber
        {
            get => _accountNumber;
            set
            {
                _accountNumber = value;
                InvokePropertyChanged("AccountNumber");
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                InvokePropertyChanged("Name");
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                _address = value;
                InvokePropertyChanged("Address");
            }
        }

        public string Location
        {
            get => _location;
            set
            {
                _location = value;
                InvokePropertyChanged("Location");
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                InvokePropertyChanged("Message");
            }
        }

        public string Balance
        {
            get => _balance;
            set
            {
                _balance = value;
                InvokePropertyChanged("Balance");
            }
        }

        public string CurrentBalance
        {
            get => _currentBalance;
            set
            {
                _currentBalance = value;
                InvokePropertyChanged("CurrentBalance");
            }
        }

        public string ThirtyDay
        {
            get => _thirtyDay;
            set
            {
                _thirtyDay = value;
                InvokePropertyChanged("ThirtyDay");
            }
        }

        public string SixtyDay
        {
            get => _sixtyDay;
            set
            {
                _sixtyDay = value;
                InvokePropertyChanged("SixtyDay");
            }
        }

        public string NinetyDay
        {
            get => _ninetyDay;
            set
            {
                _ninetyDay = value;
                InvokePropertyChanged("NinetyDay");
            }
        }

        public string OneTwentyDay
        {
            get => _oneTwentyDay;
            set
            {
                _oneTwentyDay = value;
                InvokePropertyChanged("OneTwentyDay");
            }
        }

        public string BalanceMessage
        {
            get => _balanceMessage;
            set
            {
                _balanceMessage = value;
                InvokePropertyChanged("BalanceMessage");
            }
        }

  
        public bool PaymentVisible
        {
            get => _paymentVisible;
            set
            {
                _paymentVisible = value;
                InvokePropertyChanged("PaymentVisible");
            }
        }

        #endregion

        public BillingViewModel()
        {
            _model = new BillingModel(this);

            // Two overloads of ReceiveMessage are registered, one per message type, so the
            // messenger picks the handler by the type that was sent.
            Messenger.Default.Register<LoginModel>(this, (action) =>
            {

            ReceiveMessage(action);});
            Messenger.Default.Register<string>(this, (action) => { ReceiveMessage(action); });
           
        }


        #region Public Methods

        /// <summary>
        /// Copies one customer's billing data into display strings, in one pass and in order: the
        /// login model and index are stored first, because the balance branch below reads them
        /// back.
        /// </summary>
        public void ReceiveMessage(LoginModel action)
        {
            try
            {
                _loginModel = action;
                _index = action.Index;
                // System setting 105 is read through the model and parsed as a hex colour for the
                // page background.
                SystemBackground = Color.FromHex(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 105));
                // The same list entry is read for every field, so an Index outside the list throws
                // here and goes to the catch block before any other field is set.
                AccountNumber = "Account #" + action.CustBillingQuickLookupList[_index].CustNum;
                Name = action.CustBillingQuickLookupList[_index].FirstName + " " + action.CustBillingQuickLookupList[_index].LastName;
                Address = action.CustBillingQuickLookupList[_index].StreetNumber + " " + action.CustBillingQuickLookupList[_index].Street + " " + action.CustBillingQuickLookupList[_index].StreetLine2;
                Location = action.CustBillingQuickLookupList[_index].City + ", " + action.CustBillingQuickLookupList[_index].State + " " + action.CustBillingQuickLookupList[_index].ZipCode;
                Message = "";

                // Three cases by sign of Balance. Example: 125.5 gives Balance "125.50", the
                // message "Your Account Balance is: $125.50" and red; -20 gives Balance "-20.00"
                // but the message "CREDIT Balance of $20.00", because that text negates the value
                // before formatting.
                if (action.CustBillingQuickLookupList[_index].Balance > 0)
                {
                    Balance = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance);
                    // Reads the field _balance, which the Balance setter on the previous line has
                    // just filled.
                    BalanceMessage = "Your Account Balance is: $" + _balance;
                    BalanceColor = Color.Red;
                    // The payment button is shown only when both hold: the manual-payment setting
                    // is exactly "1" and the customer's accepted payment method is not 1. Any
                    // other combination hides it.
                    if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, (int)SettingIndex.ManualPaymentByProcessingCenterMode) == "1" && _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzAcceptedPaymentMethod != 1)
                    {
                        PaymentVisible = true;
                    }
                    else
                    {
                        PaymentVisible = false;
                    }
                }
                else if (action.CustBillingQuickLookupList[_index].Balance == 0)
                {
                    Balance = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance);
                    BalanceMessage = "Your Account has a Balance of $" + _balance;
                    BalanceColor = Color.LightGreen;
                    PaymentVisible = false;
                }
                else
                {
                    Balance = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance);
                    BalanceMessage = "Your Account has a CREDIT Balance of $" + string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance * -1);
                    BalanceColor = Color.LightGreen;
                    PaymentVisible = false;
                }

                // The aging buckets are formatted the same way as the balance, with two decimals,
                // no matter which balance branch ran.
                CurrentBalance = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance0);
                ThirtyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance30);
                SixtyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance60);
                NinetyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance90);
                OneTwentyDay = string.Format("{0:0.00}", action.CustBillingQuickLookupList[_index].Balance120);
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                // The null-conditional chain and ElementAtOrDefault let the customer number be
                // looked up even when the login model or list is missing or the index is out of
                // range; the value is then null instead of a second exception.
                Dictionary<string, string> propcust = new Dictionary<string, string>
                        {
                            {"CustomerNumber", _loginModel?.CustBillingQuickLookupList?.ElementAtOrDefault(_loginModel.Index)?.CustNum }
                        };
                Crashes.TrackError(e, propcust);
            }
        }

        /// <summary>
        /// Opens the payment page and hands it the current login model.
        /// </summary>
        public void MakePayment()
        {
            try
            {
                Application.Current.MainPage.Navigation.PushAsync(new PaymentView());
                // The generic target type restricts delivery to PaymentViewModel instances
                // registered at that moment. The push on the previous line is not awaited, so this
                // send runs right after it starts.
                Messenger.Default.Send<LoginModel, PaymentViewModel>(_loginModel);
            }
            catch (Exception e)
            {
                EmailService.SendErrorLog(e.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> propcust = new Dictionary<string, string>
                        {
                            {"CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                        };
                Crashes.TrackError(e, propcust);
            }
        }

        /// <summary>
        /// Only the two exact view names below do anything; any other string is ignored and nothing
        /// is forwarded.
        /// </summary>
        public void ReceiveMessage(string action)
        {
            if (action == "ServiceStatusView")
            {
                SlideFromBottom("ServiceStatusView");
                // The stored login model goes only to ServiceStatusViewModel recipients, so that
                // view gets the same customer context.
                Messenger.Default.Send<LoginModel, ServiceStatusViewModel>(_loginModel);
            }
            else if (action == "AccountInfoView")
            {
                SlideFromLeft("AccountInfoView");
                Messenger.Default.Send<LoginModel, AccountInfoViewModel>(_loginModel);
            }
            
        }
        #endregion


    }
}
