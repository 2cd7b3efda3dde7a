using phoneApp.Controls;
using phoneApp.Models;
using phoneApp.StaticProperties;
using phoneApp.ViewModels.Views;
using Plugin.RegisterPushNotifications;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    public partial class OrderFuelPaymentView : ContentPage
    {
        private static DataTemplate CreateCustomerAccountItemTemplate()
        {
            // The factory runs once per row, giving every row its own cell.
            return new DataTemplate(CreateAccountCell);
        }

        private static DataTemplate CreateBankAccountItemTemplate()
        {
            return new DataTemplate(CreateAccountCell);
        }

        /// <summary>
        /// Both lists share this one row layout, so changing it alters customer and bank account
        /// rows alike.
        /// </summary>
        private static object CreateAccountCell()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Vertical };
            // Row colours come from each item's own BackgroundColor and ForegroundColor
            // properties; an item lacking them leaves the row and text at their defaults.
            layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            layout.Children.Add(CreateCenteredLabel("Text"));
            layout.Children.Add(CreateCenteredLabel("Description"));
            return new ViewCell { View = layout };
        }

        /// <summary>
        /// textPath names the bound item property, for example "Text".
        /// </summary>
        private static Label CreateCenteredLabel(string textPath)
        {
            var label = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty, textPath);
            label.SetBinding(Label.TextColorProperty, "ForegroundColor");
            return label;
        }
    }
}
