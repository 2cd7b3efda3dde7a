/*
 * Runs the account settings screen. It waits for a LoginModel sent over the MVVM Light messenger,
 * then copies the selected billing record's phones, billing email, invoice and statement formats
 * and server flags into bindable properties. Each button command checks its input, builds a string
 * dictionary, shows the busy state, awaits a SettingsModel call and often reloads
 * CustBillingQuickLookupList so the cached login data follows the server. Push notification state
 * is kept in Application.Current.Properties under "PushRegistered". Caught errors are reported to
 * App Center Crashes, tagged with the customer number of the current record.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Business_Entities;
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.Singletons;
using phoneApp.Views;
using Prism.Commands;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

namespace phoneApp.ViewModels
{
    /// <summary>
    /// Nearly all reads and writes go to _loginModel.CustBillingQuickLookupList at
    /// _loginModel.Index, so that position must exist before any handler runs; an index outside the
    /// list throws inside the handlers' try blocks.
    /// </summary>
    public class SettingsViewModel : BaseViewModel
    {
        #region Private Methods

        private string _lastName = "";
        private string _custNum = "";
        private string _newPassword = "";
        private string _confirmPassword = "";
        private string _newEmail = "";
        private string _confirmEmail = "";
        /// <summary>
        /// Starts at the current time so the date picker has a value; LinkAccountAsync posts it
        /// only while IsLastDeliveryDateVisible is true.
        /// </summary>
        private DateTime _lastDeliveryDate = DateTime.Now;
        private bool _isLastDeliveryDateVisible;
        private bool _sendEmail;

        /// <summary>
        /// Heights for the invoice and statement list views; the constructor sets each to item
        /// count times 50, so the three built-in rows give 150.
        /// </summary>
        private double _heightRequest = 0;
        private double _heightRequest2 = 0;

        //billing change
        private bool _billingChangeVisible = false;
        /// <summary>
        /// Editable billing email; SaveBilling compares it with originalBillingEmail to decide
        /// whether anything changed.
        /// </summary>
        private string _billingEmail = "";
        /// <summary>
        /// When false, SaveBilling posts an empty "email" value instead of BillingEmail.
        /// </summary>
        private bool _sendEmailBilling = false;
        private string _requestEmailBilling = "";

        //phone change
        private bool _phoneChangeVisible = false;
        /// <summary>
        /// Editable phone values, filled from the current billing record in ReceiveMessage and
        /// written back to that record only after SavePhone succeeds.
        /// </summary>
        private string _phone1Type = "";
        private string _phone1 = "";
        private string _phone1Ext = "";
        private string _phone2Type = "";
        private string _phone2 = "";
        private string _phone2Ext = "";
        private string _phone3Type = "";
        private string _phone3 = "";
        private string _phone3Ext = "";
        private bool _sendEmailPhone = false;
        private string _requestEmailPhone = "";

        //notifications
        private bool _notificationsVisible = false;
        private bool _notificationsOnVisible = false;
        private bool _notificationsOffVisible = false;

        /// <summary>
        /// Phone values as they were when the LoginModel message arrived, kept apart from the
        /// editable copies above.
        /// </summary>
        private string originalPhone1Type = "";
        private string originalPhone1 = "";
        private string originalPhone1Ext = "";
        private string originalPhone2Type = "";
        private string originalPhone2 = "";
        private string originalPhone2Ext = "";
        private string originalPhone3Type = "";
        private string originalPhone3 = "";
        private string originalPhone3Ext = "";
        /// <summary>
        /// Baseline for the no-change check in SaveBilling; it moves to the new value after a
        /// successful save, so a second save without edits is refused.
        /// </summary>
        private string originalBillingEmail = "";

        /// <summary>
        /// Starts true and is replaced by the server flag when the LoginModel message arrives.
        /// </summary>
        private bool _statementFormatVisible = true;

        private List<ListviewItemTemplate> _invoiceFormatList = new List<ListviewItemTemplate>();

        private List<ListviewItemTemplate> _statementFormatList = new List<ListviewItemTemplate>();

        /// <summary>
        /// Holds the selected ListviewItemTemplate object, not a number; SaveInvStateAsync casts it
        /// back to read Identifier.
        /// </summary>
        private object _statementFormatSelectedIndex;

        private object _invoiceFormatSelectedIndex;

        /// <summary>
        /// Built in the constructor with a reference to this view model; every server call and
        /// system setting lookup here goes through it.
        /// </summary>
        private SettingsModel _model;

        /// <summary>
        /// Shared object received by message; the save methods change its UserName and its billing
        /// list in place, and the same object is forwarded to other view models.
        /// </summary>
        private LoginModel _loginModel;

        private string _requestEmail = "";

        /// <summary>
        /// Raw string from system setting 14; only the exact value "1" shows the last delivery date
        /// field.
        /// </summary>
        private string lastDeliveryVisString = "";

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the two format choice lists, sizes their views, subscribes to messenger
        /// broadcasts and creates the settings model; no account data exists until a LoginModel
        /// message arrives.
        /// </summary>
        public SettingsViewModel()
        {
            // Identifier is the format id compared with FIDzInvoiceFormat and posted back as text
            // (1, 2 and 4 here); Index is the row position 0 to 2.
            var invoiceList = new List<ListviewItemTemplate>();

            invoiceList.Add(new ListviewItemTemplate()
            {
                Name = "Paper",
                ForegroundColor = Color.Black,
                BackgroundColor = Color.FromHex("#ededf7"),
                Identifier = 1,
                Index = 0
            });
            invoiceList.Add(new ListviewItemTemplate()
            {
                Name = "Email",
                ForegroundColor = Color.Black,
                BackgroundColor = Color.FromHex("#ededf7"),
                Identifier = 2,
                Index = 1
            });
            invoiceList.Add(new ListviewItemTemplate()
            {
                Name = "Both",
                ForegroundColor = Color.Black,
                BackgroundColor = Color.FromHex("#ededf7"),
                Identifier = 4,
                Index = 2
            });


            // A separate list with its own item objects, so the statement list never shares items
            // with the invoice list; selection is matched on FIDzStatementFormat.
            var statList = new List<ListviewItemTemplate>();

            statList.Add(new ListviewItemTemplate()
            {
                Name = "Paper",
                ForegroundColor = Color.Black,
                BackgroundColor = Color.FromHex("#ededf7"),
                Identifier = 1,
                Index = 0
            });
            statList.Add(new ListviewItemTemplate()
            {
                Name = "Email",
                ForegroundColor = Color.Black,
                BackgroundColor = Color.FromHex("#ededf7"),
                Identifier = 2,
                Index = 1
            });
            statList.Add(new ListviewItemTemplate()
            {
                Name = "Both",
                ForegroundColor = Color.Black,
                BackgroundColor = Color.FromHex("#ededf7"),
                Identifier = 4,
                Index = 2
            });

            // Assigning through the properties raises change notifications for the bound list
            // views.
            InvoiceFormatList = invoiceList;
            StatementFormatList = statList;

            //{https://forums.xamarin.com/discussion/79195/listview-height-dynamically}
            HeightRequest = invoiceList.Count * 50;
            // Same sizing as the invoice list: 3 rows times 50 gives 150.
            HeightRequest2 = statList.Count * 50;

            // Any LoginModel broadcast reaches this instance, not only ones aimed at this type,
            // and each one reloads all fields.
            Messenger.Default.Register<LoginModel>(this, (action) => ReceiveMessage(action));
            // Any broadcast string lands in the string overload, which acts only on two names and
            // ignores the rest.
            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));

            // The model receives this view model so it can work with its state.
            _model = new SettingsModel(this);

        }

        //{Prism Commands}
        public DelegateCommand SaveEmailCommand => new DelegateCommand(SaveEmail);
        /// <summary>
        /// Each read of these properties builds a new DelegateCommand without a can-execute check,
        /// so the commands can always run and each handler guards its own input.
        /// </summary>
        public DelegateCommand SavePasswordCommand => new DelegateCommand(SavePassword);
        public DelegateCommand SaveInvStateCommand => new DelegateCommand(SaveInvState);
        public DelegateCommand LinkAccountCommand => new DelegateCommand(LinkAccount);
        public DelegateCommand NotificationsOnCommand => new DelegateCommand(NotificationsOn);
        public DelegateCommand NotificationsOffCommand => new DelegateCommand(NotificationsOff);
        public DelegateCommand SavePhoneCommand => new DelegateCommand(SavePhone);
        public DelegateCommand SaveBillingCommand => new DelegateCommand(SaveBilling);

        /// <summary>
        /// Set true in ReceiveMessage when setting 151 reads "1"; no code in this class sets it
        /// back to false.
        /// </summary>
        public bool BillingChangeVisible
        {
            get
            {
                return _billingChangeVisible;
            }
            set
            {
                _billingChangeVisible = value;
                InvokePropertyChanged("BillingChangeVisible");
            }
        }
        public string BillingEmail
        {
            get
            {
                return _billingEmail;
            }
            set
            {
                _billingEmail = value;
                InvokePropertyChanged("BillingEmail");
            }
        }
        /// <summary>
        /// Decides whether SaveBilling posts BillingEmail or an empty string as the "email" field.
        /// </summary>
        public bool SendEmailBilling
        {
            get
            {
                return _sendEmailBilling;
            }
            set
            {
                _sendEmailBilling = value;
                InvokePropertyChanged("SendEmailBilling");
            }
        }
        public string RequestEmailBilling
        {
            get
            {
                return _requestEmailBilling;
            }
            set
            {
                _requestEmailBilling = value;
                InvokePropertyChanged("RequestEmailBilling");
            }
        }
        /// <summary>
        /// Set true in ReceiveMessage when setting 150 reads "1"; no code in this class turns it
        /// off again.
        /// </summary>
        public bool PhoneChangeVisible
        {
            get
            {
                return _phoneChangeVisible;
            }
            set
            {
                _phoneChangeVisible = value;
                InvokePropertyChanged("PhoneChangeVisible");
            }
        }
        /// <summary>
        /// The nine phone properties start as the billing record's values; SavePhone posts them
        /// with null turned into an empty string and copies them back into the record on success.
        /// </summary>
        public string Phone1Type
        {
            get
            {
                return _phone1Type;
            }
            set
            {
                _phone1Type = value;
                InvokePropertyChanged("Phone1Type");
            }
        }
        public string Phone1
        {
            get
            {
                return _phone1;
            }
            set
            {
                _phone1 = value;
                InvokePropertyChanged("Phone1");
            }
        }
        public string Phone1Ext
        {
            get
            {
                return _phone1Ext;
            }
            set
            {
                _phone1Ext = value;
                InvokePropertyChanged("Phone1Ext");
            }
        }
        public string Phone2Type
        {
            get
            {
                return _phone2Type;
            }
            set
            {
                _phone2Type = value;
                InvokePropertyChanged("Phone2Type");
            }
        }
        public string Phone2
        {
            get
            {
                return _phone2;
            }
            set
            {
                _phone2 = value;
                InvokePropertyChanged("Phone2");
            }
        }
        public string Phone2Ext
        {
            get
            {
                return _phone2Ext;
            }
            set
            {
                _phone2Ext = value;
                InvokePropertyChanged("Phone2Ext");
            }
        }
        public string Phone3Type
        {
            get
            {
                return _phone3Type;
            }
            set
            {
                _phone3Type = value;
                InvokePropertyChanged("Phone3Type");
            }
        }
        public string Phone3
        {
            get
            {
                return _phone3;
            }
            set
            {
                _phone3 = value;
                InvokePropertyChanged("Phone3");
            }
        }
        public string Phone3Ext
        {
            get
            {
                return _phone3Ext;
            }
            set
            {
                _phone3Ext = value;
                InvokePropertyChanged("Phone3Ext");
            }
        }
        /// <summary>
        /// When true, SavePhone validates RequestEmailPhone and posts it; when false it posts an
        /// empty email.
        /// </summary>
        public bool SendEmailPhone
        {
            get
            {
                return _sendEmailPhone;
            }
            set
            {
                _sendEmailPhone = value;
                InvokePropertyChanged("SendEmailPhone");
            }
        }
        public string RequestEmailPhone
        {
            get
            {
                return _requestEmailPhone;
            }
            set
            {
                _requestEmailPhone = value;
                InvokePropertyChanged("RequestEmailPhone");
            }
        }
        /// <summary>
        /// Mirrors _loginModel.CheckForPush() at message time and is set both ways there.
        /// </summary>
        public bool NotificationsVisible
        {
            get
            {
                return _notificationsVisible;
            }
            set
            {
                _notificationsVisible = value;
                InvokePropertyChanged("NotificationsVisible");
            }
        }
        /// <summary>
        /// Every place in this class that sets NotificationsOnVisible also sets
        /// NotificationsOffVisible to the opposite value, so exactly one of the two buttons shows.
        /// </summary>
        public bool NotificationsOnVisible
        {
            get
            {
                return _notificationsOnVisible;
            }
            set
            {
                _notificationsOnVisible = value;
                InvokePropertyChanged("NotificationsOnVisible");
            }
        }
        public bool NotificationsOffVisible
        {
            get
            {
                return _notificationsOffVisible;
            }
            set
            {
                _notificationsOffVisible = value;
                InvokePropertyChanged("NotificationsOffVisible");
            }
        }
        /// <summary>
        /// Follows setting 75: "1" shows the statement format choice, any other value hides it.
        /// </summary>
        public bool StatementFormatVisible
        {
            get
            {
                return _statementFormatVisible;
            }
            set
            {
                _statementFormatVisible = value;
                InvokePropertyChanged("StatementFormatVisible");
            }
        }
        /// <summary>
        /// When true, SaveInvStateAsync requires RequestEmail to pass CheckValidEmail and posts it;
        /// when false it posts an empty email.
        /// </summary>
        public bool SendEmail
        {
            get
            {
                return _sendEmail;
            }
            set
            {
                _sendEmail = value;
                InvokePropertyChanged("SendEmail");
            }
        }
        /// <summary>
        /// Prefilled in ReceiveMessage with the billing email, or with the user name when the
        /// record has no email.
        /// </summary>
        public string RequestEmail
        {
            get
            {
                return _requestEmail;
            }
            set
            {
                _requestEmail = value;
                InvokePropertyChanged("RequestEmail");
            }
        }
        /// <summary>
        /// LinkAccountAsync refuses an empty string here before it checks LastName.
        /// </summary>
        public string CustNum
        {
            get
            {
                return _custNum;
            }
            set
            {
                _custNum = value;
                InvokePropertyChanged("CustNum");
            }
        }
        public string LastName
        {
            get
            {
                return _lastName;
            }
            set
            {
                _lastName = value;
                InvokePropertyChanged("LastName");
            }
        }
        public DateTime LastDeliveryDate
        {
            get
            {
                return _lastDeliveryDate;
            }
            set
            {
                _lastDeliveryDate = value;
                InvokePropertyChanged("LastDeliveryDate");
            }
        }
        /// <summary>
        /// Set from setting 14; it also decides whether LastDeliveryDate is posted or replaced by
        /// an empty string.
        /// </summary>
        public bool IsLastDeliveryDateVisible
        {
            get
            {
                return _isLastDeliveryDateVisible;
            }
            set
            {
                _isLastDeliveryDateVisible = value;
                InvokePropertyChanged("IsLastDeliveryDateVisible");
            }
        }
        /// <summary>
        /// Cleared together with ConfirmPassword only after a successful password save, so a failed
        /// attempt keeps what was typed.
        /// </summary>
        public string NewPassword
        {
            get
            {
                return _newPassword;
            }
            set
            {
                _newPassword = value;
                InvokePropertyChanged("NewPassword");
            }
        }
        public string ConfirmPassword
        {
            get
            {
                return _confirmPassword;
            }
            set
            {
                _confirmPassword = value;
                InvokePropertyChanged("ConfirmPassword");
            }
        }
        /// <summary>
        /// Must equal ConfirmEmail and be non-empty before SaveEmailAsync posts it; on completion
        /// it becomes _loginModel.UserName.
        /// </summary>
        public string NewEmail
        {
            get
            {
                return _newEmail;
            }
            set
            {
                _newEmail = value;
                InvokePropertyChanged("NewEmail");
            }
        }
        public string ConfirmEmail
        {
            get
            {
                return _confirmEmail;
            }
            set
            {
                _confirmEmail = value;
                InvokePropertyChanged("ConfirmEmail");
            }
        }

        /// <summary>
        /// Holds the chosen ListviewItemTemplate; a null value makes SaveInvStateAsync fail when it
        /// reads Identifier.
        /// </summary>
        public object StatementFormatSelectedIndex
        {
            get
            {
                return _statementFormatSelectedIndex;
            }
            set
            {
                _statementFormatSelectedIndex = value;
                InvokePropertyChanged("StatementFormatSelectedIndex");
            }
        }

        public object InvoiceFormatSelectedIndex
        {
            get
            {
                return _invoiceFormatSelectedIndex;
            }
            set
            {
                _invoiceFormatSelectedIndex = value;
                InvokePropertyChanged("InvoiceFormatSelectedIndex");
            }
        }


        /// <summary>
        /// The setter stores the reference without raising a change notification.
        /// </summary>
        public LoginModel LoginModel
        {
            get
            {
                return _loginModel;
            }
            set
            {
                _loginModel = value;
            }
        }

        /// <summary>
        /// Bound height of the invoice format list; set once in the constructor.
        /// </summary>
        public double HeightRequest
        {
            get { return _heightRequest; }
            set
            {
                _heightRequest = value;
                InvokePropertyChanged("HeightRequest");
            }
        }

        public double HeightRequest2
        {
            get { return _heightRequest2; }
            set
            {
                _heightRequest2 = value;
                InvokePropertyChanged("HeightRequest2");
            }
        }

        /// <summary>
        /// Bound choices for the invoice format; ReceiveMessage searches it by Identifier to
        /// preselect the stored format.
        /// </summary>
        public List<ListviewItemTemplate> InvoiceFormatList
        {
            get
            {
                return _invoiceFormatList;
            }
            set
            {
                _invoiceFormatList = value;
                InvokePropertyChanged("InvoiceFormatList");
            }
        }

        public List<ListviewItemTemplate> StatementFormatList
        {
            get
            {
                return _statementFormatList;
            }
            set
            {
                _statementFormatList = value;
                InvokePropertyChanged("StatementFormatList");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the received login data into the screen: copies phones and billing email from the
        /// record at Index, sets feature visibility from system settings, picks the stored formats
        /// and prefills request emails; on failure it clears the busy state and reports the error.
        /// </summary>
        public void ReceiveMessage(LoginModel action)
        {

            try
            {
                LoginModel = action;
                // Editable copies that the user changes and SavePhone posts.
                Phone1Type = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1Type;
                Phone1 = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1;
                Phone1Ext = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1Ext;
                Phone2Type = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2Type;
                Phone2 = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2;
                Phone2Ext = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2Ext;
                Phone3Type = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3Type;
                Phone3 = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3;
                Phone3Ext = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3Ext;

                // Second copy of the same values, kept untouched as the state at load time.
                originalPhone1Type = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1Type;
                originalPhone1 = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1;
                originalPhone1Ext = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1Ext;
                originalPhone2Type = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2Type;
                originalPhone2 = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2;
                originalPhone2Ext = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2Ext;
                originalPhone3Type = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3Type;
                originalPhone3 = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3;
                originalPhone3Ext = _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3Ext;

                // The settings lookup here goes through _model, while the check below calls the
                // same method on _loginModel; both read _loginModel.SystemSettings and compare the
                // result with the string "1".
                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 150) == "1")
                {
                    PhoneChangeVisible = true;
                }

                // This flag also picks the password rules used by SavePasswordAsync: the library
                // check when "1", CheckPassword otherwise.
                if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, 173) == "1")
                {
                    NewPasswordRequirementsVisible = true;
                }
                else
                {
                    NewPasswordRequirementsVisible = false;
                }

                BillingEmail = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;
                // Baseline for SaveBilling's no-change check.
                originalBillingEmail = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;

                if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 151) == "1")
                {
                    BillingChangeVisible = true;
                }
                
                IDictionary<string, object> properties = Xamarin.Forms.Application.Current.Properties;

                if (_loginModel.CheckForPush())
                {
                    NotificationsVisible = true;
                }
                else
                {
                    NotificationsVisible = false;
                }

                // A missing key counts as not registered, so a first-time user sees the "on"
                // button.
                if (properties.ContainsKey("PushRegistered"))
                {
                    // The stored value is cast to bool; a value of another type throws here and
                    // ends in the catch block.
                    if ((bool)properties["PushRegistered"] == true)
                    {
                        NotificationsOnVisible = false;
                        NotificationsOffVisible = true;
                    }
                    else
                    {
                        NotificationsOnVisible = true;
                        NotificationsOffVisible = false;
                    }

                }
                else
                {
                    NotificationsOnVisible = true;
                    NotificationsOffVisible = false;
                }

                // Scans every row and keeps the last one whose Identifier equals the stored format
                // id; with no match the previous selection stays, which is null on the first
                // message.
                foreach (ListviewItemTemplate sf in InvoiceFormatList)
                {
                    if (LoginModel.CustBillingQuickLookupList[LoginModel.Index].FIDzInvoiceFormat == sf.Identifier)
                    {
                        InvoiceFormatSelectedIndex = sf;
                    }
                }
                foreach (ListviewItemTemplate sf in StatementFormatList)
                {
                    if (LoginModel.CustBillingQuickLookupList[LoginModel.Index].FIDzStatementFormat == sf.Identifier)
                    {
                        StatementFormatSelectedIndex = sf;
                    }
                }
                // Kept in a field as the raw setting string; only "1" shows the last delivery
                // date.
                lastDeliveryVisString = _model.GetSystemSettingsValue(_loginModel.SystemSettings, 14);
                if (lastDeliveryVisString == "1")
                {
                    IsLastDeliveryDateVisible = true;
                }
                else
                {
                    IsLastDeliveryDateVisible = false;
                }
                if (_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, 75) == "1")
                {
                    StatementFormatVisible = true;
                }
                else
                {
                    StatementFormatVisible = false;
                }
                // Both null and empty email count as missing; the user name then prefills both
                // request emails, otherwise the billing email does.
                if (_loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress == "" || _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress == null)
                {
                    RequestEmail = _loginModel.UserName;
                    RequestEmailPhone = LoginModel.UserName;
                }
                else
                {
                    RequestEmail = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;
                    RequestEmailPhone = _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress;
                }

                // This method only clears the busy flag and never sets it.
                IsBusy = false;
            }
            catch(Exception e)
            {
                IsBusy = false;
                // Tags the App Center report with the customer number of the current record.
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e,CrashDictionary);
            }
            
        }

        /// <summary>
        /// Navigates for two known view names and forwards the current login data to the target's
        /// view model; any other string does nothing.
        /// </summary>
        public  void ReceiveMessage(string action)
        {
            if(action == "ServiceStatusView")
            {
                SlideFromTop("ServiceStatusView");
                // Send with a target type delivers the message only to registered recipients of
                // ServiceStatusViewModel.
                Messenger.Default.Send<LoginModel, ServiceStatusViewModel>(_loginModel);
            }
            else if (action == "PaymentView")
            {
                SlideFromRight("PaymentView");
                Messenger.Default.Send<LoginModel, PaymentViewModel>(_loginModel);
            }
        }

        /// <summary>
        /// Command entry point; async void cannot be awaited, so the work sits in SaveEmailAsync,
        /// which returns a Task.
        /// </summary>
        public async void SaveEmail()
        {
            await SaveEmailAsync();
        }
        /// <summary>
        /// Changes the login email: both fields must match and be non-empty, then the server result
        /// text is shown and the local user name and billing list are refreshed.
        /// </summary>
        public async Task SaveEmailAsync()
        {
            try
            {
                if (NewEmail != ConfirmEmail)
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid Email/Account Fields", "Both email/account fields need to match.", "OK");
                }
                else
                {
                    // The blank check runs after the match check, e.g. two empty boxes pass the
                    // first test and are stopped here.
                    if (NewEmail == "")
                    {
                        await Application.Current.MainPage.DisplayAlert("Invalid Email/Account Fields", "Email/account can not be blank.", "OK");
                    }
                    else
                    {
                        // Posts the new login id next to the current one, which is the user name
                        // before this change.
                        Dictionary<string, string> emailPost = new Dictionary<string, string>();

                        emailPost.Add("loginID", NewEmail);
                        emailPost.Add("currentEmail", _loginModel.UserName);

                        // The activity colour is red while the call runs and light green after it.
                        IsBusy = true;
                        ActivityColor = Color.Red;
                        string result = await _model.SaveEmail(emailPost);
                        // The returned string is only displayed, not tested, so the steps below
                        // run after every call that returns without throwing.
                        await Application.Current.MainPage.DisplayAlert("", result, "OK");
                        ActivityColor = Color.LightGreen;

                        // Updated before the reload so the billing list is fetched for the new
                        // login id.
                        _loginModel.UserName = NewEmail;

                        _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                        IsBusy = false;
                    }
                }
            }
            catch(Exception e)
            {
                // Clears the busy flag first, then alerts, sends the exception text through
                // EmailService and reports it to Crashes.
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                await EmailService.SendErrorLog(e.ToString(), false);
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
            
        }

        /// <summary>
        /// Command entry point for SavePasswordAsync, which does the awaited work.
        /// </summary>
        public async void SavePassword()
        {
            await SavePasswordAsync();
        }
        /// <summary>
        /// Changes the password: checks match and non-empty, applies one of two rule sets chosen by
        /// NewPasswordRequirementsVisible, posts the new password, reloads the billing list and
        /// updates a saved login password on success.
        /// </summary>
        public async Task SavePasswordAsync()
        {
            try
            {
                if (NewPassword != ConfirmPassword)
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid Password Fields", "Both password fields need to match.", "OK");
                }
                else
                {
                    if(NewPassword == "")
                    {
                        await Application.Current.MainPage.DisplayAlert("Invalid Password Fields", "Password can not be blank.", "OK");
                    }
                    else
                    {
                        // With the requirements flag off, CheckPassword must pass; with it on,
                        // this test is skipped and the library check below decides.
                        if(!CheckPassword(NewPassword) && !NewPasswordRequirementsVisible)
                        {
                            await Application.Current.MainPage.DisplayAlert("Invalid Password Fields", "Password must be at least 8 characters and contain the following: At least 1 digit from 0-9, at least one lowercase letter, and at least one uppercase letter.", "OK");
                        }
                        else
                        {
                            if(NewPasswordRequirementsVisible)
                            {
                                bool ShouldAlertWebError = false;
                                // The names the password is compared with come from the first
                                // record in the list, not the one at Index, plus the user name.
                                var check = Ignite.Common.PasswordRestricionsWeb.PasswordRestrictions.CheckPasswordRequirements(NewPassword, new List<string> { _loginModel.CustBillingQuickLookupList[0].FirstName, _loginModel.CustBillingQuickLookupList[0].LastName, _loginModel.UserName });
                                // Each failed rule appends its own line, so two failures give the
                                // header and two lines in one alert.
                                var WebErrorMessage = "Your password did not meet the following criteria:\n";
                                if (check.TwelveCharactersFail)
                                {
                                    WebErrorMessage += "Password was not 12 characters long.\n";
                                    ShouldAlertWebError = true;
                                }

                                if (check.ThreeConsecutiveFail)
                                {
                                    WebErrorMessage += "Password contained three consecutive characters with either first name, last name, or user name.\n";
                                    ShouldAlertWebError = true;
                                }

                                if (check.RequirementsScoreFail)
                                {
                                    WebErrorMessage += "Password did not meet three of the following requirements:\nAt least one uppercase.\nAt least one lower case.\nAt least one digit from 0-9.\nAt least one special character.";
                                    ShouldAlertWebError = true;
                                }

                                if (ShouldAlertWebError)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Password Error", WebErrorMessage, "OK");
                                    // Returns before busy is set and before any network call, so
                                    // the screen stays editable.
                                    return;
                                }
                            }

                            Dictionary<string, string> saveMaterial = new Dictionary<string, string>();

                            saveMaterial.Add("newPassword", NewPassword);
                            saveMaterial.Add("loginID", _loginModel.UserName);

                            IsBusy = true;
                            ActivityColor = Color.Red;
                            // A bool result, unlike the email and link calls, which return text to
                            // display.
                            bool result = await _model.SavePassword(saveMaterial);
                            ActivityColor = Color.LightGreen;
                            // The billing list is reloaded whether or not the save succeeded.
                            _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                            IsBusy = false;

                            if (result)
                            {
                                IDictionary<string, object> properties = Xamarin.Forms.Application.Current.Properties;

                                // The stored password is replaced only when "loginsaved" exists
                                // and is true, so an automatic login keeps working with the new
                                // password.
                                if (properties.ContainsKey("loginsaved") && (bool)properties["loginsaved"])
                                {
                                    properties["password"] = NewPassword;
                                }

                                Application.Current.MainPage.DisplayAlert("Success!", "Your new password was saved!", "OK");
                                // Clearing both fields raises change notifications, so the view's
                                // boxes empty as well.
                                ConfirmPassword = "";
                                NewPassword = "";
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Error!", "We were not able to save your new password.", "OK");
                            }
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                await EmailService.SendErrorLog(e.ToString(), false);
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
            
        }

        /// <summary>
        /// Command entry point for SaveInvStateAsync, which does the awaited work.
        /// </summary>
        public async void SaveInvState()
        {
            await SaveInvStateAsync();
        }
        /// <summary>
        /// Saves the chosen invoice and statement formats with the old values from the cached
        /// record, an optional confirmation email and the account ids, then reloads the billing
        /// list and confirms.
        /// </summary>
        public async Task SaveInvStateAsync()
        {
            try
            {
                Dictionary<string, string> saveInvState = new Dictionary<string, string>();

                // If no format is selected the cast yields null and reading Identifier throws,
                // which lands in the catch block before anything is posted.
                saveInvState.Add("FIDzStatementFormat", ((ListviewItemTemplate)StatementFormatSelectedIndex).Identifier.ToString());
                saveInvState.Add("FIDzInvoiceFormat", ((ListviewItemTemplate)InvoiceFormatSelectedIndex).Identifier.ToString());
                saveInvState.Add("PIDCustBilling", _loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling.ToString());
                // Old values come from the cached record, which still holds the formats from the
                // last reload.
                saveInvState.Add("oldFIDzStatementFormat", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzStatementFormat.ToString());
                saveInvState.Add("oldFIDzInvoiceFormat", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDzInvoiceFormat.ToString());
                saveInvState.Add("PIDLoginUser", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser.ToString());
                if (SendEmail)
                {
                    // A failing email returns before busy is set and before the save call; the
                    // fields added above are discarded.
                    if (!CheckValidEmail(RequestEmail))
                    {
                        await Application.Current.MainPage.DisplayAlert("Invalid Email", "You did not enter a valid email address. To continue please enter a valid email address or disable this option.", "OK");
                        return;
                    }
                    saveInvState.Add("email", RequestEmail);
                }
                else
                {
                    saveInvState.Add("email", "");
                }
                
                saveInvState.Add("custNum", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);

                IsBusy = true;
                ActivityColor = Color.Red;
                // The call's result is not inspected; the success alert shows whenever no
                // exception is thrown.
                await _model.SaveInvState(saveInvState);
                ActivityColor = Color.LightGreen;
                _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                IsBusy = false;

                await Application.Current.MainPage.DisplayAlert("Invoice/Statement Saved!", "Your invoice/statement formats were saved successfully!", "OK");

            }
            catch (Exception e)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                await EmailService.SendErrorLog(e.ToString(), false);
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
        }

        /// <summary>
        /// Command entry point for LinkAccountAsync, which does the awaited work.
        /// </summary>
        public async void LinkAccount()
        {
            await LinkAccountAsync();
        }
        /// <summary>
        /// Links another account to this login: account number and last name must be non-empty, the
        /// last delivery date is sent only when that field is shown, and the server's reply text is
        /// displayed after the list reloads.
        /// </summary>
        public async Task LinkAccountAsync()
        {
            try
            {
                // Checks stop at the first failure, so an empty account number is reported even if
                // the last name is empty too.
                if (CustNum == "")
                {
                    await Application.Current.MainPage.DisplayAlert("Error!", "You must enter an account number.", "OK");
                }
                else
                {
                    if (LastName == "")
                    {
                        await Application.Current.MainPage.DisplayAlert("Error!", "You must enter a last name.", "OK");
                    }
                    else
                    {
                        Dictionary<string, string> accountPost = new Dictionary<string, string>();

                        accountPost.Add("CustNum", CustNum);
                        if (IsLastDeliveryDateVisible)
                        {
                            // Two-digit month and day with a four-digit year; the slash in a .NET
                            // custom format is the current culture's date separator.
                            accountPost.Add("LastDeliveryDate", LastDeliveryDate.ToString("MM/dd/yyyy"));
                        }
                        else
                        {
                            accountPost.Add("LastDeliveryDate", "");
                        }

                        accountPost.Add("loginID", _loginModel.UserName);
                        accountPost.Add("LastName", LastName);

                        IsBusy = true;
                        ActivityColor = Color.Red;
                        string result = await _model.LinkAccounts(accountPost);
                        ActivityColor = Color.LightGreen;
                        // Reloaded so a newly linked account appears in the cached list.
                        _loginModel.CustBillingQuickLookupList = await _model.GetCustBillingQuickLookupList(_loginModel.UserName);
                        IsBusy = false;

                        await Application.Current.MainPage.DisplayAlert("", result, "OK");

                    }
                }
            }
            catch (Exception e)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                await EmailService.SendErrorLog(e.ToString(), false);
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
        }

        /// <summary>
        /// Registers this device for push messages with the stored token, the login user id of the
        /// first record and the upper-cased user name, then records the outcome in Properties and
        /// flips the on and off buttons.
        /// </summary>
        public async void NotificationsOn()
        {
            try
            {
                IsBusy = true;
                IDictionary<string, object> properties = Xamarin.Forms.Application.Current.Properties;
                var notificationService = PushSingleton.pushNotifications.NotificationRegistrationService;

                // Awaited before registering; failure here skips the continuation and goes
                // straight to the catch block.
                string token = await DatabaseService.GetToken();

                await notificationService.RegisterDeviceAsync(token, _loginModel.CustBillingQuickLookupList[0].FIDLoginUser, _loginModel.CustBillingQuickLookupList[0].FIDLoginUser.ToString(), _loginModel.UserName.ToUpper()).ContinueWith(task =>
                {
                    // The continuation handles a faulted registration itself, so awaiting it does
                    // not rethrow that fault and the catch below only sees errors outside the
                    // registration task or thrown in this continuation.
                    if (task.IsFaulted)
                    {
                        // On failure the flag is reset only if the key already exists; no key is
                        // added.
                        if (properties.ContainsKey("PushRegistered"))
                        {
                            properties["PushRegistered"] = false;
                        }
                        NotificationsOffVisible = false;
                        NotificationsOnVisible = true;

                        // Alerts are posted to the main thread and not awaited, so the code below
                        // continues while the alert is open.
                        MainThread.BeginInvokeOnMainThread(() => {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "There was an error registering you for notifications.", "OK");
                        });
                    }
                    else
                    {
                        NotificationsOffVisible = true;
                        NotificationsOnVisible = false;
                        if (properties.ContainsKey("PushRegistered"))
                        {
                            properties["PushRegistered"] = true;
                        }
                        else
                        {
                            // Adds the key the first time so ReceiveMessage shows the "off" button
                            // on later visits.
                            properties.Add("PushRegistered", true);
                        }

                        MainThread.BeginInvokeOnMainThread(() => {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Notification Success", "You successfully registered to receive notifications.", "OK");
                        });
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
                // Runs after the continuation finished, so it saves the flag the continuation just
                // wrote.
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                IsBusy = false;
            }
            catch (Exception e)
            {
                // Returns the buttons to the unregistered state before alerting.
                NotificationsOffVisible = false;
                NotificationsOnVisible = true;
                IsBusy = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "There was an error registering you for notifications.", "OK");
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
            
        }

        /// <summary>
        /// Mirror of NotificationsOn: deregisters the stored token, writes the flag and button
        /// states from the outcome and saves Properties afterwards.
        /// </summary>
        public async void NotificationsOff()
        {
            try
            {
                IsBusy = true;
                IDictionary<string, object> properties = Xamarin.Forms.Application.Current.Properties;
                var notificationService = PushSingleton.pushNotifications.NotificationRegistrationService;

                string token = await DatabaseService.GetToken();

                await notificationService.DeregisterDeviceAsync(token).ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        // A failed deregistration keeps the device counted as registered, but only
                        // where the key already exists.
                        if (properties.ContainsKey("PushRegistered"))
                        {
                            properties["PushRegistered"] = true;
                        }
                        NotificationsOffVisible = true;
                        NotificationsOnVisible = false;

                        MainThread.BeginInvokeOnMainThread(() => {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "There was an error unregistering you for notifications.", "OK");
                        });
                    }
                    else
                    {
                        NotificationsOffVisible = false;
                        NotificationsOnVisible = true;
                        if (properties.ContainsKey("PushRegistered"))
                        {
                            properties["PushRegistered"] = false;
                        }
                        else
                        {
                            // Adds the key on first use so later visits read false instead of a
                            // missing key.
                            properties.Add("PushRegistered", false);
                        }

                        MainThread.BeginInvokeOnMainThread(() => {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Notification Success", "You successfully unregistered from receiving notifications.", "OK");
                        });
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
                await Xamarin.Forms.Application.Current.SavePropertiesAsync();
                IsBusy = false;
            }
            catch (Exception e)
            {
                IsBusy = false;
                // Assumes the device is still registered when the attempt fails outside the
                // deregistration task.
                NotificationsOffVisible = true;
                NotificationsOnVisible = false;
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "There was an error unregistering you for notifications.", "OK");
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
            
        }

        /// <summary>
        /// Submits a phone change request for the current billing record; on success the cached
        /// record gets the new values so later sends and reloads of this screen use them.
        /// </summary>
        public async void SavePhone()
        {
            try
            {
                // Busy is set before validation, so each early return clears it again.
                IsBusy = true;

                // Each number may be empty or have exactly ten digits; any failing number stops
                // the whole request.
                if (!CheckValidPhoneNumber(Phone1) || !CheckValidPhoneNumber(Phone2) || !CheckValidPhoneNumber(Phone3))
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid Phone Number!", "One or more of the phone numbers entered is invalid. Please fix the phone number or remove it.", "OK");
                    IsBusy = false;
                    return;
                }

                if (SendEmailPhone && !CheckValidEmail(RequestEmailPhone))
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid Email!", "Please enter a valid email.", "OK");
                    IsBusy = false;
                    return;
                }

                Dictionary<string, string> post = new Dictionary<string, string>();
                post.Add("PIDCustBilling", _loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling.ToString());
                // Null text becomes an empty string, since the posted values are strings and an
                // empty box can be null.
                post.Add("Phone1Type", Phone1Type != null ? Phone1Type : "");
                post.Add("Phone1", Phone1 != null ? Phone1 : "");
                post.Add("Phone1Ext", Phone1Ext != null ? Phone1Ext : "");
                post.Add("Phone2Type", Phone2Type != null ? Phone2Type : "");
                post.Add("Phone2", Phone2 != null ? Phone2 : "");
                post.Add("Phone2Ext", Phone2Ext != null ? Phone2Ext : "");
                post.Add("Phone3Type", Phone3Type != null ? Phone3Type : "");
                post.Add("Phone3", Phone3 != null ? Phone3 : "");
                post.Add("Phone3Ext", Phone3Ext != null ? Phone3Ext : "");
                // The confirmation email goes only when SendEmailPhone is on; it was validated
                // above.
                post.Add("email", SendEmailPhone ? RequestEmailPhone : "");
                post.Add("FIDCompany", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDCompany.ToString());
                // Name, address and city line are joined from the record, e.g. "City, ST 12345",
                // for the request text.
                post.Add("name", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FirstName + " " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].LastName);
                post.Add("address", _loginModel.CustBillingQuickLookupList[_loginModel.Index].StreetNumber + " " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].Street);
                post.Add("cityStateZip", _loginModel.CustBillingQuickLookupList[_loginModel.Index].City + ", " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].State + " " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].ZipCode);
                post.Add("FIDLoginUser", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser.ToString());

                // Only a true result updates the cached record; a false one leaves it with the
                // values from the last load.
                if (await _model.SavePhoneChanges(post))
                {
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1Type = Phone1Type;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1 = Phone1;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone1Ext = Phone1Ext;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2Type = Phone2Type;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2 = Phone2;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone2Ext = Phone2Ext;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3Type = Phone3Type;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3 = Phone3;
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].Phone3Ext = Phone3Ext;

                    await Application.Current.MainPage.DisplayAlert("Success!", "Your request was submitted.", "OK");
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong and your request was not submitted, if this problem persists please contact support.", "OK");
                }

                IsBusy = false;
            }
            catch (Exception e)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
        }

        /// <summary>
        /// Submits a billing email change when it differs from the last known value; on success the
        /// cached record and the baseline both take the new email.
        /// </summary>
        public async void SaveBilling()
        {
            try
            {
                IsBusy = true;

                // Exact string compare, so a change in letter case or added spaces counts as a
                // change.
                if (BillingEmail == originalBillingEmail)
                {
                    await Application.Current.MainPage.DisplayAlert("No Changes!", "There was no changes to be saved.", "OK");
                    IsBusy = false;
                    return;
                }
                
                if(SendEmailPhone && !CheckValidEmail(RequestEmailPhone))
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid Email!", "Please enter a valid email.", "OK");
                    IsBusy = false;
                    return;
                }

                Dictionary<string, string> post = new Dictionary<string, string>();
                // When SendEmailBilling is off, the new email is not in the post at all, only the
                // account details below.
                post.Add("email",SendEmailBilling ? BillingEmail : "");
                post.Add("PIDCustBilling", _loginModel.CustBillingQuickLookupList[_loginModel.Index].PIDCustBilling.ToString());
                post.Add("FIDCompany", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDCompany.ToString());
                post.Add("name", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FirstName + " " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].LastName);
                post.Add("address", _loginModel.CustBillingQuickLookupList[_loginModel.Index].StreetNumber + " " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].Street);
                post.Add("cityStateZip", _loginModel.CustBillingQuickLookupList[_loginModel.Index].City + ", " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].State + " " + _loginModel.CustBillingQuickLookupList[_loginModel.Index].ZipCode);
                post.Add("FIDLoginUser", _loginModel.CustBillingQuickLookupList[_loginModel.Index].FIDLoginUser.ToString());
                // The account number is sent as "AccountNum", while the other save posts here use
                // different key names for their data.
                post.Add("AccountNum", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);

                if(await _model.SaveBillingEmailChanges(post))
                {
                    await Application.Current.MainPage.DisplayAlert("Success!", "Your request was submitted.", "OK");
                    _loginModel.CustBillingQuickLookupList[_loginModel.Index].EmailAddress = BillingEmail;
                    // Moving the baseline makes a repeat save without edits stop at the no-change
                    // check.
                    originalBillingEmail = BillingEmail;
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong and your request was not submitted, if this problem persists please contact support.", "OK");
                }

                IsBusy = false;
            }
            catch (Exception e)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> CrashDictionary = new Dictionary<string, string>();
                CrashDictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(e, CrashDictionary);
            }
        }

        /// <summary>
        /// Accepts a phone number when its digits, with all other characters dropped, count exactly
        /// 10 or 0.
        /// </summary>
        public bool CheckValidPhoneNumber(string phoneNum)
        {
            string cleanNumber = "";
            // Null is treated as an empty string, so a missing number is valid.
            foreach(var ch in phoneNum ?? "")
            {
                if(char.IsDigit(ch))
                {
                    cleanNumber += ch;
                }
            }
            // E.g. "(555) 123-4567" leaves "5551234567", 10 digits, valid; "123-45" leaves 5
            // digits, invalid; "ext" leaves none, valid.
            if(cleanNumber.Length != 10 && cleanNumber.Length != 0)
            {
                return false;
            }

            return true;
        }

        #endregion

    }
}
