/*
 * Code-behind for a delivery status page that passes user actions to DeliveryStatusViewModel
 * through MvvmLight's Messenger and works out scroll offsets for its sections. The constructor
 * registers for string messages that start ScrollAsync. OnAppearing sets up swipe navigation to
 * three pages, and OnDisappearing unsubscribes the same three keys from MessagingCenter. Taps,
 * clicks and scrolls reset InactivityHandler. Once the page is detached, it tells the view model
 * to unregister, drops its own registration and flags the view model as unloaded.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.ViewModels;
using phoneApp.ViewModels.Views;
using phoneApp.Services;
using phoneApp.CustomRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusView : ContentPage
    { 
        public DeliveryStatusView()
        {
            InitializeComponent();
            // On iOS the picker commits its value only when the user finishes, so
            // SelectedIndexChanged fires once instead of on every wheel movement.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker.SetUpdateMode(pickDeliveryStatus.On<iOS>(), UpdateMode.WhenFinished);
            // Width is -1 until the first layout, so the request follows the page's size.
            SizeChanged += (s, e) => pickDeliveryStatus.WidthRequest = this.Width * 0.75;
            // Any string message delivered to this page starts ScrollAsync with it as the action.
            Messenger.Default.Register<string>(this, async (action) => await ScrollAsync(action));
        }

        public void LoadAccountInfoPage()
        {
            Messenger.Default.Send<string, DeliveryStatusViewModel>("AccountInfoView");
        }

        public void LoadPaymentPage()
        {
            Messenger.Default.Send<string, DeliveryStatusViewModel>("PaymentView");
        }

        public void LoadServicePage()
        {
            Messenger.Default.Send<string, DeliveryStatusViewModel>("ServiceStatusView");
        }

        public async Task ScrollAsync(string action)
        {
            // The target is the summed height and padding of every section down to the delivery
            // area, for example title 40+10, picker 60+5+5 and info 100+10 give 220.
            double scrollTo = 0;
            scrollTo += title.Height + title.Padding.Top;
            scrollTo += pickerStatus.Height + pickerStatus.Padding.Top + pickerStatus.Padding.Bottom;
            scrollTo += info.Height + info.Padding.Bottom;
            // The box counts only while visible and when the action is not "delivery". Otherwise
            // the button's height is added, which matches the swap made at the end of this method.
            if (DeliveryBox.IsVisible && action != "delivery")
            {
                scrollTo += DeliveryBox.Height + DeliveryBox.Padding.Bottom;
            }
            else
            {
                scrollTo += DeliveryButton.Height + DeliveryButton.Padding.Bottom;
            }

            var height = this.Height;
            // Scrolls only when the page's visible bottom lies above the target. The extra 15
            // leaves a small margin below the section.
            if (this.Height + scroll.ScrollY < scrollTo)
            {
                // Example: page height 600, ScrollY 0 and target 700 scroll to Y 115.
                await scroll.ScrollToAsync(scroll.ScrollX, scrollTo - this.Height + 15, true);
            }

            if (action == "delivery")
            {
                DeliveryBox.IsVisible = false;
                DeliveryButton.IsVisible = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            TransitionNavigationPage.SubscribeSwipe(this, "AccountInfoView", () => new AccountInfoView());
            TransitionNavigationPage.SubscribeSwipe(this, "PaymentView", () => new PaymentView());
            TransitionNavigationPage.SubscribeSwipe(this, "ServiceStatusView", () => new ServiceStatusView());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // These are the same three keys passed to SubscribeSwipe in OnAppearing, so the swipe
            // subscriptions are removed while the page is hidden.
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "AccountInfoView");
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "PaymentView");
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "ServiceStatusView");
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            // Pushes the policy page and also tells the view model "policy".
            Navigation.PushAsync(new DeliveryPolicyView());
            Messenger.Default.Send<string, DeliveryStatusViewModel>("policy");
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            
        }

        void Button_Clicked_1(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            
        }

        void scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }

        void pickDeliveryStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Sends 0 whatever index was chosen, then shows the history section.
            Messenger.Default.Send<int, DeliveryStatusViewModel>(0);

            DeliveryHistory.IsVisible = true;
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null parent means the page has left its container. Unregistering stops further
            // scroll messages from reaching it.
            if (Parent == null)
            {
                Messenger.Default.Send<string, DeliveryStatusViewModel>("Unregister");
                Messenger.Default.Unregister<string>(this);
                ((DeliveryStatusViewModel)BindingContext).unloaded = true;
            }
        }
    }

}
