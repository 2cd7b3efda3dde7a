/*
 * Hosts an order form whose input events are forwarded to OrderFuelViewModel as string or int
 * messages over the MVVM Light default Messenger, and whose volume-discount and promotion grids
 * are filled from string messages sent back to the page. The constructor sets item templates for
 * the two additional-charge lists, sets the iOS update mode on two pickers and registers the page
 * for string messages. Either a "pop" message or detachment from the parent does the same
 * teardown: it tells the view model to unregister, unregisters the page and marks the view model
 * unloaded. Scrolling and typing reset the inactivity timer. A nested class builds the four-column
 * cell used by both charge lists.
 */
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
        /// <summary>
        /// Static, so every page instance shares it. Only the constructor sets it here, and nothing
        /// in this class resets it, so it stays true after the first page is built.
        /// </summary>
        public static bool isMessageLoaded;
        public OrderFuelView()
        {
            InitializeComponent();
            // DataTemplate calls LoadDataTemplate once per list item, so each row gets its own
            // ViewCell and grid. LoadDataTemplate keeps no state, so the separate ac instances
            // used by the two lists behave the same.
            pickAdditionalCharges.ItemTemplate = new DataTemplate(new ac().LoadDataTemplate);
            pickAvailableAdditionalCharges.ItemTemplate = new DataTemplate(new ac().LoadDataTemplate);
            // With WhenFinished on iOS, SelectedIndex changes only when the user finishes with the
            // picker, not on every wheel movement. SelectedIndexChanged, and the message it sends,
            // therefore fires once per choice.
            pickDeliveryStatus.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            pickTankFill.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            pickDeliveryStatus.WidthRequest = this.Width * 0.75;
            if (!isMessageLoaded)
            {
                isMessageLoaded = true;
            }

            // Registration stays in force until ReceiveMessage handles "pop" or OnParentSet sees a
            // null Parent. Each new instance registers on its own.
            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));
        }

        /// <summary>
        /// Logging out is left entirely to LoginView.Logout; the page adds no cleanup of its own.
        /// </summary>
        private void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }

        /// <summary>
        /// Scrolling counts as user activity, so the inactivity timer restarts.
        /// </summary>
        private void ScrollView_Scrolled(object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // The second type argument limits delivery to recipients of type OrderFuelViewModel,
            // so this page does not receive its own outgoing messages.
            Messenger.Default.Send<string, OrderFuelViewModel>("Entered");
        }
        /// <summary>
        /// The amount entry sends "Validate" and the other entries send "Validate2", so a receiver
        /// can tell which field lost focus.
        /// </summary>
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
        /// <summary>
        /// Dispatches on message content in this order: the exact strings "ClearVol" and "pop"
        /// first, then any pipe-separated message with a field exactly equal to "Discount", then
        /// everything else as a comma-separated promotion row. Because the last branch catches all,
        /// any unrecognised string is treated as a promotion row.
        /// </summary>
        public void ReceiveMessage(string s)
        {
            if (s == "ClearVol")
            {
                VolDiscountGrid.Children.Clear();
            }
            else if (s == "pop")
            {
                // Same teardown as OnParentSet. After Unregister, this page receives no further
                // messages, including later "ClearVol" or row messages.
                Messenger.Default.Send<string, OrderFuelViewModel>("Unregister");
                Messenger.Default.Unregister<string>(this);
                ((OrderFuelViewModel)this.BindingContext).unloaded = true;
            }
            else if (s.Split('|').Contains("Discount"))
            {
                // Layout is Discount|low|high|?|price|row. Field 3 is not read. The row index is
                // always taken from the last field, whatever the field count.
                string[] data = s.Split('|');
                Label rangeLabel = new Label();
                Label priceLabel = new Label();
                // Example: "Discount|100|499|A|0.05|2" gives range text "100-499", price 0.05 and
                // grid row 3.
                rangeLabel.Text = data[1] + "-" + data[2];
                rangeLabel.VerticalTextAlignment = TextAlignment.Center;
                rangeLabel.VerticalOptions = LayoutOptions.Center;
                rangeLabel.HorizontalOptions = LayoutOptions.Center;

                // "C3" formats as currency with three decimals in the current culture, for example
                // 0.05 becomes $0.050 under en-US. decimal.Parse runs outside the try, so a
                // non-numeric price field throws out of ReceiveMessage.
                priceLabel.Text = decimal.Parse(data[4]).ToString("C3");
                priceLabel.VerticalTextAlignment = TextAlignment.Center;
                priceLabel.VerticalOptions = LayoutOptions.Center;
                priceLabel.HorizontalOptions = LayoutOptions.Center;

                try
                {
                    // Rows are offset by one, so index 0 lands in grid row 1. A non-integer last
                    // field throws here and is swallowed, and then neither label is added.
                    VolDiscountGrid.Children.Add(rangeLabel, 0, int.Parse(data[data.Count() - 1]) + 1);
                    VolDiscountGrid.Children.Add(priceLabel, 1, int.Parse(data[data.Count() - 1]) + 1);
                }
                catch (Exception e) { }
            }else
            {
                // Layout is name,value,row, where row is 1-based. Example: "Promo,5%,1" puts
                // "Promo:" and a read-only entry showing "5%" in row 0.
                string[] data = s.Split(',');
                Label promoLabel = new Label();
                Entry promoEntry = new Entry();
                promoLabel.Text = data[0] + ":";
                promoLabel.VerticalTextAlignment = TextAlignment.Center;
                promoLabel.VerticalOptions = LayoutOptions.Center;

                // data[1] is read before the try, so a message with no comma throws
                // IndexOutOfRangeException out of this method.
                promoEntry.Text = data[1];
                promoEntry.HorizontalTextAlignment = TextAlignment.Center;
                promoEntry.HorizontalOptions = LayoutOptions.FillAndExpand;
                // The entry is disabled, so the promotion value is shown in entry styling but
                // cannot be edited.
                promoEntry.IsEnabled = false;

                try
                {
                    // Subtracting one turns the 1-based index into a grid row. A missing or
                    // non-integer third field throws inside the try, and no controls are added.
                    PromosGrid.Children.Add(promoLabel, 0, int.Parse(data[2])-1);
                    PromosGrid.Children.Add(promoEntry, 1, int.Parse(data[2]) - 1);
                }
                catch (Exception err) { }
            }
        }
        /// <summary>
        /// Typing in entries wired to this handler counts as activity, like scrolling.
        /// </summary>
        void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            InactivityHandler.Reset();
        }

        /// <summary>
        /// Only the final character is checked. A last character that is not numeric, or any text
        /// longer than 10 characters, loses its last character. Assigning Text raises TextChanged
        /// again, so the check repeats: pasting 15 digits trims one character per pass until 10
        /// remain. Empty text makes text[-1] throw, which is caught, so the text is left as it is.
        /// </summary>
        private void Entry_TextChanged_1(object sender, TextChangedEventArgs e)
        {
                try
                {
                    string text = ((Entry)sender).Text;
                    // Char.IsNumber accepts any Unicode numeric character, not only the ASCII
                    // digits 0 to 9.
                    if (((Entry)sender).Text.Length > 10 ||!Char.IsNumber(text[text.Length - 1]))
                    {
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
        /// <summary>
        /// Parent becomes null when the page is removed from its container, for example when it is
        /// popped from navigation. This repeats the "pop" teardown so the page stops receiving
        /// messages after removal.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();

            // The cast requires BindingContext to be an OrderFuelViewModel when the page is
            // detached. A null context throws on the member access.
            if (Parent == null)
            {
                Messenger.Default.Send<string, OrderFuelViewModel>("Unregister");
                Messenger.Default.Unregister<string>(this);
                ((OrderFuelViewModel)this.BindingContext).unloaded = true;
            }
        }

        /// <summary>
        /// Only the constant 0 is sent, not the selected index, so the receiver must read the
        /// picker selection through its own bindings.
        /// </summary>
        private void pickDeliveryStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            Messenger.Default.Send<int, OrderFuelViewModel>(0);

        }

        private void Entry_Focused_1(object sender, FocusEventArgs e)
        {
            // Focusing this entry clears the amount before announcing "Entered", so the user
            // always starts typing into an empty field.
            AmountEntry.Text = "";
            Messenger.Default.Send<string, OrderFuelViewModel>("Entered");
        }

        private sealed partial class ac {
            /// <summary>
            /// Builds a ViewCell holding a grid of four equal columns. The columns are labels bound
            /// to Name, Amount, Tax and Total, in that order. Bindings have no source set, so they
            /// resolve against each row's item.
            /// </summary>
            internal object LoadDataTemplate() {
                Xamarin.Forms.ColumnDefinition _ColumnDefinition1;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_ColumnDefinition1 = new global::Xamarin.Forms.ColumnDefinition(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 267, 70);
                Xamarin.Forms.ColumnDefinition _ColumnDefinition2;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_ColumnDefinition2 = new global::Xamarin.Forms.ColumnDefinition(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 268, 70);
                Xamarin.Forms.ColumnDefinition _ColumnDefinition3;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_ColumnDefinition3 = new global::Xamarin.Forms.ColumnDefinition(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 269, 70);
                Xamarin.Forms.ColumnDefinition _ColumnDefinition4;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_ColumnDefinition4 = new global::Xamarin.Forms.ColumnDefinition(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 270, 70);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension1;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension1 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 273, 72);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension2;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension2 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 274, 72);
                Xamarin.Forms.Label _Label1;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Label1 = new global::Xamarin.Forms.Label(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 272, 66);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension3;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension3 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 279, 72);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension4;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension4 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 280, 72);
                Xamarin.Forms.Label _Label2;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Label2 = new global::Xamarin.Forms.Label(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 278, 66);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension5;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension5 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 285, 72);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension6;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension6 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 286, 72);
                Xamarin.Forms.Label _Label3;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Label3 = new global::Xamarin.Forms.Label(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 284, 66);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension7;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension7 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 291, 72);
                Xamarin.Forms.Xaml.BindingExtension _BindingExtension8;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_BindingExtension8 = new global::Xamarin.Forms.Xaml.BindingExtension(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 292, 72);
                Xamarin.Forms.Label _Label4;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Label4 = new global::Xamarin.Forms.Label(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 290, 66);
                Xamarin.Forms.Grid _Grid1;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_Grid1 = new global::Xamarin.Forms.Grid(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 265, 62);
                Xamarin.Forms.ViewCell _ViewCell1;
                Xamarin.Forms.Xaml.Diagnostics.VisualDiagnostics.RegisterSourceInfo(_ViewCell1 = new global::Xamarin.Forms.ViewCell(), new global::System.Uri("ViewModels/Views/OrderFuelView.xaml;assembly=phoneApp", global::System.UriKind.Relative), 263, 54);
                // A separate name scope per cell keeps element names inside one row from clashing
                // with those in other rows or on the page.
                global::Xamarin.Forms.Internals.NameScope __nameScope = new global::Xamarin.Forms.Internals.NameScope();
                global::Xamarin.Forms.Internals.NameScope.SetNameScope(_ViewCell1, __nameScope);
                // "*" gives each of the four columns an equal share of the row width.
                _ColumnDefinition1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                _Grid1.ColumnDefinitions.Add(_ColumnDefinition1);
                _ColumnDefinition2.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                _Grid1.ColumnDefinitions.Add(_ColumnDefinition2);
                _ColumnDefinition3.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                _Grid1.ColumnDefinitions.Add(_ColumnDefinition3);
                _ColumnDefinition4.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
                _Grid1.ColumnDefinitions.Add(_ColumnDefinition4);
                _Label1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
                _BindingExtension1.Path = "Name";
                global::Xamarin.Forms.BindingBase _BindingBase1 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension1).ProvideValue(null);
                _Label1.SetBinding(global::Xamarin.Forms.Label.TextProperty, _BindingBase1);
                // Every label's text colour binds to ForegroundColor, so a single item property
                // colours the whole row.
                _BindingExtension2.Path = "ForegroundColor";
                global::Xamarin.Forms.BindingBase _BindingBase2 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension2).ProvideValue(null);
                _Label1.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, _BindingBase2);
                _Label1.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14"));
                _Label1.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Label1.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Grid1.Children.Add(_Label1);
                _Label2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
                _BindingExtension3.Path = "Amount";
                global::Xamarin.Forms.BindingBase _BindingBase3 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension3).ProvideValue(null);
                _Label2.SetBinding(global::Xamarin.Forms.Label.TextProperty, _BindingBase3);
                _BindingExtension4.Path = "ForegroundColor";
                global::Xamarin.Forms.BindingBase _BindingBase4 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension4).ProvideValue(null);
                _Label2.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, _BindingBase4);
                _Label2.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14"));
                _Label2.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Label2.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Grid1.Children.Add(_Label2);
                _Label3.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 2);
                _BindingExtension5.Path = "Tax";
                global::Xamarin.Forms.BindingBase _BindingBase5 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension5).ProvideValue(null);
                _Label3.SetBinding(global::Xamarin.Forms.Label.TextProperty, _BindingBase5);
                _BindingExtension6.Path = "ForegroundColor";
                global::Xamarin.Forms.BindingBase _BindingBase6 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension6).ProvideValue(null);
                _Label3.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, _BindingBase6);
                _Label3.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14"));
                _Label3.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Label3.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Grid1.Children.Add(_Label3);
                _Label4.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 3);
                _BindingExtension7.Path = "Total";
                global::Xamarin.Forms.BindingBase _BindingBase7 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension7).ProvideValue(null);
                _Label4.SetBinding(global::Xamarin.Forms.Label.TextProperty, _BindingBase7);
                _BindingExtension8.Path = "ForegroundColor";
                global::Xamarin.Forms.BindingBase _BindingBase8 = ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)_BindingExtension8).ProvideValue(null);
                _Label4.SetBinding(global::Xamarin.Forms.Label.TextColorProperty, _BindingBase8);
                _Label4.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, new global::Xamarin.Forms.FontSizeConverter().ConvertFromInvariantString("14"));
                _Label4.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Label4.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"));
                _Grid1.Children.Add(_Label4);
                // The grid becomes the cell's content. The returned object is the ViewCell, which
                // is what DataTemplate hands to the list for each item.
                _ViewCell1.View = _Grid1;
                return _ViewCell1;
            }
        }
    }
}
