/*
 * Home page code-behind that hides back navigation, lays out five icon buttons by orientation, and
 * runs a looping ticker over a horizontally scrolled stack of labels once the page first appears.
 * Any string sent through the default messenger logs the user out, as does the toolbar item.
 * Scrolls and button clicks reset the inactivity timer. LoadData needs BindingContext to be a
 * HomeViewModel.
 */
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Mvvm;
using phoneApp.ViewModels;
using phoneApp.Services;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : ContentPage
    {
        /// <summary>
        /// Lets only the first OnAppearing start the ticker, so returning to this page does not
        /// start a second loop.
        /// </summary>
        bool canScroll = false;
        LoginModel _model;
        public HomeView(LoginModel model)
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);

            // Any string message triggers logout, whatever its content.
            Messenger.Default.Register<string>(this, action => ReceiveMessage(action));

            _model = model;
        }

        protected override bool OnBackButtonPressed(){
            // Returning true swallows the hardware back press, so the user cannot go back past
            // this page.
            return true;
        }
        public async Task LoadData()
        {
           // Passes the model kept from the constructor; the cast throws if BindingContext is
           // another type.
           await ((HomeViewModel)BindingContext).LoadData(_model);
        }


        void ContentPage_SizeChanged(object sender, EventArgs e)
        {
            // Landscape puts icons left of the text; a square page counts as portrait and puts
            // them on top.
            if (Height < Width)
            {
                AccountButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0);
                DeliveryButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0);
                ServiceButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0);
                PaymentButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0);
                ProfileButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Left, 0);
            }
            else
            {
                AccountButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0);
                DeliveryButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0);
                ServiceButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0);
                PaymentButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0);
                ProfileButton.ContentLayout = new Button.ButtonContentLayout(Button.ButtonContentLayout.ImagePosition.Top, 0);
            }

            // The stack alternates message labels at even indexes with spacer labels at odd ones.
            // Each spacer pads its message to the viewport width, so a 250-wide message in a
            // 400-wide scroll view gets a 150 spacer, while a wider message gets 0. The bound
            // keeps i + 1 in range.
            for (int i = 0;i <= stack.Children.Count - 2; i+=2)
            {
                if(((Label)stack.Children[i]).Width < scroll2.Width)
                {
                    ((Label)stack.Children[i + 1]).WidthRequest = scroll2.Width - ((Label)stack.Children[i]).Width;
                }
                else
                {
                    ((Label)stack.Children[i + 1]).WidthRequest = 0;
                }
            }
        }

        void ReceiveMessage(string s)
        {
            PopAll();
        }

        async private void PopAll()
        {
            LoginView.Logout();
        }
        private void LogoutButton_Clicked(object sender, EventArgs e)
        {
            // The returned task is not awaited.
            Navigation.PopToRootAsync();
        }

        public async Task StartTheScroll()
        {
            await StartScrolling();
        }
        public async Task StartScrolling()
        {
            // Holds the first message, at index 0, for three seconds before moving on.
            await Task.Delay(3000);

            // Stops once this page's parent is no longer the app's main page; this is checked only
            // between steps, so pending delays finish first.
            for (int i = 2; i < stack.Children.Count && Parent == Application.Current.MainPage; i += 2)
            {
                await scroll2.ScrollToAsync(stack.Children[i], ScrollToPosition.Start, true);

                // A message wider than the viewport is shown from its start, then scrolled to its
                // end, two seconds each.
                if (((Label)stack.Children[i]).Width > scroll2.Width)
                {
                    await Task.Delay(2000);
                    await scroll2.ScrollToAsync(stack.Children[i], ScrollToPosition.End, true);
                    await Task.Delay(2000);
                }
                else
                    await Task.Delay(3000);

                // Wraps after the last message. Setting i to 0 lets the i += 2 step land on 2
                // again, so the loop runs until the page leaves the app's navigation. The jump
                // back to the start is not animated.
                if (i + 2 == stack.Children.Count)
                {
                    i = 0;
                    await scroll2.ScrollToAsync(stack.Children[0], ScrollToPosition.Start, false);
                    await Task.Delay(3000);
                }

            }




        }
        protected override void OnAppearing()
        {
            if (canScroll == false)
                StartTheScroll();
            canScroll = true;

            
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void scroll_Scrolled(object sender, ScrolledEventArgs e)
        {
            // User scrolling counts as activity for the inactivity timer.
            InactivityHandler.Reset();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            
        }

        void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            LoginView.Logout();
        }
    }
}
