/*
 * Shows policy text that arrives as a string on the MVVM Light default messenger, and calls
 * InactivityHandler.Reset whenever the user scrolls or taps the button.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Services;
using phoneApp.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.ViewModels.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserPolicyView : ContentPage
    {
        public NewUserPolicyView()
        {
            InitializeComponent();
            // Any string sent on the default messenger replaces the label text, whatever its
            // sender.
            Messenger.Default.Register<string>(this, (action) =>
            {
                ReceiveMessage(action);
            });
        }

        public void ReceiveMessage(string action)
        {
            PolicyLabel.Text = action;
        }

        void Button_Clicked(object sender, System.EventArgs e)
        {
            InactivityHandler.Reset();
            // The pop is not awaited, so the handler returns before navigation finishes.
            Navigation.PopAsync();
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }
    }
}
