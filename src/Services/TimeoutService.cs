/*
 * Polls every half second while runLoop is true. Once InactivityHandler.startTime is more than
 * 1800 seconds (30 minutes) old, it calls lm._li.PopAll and returns true. Clearing runLoop ends
 * the loop with false, and lm must be set first.
 */
using System;
using System.Threading.Tasks;
using phoneApp.Models;

namespace phoneApp.Services
{
    public static class TimeoutService
    {

        public static LoginModel lm;
        public static bool runLoop = true;
        public static bool messageSent = false;

        public static async Task<bool> CheckInactivity()
        {
            while (runLoop)
            { 
            if (InactivityHandler.startTime.AddSeconds(1800)  < DateTime.Now)
            {
                lm._li.PopAll();
                return true;
            }

                await Task.Delay(500);

            }
            return false;
        }
    }
}
