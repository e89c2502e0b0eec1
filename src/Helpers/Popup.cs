/*
 * Shows an alert through the shared dialogs without waiting for it to close; the generic overload
 * shows an ApiResult's ErrorString.
 */
using Acr.UserDialogs;
using Welritec.SCMS.Apps.Helpers.REST;

namespace Welritec.SCMS.Apps.Helpers
{
    public static class Popup
    {
        public static void Show(string message, string title) => UserDialogs.Instance.AlertAsync(message, title);

        public static void Show<T>(ApiResult<T> result, string title) => Show(result.ErrorString, title);
    }
}
