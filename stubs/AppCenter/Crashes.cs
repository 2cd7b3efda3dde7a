// Stand-in for Microsoft.AppCenter crash reporting, which is not served here.
// TrackError writes the error to standard error instead of the crash service.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            Console.Error.WriteLine("TrackError: " + exception?.GetType().Name + ": " + exception?.Message + details);
        }
    }
}
