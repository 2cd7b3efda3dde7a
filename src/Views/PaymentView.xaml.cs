/*
 * Code-behind for a payment page: each input event resets the InactivityHandler, applies a local
 * limit or check to its field, and then sends string commands such as "Validate" and "Duplicates"
 * through the MvvmLight default messenger, addressed only to PaymentViewModel recipients.
 * Selecting an item in either account list highlights it, clears the other list's selection and
 * sends the item's Index as an int message. The view model is registered once in the constructor
 * and again on each later OnAppearing, while "Unregister" is sent on each OnDisappearing, so
 * registration and unregistration stay paired across navigation.
 */
namespace phoneApp.Views
{
    using System;

    using GalaSoft.MvvmLight.Messaging;

    using phoneApp.ListviewTemplates;
    using phoneApp.Services;
    using phoneApp.StaticProperties;
    using phoneApp.ViewModels;
    using phoneApp.ViewModels.Views;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentView : ContentPage
    {
        /// <summary>
        /// True only between the constructor and the first OnAppearing, so that the Register
        /// already done in the constructor is not repeated on the first appearance.
        /// </summary>
        private bool hitConstructor;

        public PaymentView()
        {
            this.InitializeComponent();
            this.hitConstructor = true;
            ((PaymentViewModel)BindingContext).Register();
            // Int messages sent to this page go to ReceiveMessage; the int messages this page
            // sends target PaymentViewModel, so they do not reach this registration.
            Messenger.Default.Register<int>(this, action => this.ReceiveMessage(action));
        }

        public void ReceiveMessage(int page)
        {
            // Only page 1 acts, by emptying and focusing the amount field; any other value is
            // ignored.
            if (page == 1)
            {
                this.payAmount.Text = "";
                this.payAmount.Focus();
            }
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // An empty entry skips the month check and leaves label1 as it was.
            if (((Entry)sender).Text != "")
            {
                // Text that is not a whole number from 1 to 12 shows label1.
                if (!int.TryParse(((Entry)sender).Text, out int month) || month < 1 || month > 12)
                {
                    this.label1.IsVisible = true;
                }
                else
                {
                    this.label1.IsVisible = false;
                }
            }

            InactivityHandler.Reset();
            // Validate and Duplicates are sent only after label1 has been updated.
            Messenger.Default.Send<string, PaymentViewModel>("Validate");
            Messenger.Default.Send<string, PaymentViewModel>("Duplicates");
        }

        private void Entry_Unfocused_1(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text != "")
            {
                // The card year is compared as two digits against the current two-digit year. If
                // the current year is 25, an entry of 24 or one that is not a number shows label2
                // and an entry of 25 hides it.
                if (!int.TryParse(((Entry)sender).Text, out int year) || year < int.Parse(DateTime.Now.ToString("yy")))
                {
                    this.label2.IsVisible = true;
                }
                else
                {
                    this.label2.IsVisible = false;
                }
            }

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
            Messenger.Default.Send<string, PaymentViewModel>("Duplicates");
        }

        private void Entry1_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            // Writing Text back raises TextChanged again, so longer text is trimmed one character
            // per event until two remain; a pasted "1234" becomes "123" and then "12".
            if (((Entry)sender).Text.Length > 2)
            {
                var text = ((Entry)sender).Text;
                text = text.Remove(text.Length - 1);
                ((Entry)sender).Text = text;
            }

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            // Same trimming as the two-character field, with a 16-character cap.
            if (((Entry)sender).Text.Length > 16)
            {
                var text = ((Entry)sender).Text;
                text = text.Remove(text.Length - 1);
                ((Entry)sender).Text = text;
            }

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        /// <summary>
        /// After losing focus the field always holds n2-formatted text, even when it was empty.
        /// </summary>
        private void Entry_Unfocused_2(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();

            var text = ((Entry)sender).Text;
            double amount = 0;
            // If the text cannot be parsed, amount stays 0 and the field is rewritten as 0 in n2 form.
            // For example, "12.5" becomes "12.50", and "1234" becomes "1,234.00" under a
            // comma-grouping culture.
            double.TryParse(text, out amount);

            ((Entry)sender).Text = amount.ToString("n2");

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        private void Entry_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            // Same trimming as the two-character field, with a 9-character cap.
            if (((Entry)sender).Text.Length > 9)
            {
                var text = ((Entry)sender).Text;
                text = text.Remove(text.Length - 1);
                ((Entry)sender).Text = text;
            }

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        private void CardCompany_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            InactivityHandler.Reset();

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
            Messenger.Default.Send<string, PaymentViewModel>("Duplicates");
        }

        /// <summary>
        /// This field has no length cap or format check; it only restarts inactivity and asks for
        /// validation.
        /// </summary>
        private void Entry_TextChanged_2(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        private void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            InactivityHandler.Reset();

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
            Messenger.Default.Send<string, PaymentViewModel>("Duplicates");
        }

        private void PickBankAccounts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            InactivityHandler.Reset();

            // ItemsSource must be a List<CustCCItemTemplate>. Every item's background is reset
            // first, so only the newly selected item keeps the highlight colour.
            foreach (CustCCItemTemplate item in (System.Collections.Generic.List<CustCCItemTemplate>)this.pickBankAccounts.ItemsSource)
            {
                item.BackgroundColor = SystemColors.MakePaymentColor;
            }

            if (this.pickBankAccounts.SelectedItem != null)
            {
                ((CustCCItemTemplate)this.pickBankAccounts.SelectedItem).BackgroundColor = Color.FromHex("#00ff40");
                // Clearing the other list means at most one account across both lists is selected.
                this.pickCustAccounts.SelectedItem = null;

                // The selected item's Index goes to PaymentViewModel as an int message. When
                // nothing is selected, only Validate is sent.
                Messenger.Default.Send<int, PaymentViewModel>(((CustCCItemTemplate)this.pickBankAccounts.SelectedItem).Index);
            }

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        private void PickCreditCard_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            InactivityHandler.Reset();

            // Mirrors PickBankAccounts_ItemSelected with the roles of the two lists swapped.
            foreach (CustCCItemTemplate item in (System.Collections.Generic.List<CustCCItemTemplate>)this.pickCustAccounts.ItemsSource)
            {
                item.BackgroundColor = SystemColors.MakePaymentColor;
            }

            if (this.pickCustAccounts.SelectedItem != null)
            {
                ((CustCCItemTemplate)this.pickCustAccounts.SelectedItem).BackgroundColor = Color.FromHex("#00ff40");
                this.pickBankAccounts.SelectedItem = null;

                Messenger.Default.Send<int, PaymentViewModel>(((CustCCItemTemplate)this.pickCustAccounts.SelectedItem).Index);
            }

            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        /// <summary>
        /// Sends only Duplicates and does not reset the inactivity handler.
        /// </summary>
        private void CheckForDuplicates(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, PaymentViewModel>("Duplicates");
        }

        public void OnLabelTapped(object sender, System.EventArgs args)
        {
            InactivityHandler.Reset();

            // PushAsync is not awaited, so NavigatePayment is sent as soon as the push starts.
            // Leaving this page also raises OnDisappearing, which sends Unregister.
            this.Navigation.PushAsync(
                new PaymentPolicyView(((PaymentViewModel)BindingContext).LoginModel.PaymentPolicy.Message));
            Messenger.Default.Send<string, PaymentViewModel>("NavigatePayment");
        }

        /// <summary>
        /// Asks only for validation and does not reset the inactivity handler.
        /// </summary>
        private void Entry_Unfocused_3(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, PaymentViewModel>("Validate");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Pairs with the Register call in OnAppearing. Without that call, the view model would
            // not be registered again when this page reappears after a pushed page is popped.
            Messenger.Default.Send<string, PaymentViewModel>("Unregister");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // On the first appearance only the flag is cleared, because the constructor already
            // registered. Every later appearance calls Register again.
            if (!this.hitConstructor)
            {
                ((PaymentViewModel)this.BindingContext).Register();
                return;
            }

            this.hitConstructor = false;
        }

        /// <summary>
        /// These remaining input handlers do no validation; they only reset the inactivity handler
        /// so the event counts as activity.
        /// </summary>
        private void Entry_TextChanged_3(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void Picker_SelectedIndexChanged_1(object sender, System.EventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void Button_Clicked(object sender, System.EventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void ToolbarItem_Clicked(object sender, System.EventArgs e)
        {
            // Logs out directly, without resetting the inactivity handler or sending any message
            // to the view model.
            LoginView.Logout();
        }
    }
}
