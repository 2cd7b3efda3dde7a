using Xamarin.Forms;

namespace phoneApp.Views
{
    public partial class BillingInformationView : ContentPage
    {
        private sealed partial class BillingItemTemplate
        {
            /// <summary>
            /// Builds one row of the saved payment methods list; the returned object is a ViewCell,
            /// so the list treats it as its cell. Every binding path is resolved against the row's
            /// data item, so each item must expose these property names.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };
                // Binds the background to the item so each row can have its own colour.
                stackLayout.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

                var lblText = new Label
                {
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblText.SetBinding(Label.TextProperty, "Text");
                // Both labels take the same colour as the primary note, so a row's text always
                // appears in one colour.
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

                var lblPrimary = new Label
                {
                    Text = "*Primary Payment Method",
                    FontSize = 14,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblPrimary.SetBinding(Label.TextColorProperty, "ForegroundColor");
                // The note text is fixed; only this binding decides whether the row shows it.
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
