/*
 * Backs the new-user signup screen. It waits for a LoginModel message, reads system settings from
 * it to decide which fields and password rules apply, and starts fetching the new-user policy
 * text; only after that does SignUp do anything. SignUpAsync checks the entered fields in a fixed
 * order and stops at the first failure with an alert, then calls SignupModel.SignupNewUser and
 * reads its pipe-separated reply. A plain string message makes the view model forward the cached
 * policy text to NewUserPolicyView. Failures in each async path are logged through EmailService
 * and reported to App Center Crashes with the selected customer number.
 */
using GalaSoft.MvvmLight.Messaging;
using Ignite.Common.Models.PasswordRestrictionsWeb;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.Views;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace phoneApp.ViewModels
{
    public class SignupViewModel : BaseViewModel
    {
        #region Event Handlers

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Variables

        private String _firstName = "";

        private String _lastName = "";

        private String _phoneNumber = "";

        private String _accountNumber = "";

        private String _email = "";

        private String _password = "";

        /// <summary>
        /// Holds the moment the view model was constructed, so the date field shows that day until
        /// the user picks another date.
        /// </summary>
        private DateTime _lastDeliveryDate = DateTime.Now;

        private String _confirmPassword = "";

        private bool _confirmNewUser = false;

        private bool _lastNameVisible = false;

        private bool _phoneNumberVisible = false;

        private bool _isLastDeliveryDateVisible = false;

        /// <summary>
        /// Set by the first LoginModel message that loads without error. Until then SignUpAsync
        /// does nothing, and afterwards later LoginModel messages do not reapply settings.
        /// </summary>
        private bool loaded = false;



        /// <summary>
        /// Supplies the system settings and the customer lookup used in crash reports. It stays
        /// null until the first LoginModel message arrives.
        /// </summary>
        private LoginModel _loginModel = null;

        SignupModel _model = null;

        /// <summary>
        /// Text of the new-user policy, filled by GetPolicy and forwarded on request. It is empty
        /// until that call succeeds, and it is reset to empty after a failure.
        /// </summary>
        private String policy = "";

        #endregion

        #region Public Varaibles
        public static bool isOn { get; set; }
        #endregion

        #region Commands

        /// <summary>
        /// A new command is built on each read, with canSignup as its can-execute check, which
        /// reports false while IsBusy is true.
        /// </summary>
        public DelegateCommand SignUpCommand
        {
            get { return new DelegateCommand(SignUp, canSignup); }
        }

        public DelegateCommand GoToNewCustomerViewCommand
        {
            get { return new DelegateCommand(GoToNewCustomer); }
        }

        bool canSignup()
        {
            if (IsBusy)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Constructors

        public SignupViewModel()
        {
            _model = new SignupModel();

            // Any string message, whatever its content, triggers ReceiveMessage(string). Passing
            // false as the last argument tells the messenger not to keep a strong reference to the
            // handler's target.
            Messenger.Default.Register<string>(this, action =>
            {
                ReceiveMessage(action);
            }, false);

            // The LoginModel message is what loads the settings and unlocks signup.
            Messenger.Default.Register<LoginModel>(this, action =>
            {
                ReceiveMessage(action);
            }, false);

            IsBusy = true;
            ActivityColor = Color.Red;

            IsBusy = false;
            ActivityColor = Color.Green;
        }

        #endregion

        #region Public Properties

        public LoginModel LoginModel
        {
            get { return _loginModel; }
            set
            {
                _loginModel = value;
            }
        }

        public DateTime LastDeliveryDate
        {
            get { return _lastDeliveryDate; }
            set
            {
                _lastDeliveryDate = value;
                InvokePropertyChanged("LastDeliveryDate");
            }
        }

        public bool IsLastDeliveryDateVisible
        {
            get { return _isLastDeliveryDateVisible; }
            set
            {
                _isLastDeliveryDateVisible = value;
                InvokePropertyChanged("IsLastDeliveryDateVisible");
            }
        }

        public String FirstName
        {
            get { return _firstName; }
            set
            {
                _firstName = value;
                InvokePropertyChanged("FirstName");
            }
        }

        public String LastName
        {
            get { return _lastName; }
            set
            {
                _lastName = value;
                InvokePropertyChanged("LastName");
            }
        }

        public String PhoneNumber
        {
            get { return _phoneNumber; }
            set
            {
                _phoneNumber = value;
                InvokePropertyChanged("PhoneNumber");
            }
        }

        public String AccountNumber
        {
            get { return _accountNumber; }
            set
            {
                _accountNumber = value;
                InvokePropertyChanged("AccountNumber");
            }
        }

        public String Email
        {
            get { return _email; }
            set
            {
                _email = value;
                InvokePropertyChanged("Email");
            }
        }

        public String Password
        {
            get { return _password; }
            set
            {
                _password = value;
                InvokePropertyChanged("Password");
            }
        }

        public String ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                _confirmPassword = value;
                InvokePropertyChanged("ConfirmPassword");
            }
        }

        public bool ConfirmNewUser
        {
            get { return _confirmNewUser; }
            set
            {
                _confirmNewUser = value;
                InvokePropertyChanged("ConfirmNewUser");
            }
        }

        public bool LastNameVisible
        {
            get { return _lastNameVisible; }
            set
            {
                _lastNameVisible = value;
                InvokePropertyChanged("LastNameVisible");
            }
        }

        public bool PhoneNumberVisible
        {
            get { return _phoneNumberVisible; }
            set
            {
                _phoneNumberVisible = value;
                InvokePropertyChanged("PhoneNumberVisible");
            }
        }
        #endregion

        #region Public Methods

        public void SignUp()
        {
            // The task is started but not awaited. SignUpAsync catches its own exceptions, so this
            // method returns at once.
            SignUpAsync();
        }

        async Task SignUpAsync()
        {
            try
            {
                // Before settings load, _loginModel is null and the field visibility flags are not
                // yet set from settings, so the whole signup is skipped with no alert.
                if(loaded == true)
                {

                    if (this.Email == "")
                    {
                        Application.Current.MainPage.DisplayAlert("Invalid Email", "Email can not be blank.", "OK");
                        return;
                    }

                    if (CheckValidEmail(this.Email) == false)
                    {
                        Application.Current.MainPage.DisplayAlert("Email Error!", "You did not enter a valid email.", "OK");
                        return;
                    }

                    // The match check comes before the blank check, so two empty password fields
                    // pass here and are caught by the next test.
                    if (this.Password != this.ConfirmPassword)
                    {
                        Application.Current.MainPage.DisplayAlert("Invalid Password Fields", "Both password fields need to match.", "OK");
                        return;
                    }

                    if (this.Password == "")
                    {
                        Application.Current.MainPage.DisplayAlert("Invalid Password Fields", "Password can not be blank.", "OK");
                        return;
                    }

                    // The basic length and character test applies only when the newer rules are
                    // off. When they are on, the stricter checks further down decide instead.
                    if(CheckPassword(this.Password) == false && NewPasswordRequirementsVisible == false)
                    {
                        Application.Current.MainPage.DisplayAlert("Invalid Password Fields", "Password must be at least 8 characters and contain the following: At least 1 digit from 0-9, at least one lowercase letter, and at least one uppercase letter.", "OK");
                        return;
                    }

                    if (this.AccountNumber == "")
                    {
                        Application.Current.MainPage.DisplayAlert("Invalid Account Number", "Account number can not be blank.", "OK");
                        return;
                    }

                    // After settings load, exactly one of last name and phone number is visible,
                    // so only that one is required and the other may be left blank.
                    if (LastNameVisible == true && this.LastName == "")
                    {
                        Application.Current.MainPage.DisplayAlert("Invalid Last Name", "Last name can not be blank.", "OK");
                        return;
                    }

                    if(PhoneNumberVisible == true && this.PhoneNumber == "")
                    {
                        Application.Current.MainPage.DisplayAlert("Invalid Phone Number", "Phone number can not be blank.", "OK");
                        return;
                    }

                    // The password is also compared against the first name, last name and email.
                    // Every failed rule adds its own line to one message, so if both the length
                    // flag and the score flag are set, the single alert lists both problems.
                    if(NewPasswordRequirementsVisible == true)
                    {
                        bool pwdFail = false;

                        PasswordRestrictionFlags results = Ignite.Common.PasswordRestricionsWeb.PasswordRestrictions.CheckPasswordRequirements(Password, new List<string>()
                                {
                                    this.FirstName,
                                    this.LastName,
                                    this.Email
                                });

                        string errorMsg = "Your password did not meet the following criteria:\n";

                        if (results.TwelveCharactersFail)
                        {
                            errorMsg += "Password was not 12 characters long.\n";
                            pwdFail = true;
                        }
                        if (results.ThreeConsecutiveFail)
                        {
                            errorMsg += "Password contained three consecutive characters with either first name, last name, or user name.\n";
                            pwdFail = true;
                        }
                        if (results.RequirementsScoreFail)
                        {
                            errorMsg += "Password did not meet three of the following requirements:\nAt least one uppercase.\nAt least one lower case.\nAt least one digit from 0-9.\nAt least one special character.";
                            pwdFail = true;
                        }

                        if(pwdFail == true)
                        {
                            await Application.Current.MainPage.DisplayAlert("Password Error", errorMsg, "OK");
                            return;
                        }
                    }

                    // System setting 17 equal to "1" asks the server to send a confirmation; any
                    // other value leaves it off.
                    bool sendConfirmation = false;

                    if(_model.GetSystemSettingsValue(_loginModel.SystemSettings, 17) == "1")
                    {
                        sendConfirmation = true;
                    }

                    // IsBusy stays true for the whole server call, and canSignup reports the
                    // command as not executable during that time.
                    IsBusy = true;
                    ActivityColor = Color.Red;
                    String result = "";

                    // The date is sent only when its field is shown, month first. For example, day
                    // 9 of month 3 gives 03/09 followed by the four-digit year, with slashes
                    // whatever the culture.
                    if (IsLastDeliveryDateVisible == true)
                    {
                        result = await _model.SignupNewUser(this.FirstName, this.LastName, this.PhoneNumber, this.AccountNumber, this.Email, this.Password, this.LastDeliveryDate.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture), sendConfirmation);
                    }
                    else
                    {
                        result = await _model.SignupNewUser(this.FirstName, this.LastName, this.PhoneNumber, this.AccountNumber, this.Email, this.Password, "", sendConfirmation);
                    }

                    IsBusy = false;
                    ActivityColor = Color.Green;

                    // The reply is a status and a message separated by a pipe; for example
                    // "Success|Account created" splits into "Success" and "Account created". A
                    // reply with no pipe has no second part, so reading parameters[1] throws and
                    // ends in the catch below.
                    String[] parameters = result.Split('|');

                    if (parameters[0] == "Success")
                    {
                        await Application.Current.MainPage.DisplayAlert("Success!", parameters[1], "OK");
                        // Only recipients of type SignupView receive this "Login" string, and only
                        // after the user has dismissed the success alert.
                        Messenger.Default.Send<String, SignupView>("Login");
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert("Error", parameters[1], "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation, the server call or reply parsing lands here. The
                // busy state is reset so the user can try again.
                EmailService.SendErrorLog(ex.ToString());
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                IsBusy = false;
                ActivityColor = Color.Green;

                // The crash report is tagged with the customer number of the entry selected by
                // Index in the login model's lookup list.
                Dictionary<string, string> customInfo = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, customInfo);
            }
        }

        void GoToNewCustomer()
        {
            // Pushes onto the main page's navigation stack, so the new-customer screen opens on
            // top of signup.
            Application.Current.MainPage.Navigation.PushAsync(new NewCustomerView());
        }

        /// <summary>
        /// The message text is ignored: any string message sends the stored policy only to
        /// NewUserPolicyView recipients. If GetPolicy has not finished yet, the empty string is
        /// sent.
        /// </summary>
        public void ReceiveMessage(String action)
        {
            Messenger.Default.Send<String, Views.NewUserPolicyView>(this.policy);
        }

        /// <summary>
        /// Stores the policy text for later requests rather than returning it. On failure the
        /// policy is reset to empty, so no earlier value is forwarded.
        /// </summary>
        public async Task GetPolicy()
        {
            try
            {
                var result = await _model.GetNewUserPolicy();
                policy = result.Message;
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString());
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong loading the policy, if this problem persists please contact support.", "OK");
                policy = "";
                IsBusy = false;
                ActivityColor = Color.Green;

                Dictionary<string, string> customInfo = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, customInfo);
            }
        }

        public void ReceiveMessage(LoginModel action)
        {
            try
            {
                // Only the first successful LoginModel message configures the screen; later ones
                // only clear IsBusy.
                if (loaded == false)
                {
                    this.LoginModel = action;

                    // Setting 173 switches validation from CheckPassword to the stricter rule set
                    // checked in SignUpAsync.
                    if(_loginModel.GetSystemSettingsValue(_loginModel.SystemSettings, 173) == "1")
                    {
                        this.NewPasswordRequirementsVisible = true;
                    }
                    else
                    {
                        this.NewPasswordRequirementsVisible = false;
                    }

                    // The two fields are exclusive: setting 123 equal to "1" asks for a phone
                    // number, and any other value asks for a last name.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 123) == "1") // Phone Number Required
                    {
                        this.PhoneNumberVisible = true;
                        this.LastNameVisible = false;
                    }
                    else // Last Name Required
                    {
                        this.PhoneNumberVisible = false;
                        this.LastNameVisible = true;
                    }

                    // Setting 14 controls whether the last delivery date is shown, and so whether
                    // it is sent with the signup.
                    if (_model.GetSystemSettingsValue(_loginModel.SystemSettings, 14) == "1")
                    {
                        this.IsLastDeliveryDateVisible = true;
                    }
                    else
                    {
                        this.IsLastDeliveryDateVisible = false;
                    }

                    this.UpdateSystemMessage(_loginModel, 79);

                    // Not awaited, so loaded becomes true and signup is allowed before the policy
                    // text has arrived.
                    GetPolicy();

                    loaded = true;
                }

                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                // An exception before loaded is set leaves it false, so the next LoginModel
                // message retries the whole setup.
                EmailService.SendErrorLog(ex.ToString());
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong loading settings, if this problem persists please contact support.", "OK");
                IsBusy = false;
                ActivityColor = Color.Green;

                Dictionary<string, string> customInfo = new Dictionary<string, string> { { "CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum } };

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex, customInfo);
            }
        }

        #endregion
    }
}
