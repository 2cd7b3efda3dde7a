using System;
using GalaSoft.MvvmLight.Messaging;
using phoneApp.Services;
using phoneApp.ViewModels;
using phoneApp.ViewModels.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignupView : ContentPage
    {
        public SignupView()
        {
            InitializeComponent();

            // SignupViewModel sends "Login" once the new login is created: back to the login page.
            Messenger.Default.Register<string>(this, (action) => ReceiveMessage(action));
        }

        public void ReceiveMessage(string action)
        {
            if (action == "Login")
            {
                Navigation.PopToRootAsync();
            }
        }

        /// <summary>
        /// Shows the new-user policy page, then asks the view model to send it the policy text.
        /// </summary>
        async void Policy_Tapped(object sender, EventArgs e)
        {
            InactivityHandler.Reset();
            await Navigation.PushAsync(new NewUserPolicyView());
            Messenger.Default.Send<string, SignupViewModel>("Policy");
        }
    }
}
