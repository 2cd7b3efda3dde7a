/*
 * Shows account details and, only while on screen, registers the billing and delivery page names
 * for swipe navigation; scrolling and button taps reset the inactivity timer, and the toolbar item
 * logs out.
 */
using System;
using phoneApp.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Services;
using phoneApp.ViewModels;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountInfoView : ContentPage
    {
        public AccountInfoView()
        {
            InitializeComponent();
        }

        //navigate to delivery
        public void LoadDeliveryPage()
        {
            // The page name is sent only to registered AccountInfoViewModel recipients, which
            // handle the navigation.
            Messenger.Default.Send<string, AccountInfoViewModel>("DeliveryStatusView");
        }

        //navigate to billing
        public void LoadBillingPage()
        {
            Messenger.Default.Send<string, AccountInfoViewModel>("BillingView");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The lambda defers building the target page until the swipe asks for it.
            TransitionNavigationPage.SubscribeSwipe(this, "BillingView", () => new BillingView());
            TransitionNavigationPage.SubscribeSwipe(this, "DeliveryStatusView", () => new DeliveryStatusView());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Uses the same names given to SubscribeSwipe, so this page stops reacting once hidden
            // and subscribes again on the next OnAppearing.
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "BillingView");
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "DeliveryStatusView");
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }
    }
}
