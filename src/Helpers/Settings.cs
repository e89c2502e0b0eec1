/*
 * Each property reads and writes one Preferences key named after itself, and gives an empty string
 * or 0 when that key was never set.
 */
using Xamarin.Essentials;

namespace Welritec.SCMS.Apps.Helpers
{
    /// <summary>
    /// The signed-in user's settings, kept in the device's preferences across restarts.
    /// </summary>
    public static class Settings
    {
        public static string UserName
        {
            get => Preferences.Get(nameof(UserName), "");
            set => Preferences.Set(nameof(UserName), value);
        }

        public static string Mobile
        {
            get => Preferences.Get(nameof(Mobile), "");
            set => Preferences.Set(nameof(Mobile), value);
        }

        public static string Token
        {
            get => Preferences.Get(nameof(Token), "");
            set => Preferences.Set(nameof(Token), value);
        }

        public static byte GeoLocationType
        {
            // The byte is stored as an int and narrowed back to a byte on read.
            get => (byte)Preferences.Get(nameof(GeoLocationType), 0);
            set => Preferences.Set(nameof(GeoLocationType), value);
        }

        public static string VersionString => typeof(Settings).Assembly.GetName().Version.ToString(2);
    }
}
