// Stand-in for Xamarin.Essentials, whose netstandard build throws on anything but a phone.
// Only the members phoneApp calls.
using System;
using System.Reflection;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    /// <summary>The app's version, read from the running program's assembly version.</summary>
    public static class VersionTracking
    {
        static Version Version => (Assembly.GetEntryAssembly() ?? typeof(VersionTracking).Assembly).GetName().Version ?? new Version(1, 0);

        public static string CurrentVersion => Version.Major + "." + Version.Minor + "." + Math.Max(Version.Build, 0);

        /// <summary>A plain number: the login page compares it with the required build.</summary>
        public static string CurrentBuild => Math.Max(Version.Build, 0).ToString();
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }
}
