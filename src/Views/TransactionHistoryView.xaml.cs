/*
 * Builds in code the row layout for a transaction list. The constructor loads the XAML, then gives
 * transactionList a template whose cells come from CreateTransactionCell. Each cell is a
 * four-column grid of labels bound to the row item's properties, wrapped in a padded stack.
 * CreateCellLabel supplies the shared font, alignment, column and text-colour bindings.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TransactionHistoryView : ContentPage
	{
		public TransactionHistoryView ()
		{
			InitializeComponent ();
			// This must follow InitializeComponent, because transactionList is only set once the
			// XAML has loaded.
			transactionList.ItemTemplate = new DataTemplate (CreateTransactionCell);
		}

		private static ViewCell CreateTransactionCell ()
		{
			var grid = new Grid ();
			grid.SetBinding (VisualElement.BackgroundColorProperty, "BackgroundColor");
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

			grid.Children.Add (CreateCellLabel ("Date", 0));
			grid.Children.Add (CreateCellLabel ("ID", 1));
			grid.Children.Add (CreateCellLabel ("Description", 2));

			// The sale and payment totals both sit in column 3, and their visibility bindings pick
			// which one shows; if both flags are true, the labels overlap.
			var saleTotalLabel = CreateCellLabel ("SaleTotal", 3);
			saleTotalLabel.SetBinding (VisualElement.IsVisibleProperty, "SubTotalVisible");
			grid.Children.Add (saleTotalLabel);

			var paymentTotalLabel = CreateCellLabel ("PaymentTotal", 3);
			paymentTotalLabel.SetBinding (VisualElement.IsVisibleProperty, "PaymentVisible");
			grid.Children.Add (paymentTotalLabel);

			// The 2-unit padding lets BackgroundColor2 show as a thin border around the grid's
			// BackgroundColor.
			var stack = new StackLayout { Padding = new Thickness (2) };
			stack.SetBinding (VisualElement.BackgroundColorProperty, "BackgroundColor2");
			stack.Children.Add (grid);

			return new ViewCell { View = stack };
		}

		private static Label CreateCellLabel (string textPath, int column)
		{
			var label = new Label
			{
				FontSize = 12,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn (label, column);
			label.SetBinding (Label.TextProperty, textPath);
			label.SetBinding (Label.TextColorProperty, "ForegroundColor");
			return label;
		}
	}
}
