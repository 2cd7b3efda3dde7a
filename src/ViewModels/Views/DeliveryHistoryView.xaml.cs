/*
 * Shows a tank's delivery history. The constructor builds the list's row template in code, sets a
 * new DeliveryHistoryViewModel as the page's binding context, then starts loading without waiting.
 * When the view model's LoadData finishes, its result becomes the binding context of the
 * yearlyTotals panel. Each row is a four-column grid of bold labels bound to the item's Date, Qty,
 * Description and Price.
 */
using System.Threading.Tasks;
using phoneApp.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.ViewModels.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveryHistoryView : ContentPage
	{
		/// <summary>
		/// The page's namespace gives no view model by convention, so it sets its own and loads the
		/// tank's history; the yearly totals LoadData returns fill the totals panel.
		/// </summary>
		public DeliveryHistoryView(int custFuelId, LoginModel loginModel)
		{
			InitializeComponent();
			// The DataTemplate calls LoadDataTemplate once per row, so each row gets its own grid
			// and labels.
			deliveryList.ItemTemplate = new DataTemplate(new DeliveryItemTemplate().LoadDataTemplate);
			BindingContext = new DeliveryHistoryViewModel();
			// The task is discarded, so the constructor returns before loading ends.
			_ = LoadData(custFuelId, loginModel);
		}

		private async Task LoadData(int custFuelId, LoginModel loginModel)
		{
			// The cast depends on the constructor setting BindingContext before this call.
			yearlyTotals.BindingContext = await ((DeliveryHistoryViewModel)BindingContext).LoadData(custFuelId, loginModel);
		}

		private sealed class DeliveryItemTemplate
		{
			internal object LoadDataTemplate()
			{
				var grid = new Grid
				{
					VerticalOptions = LayoutOptions.Start,
					HeightRequest = 50d
				};
				// Each row's background comes from the item's own BackgroundColor property.
				grid.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
				// Star widths 3:2:3:2 give Date and Description 30% of the row each, and Qty and
				// Price 20% each.
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

				grid.Children.Add(CreateLabel("Date", LayoutOptions.Center, 0));
				grid.Children.Add(CreateLabel("Qty", LayoutOptions.Center, 1));
				grid.Children.Add(CreateLabel("Description", LayoutOptions.FillAndExpand, 2));
				grid.Children.Add(CreateLabel("Price", LayoutOptions.FillAndExpand, 3));

				var cell = new ViewCell();
				cell.View = grid;
				return cell;
			}

			private static Label CreateLabel(string path, LayoutOptions horizontalOptions, int column)
			{
				var label = new Label
				{
					FontSize = 12d,
					FontAttributes = FontAttributes.Bold,
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Color.Black,
					HorizontalOptions = horizontalOptions,
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalOptions = LayoutOptions.Center
				};
				label.SetBinding(Label.TextProperty, path);
				// The column index must match the column order added in LoadDataTemplate.
				Grid.SetColumn(label, column);
				return label;
			}
		}
	}
}
