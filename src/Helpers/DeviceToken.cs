using System;

namespace Welritec.SCMS.Apps.Helpers
{
    public static class DeviceToken
    {
        /// <summary>
        /// The sign-in token as a Guid; Guid.Empty when signed out.
        /// </summary>
        public static Guid TokenToGuid() => Guid.TryParse(Settings.Token, out var token) ? token : Guid.Empty;
    }
}
