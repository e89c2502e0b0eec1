using System;
using System.Collections.Generic;
using Welritec.SCMS.Apps.Helpers;

namespace Welritec.SCMS.Apps
{
    /// <summary>
    /// Logs each error, then hands it to the crash reporter.
    /// </summary>
    public static class AppCenter
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Log.Exception(exception);
            Microsoft.AppCenter.Crashes.Crashes.TrackError(exception, properties);
        }
    }
}
