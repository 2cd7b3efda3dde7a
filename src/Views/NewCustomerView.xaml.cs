/*
 * Code-behind for a page whose toolbar item click logs the user out through LoginView's static
 * Logout method.
 */
using System;
using Xamarin.Forms;

namespace phoneApp.Views
{
    public partial class NewCustomerView : ContentPage
    {
        public NewCustomerView()
        {
            InitializeComponent();
        }

        void ToolbarItem_Clicked(System.Object sender, System.EventArgs e)
        {
            phoneApp.Views.LoginView.Logout();
        }
    }
}
