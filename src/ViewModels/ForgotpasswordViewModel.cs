/*
 * Sends a password recovery link to the address in EmailText and tells the user how it went.
 * Success shows an alert and then returns to the root page; a failed send or an exception shows an
 * error alert.
 */
#region

using System;
using Xamarin.Forms;
using phoneApp.Models;
using phoneApp.Services;
using Prism.Commands;

#endregion

namespace phoneApp.ViewModels
{
    public class ForgotpasswordViewModel : BaseViewModel
    {
        #region Private Fields

        private ForgotPasswordModel _model;

        private string _emailText = "";        

        #endregion Private Fields

        #region Public Constructors

        public ForgotpasswordViewModel()
        {
            _model = new ForgotPasswordModel();

            IsBusy = false;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Each read creates a new command bound to SendLink.
        /// </summary>
        public DelegateCommand SendLinkCommand
        {
            get { return new DelegateCommand(SendLink); }
        }
        
        public string EmailText
        {
            get { return _emailText; }
            set { _emailText = value; InvokePropertyChanged("EmailText"); }
        }        

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Starts SendLinkAsync without waiting; that method handles its own errors.
        /// </summary>
        public void SendLink()
        {
            SendLinkAsync();
        }

        /// <summary>
        /// async void, so every exception must be caught here. The busy flag and red color are set
        /// before the model call.
        /// </summary>
        public async void SendLinkAsync()
        {
            try
            {
                IsBusy = true;
                ActivityColor = Color.Red;
                // Both steps are awaited in order, so the return to the root page happens only
                // after the success alert is dismissed.
                if (await _model.SendLink(_emailText) == true)
                {
                    await Application.Current.MainPage.DisplayAlert("Email Sent!", "Email was successfully sent!", "OK");
                    await Application.Current.MainPage.Navigation.PopToRootAsync();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Error!", "Error while sending password recovery email. If this problem persists please contact support.", "OK");
                }
                IsBusy = false;
                ActivityColor = Color.LightGreen;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                ActivityColor = Color.Red;

                // Ampersands in the exception text are replaced with '|' before the error log is
                // sent. ActivityColor stays red after a failure.
                await EmailService.SendErrorLog(ex.ToString().Replace('&', '|'));
                await Application.Current.MainPage.DisplayAlert("Error!", "Error while sending password recovery email. If this problem persists please contact support.", "OK");

                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        #endregion Public Methods
    }
}
