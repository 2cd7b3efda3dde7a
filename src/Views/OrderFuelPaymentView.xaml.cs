/*
 * Code-behind for the fuel order payment page: it checks card fields locally (expiry month and
 * year, length limits, amount formatting) and then asks OrderFuelPaymentViewModel to run
 * "Validate" and "Duplicates" through the MvvmLight Messenger. Nearly every handler resets
 * InactivityHandler, so any input keeps the session alive. Two account lists act as one selection:
 * picking in one clears the other, highlights the row and sends its Index to the view model. The
 * view model's registration follows the page lifecycle. It is registered at construction and on
 * each later appearance, and told "Unregister" whenever the page disappears. Incoming string
 * messages either unwind navigation or add promotion rows to PromosGrid.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.StaticProperties;
using phoneApp.ViewModels;
using phoneApp.ViewModels.Views;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderFuelPaymentView : ContentPage
    {
        /// <summary>
        /// Set true after the first OnAppearing, so later appearances know the view model must
        /// register again after OnDisappearing sent "Unregister".
        /// </summary>
        bool hitConstructor = false;
        public OrderFuelPaymentView()
        {
            InitializeComponent();
            // Both lists use the same cell layout, whose row colour is bound to each item's
            // BackgroundColor, so the selection handlers recolour rows by setting that property.
            pickCustAccounts.ItemTemplate = CreateCustomerAccountItemTemplate();
            pickBankAccounts.ItemTemplate = CreateBankAccountItemTemplate();

            // The field still holds its initial false here, so a new page registers its view model
            // straight away.
            if (hitConstructor == false)
            {
                ((OrderFuelPaymentViewModel)BindingContext).Register();
            }
            else
            {
                hitConstructor = false;
            }
            // Send calls in this page that name OrderFuelPaymentViewModel as target reach only
            // recipients of that type, so these handlers get messages aimed at this view's type or
            // sent to all recipients.
            Messenger.Default.Register<OrderFuelPaymentModel>(this, (action) => ReceiveMessage(action));
            Messenger.Default.Register<List<string>>(this, (action) => ReceiveMessage(action));
            Messenger.Default.Register<int>(this, (action) => ReceiveMessage(action));
            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));


        }

        public void ReceiveMessage(OrderFuelPaymentModel _paymentModel)
        {

        }
        public void ReceiveMessage(List<string> ccCompanies)
        {

        }
        public void ReceiveMessage(int page)
        {

        }

        /// <summary>
        /// Expiry month check on leaving the entry. Empty text leaves label1 as it was, and either
        /// way the view model is asked to validate and recheck duplicates.
        /// </summary>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {

            if (((Entry)sender).Text != "")
            {

                // Values from 1 through 12 are accepted. label1 shows for anything else.
                if (!int.TryParse(((Entry)sender).Text, out int month) || month < 1 || month > 12)
                {
                    label1.IsVisible = true;
                }
                else
                {
                    label1.IsVisible = false;
                }
            }
            InactivityHandler.Reset();
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Duplicates");
        }
        private void Entry_Unfocused_1(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text != "")
            {

                // This compares the two-digit year against the current two-digit year. If the
                // current year ends in 25, "24" or text that is not a number shows label2 and "25"
                // hides it.
                if (!int.TryParse(((Entry)sender).Text, out int year) || year < int.Parse(DateTime.Now.ToString("yy")))
                {
                    label2.IsVisible = true;
                }
                else
                {
                    label2.IsVisible = false;
                }
            }
            // As with the month field, leaving this entry asks for validation and a duplicate
            // check even when the text is empty.
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Duplicates");
        }
        /// <summary>
        /// Caps the entry at two characters. Setting Text raises TextChanged again, so pasted text
        /// is trimmed one character per event: "1234" becomes "123", then "12". The character
        /// removed is always the last one, not necessarily the one just typed.
        /// </summary>
        private void entry1_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text.Length > 2)
            {
                string str = ((Entry)sender).Text;
                str = str.Remove(str.Length - 1);
                ((Entry)sender).Text = str;
            }

            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
        }

        /// <summary>
        /// Same trimming as entry1_TextChanged with a 16-character limit.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text.Length > 16)
            {
                string str = ((Entry)sender).Text;
                str = str.Remove(str.Length - 1);
                ((Entry)sender).Text = str;
            }


            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
        }

        /// <summary>
        /// Rewrites the text as a number with two decimals and group separators in the current
        /// culture. Under en-US "1234.5" becomes "1,234.50", and text that fails to parse leaves
        /// val at 0, giving "0.00". double.TryParse accepts thousands separators, so the rewritten
        /// text parses back to the same value.
        /// </summary>
        private void Entry_Unfocused_2(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();

            string text = ((Entry)sender).Text;
            double val = 0.0;

            double.TryParse(text, out val);

            ((Entry)sender).Text = val.ToString("n2");


            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
        }

        /// <summary>
        /// Same trimming as entry1_TextChanged with a 9-character limit.
        /// </summary>
        private void Entry_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text.Length > 9)
            {

                string str = ((Entry)sender).Text;
                str = str.Remove(str.Length - 1);
                ((Entry)sender).Text = str;
            }


            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");

        }

        private void CardCompany_SelectedIndexChanged(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Duplicates");
        }

        private void Entry_TextChanged_2(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Duplicates");
        }

        private void pickBankAccounts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            InactivityHandler.Reset();
            // Every item goes back to the base colour first, so only the newly selected row stays
            // highlighted.
            foreach (CustCCItemTemplate cc in pickBankAccounts.ItemsSource)
            {
                cc.BackgroundColor = SystemColors.OrderFuelColor;
            }

            // SelectedItem is null when the selection has been cleared, in which case only
            // validation runs.
            if (pickBankAccounts.SelectedItem != null)
            {
                ((CustCCItemTemplate)pickBankAccounts.SelectedItem).BackgroundColor = Color.FromHex("#00c7ff");
                // Clearing the other list keeps a single account chosen across both lists. The
                // view model gets only the item's Index, not which list it came from.
                pickCustAccounts.SelectedItem = null;
                Messenger.Default.Send<int, OrderFuelPaymentViewModel>(((CustCCItemTemplate)pickBankAccounts.SelectedItem).Index);
            }
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
        }

        /// <summary>
        /// Mirror of pickBankAccounts_ItemSelected for the customer account list, clearing the bank
        /// list instead.
        /// </summary>
        private void pickCreditCard_SelectedIndexChanged(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            foreach (CustCCItemTemplate cc in pickCustAccounts.ItemsSource)
            {
                cc.BackgroundColor = SystemColors.OrderFuelColor;
            }

            if (pickCustAccounts.SelectedItem != null)
            {
                ((CustCCItemTemplate)pickCustAccounts.SelectedItem).BackgroundColor = Color.FromHex("#00c7ff");
                pickBankAccounts.SelectedItem = null;
                Messenger.Default.Send<int, OrderFuelPaymentViewModel>(((CustCCItemTemplate)pickCustAccounts.SelectedItem).Index);
            }
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
        }

        /// <summary>
        /// Asks only for the duplicate check, without validation or an inactivity reset.
        /// </summary>
        private void CheckForDuplicates(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Duplicates");
        }

        public void OnLabelTapped(object sender, EventArgs args)
        {
            InactivityHandler.Reset();
            // Pushing the policy page makes this page disappear, so OnDisappearing unregisters the
            // view model and OnAppearing registers it again when the user comes back.
            Navigation.PushAsync(new PaymentPolicyView(((OrderFuelPaymentViewModel)BindingContext).LoginModel.PaymentPolicy.Message));
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("NavigatePayment");
        }

        private void Entry_Unfocused_3(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Validate");
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Balances the Register in the constructor and OnAppearing, so the view model stops
            // acting on messages while another page is on top.
            Messenger.Default.Send<string, OrderFuelPaymentViewModel>("Unregister");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // OnDisappearing unregistered the view model, so every appearance after the first
            // registers it again, as PaymentView does.
            if (hitConstructor)
            {
                ((OrderFuelPaymentViewModel)BindingContext).Register();
            }
            // Set after the check, so the first appearance right after construction does not
            // register a second time.
            hitConstructor = true;
        }

        /// <summary>
        /// This handler and the next three only keep the inactivity timer from expiring.
        /// </summary>
        private void Entry_TextChanged_3(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void Picker_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The toolbar item logs the user out through LoginView.
            LoginView.Logout();
        }

        public void ReceiveMessage(string s)
        {
            // "pop" returns the navigation stack to its root and passes the same message on to
            // OrderFuelView.
            if (s == "pop")
            {
                Navigation.PopToRootAsync();
                Messenger.Default.Send<string, OrderFuelView>("pop");
            }
            else
            {
                // Other messages describe one promotion row as "name;rest,value,row". For
                // "Discount;x,5.00,2", "Discount:" goes in column 0 and a read-only "5.00" entry
                // in column 1, both in grid row 1, since the row number is one-based.
                string[] splits = s.Split(',');

                Label label = new Label();
                Entry entry = new Entry();

                label.Text = splits[0].Split(';')[0] + ":";
                label.VerticalTextAlignment = TextAlignment.Center;
                label.VerticalOptions = LayoutOptions.Center;

                entry.Text = splits[1];
                entry.HorizontalTextAlignment = TextAlignment.Center;
                entry.HorizontalOptions = LayoutOptions.FillAndExpand;
                entry.IsEnabled = false;
                // Both Add calls parse the same text, so either both controls are added or
                // neither. A missing or non-numeric row part is swallowed here and the row is
                // skipped.
                try
                {
                    PromosGrid.Children.Add(label, 0, int.Parse(splits[2]) - 1);
                    PromosGrid.Children.Add(entry, 1, int.Parse(splits[2]) - 1);
                }
                catch (Exception)
                {
                }
            }
        }

        private void ContentPage_Disappearing(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Both templates build the same cell. DataTemplate calls CreateAccountCell for each cell
        /// the list creates, so no view is shared between rows.
        /// </summary>
        private static DataTemplate CreateCustomerAccountItemTemplate()
        {
            return new DataTemplate(CreateAccountCell);
        }

        private static DataTemplate CreateBankAccountItemTemplate()
        {
            return new DataTemplate(CreateAccountCell);
        }

        /// <summary>
        /// Vertical stack of two centred labels showing the item's Text and Description, with the
        /// row background bound to the item's BackgroundColor.
        /// </summary>
        private static object CreateAccountCell()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Vertical };
            layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            layout.Children.Add(CreateCenteredLabel("Text"));
            layout.Children.Add(CreateCenteredLabel("Description"));
            return new ViewCell { View = layout };
        }

        private static Label CreateCenteredLabel(string textPath)
        {
            var label = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, textPath);
            // Text colour comes from the item's ForegroundColor, so each item sets its own
            // contrast against the highlight.
            label.SetBinding(Label.TextColorProperty, "ForegroundColor");
            return label;
        }
    }
}
