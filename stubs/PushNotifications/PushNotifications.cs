// Stand-in for Plugin.RegisterPushNotifications, which is not served here: the registration
// interface the app calls and the container the platform project fills.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.RegisterPushNotifications.Services
{
    public interface INotificationRegistrationService
    {
        Task RegisterDeviceAsync(string token, int loginUserId, params string[] tags);

        Task DeregisterDeviceAsync(string token);
    }

    /// <summary>Holds the services the platform project registers at start.</summary>
    public static class ServiceContainer
    {
        static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public static void Register<T>(T service) => services[typeof(T)] = service;

        public static T Resolve<T>() => services.TryGetValue(typeof(T), out var service) ? (T)service : default;
    }
}
