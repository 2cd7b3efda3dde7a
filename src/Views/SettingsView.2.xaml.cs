using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentPage
    {
        void __InitComponentRuntime()
        {
            // The XAML must be loaded before the lookups below, because FindByName only finds
            // named elements once the markup has built them.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(global::phoneApp.Views.SettingsView));
            // The names must match the x:Name values in the XAML exactly; a mismatch leaves the
            // field null.
            pickInvoiceFormat = this.FindByName<global::Xamarin.Forms.ListView>("pickInvoiceFormat");
            pickStatementFormat = this.FindByName<global::Xamarin.Forms.ListView>("pickStatementFormat");
        }

        private DataTemplate CreateInvoiceFormatTemplate()
        {
            // The factory runs once per created cell, so each row gets its own label and layout.
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 20,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                // The binding paths are resolved by name against each item, so an item without
                // Name, ForegroundColor or BackgroundColor shows defaults with no error.
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLabel.SetBinding(Label.TextColorProperty, "ForegroundColor");

                var layout = new StackLayout { Orientation = StackOrientation.Vertical };
                // The colour is bound on the layout, not the label, so it fills the whole row
                // behind the centred text.
                layout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
                layout.Children.Add(nameLabel);

                return new ViewCell { View = layout };
            });
        }

        private DataTemplate CreateStatementFormatTemplate()
        {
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
