/*
 * Code-behind for a XAML page whose scroll, button-click, email text-change and email focus
 * handlers each call InactivityHandler.Reset, so any of these interactions resets the inactivity
 * state.
 */
using System;
using phoneApp.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotpasswordView : ContentPage
    {
        public ForgotpasswordView()
        {
            // Loads the page's XAML, creating its controls and hooking up the event handlers it
            // names.
            InitializeComponent();
        }

        void ScrollView_Scrolled(object sender, Xamarin.Forms.ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // The click does nothing here beyond the reset.
            InactivityHandler.Reset();
        }

        void txtEmail_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Fires on every character typed, so typing keeps resetting inactivity.
            InactivityHandler.Reset();
        }

        void txtEmail_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            InactivityHandler.Reset();
        }

        void txtEmail_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {
            InactivityHandler.Reset();
        }
    }
}
