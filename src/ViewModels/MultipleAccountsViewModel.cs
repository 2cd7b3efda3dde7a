/*
 * Backs the account picker shown when one login owns several billing accounts. The LoginModel
 * arrives through the Messenger and becomes a list of rows. A selection arrives as a string
 * holding an account number and sets the model's Index. The choose command then opens the home
 * page for that model, replacing the navigation root.
 */
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.StaticProperties;
using phoneApp.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using Prism.Commands;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;

using Prism.Mvvm;

namespace phoneApp.ViewModels
{
    public class MultipleAccountsViewModel : BaseViewModel
    {
        #region Declarations
        /// <summary>
        /// Set to true at the end of the constructor, after both Messenger registrations. Until
        /// then, CustAccountIndex changes raise no notification.
        /// </summary>
        private bool dataIsLoaded = false;
        private List<ListviewItemTemplate> _listItems = new List<ListviewItemTemplate>();
        /// <summary>
        /// -1 means nothing is chosen, which keeps SubmitIsEnabled false.
        /// </summary>
        private int _custAccountIndex = -1;
        public LoginModel _loginModel;
        private bool _submitIsEnabled = false;
        private double _heightRequest;
        public int custAccount { get; set; } = -1;
        #endregion

        #region Properties
        /// <summary>
        /// This event is raised only through OnPropertyChanged. The property setters in this class
        /// notify through InvokePropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        public double HeightRequest
        {
            get { return _heightRequest; }
            set
            {
                _heightRequest = value;
                InvokePropertyChanged("HeightRequest");
            }
        }

        public List<ListviewItemTemplate> ListItems
        {
            get { return _listItems; }
            set
            {
                _listItems = value;
                InvokePropertyChanged("ListItems");
            }
        }

        public DelegateCommand ChooseAccountCommand
        {
            get
            {
                return new DelegateCommand(ChooseAccount);
            }
        }

        public bool SubmitIsEnabled
        {
            get { return _submitIsEnabled; }
            set
            {
                _submitIsEnabled = value;
                InvokePropertyChanged("SubmitIsEnabled");
            }
        }


        /// <summary>
        /// Any index of 0 or more enables submit, and a negative index disables it.
        /// </summary>
        public int CustAccountIndex
        {
            get
            {
                return _custAccountIndex;
            }
            set
            {
                _custAccountIndex = value;
                if (value >= 0)
                {
                    SubmitIsEnabled = true;
                }
                else
                {
                    SubmitIsEnabled = false;
                }
                if (dataIsLoaded == true)
                {
                    InvokePropertyChanged("CustAccountIndex");
                }
            }
        }
        #endregion

        #region Constructor
        public MultipleAccountsViewModel()
        {
            try
            {
                // Each registration is keyed on the message type only, so every LoginModel and
                // every string sent to this recipient reaches the matching ReceiveMessage
                // overload.
                Messenger.Default.Register<LoginModel>(this, action => ReceiveMessage(action));
                Messenger.Default.Register<String>(this, action => ReceiveMessage(action));
                dataIsLoaded = true;
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(ex, dictionary);
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Builds and loads the home page for the model, makes it the root navigation page, and
        /// then sends the model to HomeViewModel recipients.
        /// </summary>
        private async void ChooseAccount()
        {
            try
            {
                HomeView home = new HomeView(_loginModel);
                await home.LoadData();
                Application.Current.MainPage = new CustomRenderer.TransitionNavigationPage(home);
                Messenger.Default.Send<LoginModel, HomeViewModel>(_loginModel);
            }
            catch (Exception ex)
            {
                EmailService.SendErrorLog(ex.ToString(), false);
                Application.Current.MainPage.DisplayAlert("Error!", "Something went wrong, if this problem persists please contact support.", "OK");
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                dictionary.Add("CustomerNumber", _loginModel.CustBillingQuickLookupList[_loginModel.Index].CustNum);
                Crashes.TrackError(ex, dictionary);
            }
        }

        /// <summary>
        /// Makes one row per account. The name is "Account #" followed by the account number, and
        /// the description holds the holder's name and street address.
        /// </summary>
        private void ReceiveMessage(LoginModel action)
        {
            _loginModel = action;
            List<ListviewItemTemplate> templates = new List<ListviewItemTemplate>();
            foreach (var item in _loginModel.CustBillingQuickLookupList)
            {
                templates.Add(new ListviewItemTemplate
                {
                    Name = "Account #" + item.CustNum,
                    Description = item.FirstName + " " + item.LastName + " - " + item.StreetNumber + " " + item.Street + ", " + item.City + ", " + item.State,
                    ForegroundColor = Color.Black,
                    BackgroundColor = Color.Transparent

                });
            }
            ListItems = templates;
            // Each row is given 50 units of height. For example, 3 accounts give a list height of
            // 150.
            HeightRequest = templates.Count * 50;
            IsBusy = false;
        }

        /// <summary>
        /// Finds the row whose account number equals the string sent, and copies that row's
        /// position to the model's Index and to CustAccountIndex. If no row matches, nothing
        /// changes.
        /// </summary>
        private void ReceiveMessage(string action)
        {
            int index = 0;
            for (int i = 0; i < ListItems.Count; i++)
            {
                // Substring(9) removes the 9-character "Account #" prefix, so "Account #1042" is
                // compared as "1042".
                if (action == ListItems[i].Name.Substring(9))
                {
                    index = i;
                    _loginModel.Index = index;
                    CustAccountIndex = index;
                    break;
                }
            }
        }
        #endregion
    }
}
