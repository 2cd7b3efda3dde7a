// Stand-in for the phone's push-notification registration: records what it was asked.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.RegisterPushNotifications.Services;

namespace Host
{
    public class PushService : INotificationRegistrationService
    {
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Only records and prints the call; the token is ignored and no push service is contacted.
        /// </summary>
        public Task RegisterDeviceAsync(string token, int loginUserId, params string[] tags)
        {
            Calls.Add("register " + loginUserId + " " + string.Join(",", tags));
            Console.WriteLine("[push] registered login " + loginUserId + " with tags " + string.Join(",", tags));
            return Task.CompletedTask;
        }

        public Task DeregisterDeviceAsync(string token)
        {
            Calls.Add("deregister");
            Console.WriteLine("[push] deregistered");
            return Task.CompletedTask;
        }
    }
}
