/*
 * Fills an account summary screen from a login message and sends the user on to payment, billing
 * and history screens. The constructor registers for LoginModel and string messages on the shared
 * Messenger. The first LoginModel fills the name, address, loyalty, balance, aging and budget
 * properties from the selected billing record and from system settings, then starts ticket checks
 * and loads work orders. IsBusy is set at the start of that load and cleared only by
 * CheckForTickets, so the busy indicator lasts until the delivery checks end or fail. Each later
 * screen receives the same stored LoginModel through a Messenger send aimed at its view model
 * type.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AppCenter.Crashes;
using phoneApp.Business_Entities;
using phoneApp.Models;
using phoneApp.Services;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace phoneApp.ViewModels
{
    public class AccountInfoViewModel : BaseViewModel
    {
        /// <summary>
        /// The model gets a reference back to this view model. Both registrations use this instance
        /// as recipient, so every string broadcast on the default Messenger reaches
        /// ReceiveMessage(string), which acts on only two values.
        /// </summary>
        public AccountInfoViewModel()
        {
            _model = new AccountInfoModel(this);
            Messenger.Default.Register<LoginModel>(this, action => ReceiveMessage(action));
            Messenger.Default.Register<string>(this, action => ReceiveMessage(action));
        }

        /// <summary>
        /// Each read of these properties builds a new DelegateCommand that wraps the matching
        /// handler below.
        /// </summary>
        public DelegateCommand MakePaymentCommand => new DelegateCommand(MakePayment);
        public DelegateCommand ManagePaymentCommand => new DelegateCommand(ManagePayment);
        public DelegateCommand TransactionHistoryCommand => new DelegateCommand(TransactionHistory);
        public bool WorkOrderVisible
        {
            get => _workOrderVisible;
            set
            {
                _workOrderVisible = value;
                InvokePropertyChanged("WorkOrderVisible");
            }
        }
        public string WorkOrderText
        {
            get => _workOrderText;
            set
            {
                _workOrderText = value;
                InvokePropertyChanged("WorkOrderText");
            }
        }

        public bool TransactionHistoryVisible
        {
            get => _transactionHistoryVisible;
            set
            {
                _transactionHistoryVisible = value;
                InvokePropertyChanged("TransactionHistoryVisible");
            }
        }
        public bool TicketPrintedVisible
        {
            get => _ticketPrintedVisible;
            set
            {
                _ticketPrintedVisible = value;
                InvokePropertyChanged("TicketPrintedVisible");
            }
        }

        public bool AgingVisible
        {
            get => _agingVisible;
            set
            {
                _agingVisible = value;
                InvokePropertyChanged("AgingVisible");
            }
        }
        public bool BudgetVisible
        {
            get => _budgetVisbile;
            set
            {
                _budgetVisbile = value;
                InvokePropertyChanged("BudgetVisible");
            }
        }

        public string BudgetAmountDue
        {
            get => _budgetAmountDue;
            set
            {
                _budgetAmountDue = value;
                InvokePropertyChanged("BudgetAmountDue");
            }
        }
        public string NonBudgetAmountDue
        {
            get => _nonBudgetAmountdue;
            set
            {
                _nonBudgetAmountdue = value;
                InvokePropertyChanged("NonBudgetAmountDue");

            }
        }

        public string Message2
        {
            get => _message2;
            set
            {
                _message2 = value;
                InvokePropertyChanged("Message2");
            }
        }

        public bool LoyaltyMessageVisible
        {
            get => _loyaltyMessageVisible;
            set
            {
                _loyaltyMessageVisible = value;
                InvokePropertyChanged("LoyaltyMessageVisible");
            }
        }
        public bool LoyaltyPointsVisible
        {
            get => _loyaltyPointsVisible;
            set
            {
                _loyaltyPointsVisible = value;
                InvokePropertyChanged("LoyaltyPointsVisible");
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

        /// <summary>
        /// Plain property with no change notification; ReceiveMessage writes the backing field
        /// directly, and every navigation handler forwards that field.
        /// </summary>
        public LoginModel LoginModel { get => _loginModel; set => _loginModel = value; }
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
        public string PastDueMsg
        {
            get => _pastDueMsg;
            set
            {
                _pastDueMsg = value;
                InvokePropertyChanged("PastDueMsg");
            }
        }

        /// <summary>
        /// Runs once per instance: isLoaded is set before any work, so later LoginModel messages
        /// are ignored even if this load throws. Any exception, including a non-numeric CustYear,
        /// lands in the catch, which clears the busy flag, logs by email, alerts the user and
        /// reports to App Center.
        /// </summary>
        public async Task ReceiveMessage(LoginModel action)
        {
            try
            {
                if (!isLoaded)
                {
                    isLoaded = true;
                    IsBusy = true;
                    ActivityColor = Color.Red;
                    _loginModel = action;
                    // Shows or hides the banner for system message 80 before the account fields
                    // are filled.
                    UpdateSystemMessage(_loginModel, 80);
                    // The value of setting 105 is read as a hex colour string and replaces the
                    // base class background.
                    SystemBackground = Color.FromHex(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 105));
                    // The selected customer's position in CustBillingQuickLookupList; every lookup
                    // below and in the later methods reads the record at this index.
                    _index = action.Index;
                    AccountNumber = "Account #" + action.CustBillingQuickLookupList[_index].CustNum;
                    Name = action.CustBillingQuickLookupList[_index].FirstName + " " + action.CustBillingQuickLookupList[_index].LastName;
                    Address = action.CustBillingQuickLookupList[_index].StreetNumber + " " + action.CustBillingQuickLookupList[_index].Street + " " + action.CustBillingQuickLookupList[_index].StreetLine2;
                    Location = action.CustBillingQuickLookupList[_index].City + ", " + action.CustBillingQuickLookupList[_index].State + " " + action.CustBillingQuickLookupList[_index].ZipCode;
                    // int.Parse throws on text that is not a number, which ends the load in the
                    // catch. For example, CustYear "6" gives "for 6 years", while "5" gives the
                    // "since" text with CustSince.
                    if (int.Parse(action.CustBillingQuickLookupList[_index].CustYear) > 5)
                    {
                        Message = "You have been a loyal customer for " + action.CustBillingQuickLookupList[_index].CustYear + " years.";
                    }
                    else
                    {
                        Message = "You have been a loyal customer since " + action.CustBillingQuickLookupList[_index].CustSince + ".";
                    }

                    // Message2 is set only when LoyaltyPoints parses to a positive number. Text
                    // such as "abc" or "0" leaves Message2 empty.
                    if (int.TryParse(action.CustBillingQuickLookupList[_index].LoyaltyPoints, out int Points))
                    {
                        if (Points > 0)
                        {
                            Message2 = "You have earned " + action.CustBillingQuickLookupList[_index].LoyaltyPoints.ToString() + " loyalty points.";
                        }
                        else
                        {
                            LoyaltyPointsVisible = false;
                        }
                    }
                    else
                    {
                        LoyaltyPointsVisible = false;
                    }

                    // Because && binds tighter than ||, this reads as (any aging bucket or Balance
                    // above zero, and not budget) or (budget and TotalDue above zero). For
                    // example, a non-budget record with Balance 120 and Balance30 40 takes this
                    // branch, shows 120 formatted as currency with "Past Due", and colours it red.
                    if ((action.CustBillingQuickLookupList[_index].Balance30 > 0 || action.CustBillingQuickLookupList[_index].Balance60 > 0 || action.CustBillingQuickLookupList[_index].Balance90 > 0 || action.CustBillingQuickLookupList[_index].Balance120 > 0 || action.CustBillingQuickLookupList[_index].Balance > 0) && !action.CustBillingQuickLookupList[_index].IsBudget || action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].TotalDue > 0)
                    {
                        if (!action.CustBillingQuickLookupList[_index].IsBudget)
                        {
                            // "{0:C}" formats with the current culture's currency symbol and
                            // separators.
                            Balance = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].Balance) ?? "";
                        }
                        else
                        {
                            Balance = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].TotalDue) ?? "";
                        }
                        // Only the 30 to 120 day buckets count as past due. A positive current
                        // Balance with empty buckets shows an empty PastDueMsg.
                        if (action.CustBillingQuickLookupList[_index].Balance30 > 0 || action.CustBillingQuickLookupList[_index].Balance60 > 0 || action.CustBillingQuickLookupList[_index].Balance90 > 0 || action.CustBillingQuickLookupList[_index].Balance120 > 0)
                        {
                            PastDueMsg = "Past Due";
                        }
                        else
                        {
                            PastDueMsg = "";
                        }
                        BalanceColor = Color.Red;
                        // Reads the backing field that the Balance setter just updated, so the
                        // message repeats the formatted amount.
                        BalanceMessage = "Your Account Balance is: " + _balance;
                        // Only a balance owed can make the payment button visible, and only when
                        // this setting is "1". The other branches never set PaymentVisible, so it
                        // keeps its initial false.
                        if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, (int)SettingIndex.ManualPaymentByProcessingCenterMode) == "1")
                        {
                            PaymentVisible = true;
                        }
                        else
                        {
                            PaymentVisible = false;
                        }
                    }
                    else if (!action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].Balance == 0 || action.CustBillingQuickLookupList[_index].IsBudget && action.CustBillingQuickLookupList[_index].TotalDue == 0)
                    {
                        Balance = String.Format("{0:C}", 0) ?? "";
                        PastDueMsg = "Up To Date";
                        BalanceColor = Color.LightGreen;
                        BalanceMessage = "Your Account has a Balance of " + _balance;
                    }
                    else
                    {
                        Balance = String.Format("{0:C}", 0) ?? "";
                        PastDueMsg = "Up To Date";
                        BalanceColor = Color.LightGreen;
                        if (!action.CustBillingQuickLookupList[_index].IsBudget)
                        {
                            BalanceMessage = "Your Account has a CREDIT Balance of " + String.Format("{0:C}", action.CustBillingQuickLookupList[_index].Balance * -1);
                        }
                        else
                        {
                            // For budget credits the Balance property shows the positive credit
                            // amount and overwrites the zero set above, while BalanceMessage keeps
                            // its earlier value.
                            Balance = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].TotalDue * -1) ?? "";
                        }
                    }
                    // The aging breakdown is always formatted, but AgingVisible below hides it for
                    // budget accounts.
                    CurrentBalance = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].Balance0);
                    ThirtyDay = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].Balance30);
                    SixtyDay = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].Balance60);
                    NinetyDay = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].Balance90);
                    OneTwentyDay = String.Format("{0:C}", action.CustBillingQuickLookupList[_index].Balance120);
                    // Each of these three settings turns its section on only for the exact text
                    // "1". Any other value, including empty, hides the section. This check decides
                    // LoyaltyPointsVisible whatever the points parsing above set.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 28) == "1")
                    {
                        LoyaltyPointsVisible = true;
                    }
                    else
                    {
                        LoyaltyPointsVisible = false;
                    }

                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 102) == "1")
                    {
                        LoyaltyMessageVisible = true;
                    }
                    else
                    {
                        LoyaltyMessageVisible = false;
                    }

                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 143) == "1")
                    {
                        TransactionHistoryVisible = true;
                    }
                    else
                    {
                        TransactionHistoryVisible = false;
                    }

                    // Budget accounts show budget and non-budget amounts in place of the aging
                    // buckets. The two flags always end up opposite.
                    if (action.CustBillingQuickLookupList[_index].IsBudget)
                    {
                        BudgetAmountDue = action.CustBillingQuickLookupList[_index].BudgetDue.ToString("C");
                        NonBudgetAmountDue = action.CustBillingQuickLookupList[_index].NonBudgetBalanceDue.ToString("C");
                        BudgetVisible = true;
                        AgingVisible = false;
                    }
                    else
                    {
                        BudgetVisible = false;
                        AgingVisible = true;
                    }

                    // CheckForTickets is async void and is not awaited. Once it reaches its first
                    // await, LoadEquipment starts while the delivery checks still run, and
                    // CheckForTickets clears IsBusy whenever it finishes.
                    CheckForTickets();
                    await LoadEquipment();
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                EmailService.SendErrorLog(e.ToString());
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                // Reads the index from the stored LoginModel to tag the App Center error with the
                // customer number.
                Dictionary<string, string> culturedProperties = new Dictionary<string, string>
                {
                    {"CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, culturedProperties);
            }
        }
        /// <summary>
        /// Only the first work order returned is used, because the loop breaks after one pass.
        /// Setting 153 picks its display: "1" shows the date, "2" adds the time, "3" adds Morning
        /// or Afternoon, and any other value hides the appointment. For example, a 14:30 start
        /// under "3" shows "Afternoon". An empty list hides it as well.
        /// </summary>
        public async Task LoadEquipment()
        {
            workOrders = await _model.GetScheduledWorkOrders(_loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling);
            foreach (ViewExWorkOrderEntity o in workOrders)
            {
                switch (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 153))
                {
                    case "1":
                        WorkOrderText = "Next Upcoming Appointment:\n" + o.ScheduleStartDateTime.ToString("MM/dd/yyyy");
                        WorkOrderVisible = true;
                        break;

                    case "2":
                        WorkOrderText = "Next Upcoming Appointment:\n" + o.ScheduleStartDateTime.ToString("MM/dd/yyyy") + " at " + o.ScheduleStartDateTime.ToString("hh:mm tt");
                        WorkOrderVisible = true;
                        break;

                    case "3":
                        // Hours 0 to 11 count as Morning and 12 to 23 as Afternoon.
                        WorkOrderText = "Next Upcoming Appointment:\n" + o.ScheduleStartDateTime.ToString("MM/dd/yyyy") + " " + (o.ScheduleStartDateTime.Hour < 12 ? "Morning" : "Afternoon");
                        WorkOrderVisible = true;
                        break;

                    default:
                        WorkOrderVisible = false;
                        break;
                }
                break;
            }
            if (workOrders.Count() == 0)
            {
                WorkOrderVisible = false;
            }
        }

        /// <summary>
        /// Asks the model for the customer's delivery statuses and skips all work when there are
        /// more than 10. Otherwise each status is sent to UpdateFuelInfo with its default gallons
        /// and four zero amounts. Any result with tmpTicketsOut above zero shows the ticket notice,
        /// and nothing here sets it back to false.
        /// </summary>
        public async void CheckForTickets()
        {

            try
            {
                List<CustomerDeliveryStatusEntity> customersDeliveryStatuses = await _model.GetDeliveryStatuses(_loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                // With 11 or more statuses the busy flag is cleared and no fuel updates are made.
                if (customersDeliveryStatuses.Count > 10)
                {
                    IsBusy = false;
                    return;
                }
                foreach (CustomerDeliveryStatusEntity custDel in customersDeliveryStatuses)
                {
                    // GetDefaultSysGallons returns text, and decimal.Parse throws on text that is
                    // not a number, which sends control to the catch.
                    var result = await _model.UpdateFuelInfo(custDel.custfuelID, decimal.Parse(GetDefaultSysGallons(custDel)), _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum, 0m, 0m, 0m, 0m);
                    if (result.tmpTicketsOut > 0)
                    {
                        TicketPrintedVisible = true;
                    }
                }
                // The busy flag set at the start of the first LoginModel load is cleared here,
                // after every status has been processed.
                IsBusy = false;
            }
            catch (Exception e)
            {
                IsBusy = false;
                EmailService.SendErrorLog(e.ToString());
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> culturedProperties = new Dictionary<string, string>
                {
                    {"CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, culturedProperties);
            }
        }
        /// <summary>
        /// Starts the named page transition through the base class, then sends the stored login
        /// data only to recipients of the target view model type. Strings other than these two are
        /// ignored.
        /// </summary>
        public void ReceiveMessage(string action)
        {
            if (action == "DeliveryStatusView")
            {
                SlideFromBottom("DeliveryStatusView");
                Messenger.Default.Send<LoginModel, DeliveryStatusViewModel>(_loginModel);
            }
            else if (action == "BillingView")
            {
                SlideFromRight("BillingView");
                Messenger.Default.Send<LoginModel, BillingViewModel>(_loginModel);
            }
        }

        /// <summary>
        /// The payment page push is awaited before the send. The message reaches only
        /// PaymentViewModel recipients registered at that moment.
        /// </summary>
        public async void MakePayment()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushAsync(new phoneApp.Views.PaymentView());
                Messenger.Default.Send<LoginModel, PaymentViewModel>(_loginModel);
            }
            catch (Exception e)
            {
                await EmailService.SendErrorLog(e.ToString());
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> culturedProperties = new Dictionary<string, string>
                {
                    {"CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, culturedProperties);
            }
        }

        /// <summary>
        /// PushAsync is not awaited here, so the send follows as soon as the push has started.
        /// TransactionHistory works the same way.
        /// </summary>
        public void ManagePayment()
        {
            Application.Current.MainPage.Navigation.PushAsync(new phoneApp.Views.BillingInformationView());
            Messenger.Default.Send<LoginModel, BillingInformationViewModel>(_loginModel);
        }
        public void TransactionHistory()
        {
            Application.Current.MainPage.Navigation.PushAsync(new phoneApp.Views.TransactionHistoryView());
            Messenger.Default.Send<LoginModel, TransactionHistoryViewModel>(_loginModel);
        }

        string _accountNumber = "";
        string _name = "";
        string _address = "";
        string _location = "";
        string _message = "";
        string _message2 = "";
        string _balance = "";
        string _pastDueMsg = "";
        Color _balanceColor = Color.LightGreen;
        string _currentBalance = "";
        string _thirtyDay = "";
        string _sixtyDay = "";
        string _ninetyDay = "";
        string _oneTwentyDay = "";
        string _balanceMessage = "";
        bool _transactionHistoryVisible = true;
        List<ViewExWorkOrderEntity> workOrders;
        /// <summary>
        /// Set at the start of the first LoginModel load so that later login messages do nothing.
        /// </summary>
        bool isLoaded = false;
        bool _ticketPrintedVisible = false;
        AccountInfoModel _model = null;
        string _budgetAmountDue;
        string _nonBudgetAmountdue;
        bool _agingVisible;
        bool _budgetVisbile;
        bool _loyaltyMessageVisible;
        bool _loyaltyPointsVisible;
        /// <summary>
        /// Copy of LoginModel.Index taken at load; the later methods read _loginModel.Index, which
        /// holds the same value.
        /// </summary>
        int _index = 0;
        bool _paymentVisible = false;
        LoginModel _loginModel = null;
        bool _workOrderVisible;
        string _workOrderText;

        /// <summary>
        /// Returns the item's DefaultQuantity as text when it is set and nonzero. A null or zero
        /// quantity falls back to the value of setting 25. The caller parses the result as a
        /// decimal.
        /// </summary>
        public string GetDefaultSysGallons(CustomerDeliveryStatusEntity cd)
        {
            if (cd.InvItemDetails.DefaultQuantity == null || cd.InvItemDetails.DefaultQuantity == 0)
            {
                return _model.GetSystemSettingsValue(_loginModel.SystemSettings, 25);
            }
            else
            {
                return cd.InvItemDetails.DefaultQuantity.ToString();
            }
        }
    }
}
