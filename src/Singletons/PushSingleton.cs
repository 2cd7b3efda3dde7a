/*
 * Single shared instance holding the push notification registration service, which stays null
 * until something assigns it.
 */
using Plugin.RegisterPushNotifications.Services;

namespace phoneApp.Singletons
{
    public class PushSingleton
    {
        public static PushSingleton pushNotifications = new PushSingleton();

        public INotificationRegistrationService NotificationRegistrationService;
    }
}
