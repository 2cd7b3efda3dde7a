/*
 * Page code-behind where the button click calls Services.InactivityHandler.Reset and the toolbar
 * item calls LoginView.Logout.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewCustomerView : ContentPage
    {
        public CreateNewCustomerView()
        {
            // Loads the controls declared in the page's XAML and wires these click handlers.
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // This click does nothing else.
            Services.InactivityHandler.Reset();
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }
    }
}
