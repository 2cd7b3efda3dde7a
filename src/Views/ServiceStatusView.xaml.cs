/*
 * Code-behind for a page whose status picker and collapsible service-contract, service and tune-up
 * sections are backed by a ServiceStatusViewModel. Navigation takes two steps: the Load methods
 * send a page name to the view model over the MvvmLight messenger, and a MessagingCenter message
 * of that same name, carrying a TransitionType, later sets the transition, pushes the new page and
 * removes this one. String messages on the MvvmLight messenger drive ScrollAsync, which scrolls
 * back before it collapses a section. Most input handlers only reset the inactivity timer.
 */
using System;
using System.Threading.Tasks;
using phoneApp.CustomRenderer;
using phoneApp.ViewModels;
using Prism.Commands;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceStatusView : ContentPage
    {
        public ServiceStatusView()
        {
            InitializeComponent();

            // The string names the section to collapse ("servicecontract", "service" or "tuneup").
            // Any other string can still cause a scroll, but it hides nothing.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Register<string>(this, async (action) =>
            {
                await ScrollAsync(action);
            });

            // With Immediately, the iOS picker reports a selection as soon as the wheel moves, not
            // only when the user taps Done.
            pickServiceStatus.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.Immediately);
            // Runs on every resize and keeps the picker at three quarters of the page width, so a
            // 400-wide page gives a 300-wide picker.
            SizeChanged += (s, e) => pickServiceStatus.WidthRequest = Width * 0.75;
        }

        public void LoadDeliveryPage()
        {
            // The second type argument sends the message only to recipients of type
            // ServiceStatusViewModel. The page switch itself happens in the MessagingCenter
            // subscription in OnAppearing when a message of the same name arrives.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, ServiceStatusViewModel>("DeliveryStatusView");
        }

        public void LoadBillingPage()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, ServiceStatusViewModel>("BillingView");
        }

        public void LoadSettingsPage()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, ServiceStatusViewModel>("SettingsView");
        }

        public async Task ScrollAsync(string action)
        {
            // Adds up the content height as it will be after the collapse. A section counts its
            // expanded box if that box is visible and is not the one being collapsed; otherwise it
            // counts its button.
            double totalHeight = 0;
            totalHeight += title.Height + title.Padding.Top;
            totalHeight += pickerStatus.Height + pickerStatus.Padding.Top + pickerStatus.Padding.Bottom;
            totalHeight += info.Height + info.Padding.Bottom;
            if (serviceContractBox.IsVisible && action != "servicecontract")
                totalHeight += serviceContractBox.Height + serviceContractBox.Padding.Bottom;
            else
                totalHeight += serviceContractButton.Height + serviceContractButton.Padding.Bottom;
            if (serviceBox.IsVisible && action != "service")
                totalHeight += serviceBox.Height + serviceBox.Padding.Bottom;
            else
                totalHeight += serviceButton.Height + serviceButton.Padding.Bottom;
            if (tuneupBox.IsVisible && action != "tuneup")
                totalHeight += tuneupBox.Height + tuneupBox.Padding.Bottom;
            else
                totalHeight += tuneupButton.Height + tuneupButton.Padding.Bottom;

            double diff = Height;

            // If the bottom of the viewport would pass the shorter content, the view first scrolls
            // to the new end and waits for that to finish. For example, with a height of 600,
            // ScrollY of 300 and totalHeight of 700, 900 is greater than 700, so it scrolls to 700
            // - 600 + 15 = 115.
            if (diff + scroll.ScrollY > totalHeight)
            {
                await scroll.ScrollToAsync(scroll.ScrollX, (totalHeight - Height) + 15, true);
            }

            // The hiding happens after the awaited scroll, so the content shrinks only once the
            // viewport already fits it.
            switch (action)
            {
                case "servicecontract":
                    serviceContractBox.IsVisible = false;
                    serviceContractButton.IsVisible = true;
                    break;

                case "service":
                    serviceBox.IsVisible = false;
                    serviceButton.IsVisible = true;
                    break;

                case "tuneup":
                    tuneupBox.IsVisible = false;
                    tuneupButton.IsVisible = true;
                    break;
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribes on each appearance, and OnDisappearing removes these subscriptions, so
            // the handlers are live only while the page is showing. Each handler does nothing
            // unless the parent is a TransitionNavigationPage. It sets the transition before the
            // push so the push uses it, and it removes this page so the page leaves the back
            // stack.
            MessagingCenter.Subscribe<BaseViewModel, TransitionType>(this, "DeliveryStatusView", (sender, arg) =>
            {
                var parent = this.Parent as TransitionNavigationPage;
                if (parent != null)
                {
                    parent.TransitionType = arg;
                    Navigation.PushAsync(new DeliveryStatusView());
                    MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "DeliveryStatusView");
                    Navigation.RemovePage(this);
                }
            });
            MessagingCenter.Subscribe<BaseViewModel, TransitionType>(this, "BillingView", (sender, arg) =>
            {
                var parent = this.Parent as TransitionNavigationPage;
                if (parent != null)
                {
                    parent.TransitionType = arg;
                    Navigation.PushAsync(new BillingView());
                    MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "BillingView");
                    Navigation.RemovePage(this);
                }
            });
            MessagingCenter.Subscribe<BaseViewModel, TransitionType>(this, "SettingsView", (sender, arg) =>
            {
                var parent = this.Parent as TransitionNavigationPage;
                if (parent != null)
                {
                    parent.TransitionType = arg;
                    Navigation.PushAsync(new SettingsView());
                    MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "SettingsView");
                    Navigation.RemovePage(this);
                }
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "SettingsView");
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "BillingView");
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "DeliveryStatusView");
        }

        void scroll_Scrolled(object sender, Xamarin.Forms.ScrolledEventArgs e)
        {
            // Any scrolling counts as user activity for the inactivity timer.
            phoneApp.Services.InactivityHandler.Reset();
        }

        /// <summary>
        /// Casts the BindingContext directly, so it must be a ServiceStatusViewModel or the handler
        /// throws.
        /// </summary>
        void pickServiceStatus_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ((ServiceStatusViewModel)this.BindingContext).LoadEquipment();
            phoneApp.Services.InactivityHandler.Reset();
        }

        void Button_Clicked(object sender, System.EventArgs e)
        {
            phoneApp.Services.InactivityHandler.Reset();
        }

        void Entry_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            phoneApp.Services.InactivityHandler.Reset();
        }

        void Entry_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            phoneApp.Services.InactivityHandler.Reset();
        }

        void Entry_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            phoneApp.Services.InactivityHandler.Reset();
        }

        void Switch_Toggled(object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            phoneApp.Services.InactivityHandler.Reset();
        }

        void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            // The toolbar item logs the user out instead of resetting the timer.
            LoginView.Logout();
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Tapping loads the service contract description through the view model and waits for
            // it.
            await ((ServiceStatusViewModel)this.BindingContext).LoadServiceContractDescription();
        }

        async void pickServiceContract_SelectedIndexChanged(object sender, EventArgs e)
        {
            await ((ServiceStatusViewModel)this.BindingContext).ServiceContractSelected();
        }
    }
}
