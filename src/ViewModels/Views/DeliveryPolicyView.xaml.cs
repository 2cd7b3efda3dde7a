/*
 * Displays policy text that arrives as string messages on the MvvmLight default messenger and
 * writes it into the label; scrolling and the back button reset the inactivity timer, and the
 * toolbar item logs out.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.ViewModels.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPolicyView : ContentPage
    {
        public DeliveryPolicyView()
        {
            InitializeComponent();
            // Every untokened string sent through the default messenger replaces the label text,
            // so the latest message wins.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>
            (this, (action) => ReceiveMessage(action));
        }


        public void ReceiveMessage(string action)
        {
            PolicyLabel.Text = action;
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Resetting before popping counts the tap as user activity.
            Services.InactivityHandler.Reset();
            Navigation.PopAsync();
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            Services.InactivityHandler.Reset();
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            phoneApp.Views.LoginView.Logout();
        }
    }
}
