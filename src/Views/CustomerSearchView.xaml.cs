/*
 * Builds a customer search page entirely in code inside InitializeComponent, with no XAML
 * involved, and lets Prism's ViewModelLocator attach the view model that every binding on the page
 * reads. The page stacks three layers in one grid cell: a themed background, a scrolling column of
 * frames, and a busy overlay. The scrolling column holds the search form, a conditionally visible
 * "View Customer Info" button, and a results list whose header and rows share the same column
 * proportions. Search input, toggles, commands, list contents, selection and visibility all flow
 * through bindings, so the view model drives behaviour. Code-behind handles only logout and calls
 * InactivityHandler.Reset from the scroll and list events.
 */
using Xamarin.Forms;
using Prism.Mvvm;

namespace phoneApp.Views
{
	public partial class CustomerSearchView : ContentPage
	{
		/// <summary>
		/// Set in InitializeComponent and hooked to scroll_Scrolled there; it stays null until the
		/// constructor has run InitializeComponent.
		/// </summary>
		private ScrollView scroll;
		/// <summary>
		/// Outer frame of the search form; its 0.9 opacity applies to everything nested inside it.
		/// </summary>
		private Frame info;
		/// <summary>
		/// Outer frame of the results table; unlike frame2 it has no visibility binding, so it is
		/// always laid out.
		/// </summary>
		private Frame frame;
		/// <summary>
		/// Wraps the "View Customer Info" button; its IsVisible follows the view model's
		/// ViewCustButtonVisible property.
		/// </summary>
		private Frame frame2;
		/// <summary>
		/// Refers to the same ListView instance as the local customerList built in
		/// InitializeComponent, which wires its ItemAppearing and ItemSelected events to the
		/// handlers below.
		/// </summary>
		private ListView pickCustSearchHistory;

		/// <summary>
		/// Every control, binding and event subscription is created by InitializeComponent, so
		/// nothing on the page exists before this call returns.
		/// </summary>
		public CustomerSearchView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Both toolbar items share this handler, and it tells them apart only by their Text. The
		/// first item never gets a Text, so clicking it does nothing here, while the item whose
		/// Text is "Logout" calls LoginView.Logout.
		/// </summary>
		void ToolbarItem_Clicked(object sender, System.EventArgs e)
		{
			// The direct cast assumes the handler is attached only to ToolbarItem senders, which
			// holds for both items added in InitializeComponent.
			if (((ToolbarItem)sender).Text == "Logout")
			{
				LoginView.Logout();
			}
		}

		/// <summary>
		/// Scrolling the page's single ScrollView is one of three user actions that reach
		/// InactivityHandler.Reset; the handler does nothing else.
		/// </summary>
		void scroll_Scrolled(object sender, ScrolledEventArgs e)
		{
			phoneApp.Services.InactivityHandler.Reset();
		}

		/// <summary>
		/// Raised each time a row of the results list comes on screen, so scrolling through the
		/// list also calls InactivityHandler.Reset.
		/// </summary>
		void pickCustSearchHistory_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			phoneApp.Services.InactivityHandler.Reset();
		}

		/// <summary>
		/// Only calls InactivityHandler.Reset; the selected item itself reaches the view model
		/// through the two-way SelectedItem binding on SearchItemSelected, not through this
		/// handler.
		/// </summary>
		void pickCustSearchHistory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			phoneApp.Services.InactivityHandler.Reset();
		}

		/// <summary>
		/// Builds the whole visual tree from the top down, each control configured and then added
		/// to its parent. The resulting nesting is loader grid &gt; scroll &gt; layout &gt; the
		/// three frames (info, frame2, frame), with busyView placed last so that it draws over the
		/// rest. The Application.Current.Resources indexer throws if a key is missing, and the cast
		/// to Color throws if the value is not a Color, so every theme key used here must exist as
		/// a Color resource.
		/// </summary>
		private void InitializeComponent ()
		{
            // Must come before any binding can resolve: Prism finds the view model that matches
            // this view and sets it as BindingContext, and every SetBinding below then reads from
            // that object.
            ViewModelLocator.SetAutowireViewModel(this, true);
            Title = "Customer Search";     
            // SetAppThemeColor stores both colours and applies the light or dark one according to
            // the current OS theme, switching automatically when the theme changes.
            this.SetAppThemeColor(BackgroundColorProperty, (Color)Application.Current.Resources["LightPageBackgroundColor"], (Color)Application.Current.Resources["DarkPageBackgroundColor"]);
            //Toolbar items
            var tbitem1 = new ToolbarItem();
            // tbitem1 is given no Text and no command, so ToolbarItem_Clicked's "Logout" test
            // never matches when it is clicked.
            tbitem1.Order = ToolbarItemOrder.Primary;
            tbitem1.Clicked += ToolbarItem_Clicked;
            ToolbarItems.Add(tbitem1);



            var tbitem2 = new ToolbarItem();
            // The handler compares against this exact string, so changing the label text here also
            // requires changing the comparison in ToolbarItem_Clicked.
            tbitem2.SetValue(MenuItem.TextProperty, "Logout");
            tbitem2.Order = ToolbarItemOrder.Primary;
            tbitem2.Clicked += ToolbarItem_Clicked;
            ToolbarItems.Add(tbitem2);
            // Background  
            var absBg = new AbsoluteLayout();
            // Full-size proportional bounds (0,0,1,1) stretch this layer over the page; it sits in
            // the same grid cell as the content and the overlay, underneath both.
            absBg.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            absBg.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 1, 1));
            absBg.SetAppThemeColor(AbsoluteLayout.BackgroundColorProperty, (Color)Application.Current.Resources["LightPageBackgroundColor"], (Color)Application.Current.Resources["DarkPageBackgroundColor"]);
            // The scroll view is stored in a field so that its Scrolled event can reach
            // scroll_Scrolled.
            scroll = new ScrollView();
            // Subscribed here and never unsubscribed; the page and its scroll view share a
            // lifetime.
            scroll.Scrolled += scroll_Scrolled;
            // Main layout
            var layout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Padding = 4,
                WidthRequest = 700
            };

            // info, frame2 and frame each use the same double-frame pattern: an outer frame with 2
            // padding and 0.9 opacity around an inner frame that carries the themed background
            // colour.
            info = new Frame();
            info.CornerRadius = 2;
            info.Padding = 2;
            info.Opacity = 0.9;

            // FillAndExpand lets the inner frame take the height the outer frame gives it.
            var infoFrame = new Frame();
            infoFrame.CornerRadius = 2;
            infoFrame.VerticalOptions = LayoutOptions.FillAndExpand;
            infoFrame.SetAppThemeColor(Frame.BackgroundColorProperty, (Color)Application.Current.Resources["LightFrameBackgroundColor"], (Color)Application.Current.Resources["DarkFrameBackgroundColor"]);

            // Vertical stack with four children in order: the header label, the toggle grid, the
            // search field grid and an empty footer grid.
            var searchLayout = new StackLayout();

            var header = new Label { Text = "Search By:" };
            header.FontSize = 20;
            header.FontAttributes = FontAttributes.Bold;
            header.HorizontalTextAlignment = TextAlignment.Center;
            header.HorizontalOptions = LayoutOptions.CenterAndExpand;


            searchLayout.Children.Add(header);

            // Person or Toggle
            var toggles = new Grid();
            // Four equal star columns, each a quarter of the width. The two switches sit in
            // columns 1 and 2, so columns 0 and 3 stay empty and act as side margins that centre
            // the pair.
            toggles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            toggles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            toggles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            toggles.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var locationToggle = new StackLayout();
            // Grid.Column is set as an attached value so that adding the stack to toggles.Children
            // places it in the second column; without it the stack would default to column 0.
            locationToggle.SetValue(Grid.ColumnProperty, 1);
            // The whole "By Location" column appears only while the view model's GallonsVisible is
            // true.
            locationToggle.SetBinding(StackLayout.IsVisibleProperty, new Binding("GallonsVisible"));

            var locationLabel = new Label { Text = "By Location" };
            locationLabel.FontAttributes = FontAttributes.Bold;
            locationLabel.HorizontalTextAlignment = TextAlignment.Center;
            locationLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            locationToggle.Children.Add(locationLabel);

            var locationSwitch = new Switch();
            locationSwitch.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // Switch.IsToggled binds two-way by default, so flipping the switch writes
            // LocationToggled back to the view model, and view-model changes move the switch.
            locationSwitch.SetBinding(Switch.IsToggledProperty, "LocationToggled");
            locationToggle.Children.Add(locationSwitch);

            toggles.Children.Add(locationToggle);

            var priceToggle = new StackLayout();
            // The "By Billing" column follows PriceVisible for visibility, although its switch is
            // bound to BillingToggled.
            priceToggle.SetValue(Grid.ColumnProperty, 2);
            priceToggle.SetBinding(StackLayout.IsVisibleProperty, new Binding("PriceVisible"));

            var priceLabel = new Label { Text = "By Billing" };
            priceLabel.FontAttributes = FontAttributes.Bold;
            priceLabel.HorizontalTextAlignment = TextAlignment.Center;
            priceLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            priceToggle.Children.Add(priceLabel);

            var priceSwitch = new Switch();
            priceSwitch.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // Two-way by default like the location switch, so BillingToggled tracks the switch
            // state in both directions.
            priceSwitch.SetBinding(Switch.IsToggledProperty, "BillingToggled");
            priceToggle.Children.Add(priceSwitch);

            toggles.Children.Add(priceToggle);

            searchLayout.Children.Add(toggles);



            // Search Fields
            var searchFields = new Grid();
            // Star weights 1:2:1 give the middle column half of the grid width. For example, with
            // about 700 units available, the fields column is about 350 wide with about 175 empty
            // on each side.
            searchFields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchFields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            searchFields.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var looseGasFields = new StackLayout();
            // All entries, labels and both buttons stack vertically in the middle column.
            looseGasFields.SetValue(Grid.ColumnProperty, 1);

            var lgLastNameLabel = new Label { Text = "Last Name" };
            lgLastNameLabel.FontAttributes = FontAttributes.Bold;
            lgLastNameLabel.HorizontalTextAlignment = TextAlignment.Center;
            lgLastNameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            looseGasFields.Children.Add(lgLastNameLabel);

            var lgLastNameField = new Entry();
            // Entry.Text binds two-way by default, so each keystroke updates LastName on the view
            // model. The other six entries follow the same pattern for FirstName, Street, City,
            // PhoneNumber, ZipCode and CustomerNumber.
            lgLastNameField.SetBinding(Entry.TextProperty, new Binding("LastName"));
            looseGasFields.Children.Add(lgLastNameField);

            var lgFirstNameLabel = new Label { Text = "First Name" };
            lgFirstNameLabel.FontAttributes = FontAttributes.Bold;
            lgFirstNameLabel.HorizontalTextAlignment = TextAlignment.Center;
            lgFirstNameLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            looseGasFields.Children.Add(lgFirstNameLabel);

            var lgFirstNameField = new Entry();
            lgFirstNameField.SetBinding(Entry.TextProperty, new Binding("FirstName"));
            looseGasFields.Children.Add(lgFirstNameField);

            var lgStreetLabel = new Label { Text = "Street" };
            lgStreetLabel.FontAttributes = FontAttributes.Bold;
            lgStreetLabel.HorizontalTextAlignment = TextAlignment.Center;
            lgStreetLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            looseGasFields.Children.Add(lgStreetLabel);

            var lgStreetField = new Entry();
            lgStreetField.SetBinding(Entry.TextProperty, new Binding("Street"));
            looseGasFields.Children.Add(lgStreetField);

            var lgCityLabel = new Label { Text = "City" };
            lgCityLabel.FontAttributes = FontAttributes.Bold;
            lgCityLabel.HorizontalTextAlignment = TextAlignment.Center;
            lgCityLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            looseGasFields.Children.Add(lgCityLabel);

            var lgCityField = new Entry();
            lgCityField.SetBinding(Entry.TextProperty, new Binding("City"));
            looseGasFields.Children.Add(lgCityField);

            var lgPhoneNumberLabel = new Label { Text = "Phone Number" };
            lgPhoneNumberLabel.FontAttributes = FontAttributes.Bold;
            lgPhoneNumberLabel.HorizontalTextAlignment = TextAlignment.Center;
            lgPhoneNumberLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            looseGasFields.Children.Add(lgPhoneNumberLabel);

            var lgPhoneNumberField = new Entry();
            lgPhoneNumberField.SetBinding(Entry.TextProperty, new Binding("PhoneNumber"));
            looseGasFields.Children.Add(lgPhoneNumberField);

            var lgZipCodeLabel = new Label { Text = "Zip Code" };
            lgZipCodeLabel.FontAttributes = FontAttributes.Bold;
            lgZipCodeLabel.HorizontalTextAlignment = TextAlignment.Center;
            lgZipCodeLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            looseGasFields.Children.Add(lgZipCodeLabel);

            var lgZipCodeField = new Entry();
            lgZipCodeField.SetBinding(Entry.TextProperty, new Binding("ZipCode"));
            looseGasFields.Children.Add(lgZipCodeField);

            var lgCustomerNumberLabel = new Label { Text = "Customer Number" };
            lgCustomerNumberLabel.FontAttributes = FontAttributes.Bold;
            lgCustomerNumberLabel.HorizontalTextAlignment = TextAlignment.Center;
            lgCustomerNumberLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            looseGasFields.Children.Add(lgCustomerNumberLabel);

            var lgCustomerNumberField = new Entry();
            lgCustomerNumberField.SetBinding(Entry.TextProperty, new Binding("CustomerNumber"));
            looseGasFields.Children.Add(lgCustomerNumberField);

            // The button only shows the text and colours; the search itself runs in the bound
            // ShowCustomersCommand, which reads the entry values already pushed into the view
            // model.
            var searchButton = new Button();
            searchButton.SetValue(Button.TextProperty, "Show Customers");
            searchButton.SetAppThemeColor(Button.TextColorProperty, (Color)Application.Current.Resources["LightPrimaryButtonTextColor"], (Color)Application.Current.Resources["DarkPrimaryButtonTextColor"]);
            searchButton.SetAppThemeColor(Button.BackgroundColorProperty, (Color)Application.Current.Resources["LightPrimaryButtonBackgroundColor"], (Color)Application.Current.Resources["DarkPrimaryButtonBackgroundColor"]);
            searchButton.SetValue(Button.FontAttributesProperty, FontAttributes.Bold);

            // Binding by path means that if the view model exposes no ShowCustomersCommand
            // property the button has no command, and tapping it does nothing.
            searchButton.SetBinding(Button.CommandProperty, "ShowCustomersCommand");
            looseGasFields.Children.Add(searchButton);

            var clearButton = new Button();
            clearButton.SetValue(Button.TextProperty, "Clear");
            clearButton.SetAppThemeColor(Button.TextColorProperty, (Color)Application.Current.Resources["LightPrimaryButtonTextColor"], (Color)Application.Current.Resources["DarkPrimaryButtonTextColor"]);

            clearButton.SetAppThemeColor(Button.BackgroundColorProperty, (Color)Application.Current.Resources["LightPrimaryButtonBackgroundColor"], (Color)Application.Current.Resources["DarkPrimaryButtonBackgroundColor"]);

            clearButton.SetValue(Button.FontAttributesProperty, FontAttributes.Bold);

            // ClearCommand runs in the view model; any clearing of the entries on screen comes
            // back through their two-way Text bindings.
            clearButton.SetBinding(Button.CommandProperty, "ClearCommand");
            looseGasFields.Children.Add(clearButton);

            searchFields.Children.Add(looseGasFields);
            searchLayout.Children.Add(searchFields);

            var searchFooter = new Grid();
            searchFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchFooter.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchLayout.Children.Add(searchFooter);

            // The search form's wrapping order is searchLayout inside infoFrame inside info, and
            // only the outermost frame, info, is added to the page layout.
            infoFrame.Content = searchLayout;
            info.Content = infoFrame;
            layout.Children.Add(info);

            // Grid.Column 1 places the button in the wide middle column of ghLayout, which uses
            // the same 1:2:1 weights as the search fields so that both line up at the same width.
            var ghButton = new Button();
            ghButton.SetValue(Grid.ColumnProperty, 1);
            ghButton.SetValue(Button.TextProperty, "View Customer Info");
            ghButton.SetAppThemeColor(Button.TextColorProperty, (Color)Application.Current.Resources["LightPrimaryButtonTextColor"], (Color)Application.Current.Resources["DarkPrimaryButtonTextColor"]);
            ghButton.SetAppThemeColor(Button.BackgroundColorProperty, (Color)Application.Current.Resources["LightPrimaryButtonBackgroundColor"], (Color)Application.Current.Resources["DarkPrimaryButtonBackgroundColor"]);

            ghButton.SetValue(Button.FontAttributesProperty, FontAttributes.Bold);

            ghButton.SetBinding(Button.CommandProperty, "ViewCustInfoCommand");

            var ghLayout = new Grid();
            ghLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ghLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            ghLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ghLayout.Children.Add(ghButton);

            frame2 = new Frame();
            frame2.CornerRadius = 2;
            frame2.Padding = 2;
            frame2.Opacity = 0.9;
            frame2.VerticalOptions = LayoutOptions.Center;
            // This binding is the only control over when the "View Customer Info" panel is shown;
            // the button's action comes from ViewCustInfoCommand.
            frame2.SetBinding(Frame.IsVisibleProperty, new Binding("ViewCustButtonVisible"));

            var AFframe2 = new Frame();
            AFframe2.CornerRadius = 2;
            AFframe2.VerticalOptions = LayoutOptions.FillAndExpand;
            AFframe2.SetAppThemeColor(Frame.BackgroundColorProperty, (Color)Application.Current.Resources["LightFrameBackgroundColor"], (Color)Application.Current.Resources["DarkFrameBackgroundColor"]);

            var afContent2 = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            afContent2.Children.Add(ghLayout);
            AFframe2.Content = afContent2;
            frame2.Content = AFframe2;
            layout.Children.Add(frame2);


            // Outer frame of the results table; it has no binding of its own, and the list inside
            // it gets its rows and height from the view model.
            frame = new Frame();
            frame.CornerRadius = 2;
            frame.Padding = 2;
            frame.Opacity = 0.9;
            frame.VerticalOptions = LayoutOptions.Center;
            


            var AFframe = new Frame();
            AFframe.CornerRadius = 2;
            AFframe.VerticalOptions = LayoutOptions.FillAndExpand;
            AFframe.SetAppThemeColor(Frame.BackgroundColorProperty, (Color)Application.Current.Resources["LightFrameBackgroundColor"], (Color)Application.Current.Resources["DarkFrameBackgroundColor"]);

            var activityLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            // Column header row laid out as a separate grid above the list rather than as the
            // list's header.
            var headers = new Grid();
            // This path is resolved against the page's view model, unlike the identically named
            // binding in the row template, which is resolved against each list item.
            headers.SetBinding(Grid.BackgroundColorProperty, "BackgroundColor");
            // Weights 2:1:3:3:3:3 sum to 15. Cust # therefore takes 2/15 of the width, Loc # 1/15,
            // and each of the four text columns 3/15. The row template repeats the same weights so
            // that headers and cells line up, and changing one set without the other misaligns
            // them.
            headers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            headers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            headers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            headers.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });



            var custNumberLabel = new Label
            {
                Text = "Cust #",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center

            };
            // Header columns 0 to 5 match the Grid.Column values of the row template's labels
            // bound to CustomerNumber, LocationNumber, FirstName, LastName, Address and City, in
            // that order.
            custNumberLabel.SetValue(Grid.ColumnProperty, 0);
            headers.Children.Add(custNumberLabel);

            var siteNumberLabel = new Label
            {
                Text = "Loc #",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            siteNumberLabel.SetValue(Grid.ColumnProperty, 1);
            headers.Children.Add(siteNumberLabel);

            var firstNameLabel = new Label
            {
                Text = "First N",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center

            };
            firstNameLabel.SetValue(Grid.ColumnProperty, 2);
            headers.Children.Add(firstNameLabel);

            var lastNameLabel = new Label
            {
                Text = "Last N",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            lastNameLabel.SetValue(Grid.ColumnProperty, 3);
            headers.Children.Add(lastNameLabel);

            var addressLabel = new Label
            {
                Text = "Address",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            addressLabel.SetValue(Grid.ColumnProperty, 4);
            headers.Children.Add(addressLabel);

            var cityLabel = new Label
            {
                Text = "City",
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            cityLabel.SetValue(Grid.ColumnProperty, 5);
            headers.Children.Add(cityLabel);

            activityLayout.Children.Add(headers);

            var table = new Frame();



            // The black ContentView with 1 unit of padding shows as a thin black border around the
            // table frame it wraps.
            var tcContent = new ContentView();
            tcContent.BackgroundColor = Color.Black;
            tcContent.Padding = 1;
            tcContent.VerticalOptions = LayoutOptions.FillAndExpand;

            table.SetValue(Frame.CornerRadiusProperty, 4f);
            table.SetValue(Frame.OpacityProperty, 1.0);
            table.Padding = 2;
            table.VerticalOptions = LayoutOptions.Center;
            table.SetAppThemeColor(Frame.BackgroundColorProperty, (Color)Application.Current.Resources["LightFrameBackgroundColor"], (Color)Application.Current.Resources["DarkFrameBackgroundColor"]);
            // Also stored in pickCustSearchHistory so that the field and this local name refer to
            // one ListView.
            var customerList = new ListView();
            pickCustSearchHistory = customerList;
            // VisibilityConverter turns the string "True" into the boolean true, which is the same
            // as setting IsVisible to true directly.
            customerList.SetValue(ListView.IsVisibleProperty, new VisualElement.VisibilityConverter().ConvertFromInvariantString("True"));
            // Lets each row take the height its content measures instead of one fixed row height.
            customerList.HasUnevenRows = true;
            // The list sits inside a ScrollView, so its height is taken from the view model's
            // HeightRequest property instead of being left to fill the remaining screen.
            customerList.SetBinding(HeightRequestProperty, new Binding
            {
                Path = "HeightRequest"
            }) ;
            customerList.VerticalOptions = LayoutOptions.FillAndExpand;
            customerList.SeparatorColor = Color.Black;

            customerList.SetValue(ListView.BackgroundColorProperty, Color.White);
            // Both list events lead to InactivityHandler.Reset through the handlers above; they
            // pass nothing about the item itself.
            customerList.ItemAppearing += pickCustSearchHistory_ItemAppearing;
            customerList.ItemSelected += pickCustSearchHistory_ItemSelected;

            // Rows come only from the view model's SearchList. If that object raises collection
            // change notifications, the list updates as results change.
            customerList.SetBinding(ListView.ItemsSourceProperty, "SearchList");
            // TwoWay means a tap writes the chosen item to SearchItemSelected, and the view model
            // can also set or clear the selection itself.
            customerList.SetBinding(ListView.SelectedItemProperty, new Binding
            {
                Path = "SearchItemSelected",
                Mode = BindingMode.TwoWay
            });
                // The factory runs once for each cell the ListView creates, so every row gets its
                // own grid and labels whose BindingContext is one item from SearchList.
                var dt = new DataTemplate(() =>
                {
                    var grid = new Grid();
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                // Row background comes from each item's own BackgroundColor property, so items can
                // colour their rows individually.
                grid.SetBinding(Grid.BackgroundColorProperty, "BackgroundColor");

                // The font size is resolved per platform from NamedSize.Small; every cell label
                // uses the same bold, centred style.
                var customerNumberLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(size: NamedSize.Small, targetElementType: typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                customerNumberLabel.SetValue(Grid.ColumnProperty, 0);
                customerNumberLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                // This path is read from the list item, not the view model; the item must expose
                // CustomerNumber, LocationNumber, FirstName, LastName, Address and City for all
                // six cells to fill.
                customerNumberLabel.SetBinding(Label.TextProperty, "CustomerNumber");
                grid.Children.Add(customerNumberLabel);

                var rowSiteNumberLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(size: NamedSize.Small, targetElementType: typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                rowSiteNumberLabel.SetValue(Grid.ColumnProperty, 1);
                rowSiteNumberLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                rowSiteNumberLabel.SetBinding(Label.TextProperty, "LocationNumber");
                grid.Children.Add(rowSiteNumberLabel);

                var rowFirstNameLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(size: NamedSize.Small, targetElementType: typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                rowFirstNameLabel.SetValue(Grid.ColumnProperty, 2);
                rowFirstNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                rowFirstNameLabel.SetBinding(Label.TextProperty, "FirstName");
                grid.Children.Add(rowFirstNameLabel);

                var rowLastNameLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(size: NamedSize.Small, targetElementType: typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                rowLastNameLabel.SetValue(Grid.ColumnProperty, 3);
                rowLastNameLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                rowLastNameLabel.SetBinding(Label.TextProperty, "LastName");
                grid.Children.Add(rowLastNameLabel);

                var rowAddressLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(size: NamedSize.Small, targetElementType: typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                rowAddressLabel.SetValue(Grid.ColumnProperty, 4);
                rowAddressLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                rowAddressLabel.SetBinding(Label.TextProperty, "Address");
                grid.Children.Add(rowAddressLabel);

                var rowCityLabel = new Label { FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(size: NamedSize.Small, targetElementType: typeof(Label)), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                rowCityLabel.SetValue(Grid.ColumnProperty, 5);
                rowCityLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                rowCityLabel.SetBinding(Label.TextProperty, "City");
                grid.Children.Add(rowCityLabel);

                // Wrapping the grid in a ViewCell is what lets a ListView use it as a row.
                return new ViewCell { View = grid };
            });

            // The template is assigned after the ItemsSource binding. Rows created before this
            // point would use the default cell, so both are in place by the time the page is shown
            // and the context is applied.
            customerList.ItemTemplate = dt;
            table.Content = customerList;
            tcContent.Content = table;
            activityLayout.Children.Add(tcContent);

            AFframe.Content = activityLayout;
            frame.Content = AFframe;
            layout.Children.Add(frame);
            scroll.Content = layout;

            // Busy overlay
            var busyView = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The overlay layer is shown only while the view model's IsBusy is true; its children
            // bind to IsBusy as well.
            busyView.SetBinding(ContentView.IsVisibleProperty, "IsBusy");

            var busyLayout = new AbsoluteLayout();
            busyLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            busyLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 1, 1));

            // Half-opaque dark grey sheet stretched over the full overlay, so the page behind
            // stays faintly visible while work is in progress.
            var busyBackground = new StackLayout
            {
                Opacity = 0.5,
                Padding = 12,
                BackgroundColor = Color.DarkGray
            };
            busyBackground.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.All);
            busyBackground.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0, 0, 1, 1));
            busyBackground.SetBinding(StackLayout.IsVisibleProperty, "IsBusy");
            busyLayout.Children.Add(busyBackground);

            var busyIndicatorLayout = new StackLayout { Padding = 12 };
            // PositionProportional with x and y at 0.5 centres the element, and AutoSize lets it
            // take its own measured size. This keeps the spinner in the middle of the overlay at
            // any page size.
            busyIndicatorLayout.SetValue(AbsoluteLayout.LayoutFlagsProperty, AbsoluteLayoutFlags.PositionProportional);
            busyIndicatorLayout.SetValue(AbsoluteLayout.LayoutBoundsProperty, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            busyIndicatorLayout.SetBinding(StackLayout.IsVisibleProperty, "IsBusy");

            var busyIndicator = new ActivityIndicator { Opacity = 1 };
            // The spinner's colour comes from the view model's ActivityColor, and it runs only
            // while IsBusy is true.
            busyIndicator.SetBinding(ActivityIndicator.ColorProperty, "ActivityColor");
            busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyIndicator.SetBinding(ActivityIndicator.IsVisibleProperty, "IsBusy");
            busyIndicatorLayout.Children.Add(busyIndicator);
            busyLayout.Children.Add(busyIndicatorLayout);

            busyView.Content = busyLayout;

            // All three children share row 0 and column 0, so they stack in the order added:
            // background at the bottom, scrolling content in the middle, busy overlay on top.
            var loader = new Grid
            {
                Children = {
                        absBg,
                        scroll,
                        busyView
                   }
            };
            // Setting Content last hands the finished tree to the page in one step.
            Content = loader;
        }
	}
}
