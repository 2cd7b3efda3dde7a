/*
 * Keeps one shared static timestamp; Start and Reset both set it to the current local time.
 */
using System;

namespace phoneApp.Services
{
    public static class InactivityHandler
    {

        public static DateTime startTime;

        public static void Reset()
        {
            startTime = System.DateTime.Now;
        }

        public static void Start()
        {
            startTime = System.DateTime.Now;
        }
    }
}
