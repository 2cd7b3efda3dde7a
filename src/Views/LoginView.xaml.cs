/*
 * Code-behind for the login page: it toggles between the hidden and visible password fields,
 * navigates to the account, sign-up and forgot-password pages when view models send
 * MessagingCenter messages, and loads login data once the page has a platform renderer. The
 * navigation subscriptions are added in OnAppearing and removed in OnDisappearing, so they are
 * live only while the page is showing. A separate Messenger registration made in the constructor
 * pops the stack back to the root page, and the static Logout rebuilds the main page around a new
 * login page.
 */
using System;
using System.ComponentModel;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.AppCenter;
using phoneApp.CustomRenderer;
using phoneApp.Services;
using phoneApp.ViewModels;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        private readonly INavigationService _navigationservice;

        public LoginView()
        {
            InitializeComponent();

            // Every string sent through the default Messenger reaches this handler whatever its
            // text, because ReceiveMessage ignores the string and only pops to the root page.
            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));

        }

        private void ReceiveMessage(string s)
        {
            this.Navigation.PopToRootAsync();
        }

        public static void Logout()
        {
            // Replacing MainPage discards the whole current navigation stack and starts a fresh
            // TransitionNavigationPage with a new login page as its root.
            Application.Current.MainPage = new TransitionNavigationPage(new LoginView());
        }

        public void ShowPasswordToggle(object sender, EventArgs args)
        {
            // The two password entries are kept in opposite visibility states; whichever is
            // showing now decides the flip, and the button text then names the next action.
            bool passwordShow = passwordHidden.IsVisible;
            if (passwordShow)
            {
                passwordHidden.IsVisible = false;
                passwordVisible.IsVisible = true;
                passwordToggle.Text = "Hide Password";
            }
            else
            {
                passwordHidden.IsVisible = true;
                passwordVisible.IsVisible = false;
                passwordToggle.Text = "Show Password";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The flag is cleared every time the login page appears.
            TimeoutService.runLoop = false;

            // Each handler copies the message's transition type onto the parent page before
            // pushing, so the push uses that transition; if the parent is not a
            // TransitionNavigationPage, nothing is pushed.
            MessagingCenter.Subscribe<phoneApp.ViewModels.BaseViewModel, phoneApp.CustomRenderer.TransitionType>(this, "MultipleAccountsView", (sender, arg) =>
            {
                var parent = this.Parent as TransitionNavigationPage;
                if (parent != null)
                {
                    parent.TransitionType = arg;
                    this.Navigation.PushAsync(new MultipleAccountsView());
                }
            });

            MessagingCenter.Subscribe<phoneApp.ViewModels.BaseViewModel, phoneApp.CustomRenderer.TransitionType>(this, "SignupView", (sender, arg) =>
            {
                var parent = this.Parent as TransitionNavigationPage;
                if (parent != null)
                {
                    parent.TransitionType = arg;
                    this.Navigation.PushAsync(new SignupView());
                }
            });

            MessagingCenter.Subscribe<phoneApp.ViewModels.BaseViewModel, phoneApp.CustomRenderer.TransitionType>(this, "ForgotpasswordView", (sender, arg) =>
            {
                var parent = this.Parent as TransitionNavigationPage;
                if (parent != null)
                {
                    parent.TransitionType = arg;
                    this.Navigation.PushAsync(new ForgotpasswordView());
                }
            });

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // These calls undo the three OnAppearing subscriptions, so each appearance adds its
            // handlers again without leaving duplicates behind.
            MessagingCenter.Unsubscribe<phoneApp.ViewModels.BaseViewModel, phoneApp.CustomRenderer.TransitionType>(this, "MultipleAccountsView");
            MessagingCenter.Unsubscribe<phoneApp.ViewModels.BaseViewModel, phoneApp.CustomRenderer.TransitionType>(this, "SignupView");
            MessagingCenter.Unsubscribe<phoneApp.ViewModels.BaseViewModel, phoneApp.CustomRenderer.TransitionType>(this, "ForgotpasswordView");
        }

        async void ContentPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Login data loads only after the Renderer property changes; the cast throws unless
            // BindingContext is a LoginViewModel.
            if (e.PropertyName == "Renderer")
            {
                await ((LoginViewModel)this.BindingContext).LoadLoginData();
            }

        }

        void ShowAlert(string message)
        {
            // DisplayAlert is marshalled to the UI thread, and a faulted alert task has its
            // exception rethrown inside the continuation.
            MainThread.BeginInvokeOnMainThread(() =>
             DisplayAlert("PushDemo", message, "OK").ContinueWith(task =>
             {
                 if (task.IsFaulted)
                 {
                     throw task.Exception;
                 }
             }));
        }
    }
}
