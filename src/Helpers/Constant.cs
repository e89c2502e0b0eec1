/*
 * Holds the server address and the endpoint URIs built from it. Each URI is rebuilt from
 * ServerAddress on every read, so changing ServerAddress at run time redirects every later call.
 */
namespace Welritec.SCMS.Apps.Helpers
{
    public static class Constant
    {
        /// <summary>
        /// The server the app talks to; by default the server stand-in on this machine.
        /// </summary>
        public static string ServerAddress { get; set; } = "http://127.0.0.1:5080/";

        public static readonly long SyncDelay = 600000;

        public static string PhoneAuthUri => ServerAddress + "api/auth/phone";
        public static string VerifyPhoneUri => ServerAddress + "api/auth/verify";
        public static string UserNameUri => ServerAddress + "api/auth/username";
        public static string ConstituenciesUri => ServerAddress + "api/geolocations";
        public static string UserGeoLocationUri => ServerAddress + "api/geolocations/user";
        /// <summary>
        /// SiblingsUri and SearchVoterUri end in a slash, so callers append the next path segment
        /// directly.
        /// </summary>
        public static string SiblingsUri => ServerAddress + "api/geolocations/siblings/";
        /// <summary>
        /// Sync down and sync up share one path.
        /// </summary>
        public static string SyncDownUri => ServerAddress + "api/voters/sync";
        public static string SyncUpUri => ServerAddress + "api/voters/sync";
        public static string MarkedVotersUri => ServerAddress + "api/voters/marked";
        public static string SearchVoterUri => ServerAddress + "api/voters/";
        public static string votersV4GetImagesUri => ServerAddress + "api/v4/voters/images";
        public static string UpdateUserGeoLocation => ServerAddress + "api/accesslogs";
    }
}
