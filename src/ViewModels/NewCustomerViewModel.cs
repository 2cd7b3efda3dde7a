/*
 * Backs the new-customer entry page. Its single command opens CreateNewCustomerView on the current
 * navigation stack.
 */
using phoneApp.Models;
using phoneApp.StaticProperties;
using phoneApp.Views;
using System;
using System.ComponentModel;
using Prism.Commands;
using Xamarin.Forms;

using Prism.Mvvm;

namespace phoneApp.ViewModels
{
    public class NewCustomerViewModel : BaseViewModel
    {
        #region Declarations
        public int fuelType { get; set; } = -1;
        #endregion

        #region Constructors
        public NewCustomerViewModel()
        {
        }
        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Delegate Commands
        public DelegateCommand NewCustomerSignUpCommand
        {
            get
            {
                return new DelegateCommand(NewCustomerSignUp);
            }
        }
        #endregion

        #region Functions
        private void NewCustomerSignUp()
        {
            // PushAsync is not awaited, so the command returns before the page transition
            // completes.
            Application.Current.MainPage.Navigation.PushAsync(new CreateNewCustomerView());
        }
        #endregion
    }
}
