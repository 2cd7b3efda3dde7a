/*
 * Code-behind for a page that lists customer accounts in a picker, highlights the chosen entry and
 * sends part of its name to the view model through the MVVM Light messenger. While the page is
 * visible it listens on MessagingCenter for "HomeView" messages that set the parent navigation
 * page's transition type. Scrolling, button clicks and picks reset the inactivity timer.
 */
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Business_Entities;
using phoneApp.CustomRenderer;
using phoneApp.ListviewTemplates;
using phoneApp.Services;
using phoneApp.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views {

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultipleAccountsView : ContentPage {

        public MultipleAccountsView() {
            InitializeComponent();
            // Registered once at construction, unlike the MessagingCenter subscription, which
            // follows appearing and disappearing.
            Messenger.Default.Register<bool>(this, (action) => ReceiveMessage(action));
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();
        }

        public void ReceiveMessage(bool receiveData) {
            if (BindingContext is MultipleAccountsViewModel viewModel) {
                foreach (CustBillingQuickLookupEntity cust in viewModel._loginModel.CustBillingQuickLookupList) {
                }
            }
        }

        private void pickCustAccounts_SelectedIndexChanged(object sender, EventArgs e) {
            
            // Clears every item's highlight first so only the new selection stays colored; this
            // assumes ItemsSource is a List of ListviewItemTemplate.
            foreach (ListviewItemTemplate item in (pickCustAccounts.ItemsSource as System.Collections.Generic.List<ListviewItemTemplate>)) {
                item.BackgroundColor = Color.Transparent;
            }

            ((ListviewItemTemplate)pickCustAccounts.SelectedItem).BackgroundColor = Color.FromHex("#00c7ff");
            // Sends only the name after its first nine characters, addressed to
            // MultipleAccountsViewModel recipients; a 12-character name sends its last 3.
            Messenger.Default.Send<string, MultipleAccountsViewModel>(((ListviewItemTemplate)pickCustAccounts.SelectedItem).Name.Substring(9));
            InactivityHandler.Reset();
        }


        protected override void OnAppearing() {
            base.OnAppearing();

            MessagingCenter.Subscribe<BaseViewModel, TransitionType>(this, "HomeView", (sender, arg) => {
                if (this.Parent is TransitionNavigationPage nav) {
                    nav.TransitionType = arg;
                }
            });
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
            // Pairs with the subscription in OnAppearing, so transition changes apply only while
            // this page is shown.
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "HomeView");
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e) {
            InactivityHandler.Reset();
        }

        private void Button_Clicked(object sender, EventArgs e) {
            InactivityHandler.Reset();
        }
    }
}
