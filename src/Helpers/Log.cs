/*
 * Writes traces and exceptions to the debug output; Trace prefixes each value with the name of the
 * calling member, which the compiler fills in.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Welritec.SCMS.Apps.Helpers
{
    public static class Log
    {
        public static void Trace(object value, [CallerMemberName] string caller = "") =>
            Debug.WriteLine($"{caller}: {value}");

        public static void Exception(Exception exception) => Debug.WriteLine(exception);
    }
}
