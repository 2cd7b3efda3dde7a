/*
 * Shows a customer's transaction history as a striped, selectable list. Each LoginModel message
 * stores the model and starts a load for the customer picked by its Index in the quick-lookup
 * list. The load fetches through TransactionHistoryModel and drops its result if a newer message
 * has moved to another customer. Otherwise it turns each entity into a TransactionHistoryTemplate
 * row with alternating white and silver backgrounds. The first row is then selected, and the
 * selection setter restores the previous row's stripe colour and highlights the new one. Errors
 * are reported with an alert and to App Center Crashes.
 */
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Business_Entities;
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace phoneApp.ViewModels
{
    public class TransactionHistoryViewModel : BaseViewModel
    {
        #region Private Variables
        string _date;
        string _id;
        string _description;
        string _runningTotal;
        string _locNum;
        string _quantity;
        string _refNum;
        string _price;
        string _subTotal;
        string _tax;
        string _saleTotal;
        string _paymentTotal;

        Color _foregroundColor;
        Color _backgroundColor;
        int _index;
        int _identifier;

        /// <summary>
        /// The latest login model received. LoadTransactionsAsync reads it again after its await to
        /// detect a newer customer selection.
        /// </summary>
        LoginModel _loginModel;
        double _heighRequest;
        TransactionHistoryTemplate _transHistoryItemSelected;
        TransactionHistoryModel _model;
        /// <summary>
        /// Replaced as a whole by each load rather than filled in place, since a List raises no
        /// change events of its own.
        /// </summary>
        List<TransactionHistoryTemplate> _transHistoryList = new List<TransactionHistoryTemplate>();

        #endregion

        #region Public Methods

        public TransactionHistoryViewModel()
        {
            _model = new TransactionHistoryModel();

            // Every LoginModel message starts a new load, even for the same customer.
            Messenger.Default.Register<LoginModel>(this, action =>
            {
                ReceiveMessage(action);
            }, false);
        }

        #endregion

        #region Public Properties

        public Double HeightRequest
        {
            get { return _heighRequest; }
            set
            {
                _heighRequest = value;
                InvokePropertyChanged("HeightRequest");
            }
        }

        public List<TransactionHistoryTemplate> TransHistoryList
        {
            get { return _transHistoryList; }
            set
            {
                _transHistoryList = value;
                InvokePropertyChanged("TransHistoryList");
            }
        }

        public TransactionHistoryTemplate TransHistoryItemSelected
        {
            get { return _transHistoryItemSelected; }
            set
            {
                // Before switching, the previous row gets back its stripe colour from the parity
                // of its Index, the same rule LoadTransactionsAsync uses: even rows white, odd
                // rows silver. For example, moving from row 2 to row 3 resets row 2 to white. Row
                // 3's BackgroundColor2 then gets the highlight while its BackgroundColor stays
                // silver.
                if (_transHistoryItemSelected != null)
                {
                    if (_transHistoryItemSelected.Index % 2 == 0)
                    {
                        // The getter still returns the old item here, because the field is
                        // assigned only further down.
                        this.TransHistoryItemSelected.BackgroundColor = Color.White;
                        this.TransHistoryItemSelected.BackgroundColor2 = Color.White;
                    }
                    else
                    {
                        this.TransHistoryItemSelected.BackgroundColor = Color.Silver;
                        this.TransHistoryItemSelected.BackgroundColor2 = Color.Silver;
                    }
                }
                
                _transHistoryItemSelected = value;
                // Setting null clears the old highlight without highlighting anything else.
                if (_transHistoryItemSelected != null)
                {
                    this.TransHistoryItemSelected.BackgroundColor2 = Color.FromHex("#00c7ff");
                }
                InvokePropertyChanged("TransHistoryItemSelected");
            }
        }

        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                InvokePropertyChanged("Date");
            }
        }
        public string ID
        {
            get { return _id; }
            set
            {
                _id = value;
                InvokePropertyChanged("ID");
            }
        }
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                InvokePropertyChanged("Description");
            }
        }
        public string RunningTotal
        {
            get { return _runningTotal; }
            set
            {
                _runningTotal = value;
                InvokePropertyChanged("RunningTotal");
            }
        }
        public string LocNum
        {
            get { return _locNum; }
            set
            {
                _locNum = value;
                InvokePropertyChanged("LocNum");
            }
        }
        public string Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                InvokePropertyChanged("Quantity");
            }
        }
        public string RefNum
        {
            get { return _refNum; }
            set
            {
                _refNum = value;
                InvokePropertyChanged("RefNum");
            }
        }
        public string Price
        {
            get { return _price; }
            set
            {
                _price = value;
                InvokePropertyChanged("Price");
            }
        }
        public string SubTotal
        {
            get { return _subTotal; }
            set
            {
                _subTotal = value;
                InvokePropertyChanged("SubTotal");
            }
        }
        public string Tax
        {
            get { return _tax; }
            set
            {
                _tax = value;
                InvokePropertyChanged("Tax");
            }
        }
        public string SaleTotal
        {
            get { return _saleTotal; }
            set
            {
                _saleTotal = value;
                InvokePropertyChanged("SaleTotal");
            }
        }
        public string PaymentTotal
        {
            get { return _paymentTotal; }
            set
            {
                _paymentTotal = value;
                InvokePropertyChanged("PaymentTotal");
            }
        }
        public Color ForegroundColor
        {
            get { return _foregroundColor; }
            set
            {
                _foregroundColor = value;
                InvokePropertyChanged("ForegroundColor");
            }
        }
        public Color BackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                InvokePropertyChanged("BackgroundColor");
            }
        }
        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                InvokePropertyChanged("Index");
            }
        }
        /// <summary>
        /// Unlike the other properties, setting this raises no change notification.
        /// </summary>
        public int Identifier
        {
            get { return _identifier; }
            set
            {
                _identifier = value;
            }
        }

        /// <summary>
        /// custNum is fixed when the load starts, so the check after the fetch can compare it with
        /// whichever customer is selected at that later moment.
        /// </summary>
        public async Task LoadTransactionsAsync(String custNum)
        {
            try
            {
                IsBusy = true;
                ActivityColor = Color.Red;
                
                // The call's return value is not used; the loop below reads
                // _model.TransactionHistory afterwards.
                await _model.GetTransactionHistory(custNum);

                // A newer message for another customer has started its own load, which fills the
                // list.
                if (custNum != _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum)
                {
                    return;
                }

                List<TransactionHistoryTemplate> tempHistoryList = new List<TransactionHistoryTemplate>();

                // Row position from 0. It picks the stripe colour and is stored as each row's
                // Index, so the selection setter can restore that colour later.
                int counter = 0;

                foreach (TransactionHistoryEntity transaction in _model.TransactionHistory)
                {
                    if(counter % 2 == 0)
                    {
                        // A transaction with no TransactionDate throws on .Value, and the whole
                        // load ends in the error alert. PaymentAmt is parsed as currency in the
                        // server's US format. Zero shows the subtotal and anything else shows the
                        // payment, so exactly one is visible. Text that does not parse throws here
                        // as well.
                        tempHistoryList.Add(new TransactionHistoryTemplate
                        {
                            Date = transaction.TransactionDate.Value.ToString("MM/dd/yy"),
                            ID = transaction.TransactionNumber.ToString(),
                            LocNum = transaction.LocationNumber.ToString(),
                            Quantity = transaction.Quantity.ToString(),
                            Description = transaction.Description,
                            RefNum = transaction.ReferenceNumber,
                            Price = transaction.Price,
                            SubTotal = transaction.SubTotal,
                            Tax = transaction.TaxTotal,
                            SaleTotal = transaction.SaleTotal,
                            PaymentTotal = transaction.PaymentAmt,
                            RunningTotal = transaction.RunningBalance,
                            CellVisible = true,
                            Identifier = transaction.PIDCustTransactionDetail,
                            Index = counter,
                            BackgroundColor = Color.White,
                            BackgroundColor2 = Color.White,
                            ForegroundColor = Color.Black,
                            SubTotalVisible = double.Parse(transaction.PaymentAmt, NumberStyles.Currency, CultureInfo.GetCultureInfo("en-US")) == 0 ? true : false,
                            PaymentVisible = double.Parse(transaction.PaymentAmt, NumberStyles.Currency, CultureInfo.GetCultureInfo("en-US")) == 0 ? false : true
                        });
                    }
                    else
                    {
                        // Odd rows differ from even rows only in their silver backgrounds; every
                        // other field is filled the same way. For example, a PaymentAmt of
                        // "$12.50" parses to 12.5, so that row shows the payment and hides the
                        // subtotal.
                        tempHistoryList.Add(new TransactionHistoryTemplate
                        {
                            Date = transaction.TransactionDate.Value.ToString("MM/dd/yy"),
                            ID = transaction.TransactionNumber.ToString(),
                            LocNum = transaction.LocationNumber.ToString(),
                            Quantity = transaction.Quantity.ToString(),
                            Description = transaction.Description,
                            RefNum = transaction.ReferenceNumber,
                            Price = transaction.Price,
                            SubTotal = transaction.SubTotal,
                            Tax = transaction.TaxTotal,
                            SaleTotal = transaction.SaleTotal,
                            PaymentTotal = transaction.PaymentAmt,
                            RunningTotal = transaction.RunningBalance,
                            CellVisible = true,
                            Identifier = transaction.PIDCustTransactionDetail,
                            Index = counter,
                            BackgroundColor = Color.Silver,
                            BackgroundColor2 = Color.Silver,
                            ForegroundColor = Color.Black,
                            SubTotalVisible = double.Parse(transaction.PaymentAmt, NumberStyles.Currency, CultureInfo.GetCultureInfo("en-US")) == 0 ? true : false,
                            PaymentVisible = double.Parse(transaction.PaymentAmt, NumberStyles.Currency, CultureInfo.GetCultureInfo("en-US")) == 0 ? false : true
                        });
                    }
                    counter++;
                }

                // Assigning through the property raises one change notification for the finished
                // list rather than one per row.
                TransHistoryList = tempHistoryList;

                // Selecting row 0 through the setter highlights it. With no transactions, the
                // previous selection is left as it was.
                if(TransHistoryList.Count() > 0)
                {
                    TransHistoryItemSelected = TransHistoryList[0];
                }

                IsBusy = false;
            }
            catch (Exception ex)
            {
                // The list keeps whatever it showed before the failed load.
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");

                // Tagged with the customer selected now, which may differ from custNum if another
                // message has arrived since the load began.
                Dictionary<string, string> customInfo = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, customInfo);
            }
        }

        public void ReceiveMessage(LoginModel loginModel)
        {
            _loginModel = loginModel;
            // Started without awaiting, so several loads can run at once. The customer check
            // inside LoadTransactionsAsync discards the rows of any load whose customer is no
            // longer selected.
            LoadTransactionsAsync(_loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
        }

        #endregion
    }
}
