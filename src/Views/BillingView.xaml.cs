/*
 * Code-behind for a billing page that sends page-change requests to its view model through the
 * MvvmLight messenger. While the page is visible, it listens on MessagingCenter for replies that
 * replace it with the account or service page. Subscriptions are added in OnAppearing and removed
 * in OnDisappearing, so replies only act while the page is shown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalaSoft.MvvmLight.Views;
using Xamarin.Essentials;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.ViewModels;
using phoneApp.CustomRenderer;
using Prism.Navigation;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillingView : ContentPage
    {
        public BillingView()
        {
            InitializeComponent();
        }

        public void LoadAccountInfoPage()
        {
            // Delivered only to recipients of type BillingViewModel; the string names the
            // requested page.
            Messenger.Default.Send<string, BillingViewModel>("AccountInfoView");
        }

        public void LoadServicePage()
        {
            Messenger.Default.Send<string, BillingViewModel>("ServiceStatusView");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The sender must be a BaseViewModel and the argument picks the transition; if the
            // parent is not a TransitionNavigationPage, the message is ignored and the
            // subscription stays.
            MessagingCenter.Subscribe<BaseViewModel, TransitionType>(this, "AccountInfoView", (sender, arg) =>
            {
                var transitionNavigationPage = Parent as TransitionNavigationPage;
                if (transitionNavigationPage != null)
                {
                    transitionNavigationPage.TransitionType = arg;
                    // The push is not awaited; removing this page afterwards keeps billing off the
                    // back stack.
                    Navigation.PushAsync(new AccountInfoView());
                    MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "AccountInfoView");
                    Navigation.RemovePage(this);
                    // Restores Flip as the default once this push has started with the transition
                    // the message carried.
                    transitionNavigationPage.TransitionType = TransitionType.Flip;
                }
            });
            MessagingCenter.Subscribe<BaseViewModel, TransitionType>(this, "ServiceStatusView", (sender, arg) =>
            {
                var transitionNavigationPage = Parent as TransitionNavigationPage;
                if (transitionNavigationPage != null)
                {
                    transitionNavigationPage.TransitionType = arg;
                    Navigation.PushAsync(new ServiceStatusView());
                    MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "ServiceStatusView");
                    Navigation.RemovePage(this);
                    transitionNavigationPage.TransitionType = TransitionType.Flip;
                }
            });
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "ServiceStatusView");
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "AccountInfoView");
        }
        void ContentPage_SizeChanged(object sender, EventArgs e)
        {
        }

        void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            LoginView.Logout();
        }
    }
}
