using GalaSoft.MvvmLight.Messaging;
using phoneApp.Services;
using phoneApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Picker;
using UpdateMode = Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderFuelView : ContentPage
    {
        public static bool isMessageLoaded;
        public OrderFuelView()
        {
            InitializeComponent();
            // With WhenFinished, the iOS picker only commits its selection when the picker closes,
            // not while the user scrolls it.
            pickDeliveryStatus.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            pickTankFill.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            // Width may not be laid out yet at construction time, so this request can be computed
            // from a non-positive value.
            pickDeliveryStatus.WidthRequest = this.Width * 0.75;
            if (!isMessageLoaded)
            {
                isMessageLoaded = true;
            }

            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));
        }

        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }

        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, OrderFuelViewModel>("Entered");
        }
        private void AmountEntry_Unfocused(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, OrderFuelViewModel>("Validate");
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Messenger.Default.Send<string, OrderFuelViewModel>("Validate2");
        }

        private void pickAdditionalCharges_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        private void pickAvailableAdditionalCharges_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

        }

        private void pickAdditionalCharges_ItemSelected_1(object sender, SelectedItemChangedEventArgs e)
        {

        }
        public void ReceiveMessage(string s)
        {
            if (s == "ClearVol")
            {
                VolDiscountGrid.Children.Clear();
            }
            else if (s == "pop")
            {
                Messenger.Default.Send<string, OrderFuelViewModel>("Unregister");
                Messenger.Default.Unregister<string>(this, (action) => ReceiveMessage(action));
                ((OrderFuelViewModel)this.BindingContext).unloaded = true;
            }
            else if (s.Split('|').Contains("Discount"))
            {
                string[] data = s.Split('|');
                Label l = new Label();
                Label l2 = new Label();
                l.Text = data[1] + "-" + data[2];
                l.VerticalTextAlignment = TextAlignment.Center;
                l.VerticalOptions = LayoutOptions.Center;
                l.HorizontalOptions = LayoutOptions.Center;

                // Fields split on '|': items 1 and 2 form the range text, item 4 is parsed as a
                // decimal and shown as currency to three places, and the last item is the row
                // number.
                l2.Text = decimal.Parse(data[4]).ToString("C3");
                l2.VerticalTextAlignment = TextAlignment.Center;
                l2.VerticalOptions = LayoutOptions.Center;
                l2.HorizontalOptions = LayoutOptions.Center;

                try
                {
                    // The grid row is the last field plus one, so an index of 0 goes to row 1. A
                    // row index that fails to parse throws here and the labels are never added.
                    VolDiscountGrid.Children.Add(l, 0, int.Parse(data[data.Count() - 1]) + 1);
                    VolDiscountGrid.Children.Add(l2, 1, int.Parse(data[data.Count() - 1]) + 1);
                }
                catch (Exception e) { }
            }else
            {
                // Any message that is not a known command and has no "Discount" field is read as a
                // comma-separated promotion: name, value, row number.
                string[] data = s.Split(',');
                Label l = new Label();
                Entry e = new Entry();
                l.Text = data[0] + ":";
                l.VerticalTextAlignment = TextAlignment.Center;
                l.VerticalOptions = LayoutOptions.Center;

                e.Text = data[1];
                e.HorizontalTextAlignment = TextAlignment.Center;
                e.HorizontalOptions = LayoutOptions.FillAndExpand;
                e.IsEnabled = false;

                try
                {
                    // The row is the third field minus one, so a row number of 1 lands in grid row
                    // 0.
                    PromosGrid.Children.Add(l, 0, int.Parse(data[2])-1);
                    PromosGrid.Children.Add(e, 1, int.Parse(data[2]) - 1);
                }
                catch (Exception err) { }
            }
        }
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void Entry_TextChanged_1(object sender, TextChangedEventArgs e)
        {
                try
                {
                    string text = ((Entry)sender).Text;
                    // This only removes the last character, so each change can strip at most one
                    // character. A text that is over 10 characters long or ends in a non-digit
                    // loses its final character. Clearing the text makes the index -1 throw, and
                    // the catch swallows that.
                    if (((Entry)sender).Text.Length > 10 ||!Char.IsNumber(text[text.Length - 1]))
                    {
                        // Assigning Text raises TextChanged again, so the check runs once more on
                        // the shortened value.
                        text = text.Remove(text.Length - 1);
                        ((Entry)sender).Text = text;
                    }
                }
                catch (Exception err) { }
            }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();

            // A null Parent means the page has been removed from navigation. The view model is
            // told to unregister, and the page stops receiving string messages.
            if (Parent == null)
            {
                Messenger.Default.Send<string, OrderFuelViewModel>("Unregister");
                Messenger.Default.Unregister<string>(this, (action) => ReceiveMessage(action));
                ((OrderFuelViewModel)this.BindingContext).unloaded = true;
            }
        }

        private void pickDeliveryStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The view model reacts to any int message of this type; the value 0 only signals that
            // the delivery selection changed.
            Messenger.Default.Send<int, OrderFuelViewModel>(0);

        }

        private void Entry_Focused_1(object sender, FocusEventArgs e)
        {
            // Focusing the amount entry wipes the previous amount before the view model is sent
            // "Entered".
            AmountEntry.Text = "";
            Messenger.Default.Send<string, OrderFuelViewModel>("Entered");
        }
    }
}
