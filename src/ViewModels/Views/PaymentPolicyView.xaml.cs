/*
 * Shows a given policy text in a label that later calls can replace, restarts the inactivity timer
 * when the user taps the button or scrolls, and logs out from the toolbar.
 */
using phoneApp.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.ViewModels.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPolicyView : ContentPage
    {
        public PaymentPolicyView(string label)
        {
            InitializeComponent();
            PolicyLabel.Text = label;
        }

        /// <summary>
        /// Overwrites the text set by the constructor, so the latest call decides what is shown.
        /// </summary>
        public void ReceiveMessage(string action)
        {
            PolicyLabel.Text = action;
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            // PopAsync is not awaited, so the handler returns before the page is removed.
            Navigation.PopAsync();
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            phoneApp.Views.LoginView.Logout();
        }
    }
}
