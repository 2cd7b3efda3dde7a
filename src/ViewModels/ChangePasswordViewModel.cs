/*
 * Validates and saves a new password for the signed-in user. LoadData must run first: it stores
 * the login model and the old password on the model and reads setting 173 to decide whether the
 * strength rules apply. SavePassword then checks in order that the new password differs from the
 * old one, that it matches the confirmation, and, if the rules are on, that it passes
 * PasswordRestrictions. It then saves the password, updates the change-password field and returns
 * to the root page. Each failed check shows an alert and returns early, and the finally block
 * clears the busy flag on every path.
 */
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using phoneApp.Services;
using Microsoft.AppCenter.Crashes;
using phoneApp.Models;
using Ignite.Common.PasswordRestricionsWeb;
using Ignite.Common.Models.PasswordRestrictionsWeb;
using phoneApp.Views;
using GalaSoft.MvvmLight.Messaging;

namespace phoneApp.ViewModels
{
    public class ChangePasswordViewModel : BaseViewModel
	{
		/// <summary>
		/// Holds the login model and old password set by LoadData; SavePassword reads both.
		/// </summary>
		phoneApp.Models.ChangePasswordModel model;

		public DelegateCommand SavePasswordCommand => new DelegateCommand(SavePassword);

        #region Private Members

        private string _newPasswordText;
        private string _confirmPasswordText;
        /// <summary>
        /// Both visibility flags start true, and the toggle methods only invert them.
        /// </summary>
        private bool _isNewVisible = true;
        private bool _isConfirmVisible = true;

        #endregion

        #region Public Properties

        #region View Behavior Properties

        public bool IsNewVisible
        {
            get => _isNewVisible;
            set
            {
                _isNewVisible = value;
                InvokePropertyChanged("IsNewVisible");
            }
        }

        public bool IsConfirmVisible
        {
            get => _isConfirmVisible;
            set
            {
                _isConfirmVisible = value;
                InvokePropertyChanged("IsConfirmVisible");
            }
        }

        #endregion

        public string NewPasswordText
        {
            get => _newPasswordText;
            set
            {
                _newPasswordText = value;
                InvokePropertyChanged("NewPasswordText");
            }
        }

        public string ConfirmPasswordText
        {
            get => _confirmPasswordText;
            set
            {
                _confirmPasswordText = value;
                InvokePropertyChanged("ConfirmPasswordText");
            }
        }


        #endregion



        public ChangePasswordViewModel()
        {
            model = new ChangePasswordModel();
        }

        public void ToggleShowNew()
        {
            IsNewVisible = !IsNewVisible;
        }

        public void ToggleShowConfirm()
        {
            IsConfirmVisible = !IsConfirmVisible;
        }

        /// <summary>
        /// async void, so callers cannot await it; errors are handled inside through the catch
        /// block.
        /// </summary>
        public async void SavePassword()
        {
            try
            {
                IsBusy = true;
                // Plain string equality, so a change in letter case alone counts as a different
                // password.
                if (NewPasswordText == model.OldPassword)
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert("Matching Passwords", "You can not use the same password that you previously used.", "OK");
                    return;
                }
                if (NewPasswordText != ConfirmPasswordText)
                {
                    IsBusy = false;
                    await Application.Current.MainPage.DisplayAlert("Different Passwords", "The passwords do not match.", "OK");
                    return;
                }
                if (NewPasswordRequirementsVisible)
                {
                    bool fail = false;
                    // The names checked against come from the first list entry, not the one at
                    // Index, plus the user name.
                    PasswordRestrictionFlags pr = PasswordRestrictions.CheckPasswordRequirements(NewPasswordText, new List<String>() { model.loginModel.CustBillingQuickLookupList[0].FirstName, model.loginModel.CustBillingQuickLookupList[0].LastName, model.loginModel.UserName });
                    String response = "Your password did not meet the following criteria:\n";
                    // The three rule flags are checked independently, so one alert can list
                    // several failures; for example, if both the length and the score rule fail,
                    // response holds both lines.
                    if (pr.TwelveCharactersFail)
                    {
                        response += "Password was not 12 characters long.\n";
                        fail = true;
                    }
                    if (pr.ThreeConsecutiveFail)
                    {
                        response += "Password contained three consecutive characters with either first name, last name, or user name.\n";
                        fail = true;
                    }
                    if (pr.RequirementsScoreFail)
                    {
                        response += "Password did not meet three of the following requirements:\nAt least one uppercase.\nAt least one lower case.\nAt least one digit from 0-9.\nAt least one special character.";
                        fail = true;
                    }
                    if (fail)
                    {
                        await Application.Current.MainPage.DisplayAlert("Password Error", response, "OK");
                        // This return still passes through finally, which clears IsBusy; the page
                        // stays so the password can be corrected. The same happens after the two
                        // earlier returns.
                        return;
                    }
                }
                // The save and the field update are awaited in order; if either throws, control
                // goes to the catch block and neither the success alert nor the navigation
                // happens.
                await model.SavePassword(NewPasswordText, model.loginModel.UserName);
                await model.UpdateChangePasswordField(model.loginModel.UserName);
                await Application.Current.MainPage.DisplayAlert("Success", "Password changed.", "OK");
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            catch (Exception e)
            {
                // The alert is awaited before the error log is sent, so the log call runs only
                // after the user closes the dialog.
                await Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                await EmailService.SendErrorLog(e.ToString(), false);
                Dictionary<string, string> propcust = new Dictionary<string, string>
                {
                    {"CustomerNumber", model.loginModel.CustBillingQuickLookupList[model.loginModel.Index].CustNum }
                };
                Crashes.TrackError(e, propcust);
            }
            finally
            {
                // Runs on every path, including early returns and errors, so the busy indicator is
                // always cleared.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Contains no await, so the returned task is already complete when it returns; it must
        /// still run before SavePassword.
        /// </summary>
        public async Task LoadData(string password, LoginModel loginModel)
        {
            model.loginModel = loginModel;
            model.OldPassword = password;
            // Only the exact value "1" turns the strength rules on; any other value turns them
            // off.
            if (model.loginModel.GetSystemSettingsValue(model.loginModel.SystemSettings, 173) == "1")
            {
                NewPasswordRequirementsVisible = true;
            }
            else
            {
                NewPasswordRequirementsVisible = false;
            }

        }
    }
}
