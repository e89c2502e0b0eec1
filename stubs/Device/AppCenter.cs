// Stand-in for the Microsoft.AppCenter crash reporting package, which is not served here: each
// error handed to it is written to standard error.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            Console.Error.WriteLine($"[error] {exception}");
    }
}
