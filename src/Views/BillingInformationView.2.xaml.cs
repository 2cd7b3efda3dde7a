using phoneApp.Models;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BillingInformationView : ContentPage
    {
        public BillingInformationView()
        {
            InitializeComponent();
            // Each card name is wrapped in an anonymous object with a Name property so a binding
            // by the path "Name" can read it; a bare string has no such property.
            CardCompany.ItemsSource = (new[] { "Visa/Mastercard", "American Express" })
                .Select(_ => new { Name = _}).ToList();
            // App.CurrentClient must already be set when this page is built, or these lines throw.
            pickCustAccounts.ItemsSource = App.CurrentClient.CustomerAcctList;
            pickBankAccounts.ItemsSource = App.CurrentClient.BankAcctList;
        }

        /// <summary>
        /// Paths are resolved against each row's BindingContext; a row lacking a named property
        /// leaves that value at its default without error.
        /// </summary>
        private static ViewCell CreateAccountCell()
        {
            var layout = new StackLayout { Orientation = StackOrientation.Vertical };
            layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            var textLabel = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            textLabel.SetBinding(Label.TextProperty, "Text");
            textLabel.SetBinding(Label.TextColorProperty, "ForegroundColor");
            layout.Children.Add(textLabel);

            var descriptionLabel = new Label
            {
                FontSize = 14,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            // Both labels share one ForegroundColor so a row's text and description always match.
            descriptionLabel.SetBinding(Label.TextColorProperty, "ForegroundColor");
            layout.Children.Add(descriptionLabel);

            return new ViewCell { View = layout };
        }
    }
}
