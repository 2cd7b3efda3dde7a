using System;
using phoneApp.Services;
using Prism.Mvvm;
using Xamarin.Forms;
using phoneApp.Views;
using Xamarin.Forms.Xaml;

namespace phoneApp.ViewModels.Views 
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GIACTMoreInfoView : ContentPage
    {
        public GIACTMoreInfoView()
        {
            InitializeComponent();
            // The label uses TextType="Html", so entities like &rsquo; and &nbsp; render as
            // characters and each <p> becomes a paragraph; the empty &nbsp; paragraph gives a
            // blank gap before the agency block.
            GIACTLabel.Text = "<p>The decline was based in whole or in part on information obtained by BrivoTo in a report from " 
                + "the consumer reporting agency listed below. You have a right under the Fair " 
                + "Credit Reporting Act to know the information contained in your credit file at " 
                + "the consumer reporting agency. The consumer reporting agency played no part in " 
                + "BrivoTo&rsquo;s decision and is unable to supply specific reasons why your " 
                + "payment information was declined. You also have the right to obtain a free copy " 
                + "of your credit report from the credit reporting agency, if you request it no " 
                + "later than 60 days after you receive this notice. In addition, if you find that " 
                + "any information contained in your credit report is inaccurate or incomplete, you " 
                + "have the right to dispute the matter with the reporting agency.</p>" 
                + "<p>&nbsp;</p>" 
                + "<p>Consumer Reporting Agency:</p>" 
                + "<p>GIACT Systems, LLC.</p>" 
                + "<p>P.O. Box 1116</p>" 
                + "<p>Allen, Texas 75013</p>" 
                + "<p>Toll free: 833-802-8092</p>";
        }

        /// <summary>
        /// Pops from the navigation stack of Application.Current.MainPage, not this page's own
        /// Navigation, so it only returns here if this page sits on that stack.
        /// </summary>
        async void Button_Clicked(Object sender, EventArgs e)
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        /// <summary>
        /// Both toolbar items call this handler, so either one logs out.
        /// </summary>
        void ToolbarItem_Clicked(Object sender, EventArgs e)
        {
            LoginView.Logout();
        }

        /// <summary>
        /// Every scroll event restarts the inactivity timer, so reading the notice keeps the
        /// session alive.
        /// </summary>
        void ScrollView_Scrolled(Object sender, ScrolledEventArgs e)
        {
            InactivityHandler.Reset();
        }
    }
}
