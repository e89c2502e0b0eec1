/*
 * Drives sign-in against the server: request a PIN, verify it to get a token, then set a user
 * name. Each value the server accepts is stored in Settings.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace Welritec.SCMS.Apps.Helpers.REST
{
    public static class Authentication
    {
        /// <summary>
        /// Asks the server to send a PIN by SMS; the result is the part of the PIN the app keeps.
        /// </summary>
        public static async Task<ApiResult<string>> InitPhoneAuth(string mobile)
        {
            var ret = await Api.Call<string>(HttpMethod.Post, Constant.PhoneAuthUri, new { mobile });
            if (ret.IsSuccess())
                Settings.Mobile = mobile;
            return ret;
        }

        public static async Task<ApiResult<bool>> VerifyPhone(string mobile, string pin)
        {
            var token = await Api.Call<string>(HttpMethod.Post, Constant.VerifyPhoneUri, new { mobile, pin });
            if (token.IsSuccess())
                Settings.Token = token.Result;
            // Result is true only when verification succeeded; the token itself is kept only in
            // Settings.
            return new ApiResult<bool>(token.IsSuccess()) { Status = token.Status, ErrorString = token.ErrorString };
        }

        public static async Task<ApiResult<bool>> SetUserName(string name)
        {
            var ret = await Api.Call<bool>(HttpMethod.Post, Constant.UserNameUri, new { name });
            // A success with an empty body leaves Result at false, so the name is not stored.
            if (ret.IsSuccess() && ret.Result)
                Settings.UserName = name;
            return ret;
        }

        /// <summary>
        /// Both values must be non-empty; Settings returns empty strings for keys that were never
        /// set.
        /// </summary>
        public static bool IsValidLogin() => Settings.Token != "" && Settings.UserName != "";
    }
}
