/*
 * Carries a call's result value together with a status and an error text.
 */
namespace Welritec.SCMS.Apps.Helpers.REST
{
    public enum ApiStatus { Ok = 0, UnknownVoterSearch, GenericUnknown, SyncUpNoVoter, Failure, Unauthorized }

    public class ApiResult<T>
    {
        public ApiResult(T result)
        {
            Result = result;
        }

        public T Result { get; set; }
        /// <summary>
        /// Until a caller sets it, Status is Ok (0), so a new result counts as a success.
        /// </summary>
        public ApiStatus Status { get; set; }
        public string ErrorString { get; set; }

        public bool IsSuccess() => Status == ApiStatus.Ok;
    }
}
