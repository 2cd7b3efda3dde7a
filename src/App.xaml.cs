using phoneApp.CustomRenderer;
using phoneApp.Services;
using phoneApp.Views;
using Prism;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace phoneApp
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// The login page's "Save login information?" choice, kept for the whole run.
        /// </summary>
        public static bool _saveLoginInfo;

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        /// <summary>
        /// Being async void, an exception escaping here would surface on the UI thread, so
        /// navigation failures are caught and only logged.
        /// </summary>
        protected override async void OnInitialized()
        {
            InitializeComponent();
            try
            {
                // The leading slash makes this absolute navigation, so the login page replaces the
                // whole stack.
                await NavigationService.NavigateAsync("/NavigationPage/LoginView");
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }          
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<TransitionNavigationPage>("NavigationPage");
            containerRegistry.RegisterForNavigation<LoginView>();
        }



        protected override void OnStart()
        {
            // Handle when your app starts
            InactivityHandler.Start();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
