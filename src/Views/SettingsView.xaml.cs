/*
 * Code-behind for a settings page. Every user interaction (typing, focusing, toggling, picking a
 * date, scrolling, clicking, choosing a list item) restarts the inactivity timer through
 * InactivityHandler.Reset. Two format lists get code-built item templates, and their selection
 * handlers recolour items to highlight the chosen one. Navigation to the service status or payment
 * page starts with an MvvmLight message and finishes when a MessagingCenter message under the same
 * name arrives while the page is showing. Two phone-number entry handlers cap input at ten digits
 * and format it on leaving the field.
 */
using phoneApp.CustomRenderer;
using phoneApp.ViewModels;
using phoneApp.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            InitializeComponent();
            // The templates are assigned after InitializeComponent because the list controls only
            // exist once the XAML has been loaded.
            pickInvoiceFormat.ItemTemplate = CreateInvoiceFormatTemplate();
            pickStatementFormat.ItemTemplate = CreateStatementFormatTemplate();
        }

        public void LoadServicePage()
        {
            // The string token goes only to SettingsViewModel recipients. The page itself
            // navigates only when OnAppearing's MessagingCenter subscription for
            // "ServiceStatusView" fires.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, SettingsViewModel>("ServiceStatusView");
        }

        public void LoadPaymentPage()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<string, SettingsViewModel>("PaymentView");
        }

        void pickInvoiceFormat_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            InactivityHandler.Reset();
            // ItemsSource must already be a List of ListviewItemTemplate, or the cast fails. Every
            // item is first reset to the unselected colour, so only one item stays highlighted.
            foreach (ListviewTemplates.ListviewItemTemplate temp in (List<ListviewTemplates.ListviewItemTemplate>)pickInvoiceFormat.ItemsSource)
            {
                temp.BackgroundColor = Color.FromHex("#ededf7");
            }
            // SelectedItem can be null when the selection is cleared; in that case every item is
            // simply left unhighlighted.
            if (pickInvoiceFormat.SelectedItem != null)
            {
                ((ListviewTemplates.ListviewItemTemplate)pickInvoiceFormat.SelectedItem).BackgroundColor = Color.FromHex("#00c7ff");
            }
        }

        void pickStatementFormat_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            InactivityHandler.Reset();
            // Same highlight logic as the invoice list, applied to the statement list.
            foreach (ListviewTemplates.ListviewItemTemplate temp in (List<ListviewTemplates.ListviewItemTemplate>)pickStatementFormat.ItemsSource)
            {
                temp.BackgroundColor = Color.FromHex("#ededf7");
            }
            if (pickStatementFormat.SelectedItem != null)
            {
                ((ListviewTemplates.ListviewItemTemplate)pickStatementFormat.SelectedItem).BackgroundColor = Color.FromHex("#00c7ff");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The handler only acts when the page's parent is a TransitionNavigationPage. It uses
            // the sent TransitionType for this one push, then puts Flip back as the page's
            // transition.
            MessagingCenter.Subscribe<ViewModels.BaseViewModel, TransitionType>(this, "ServiceStatusView", (sender, arg) =>
            {
                TransitionNavigationPage transitionNavigationPage = Parent as TransitionNavigationPage;
                if (transitionNavigationPage != null)
                {
                    transitionNavigationPage.TransitionType = arg;
                    this.Navigation.PushAsync(new ServiceStatusView());
                    // Unsubscribing before RemovePage keeps this page, now off the stack, from
                    // reacting to later messages.
                    MessagingCenter.Unsubscribe<ViewModels.BaseViewModel, TransitionType>(this, "ServiceStatusView");
                    // Removing this page means going back from ServiceStatusView skips the
                    // settings page.
                    Navigation.RemovePage(this);
                    transitionNavigationPage.TransitionType = TransitionType.Flip;
                }



            });

            MessagingCenter.Subscribe<ViewModels.BaseViewModel, TransitionType>(this, "PaymentView", (sender, arg) =>
            {
                TransitionNavigationPage transitionNavigationPage = Parent as TransitionNavigationPage;
                if (transitionNavigationPage != null)
                {
                    transitionNavigationPage.TransitionType = arg;
                    this.Navigation.PushAsync(new PaymentView());
                    MessagingCenter.Unsubscribe<ViewModels.BaseViewModel, TransitionType>(this, "PaymentView");
                    Navigation.RemovePage(this);
                    transitionNavigationPage.TransitionType = TransitionType.Flip;
                }



            });

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Subscriptions are dropped on every disappearance and added again in OnAppearing, so
            // repeated visits never stack duplicate handlers.
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "ServiceStatusView");
            MessagingCenter.Unsubscribe<BaseViewModel, TransitionType>(this, "PaymentView");
        }

        /// <summary>
        /// These handlers exist only to restart the inactivity timer for the matching control
        /// events.
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void Entry_Focused(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            // The toolbar item logs the user out through LoginView's static Logout.
            LoginView.Logout();
        }


        void Entry_Unfocused_1(object sender, FocusEventArgs e)
        {
            // Only digits from the current text are kept, and null text counts as empty.
            string justNumbers = "";
            foreach (char c in ((Entry)sender).Text ?? "")
            {
                if (Char.IsDigit(c))
                {
                    justNumbers = justNumbers + c.ToString();
                }
            }
            // If there are no digits at all, the field is cleared instead of being given empty
            // brackets.
            if (justNumbers == "")
            {
                ((Entry)sender).Text = "";
                return;
            }
            string paddingNumbers = "";
            // Pads or cuts the digits to exactly ten characters so the fixed Substring ranges
            // below never run past the end. Digits past the tenth are dropped.
            for (int n = 0; n < 10; n++)
            {
                if (n < justNumbers.Length)
                {
                    paddingNumbers = paddingNumbers + justNumbers[n].ToString();
                }
                else
                {
                    paddingNumbers = paddingNumbers + " ";
                }
            }

            // Example: "555-1234" gives digits "5551234", which pad to "5551234   ". That formats
            // to "(555) 123-4   ", and TrimEnd leaves "(555) 123-4".
            string formattedString = "(" + paddingNumbers.Substring(0, 3) + ") " + paddingNumbers.Substring(3, 3) + "-" + paddingNumbers.Substring(6, 4);
            ((Entry)sender).Text = formattedString.TrimEnd();

        }

        void Entry_TextChanged_1(object sender, TextChangedEventArgs e)
        {
            string justNumbers = "";
            // Non-digit characters are ignored when counting, so formatted text like "(555)
            // 123-4567" still counts as ten digits. An unset text counts as empty.
            foreach (char c in ((Entry)sender).Text ?? "")
            {
                if (Char.IsDigit(c))
                {
                    justNumbers = justNumbers + c.ToString();
                }
            }

            // Putting back the previous text fires TextChanged again. The old value had at most
            // ten digits, so that second pass leaves it unchanged.
            if (justNumbers.Length > 10) //Limit to 10 digits
            {
                ((Entry)sender).Text = e.OldTextValue;
            }

        }


        private DataTemplate CreateInvoiceFormatTemplate()
        {
            // Each cell binds to the item's Name, ForegroundColor and BackgroundColor properties.
            // The BackgroundColor binding is what shows the highlight set by
            // pickInvoiceFormat_ItemSelected.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetBinding(Label.TextColorProperty, "ForegroundColor");

                var layout = new StackLayout { Orientation = StackOrientation.Vertical };
                layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                layout.Children.Add(nameLabel);

                return new ViewCell { View = layout };
            });
        }

        private DataTemplate CreateStatementFormatTemplate()
        {
            // Built the same way as the invoice template, so the statement list's selection
            // highlight shows through the same BackgroundColor binding.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetBinding(Label.TextColorProperty, "ForegroundColor");

                var layout = new StackLayout { Orientation = StackOrientation.Vertical };
                layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                layout.Children.Add(nameLabel);

                return new ViewCell { View = layout };
            });
        }
    }
}
