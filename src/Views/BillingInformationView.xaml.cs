/*
 * Code-behind for a Xamarin.Forms billing page with card expiry month and year entries,
 * length-limited number entries, an amount entry, pickers and two lists of saved accounts. Nearly
 * every UI handler resets the inactivity timer and then sends string commands ("Validate",
 * "Duplicates", "NavigatePayment", "Unregister") or a selected index through the MvvmLight default
 * messenger. These are addressed to BillingInformationViewModel, so validation and duplicate
 * checks happen in the view model, not here. The two account lists share a cell built in code, and
 * picking a row in one list clears the selection in the other. The view model's Register is called
 * from the constructor and again on each later appearance, and OnDisappearing sends "Unregister";
 * the hitConstructor flag keeps the first appearance from calling Register a second time.
 */
using GalaSoft.MvvmLight.Messaging;
using phoneApp.ListviewTemplates;
using phoneApp.Models;
using phoneApp.Services;
using phoneApp.StaticProperties;
using phoneApp.ViewModels.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillingInformationView : ContentPage
    {
        /// <summary>
        /// Set in the constructor so the first OnAppearing skips Register, which the constructor
        /// has already called; OnAppearing then clears it.
        /// </summary>
        bool hitConstructor;
        public BillingInformationView()
        {
            InitializeComponent();
            // Both lists use the same code-built cell, so each row binds to the same property
            // names on its item.
            pickCustAccounts.ItemTemplate = new DataTemplate(new BillingItemTemplate().LoadDataTemplate);
            pickBankAccounts.ItemTemplate = new DataTemplate(new BillingItemTemplate().LoadDataTemplate);

            hitConstructor = true;

            ((ViewModels.BillingInformationViewModel)BindingContext).Register();

            // Each of the three message types is routed to the ReceiveMessage overload whose
            // parameter type matches.
            Messenger.Default.Register<BillingInformationModel>(this, (_BillingInformationModel) =>
            {
                ReceiveMessage(_BillingInformationModel);

            });

            Messenger.Default.Register<List<string>>(this, (ccCompanies) =>
            {
                ReceiveMessage(ccCompanies);

            });

            Messenger.Default.Register<int>(this, (page) =>
            {
                ReceiveMessage(page);

            });
        }

        public void ReceiveMessage(BillingInformationModel _BillingInformationModel)
        {
        }

        public void ReceiveMessage(List<string> ccCompanies)
        {
        }

        public void ReceiveMessage(int page)
        {
            
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // Empty text skips the check, so the error labels keep whatever visibility they
            // already had.
            if (((Entry)sender).Text != "")
            {
                // Month check runs only on non-empty text. Text that is not a whole number from 1
                // to 12 shows the error labels.
                if (!int.TryParse(((Entry)sender).Text, out int month) || month < 1 || month > 12)
                {
                    label1.IsVisible = true;
                    label3.IsVisible = true;
                }
                else
                {
                    label1.IsVisible = false;
                    label3.IsVisible = false;
                }
            }

            // After the local check, the view model is asked to validate and then to look for
            // duplicates. The second type argument limits delivery to BillingInformationViewModel
            // recipients.
            InactivityHandler.Reset();

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Duplicates");
        }

        private void Entry_Unfocused_1(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();

            // As with the month, empty text leaves the year labels unchanged.
            if (((Entry)sender).Text != "")
            {
                // Compares the two-digit year against the current two-digit year, e.g. "24" typed
                // while the clock's year ends in 25, or text that is not a number, shows the error
                // labels. A month already past in the current year is checked on validation.
                if (!int.TryParse(((Entry)sender).Text, out int year) || year < int.Parse(DateTime.Now.ToString("yy")))
                {
                    label2.IsVisible = true;
                    label4.IsVisible = true;
                }
                else
                {
                    label2.IsVisible = false;
                    label4.IsVisible = false;
                }
            }

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
 
            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Duplicates");
        }
        /// <summary>
        /// Caps the text at two characters by dropping the last character. Setting Text raises
        /// TextChanged again, so a pasted "12345" is trimmed to "1234", then "123", then "12",
        /// where the length check stops the chain.
        /// </summary>
        private void entry1_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text.Length > 2)
            {
                string text = ((Entry)sender).Text;

                text = text.Remove(text.Length - 1);

                ((Entry)sender).Text = text;
            }

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        /// <summary>
        /// Same trimming as the two-character entry, but with a 16-character limit.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text.Length > 16)
            {
                string text = ((Entry)sender).Text;

                text = text.Remove(text.Length - 1);

                ((Entry)sender).Text = text;
            }

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        /// <summary>
        /// Reformats the entry as a number with two decimals and group separators, using the
        /// current culture. Text that fails to parse leaves returnedNumber at 0, so "abc" becomes
        /// "0.00", while "1234.5" becomes "1,234.50" in a culture that groups with commas.
        /// </summary>
        private void Entry_Unfocused_2(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();

            string text = ((Entry)sender).Text;

            double returnedNumber = 0;

            double.TryParse(text, out returnedNumber);

            ((Entry)sender).Text = returnedNumber.ToString("n2");

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        /// <summary>
        /// Same trimming pattern, with a nine-character limit.
        /// </summary>
        private void Entry_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            if (((Entry)sender).Text.Length > 9)
            {
                string text = ((Entry)sender).Text;

                text = text.Remove(text.Length - 1);

                ((Entry)sender).Text = text;
            }

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        /// <summary>
        /// A picker change can alter both validity and duplicates, so both commands are sent.
        /// </summary>
        private void CardCompany_SelectedIndexChanged(object sender, EventArgs e)
        {
            InactivityHandler.Reset();

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Duplicates");
        }

        private void Entry_TextChanged_2(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            InactivityHandler.Reset();

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Duplicates");
        }

        /// <summary>
        /// Every row's background is reset to the default account colour first, so only the current
        /// selection is highlighted. ItemsSource must be a List&lt;CustCCItemTemplate&gt;, or the
        /// cast throws.
        /// </summary>
        private void pickBankAccounts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            InactivityHandler.Reset();


            foreach (CustCCItemTemplate template in (List<CustCCItemTemplate>)pickBankAccounts.ItemsSource)
            {
                template.BackgroundColor = SystemColors.AccountInfoColor;
            }

            if ((CustCCItemTemplate)pickBankAccounts.SelectedItem != null)
            {
                ((CustCCItemTemplate)pickBankAccounts.SelectedItem).BackgroundColor = Color.FromHex("#00c7ff");

                // Clearing the other list keeps at most one account selected across both lists.
                pickCustAccounts.SelectedItem = null;

                // Sends the row's Index as an int message. Because the target type is the view
                // model, the page's own int registration does not receive it.
                Messenger.Default.Send<int, ViewModels.BillingInformationViewModel>(((CustCCItemTemplate)pickBankAccounts.SelectedItem).Index);
            }

            // Validation runs even when SelectedItem is null, for example after the other list
            // cleared this one.
            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        /// <summary>
        /// Mirror of the bank-list handler with the two lists swapped: highlight the selected row,
        /// clear the bank list and send the row's Index.
        /// </summary>
        private void pickCreditCard_SelectedIndexChanged(object sender, EventArgs e)
        {
            InactivityHandler.Reset();

            foreach (CustCCItemTemplate template in (List<CustCCItemTemplate>)pickCustAccounts.ItemsSource)
            {
                template.BackgroundColor = SystemColors.AccountInfoColor;
            }

            if ((CustCCItemTemplate)pickCustAccounts.SelectedItem != null)
            {
                ((CustCCItemTemplate)pickCustAccounts.SelectedItem).BackgroundColor = Color.FromHex("#00c7ff");

                pickBankAccounts.SelectedItem = null;

                Messenger.Default.Send<int, ViewModels.BillingInformationViewModel>(((CustCCItemTemplate)pickCustAccounts.SelectedItem).Index);
            }

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        /// <summary>
        /// Only asks the view model for a duplicate check; the inactivity timer is not reset here.
        /// </summary>
        private void CheckForDuplicates(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Duplicates");
        }

        /// <summary>
        /// Opens the payment policy page with the message text held in the view model's LoginModel.
        /// </summary>
        public void OnLabelTapped(object sender, EventArgs args)
        {
            InactivityHandler.Reset();
            

            // PushAsync is not awaited, so "NavigatePayment" is sent while the push may still be
            // under way.
            Navigation.PushAsync(new PaymentPolicyView(((ViewModels.BillingInformationViewModel)BindingContext).LoginModel.PaymentPolicy.Message));

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("NavigatePayment");
        }

        private void Entry_Unfocused_3(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Validate");
        }

        /// <summary>
        /// Sends "Unregister" on each disappearance; OnAppearing calls Register again when the page
        /// returns.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            Messenger.Default.Send<string, ViewModels.BillingInformationViewModel>("Unregister");
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // On the first appearance after construction, Register has already run, so only the
            // flag is cleared; every later appearance calls Register.
            if (!hitConstructor)
            {
                ((ViewModels.BillingInformationViewModel)BindingContext).Register();
            }
            else
            {
                hitConstructor = false;
            }
        }

        /// <summary>
        /// These handlers only reset the inactivity timer; they send no messages.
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
            // Logging out from the toolbar goes through LoginView.Logout, with no inactivity reset
            // or message to the view model.
            LoginView.Logout();
        }

        private sealed partial class BillingItemTemplate
        {
            /// <summary>
            /// Factory that the DataTemplate calls to build each list cell. It returns a ViewCell
            /// whose vertical stack binds its background to the item's BackgroundColor, so the
            /// colours set in the selection handlers show on the row.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                stackLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                var lblText = new Label
                {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The text and description labels bind their content and share the item's
                // ForegroundColor.
                lblText.SetBinding(Label.TextProperty, "Text");
                lblText.SetBinding(Label.TextColorProperty, "ForegroundColor");
                stackLayout.Children.Add(lblText);

                var lblDescription = new Label
                {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblDescription.SetBinding(Label.TextProperty, "Description");
                lblDescription.SetBinding(Label.TextColorProperty, "ForegroundColor");
                stackLayout.Children.Add(lblDescription);

                // A fixed caption that shows only when the item's PrimaryVisible is true.
                var lblPrimary = new Label
                {
                    Text = "*Primary Payment Method",
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblPrimary.SetBinding(Label.TextColorProperty, "ForegroundColor");
                lblPrimary.SetBinding(VisualElement.IsVisibleProperty, "PrimaryVisible");
                stackLayout.Children.Add(lblPrimary);

                var viewCell = new ViewCell
                {
                    View = stackLayout
                };
                return viewCell;
            }
        }
    }
}
