/*
 * Drives the login screen: it loads server settings, colors, the saved username and a version
 * check, then authenticates through LoginModel and sends the user to a password change, an account
 * picker or the home page. LoadLoginData is meant to run first. It marks the view model busy until
 * CheckVersion ends, and LogUserIn refuses to start while IsBusy is set. Saved login choices and
 * the push registration flag are kept in Application.Current.Properties. The loaded LoginModel is
 * passed on through MVVM Light's Messenger and to TimeoutService, and PopAll and SendWarning show
 * the inactivity logout alerts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.Views;
using Prism.Commands;
using Xamarin.Forms;
using Xamarin.Essentials;
using phoneApp.StaticProperties;
using Plugin.RegisterPushNotifications.Services;
using phoneApp.Singletons;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.ViewModels;
using Microsoft.AppCenter.Crashes;
using Prism.Mvvm;

namespace phoneApp.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region MyRegion
        private LoginModel _model;
        /// <summary>
        /// IsPasswordHidden and IsPasswordVisible are always set as opposites by ShowPassword, and
        /// the page starts with the password masked.
        /// </summary>
        private bool _isPasswordHidden = true;
        private bool _isBadLoginVisible = false;
        private bool _isPasswordVisible = false;
        /// <summary>
        /// Defaults to true, so on a first run with no stored "loginsaved" entry a successful login
        /// stores the username.
        /// </summary>
        private bool _saveLogin = true;
        /// <summary>
        /// Starts true and is set false only by CheckVersion, either for maintenance or for a build
        /// below the required one.
        /// </summary>
        private bool _validVersion = true;
        #endregion

        #region Strings
        private string _userNameText = "";
        private string _passwordText = "";
        /// <summary>
        /// ShowPassword reads this label to decide which way to toggle, so the label doubles as the
        /// toggle state.
        /// </summary>
        private string _showPasswordText = "Show Password";
        private string _loginErrorText = "Error!";
        /// <summary>
        /// Shared by every catch block in this class except CheckVersion's, which shows its own
        /// timeout text.
        /// </summary>
        private string _loginErrorMessageText = "Error while logging in, if this problem persists please contact support.";
        private string _okText = "OK";
        private string _logoutText = "Logout";
        private string _logoutInactivityText = "You have been logged out due to inactivity.";
        /// <summary>
        /// SendWarning puts the remaining seconds between this text and _logoutMessageText2.
        /// </summary>
        private string _logoutMessageText1 = "You will be logged out in ";
        private string _logoutMessageText2 = " seconds for security purposes.";
        private string _noAccountsText = "No Accounts";
        private string _noAccountsMessageText = "There are no accounts associated with this login.";
        private string _requiredUpdateText = "Required Update!";
        private string _requiredUpdateMessageText1 = "There is an update required in order to login to this application. Please update to version ";
        private string _requiredUpdateMessageText2 = " to be able to login.";
        private string _undergoingMaintenanceText = "Undergoing Maintenance";
        private string _undergoingMaintenanceMessageText = "The application is currently undergoing maintenance and now allowing logins. We are sorry for the inconvenience. If use of the app is required immediately please contact us directly.";
        private string _version= "";
        #endregion

        #region Delegates
        /// <summary>
        /// Each getter builds a new DelegateCommand, so every read of these command properties
        /// returns a separate instance.
        /// </summary>
        public DelegateCommand ShowPasswordCommand
        {
            get
            {
                return new DelegateCommand(ShowPassword);
            }
        }

        public DelegateCommand LogUserInCommand
        {
            get
            {
                // CanLogin is the CanExecute test for this instance only; LogUserIn also checks
                // IsBusy itself, because the command's enabled state is not refreshed when IsBusy
                // changes.
                return new DelegateCommand(LogUserIn, CanLogin);
            }
        }

        public DelegateCommand SignUpInsteadCommand
        {
            get
            {
                return new DelegateCommand(SignUpInstead);
            }
        }

        public DelegateCommand ForgotPasswordCommand
        {
            get
            {
                return new DelegateCommand(ForgotPassword);
            }
        }
        #endregion

        #region Constructor
        public LoginViewModel()
        {
            // The model is given a reference back to this view model when it is created.
            _model = new LoginModel(this);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter raises no change notification. Every later command and message uses whatever
        /// model is stored here.
        /// </summary>
        public LoginModel Model{get { return _model; }set { _model = value; }}

        public string ShowPasswordText
        {
            get { return _showPasswordText; }
            set
            {
                _showPasswordText = value;
                InvokePropertyChanged("ShowPasswordText");
            }
        }

        public bool IsPasswordHidden
        {
            get { return _isPasswordHidden; }
            set
            {
                _isPasswordHidden = value;
                InvokePropertyChanged("IsPasswordHidden");
            }
        }

        public bool IsPasswordVisible
        {
            get { return _isPasswordVisible; }
            set
            {
                _isPasswordVisible = value;
                InvokePropertyChanged("IsPasswordVisible");
            }
        }

        /// <summary>
        /// Blocks the login command while any load, version check or login attempt has IsBusy set.
        /// </summary>
        private bool CanLogin()
        {
            if (IsBusy)
            {
                return false;
            }
            return true;
        }

        public bool ValidVersion
        {
            get { return _validVersion; }
            set
            {
                _validVersion = value;
                InvokePropertyChanged("ValidVersion");
            }
        }

        public string Version
        {
            get { return _version; }
            set
            {
                _version = value;
                InvokePropertyChanged("Version");
            }
        }

        /// <summary>
        /// Also copies the value to App._saveLoginInfo.
        /// </summary>
        public bool SaveLogin
        {
            get { return _saveLogin; }
            set
            {
                App._saveLoginInfo = value;
                _saveLogin = value;
                InvokePropertyChanged("SaveLogin");
            }
        }

        public bool IsBadLoginVisible
        {
            get { return _isBadLoginVisible; }
            set
            {
                _isBadLoginVisible = value;
                InvokePropertyChanged("IsBadLoginVisible");
            }
        }

        public string UsernameText
        {
            get { return _userNameText; }
            set
            {
                _userNameText = value;
                InvokePropertyChanged("UsernameText");
            }
        }

        public string PasswordText
        {
            get { return _passwordText; }
            set
            {
                _passwordText = value;
                InvokePropertyChanged("PasswordText");
            }
        }
        #endregion

        #region Methods for Commands
        /// <summary>
        /// Toggles on the current label. "Hide Password" switches back to masked; any other text,
        /// including the initial "Show Password", unmasks the password.
        /// </summary>
        public void ShowPassword()
        {
            if(_showPasswordText == "Hide Password")
            {
                ShowPasswordText = "Show Password";
                IsPasswordHidden = true;
                IsPasswordVisible = false;
            }
            else
            {
                ShowPasswordText = "Hide Password";
                IsPasswordVisible = true;
                IsPasswordHidden = false;
            }
        }

        /// <summary>
        /// Prepares the screen in a fixed order: ignite settings, system settings and system
        /// messages are fetched before anything reads them, then colors, the version label and the
        /// saved username are applied, and the version check runs last.
        /// </summary>
        public async Task LoadLoginData()
        {
            var mainProperties = Xamarin.Forms.Application.Current.Properties;
            
            await _model.GetSystemSettingFromIgnite();
            await _model.GetSystemSettings();
            await _model.GetSystemMessages();

            // Runs after GetSystemMessages, so the message is built from the data just loaded.
            UpdateSystemMessage(_model, 78);
            // SetSystemColors reads _model.SystemSettings, so it has to run after
            // GetSystemSettings has completed.
            SetSystemColors();
            Version = "Version "+ Xamarin.Essentials.VersionTracking.CurrentVersion;
            if (mainProperties.ContainsKey("loginsaved"))
            {
                // The stored value is converted with Convert.ToBoolean, so both a stored bool and
                // the strings "True" and "False" are accepted.
                SaveLogin = System.Convert.ToBoolean(mainProperties["loginsaved"]);
            }
            if (SaveLogin)
            {
                if (mainProperties.ContainsKey("username"))
                {
                    UsernameText = mainProperties["username"].ToString();
                }
                if (mainProperties.ContainsKey("password"))
                {
                    // A stored password is never restored; even when the key exists the field is
                    // left empty.
                    PasswordText = "";
                }
            }
            // Logins stay blocked from here until CheckVersion clears IsBusy, which it does on the
            // maintenance return, at the normal end and in its catch.
            IsBusy = true;
            ActivityColor = Color.Red;
            await CheckVersion();
        }

        /// <summary>
        /// Runs a login in stages. It refreshes the settings, authenticates, checks password rules
        /// and then routes by account count: more than one opens the account picker, exactly one
        /// opens the home page, and none shows an alert. The finally block clears IsBusy on every
        /// exit, including the early returns.
        /// </summary>
        private async void LogUserIn()
        {
            // A login already running, or the version check, keeps a second tap out.
            if (IsBusy)
            {
                return;
            }
            try
            {
                try
                {
                    IsBusy = true;
                    ActivityColor = Color.Red;
                    // Both setting sets are fetched again at each attempt. If either one is null,
                    // the attempt stops before any credentials are sent.
                    await _model.GetSystemSettings();
                    await _model.GetSystemSettingFromIgnite();
                    if (_model.SystemSettings == null||_model.SystemSettingFromIgnite==null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Login Error", "We were unable to retrieve necessary login data. Please try again or check your internet connection.", "OK");
                        IsBusy = false;
                        return;
                    }
                    IsBusy = false;
                    // Setting 105 is read as a hex background color. When it is missing, white
                    // (#FFFFFF) is used.
                    String backgroundColor = _model.GetSystemSettingsValue(_model.SystemSettings, 105);
                    if (backgroundColor == null)
                    {
                        backgroundColor = "#FFFFFF";
                    }
                    SystemColors.BackgroundColor = Color.FromHex(backgroundColor);
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ActivityColor = Color.Red;
                    await EmailService.SendErrorLog(ex.ToString(), false);
                    await Application.Current.MainPage.DisplayAlert(_loginErrorText, _loginErrorMessageText, _okText);
                    Crashes.TrackError(ex);
                }
                // Hides the message left by an earlier failed attempt before the new one starts.
                IsBadLoginVisible = false;
                // The stages above leave IsBusy false on every path that gets here, so this sets
                // it again to cover the login request.
                if (IsBusy == false)
                {
                    IsBusy = true;
                }
                else
                {
                    return;
                }
                // A false result means the credentials were rejected, and the else branch shows
                // the bad-login message.
                if (await _model.TryLogin(_userNameText, _passwordText))
                {
                    ActivityColor = Color.LightGreen;
                    if (_model.SystemSettings == null || _model.SystemSettingFromIgnite == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Login Error", "We were unable to retrieve necessary login data. Please try again or check your internet connection.", "OK");
                        IsBusy = false;
                        return;
                    }
                    // The payment policy is stored on the model before any page is opened, so
                    // every branch below passes a model that already has it.
                    _model.PaymentPolicy=await _model.GetPaymentPolicy();

                    // Index 0 is read before the account count checks below. An empty list gives no
                    // names here and ends in the "No Accounts" alert.
                    List<String> personalInfo = new List<String>();
                    personalInfo.Add(_model.CustBillingQuickLookupList.FirstOrDefault()?.FirstName);
                    personalInfo.Add(_model.CustBillingQuickLookupList.FirstOrDefault()?.LastName);
                    personalInfo.Add(_userNameText);
                    bool currentPassWordIssue = false;
                    // The user's first name, last name and username go in with the password, so
                    // the check can test the password against them.
                    var response = Ignite.Common.PasswordRestricionsWeb.PasswordRestrictions.CheckPasswordRequirements(_passwordText, personalInfo);
                    // Password rules are enforced only when setting 173 is exactly "1". Any other
                    // value, or null, lets a weak password through unless the server flags a
                    // change.
                    if (_model.GetSystemSettingsValue(_model.SystemSettings, 173) == "1")
                    {
                        if (response.RequirementsScoreFail || response.ThreeConsecutiveFail || response.TwelveCharactersFail)
                        {
                            currentPassWordIssue = true;
                        }
                    }
                    
                    // A forced change opens ChangePasswordView, already loaded with the current
                    // password and the model. The saved-login, push and timeout steps of the other
                    // branches are skipped.
                    if (_model.LoginUserList[0].ChangePasswordAtNextLogin || currentPassWordIssue)
                    {                    
                        await Application.Current.MainPage.DisplayAlert("Change Password", "You must change your password prior to logging in.", "OK");          
                        var changePasswordView = new ChangePasswordView();
                        await changePasswordView.LoadData(_passwordText, _model);
                        await Application.Current.MainPage.Navigation.PushAsync(changePasswordView);
                    }
                    else if (_model.CustBillingQuickLookupList.Count > 1)
                    {
                        // More than one account: the picker page handles the final choice. The
                        // login row is recorded with the first account's FIDLoginUser before the
                        // user picks.
                        IsBusy = false;
                        ActivityColor = Color.Red;
                        await _model.InsertIntoLoginTable(_model.CustBillingQuickLookupList[0].FIDLoginUser);
                        // The page is pushed before the model is sent. MVVM Light delivers
                        // Send<LoginModel, MultipleAccountsViewModel> only to recipients of that
                        // type registered at send time, so the receiving view model has to exist
                        // first.
                        await Application.Current.MainPage.Navigation.PushAsync(new MultipleAccountsView());
                        Messenger.Default.Send<LoginModel, MultipleAccountsViewModel>(_model);
                        Messenger.Default.Send<bool, MultipleAccountsView>(true);
                        var mainProperties = Xamarin.Forms.Application.Current.Properties;
                        // With SaveLogin on, the username and the flag are added or overwritten,
                        // and the password key is always stored as an empty string.
                        if (_saveLogin)
                        {
                            if(!mainProperties.ContainsKey("username"))
                            {
                                mainProperties.Add("username", _userNameText);
                            }
                            else
                            {
                                mainProperties["username"] = _userNameText;
                            }
                            if (!mainProperties.ContainsKey("password"))
                            {
                                mainProperties.Add("password", "");
                            }
                            else
                            {
                                mainProperties["password"] = "";
                            }
                            if (!mainProperties.ContainsKey("loginsaved"))
                            {
                                mainProperties.Add("loginsaved", _saveLogin);
                            }
                            else
                            {
                                mainProperties["loginsaved"] = _saveLogin;
                            }
                        }
                        else
                        {
                            // With SaveLogin off, existing keys are blanked or set false, but
                            // missing keys are not added.
                            if (mainProperties.ContainsKey("username"))
                            {
                                mainProperties["username"] = "";
                            }
                            if (mainProperties.ContainsKey("password"))
                            {
                                mainProperties["password"] = "";
                            }
                            if (mainProperties.ContainsKey("loginsaved"))
                            {
                                mainProperties["loginsaved"] = _saveLogin;
                            }
                        }
                        // Push registration happens at most once per install. The "PushRegistered"
                        // key is added only after a registration that did not fault, so a failed
                        // attempt is retried at the next login.
                        if (_model.CheckForPush())
                        {
                            PushSingleton.pushNotifications.NotificationRegistrationService = ServiceContainer.Resolve<INotificationRegistrationService>();
                            if (!mainProperties.ContainsKey("PushRegistered"))
                            {
                                var notificationService = PushSingleton.pushNotifications.NotificationRegistrationService;
                                var token = await DatabaseService.GetToken();
                                // The device is registered under the first account's FIDLoginUser.
                                // The tags are that id as text and the upper-cased username, for
                                // example "1234" and "JSMITH".
                                await notificationService.RegisterDeviceAsync(token, _model.CustBillingQuickLookupList[0].FIDLoginUser, new[]
                                    {_model.CustBillingQuickLookupList[0].FIDLoginUser.ToString(), _userNameText.ToUpper()})
                                    .ContinueWith((task) => {
                                        // The continuation runs on the captured UI context, so the
                                        // alert and the change to Properties happen there. A
                                        // failure is reported but does not stop the login.
                                        if (task.IsFaulted)
                                        {
                                            Application.Current.MainPage.DisplayAlert("Error", "There was an error registering you for notifications. You can try to register again byrestarting the app, or going in to settings and enabling notifications.", "OK");
                                        }
                                        else
                                        {
                                            mainProperties.Add("PushRegistered", true);
                                        }
                                    }, TaskScheduler.FromCurrentSynchronizationContext());
                            }
                        }
                        // The registration and its continuation are awaited above, so a new
                        // "PushRegistered" entry is included in this save.
                        await Application.Current.SavePropertiesAsync();
                        // TimeoutService gets the model and has its loop flags reset before the
                        // inactivity handler starts.
                        TimeoutService.lm = _model;
                        TimeoutService.runLoop = true;
                        TimeoutService.messageSent = false;
                        InactivityHandler.Start();
                        await TimeoutService.CheckInactivity();
                    }
                    else if (_model.CustBillingQuickLookupList.Count == 1)
                    {
                        ActivityColor = Color.Red;
                        // The only account is selected directly, so the same index that the picker
                        // would set is fixed at 0 here.
                        _model.Index = 0;
                        var mainProperties = Xamarin.Forms.Application.Current.Properties;
                        if (_saveLogin)
                        {
                            if (!mainProperties.ContainsKey("username"))
                            {
                                mainProperties.Add("username", _userNameText);
                            }
                            else
                            {
                                mainProperties["username"] = _userNameText;
                            }
                            if (!mainProperties.ContainsKey("password"))
                            {
                                mainProperties.Add("password", "");
                            }
                            else
                            {
                                mainProperties["password"] = "";
                            }
                            if (!mainProperties.ContainsKey("loginsaved"))
                            {
                                mainProperties.Add("loginsaved", _saveLogin);
                            }
                            else
                            {
                                mainProperties["loginsaved"] = _saveLogin;
                            }
                        }
                        else
                        {
                            if (mainProperties.ContainsKey("username"))
                            {
                                mainProperties["username"] = "";
                            }
                            if (mainProperties.ContainsKey("password"))
                            {
                                mainProperties["password"] = "";
                            }
                            if (mainProperties.ContainsKey("loginsaved"))
                            {
                                mainProperties["loginsaved"] = _saveLogin;
                            }
                        }
                        if (_model.CheckForPush())
                        {
                            PushSingleton.pushNotifications.NotificationRegistrationService = ServiceContainer.Resolve<INotificationRegistrationService>();
                            if (!mainProperties.ContainsKey("PushRegistered"))
                            {
                                var notificationService = PushSingleton.pushNotifications.NotificationRegistrationService;
                                var token = await DatabaseService.GetToken();
                                await notificationService.RegisterDeviceAsync(token, _model.CustBillingQuickLookupList[0].FIDLoginUser, new[]
                                    {_model.CustBillingQuickLookupList[0].FIDLoginUser.ToString(), _userNameText.ToUpper()})
                                    .ContinueWith((task) => {
                                        if (task.IsFaulted)
                                        {
                                            Application.Current.MainPage.DisplayAlert("Error", "There was an error registering you for notifications. You can try to register again byrestarting the app, or going in to settings and enabling notifications.", "OK");
                                        }
                                        else
                                        {
                                            mainProperties.Add("PushRegistered", true);
                                        }
                                    }, TaskScheduler.FromCurrentSynchronizationContext());
                            }
                        }
                        await Application.Current.SavePropertiesAsync();
                        // The login row is recorded before the home page loads, and the home
                        // page's data is loaded before it replaces MainPage.
                        await _model.InsertIntoLoginTable(_model.CustBillingQuickLookupList[0].FIDLoginUser);
                        HomeView home = new HomeView(_model);
                        await home.LoadData();
                        // Replacing MainPage, rather than pushing a page, removes the login page
                        // from the navigation stack.
                        Application.Current.MainPage = new CustomRenderer.TransitionNavigationPage(home);
                        
                        IsBusy = false;
                        TimeoutService.lm = _model;
                        TimeoutService.runLoop = true;
                        TimeoutService.messageSent = false;
                        InactivityHandler.Start();
                        await TimeoutService.CheckInactivity();
                    }
                    else
                    {
                        // Zero accounts: TryLogin succeeded, but the user is only told there is
                        // nothing to show.
                        IsBusy = false;
                        ActivityColor = Color.Red;
                        await Application.Current.MainPage.DisplayAlert(_noAccountsText, _noAccountsMessageText, _okText);
                    }
                }
                else
                {
                    IsBusy = false;
                    IsBadLoginVisible = true;
                }
            }
            catch (Exception ex)
            {
                // Any failure after the settings stage ends here. The error is mailed and tracked,
                // and the user sees the generic login error.
                IsBusy = false;
                ActivityColor = Color.Red;
                await EmailService.SendErrorLog(ex.ToString(), false);
                await Application.Current.MainPage.DisplayAlert(_loginErrorText, _loginErrorMessageText, _okText);
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Refreshes system settings and the background color before opening the sign-up page. A
        /// failure is reported, but navigation still goes ahead.
        /// </summary>
        private async void SignUpInstead()
        {
            try
            {
                IsBusy = true;
                ActivityColor = Color.Red;
                await _model.GetSystemSettings();
                IsBusy = false;
                SystemColors.BackgroundColor = Color.FromHex(_model.GetSystemSettingsValue(_model.SystemSettings, 105));
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ActivityColor = Color.Red;
                await EmailService.SendErrorLog(ex.ToString(), false);
                await Application.Current.MainPage.DisplayAlert(_loginErrorText, _loginErrorMessageText, _okText);
                Crashes.TrackError(ex);
            }
            await Application.Current.MainPage.Navigation.PushAsync(new SignupView());
            // The model is sent after the push, so SignupViewModel recipients receive it only if
            // they are registered by then.
            Messenger.Default.Send<LoginModel, SignupViewModel>(_model);
        }

        /// <summary>
        /// Works like SignUpInstead, but opens the forgot-password page and sends no model.
        /// </summary>
        private async void ForgotPassword()
        {
            try
            {
                IsBusy = true;
                ActivityColor = Color.Red;
                await _model.GetSystemSettings();
                IsBusy = false;
                SystemColors.BackgroundColor = Color.FromHex(_model.GetSystemSettingsValue(_model.SystemSettings, 105));
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ActivityColor = Color.Red;
                await EmailService.SendErrorLog(ex.ToString(), false);
                await Application.Current.MainPage.DisplayAlert(_loginErrorText, _loginErrorMessageText, _okText);
                Crashes.TrackError(ex);
            }
            await Application.Current.MainPage.Navigation.PushAsync(new ForgotpasswordView());
        }

        /// <summary>
        /// Gates login on the server's version record. If AllowLogin is false, the maintenance
        /// alert is shown and ValidVersion becomes false. Otherwise the installed build is compared
        /// with the required build for this platform.
        /// </summary>
        private async Task CheckVersion()
        {
            try
            {
                await _model.GetPhoneAppVersionInfo(1);
                if (!_model.PhoneAppVersionInfo.AllowLogin)
                {
                    await Application.Current.MainPage.DisplayAlert(_undergoingMaintenanceText, _undergoingMaintenanceMessageText, _okText);
                    ValidVersion = false;
                    IsBusy = false;
                    return;
                }
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // Builds are compared as numbers with a decimal point whatever the culture. For
                    // example, build "12" against a required "11.5" passes, while "11" fails. A
                    // build that is not numeric throws and lands in the catch.
                    if (Double.Parse(VersionTracking.CurrentBuild, CultureInfo.InvariantCulture) < Double.Parse(_model.PhoneAppVersionInfo.RequirediOSVersion, CultureInfo.InvariantCulture))
                    {
                        ValidVersion = false;
                        await Application.Current.MainPage.DisplayAlert(_requiredUpdateText, "There is a required update in order to log in to this application. Please update to the latest version.", _okText);
                    }
                    else
                    {
                        ValidVersion = true;
                    }
                }
                else
                {
                    // Android and any other platform use the same numeric comparison as iOS,
                    // against RequiredAndroidVersion.
                    if (Double.Parse(VersionTracking.CurrentBuild, CultureInfo.InvariantCulture) < Double.Parse(_model.PhoneAppVersionInfo.RequiredAndroidVersion, CultureInfo.InvariantCulture))
                    {
                        ValidVersion = false;
                        await Application.Current.MainPage.DisplayAlert(_requiredUpdateText, "There is a required update in order to log in to this application. Please update to the latest version.", _okText);
                    }
                    else
                    {
                        ValidVersion = true;
                    }
                }
                Version = "Version " + Xamarin.Essentials.VersionTracking.CurrentVersion;
                IsBusy = false;

            }
            catch (Exception ex)
            {
                // A fetch or parse failure shows the timeout alert and leaves ValidVersion with
                // the value it already had.
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert("Timeout", "You connection has timed out or you have no internet connection. Please check the stability of your connection and try again.", "Ok");
                await EmailService.SendErrorLog(ex.ToString(), false);
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Copies settings 165 to 171 into seven SystemColors entries. A null setting is skipped,
        /// and a value that throws when converted from hex is ignored, so that color keeps its
        /// current value.
        /// </summary>
        public void SetSystemColors()
        {
            string accountInfo = _model.GetSystemSettingsValue(_model.SystemSettings, 165);
            string deliveryStatus = _model.GetSystemSettingsValue(_model.SystemSettings, 166);
            string fuel = _model.GetSystemSettingsValue(_model.SystemSettings, 167);
            string serviceStatus = _model.GetSystemSettingsValue(_model.SystemSettings, 168);
            string makePay = _model.GetSystemSettingsValue(_model.SystemSettings, 169);
            string myProfile = _model.GetSystemSettingsValue(_model.SystemSettings, 170);
            string menuText = _model.GetSystemSettingsValue(_model.SystemSettings, 171);
            if (accountInfo != null)
            {
                try
                {
                    SystemColors.AccountInfoColor = Color.FromHex(accountInfo);
                }
                catch
                {

                }
            }
            if(deliveryStatus!=null)
            {
                try
                {
                    SystemColors.DeliveryStatusColor = Color.FromHex(deliveryStatus);
                }
                catch
                {

                }
            }
            if(fuel!=null)
            {
                try
                {
                    SystemColors.OrderFuelColor = Color.FromHex(fuel);
                }
                catch
                {

                }
            }
            if(serviceStatus!=null)
            {
                try
                {
                    SystemColors.ServiceStatusColor = Color.FromHex(serviceStatus);
                }
                catch
                {

                }
            }
            if(makePay!=null)
            {
                try
                {
                    SystemColors.MakePaymentColor = Color.FromHex(makePay);
                }
                catch
                {

                }
            }
            if(myProfile!=null)
            {
                try
                {
                    SystemColors.MyProfileColor = Color.FromHex(myProfile);
                }
                catch
                { 

                }
            }
            if (menuText != null)
            {
                try
                {
                    SystemColors.MenuTextColor = Color.FromHex(menuText);
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Sends the "PopAll" message to LoginView and HomeView recipients, then shows the
        /// inactivity logout alert without awaiting it.
        /// </summary>
        public void PopAll()
        {
            Messenger.Default.Send<string, LoginView>("PopAll");
            Messenger.Default.Send<string, HomeView>("PopAll");
            Application.Current.MainPage.DisplayAlert(_logoutText, _logoutInactivityText, _okText);
        }

        /// <summary>
        /// The count is joined between the two texts. For example, i = 30 gives "You will be logged
        /// out in 30 seconds for security purposes."
        /// </summary>
        public void SendWarning(int i)
        {
            Application.Current.MainPage.DisplayAlert(_logoutText, _logoutMessageText1 + i + _logoutMessageText2, _okText);
        }
        #endregion
    }
}
