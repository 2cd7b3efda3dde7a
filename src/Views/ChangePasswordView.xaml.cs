/*
 * Code-behind for a password-change page that reads its ChangePasswordViewModel from
 * BindingContext and forwards visibility toggles and data loading to it; one button counts as user
 * activity and a toolbar item logs out.
 */
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordView : ContentPage
    {
        public ChangePasswordView()
        {
            // Runs before the IsBusy reset, since the view model is only read from BindingContext;
            // the as-cast yields null for any other context type.
            InitializeComponent();
            (base.BindingContext as ChangePasswordViewModel).IsBusy = false;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Treats the click as activity for the inactivity tracker.
            InactivityHandler.Reset();
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            (base.BindingContext as ChangePasswordViewModel).ToggleShowNew();
        }

        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            (base.BindingContext as ChangePasswordViewModel).ToggleShowConfirm();
        }

        /// <summary>
        /// Callers can await this until the view model finishes loading.
        /// </summary>
        public async Task LoadData(string password, LoginModel loginModel)
        {
            await (base.BindingContext as ChangePasswordViewModel).LoadData(password, loginModel);
        }
    }
}
