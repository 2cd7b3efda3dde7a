// Phone-platform stand-in: the start of the program. Reads the settings, sets up the device
// services, registers the push stand-in, creates the app and drives it from standard input.
using System;
using System.Globalization;
using System.Threading;
using phoneApp.Services;
using Plugin.RegisterPushNotifications.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Host
{
    public static class Program
    {
        static string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) is string value && value != "" ? value : fallback;

        public static int Main()
        {
            DatabaseService.URI = Setting("PHONEAPP_URI", "http://localhost");
            DatabaseService.UserName = Setting("PHONEAPP_API_USER", "phoneapp");
            DatabaseService.Password = Setting("PHONEAPP_API_PASSWORD", "phoneapp-secret");
            FileDeserializer.Path = Setting("PHONEAPP_PROPERTIES", "phoneapp-properties.json");
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo(Setting("PHONEAPP_CULTURE", "en-US"));

            var main = new MainThread();
            Device.PlatformServices = new PlatformServices(main);
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<IDeserializer, FileDeserializer>();
            ServiceContainer.Register<INotificationRegistrationService>(new PushService());

            var screen = new Screen(main);
            main.Invoke(() =>
            {
                // The platform initializer is null, so PrismApplication skips platform
                // registrations and only the app's own RegisterTypes registers pages.
                var app = new phoneApp.App(null);
                Application.Current = app;
                screen.Attach(app);
                app.SendStart();
            });
            var input = new Thread(screen.ReadCommands) { IsBackground = true };
            input.Start();
            // Blocks here running the queue until ReadCommands or QuitApplication stops it.
            main.Run();
            return 0;
        }
    }
}
