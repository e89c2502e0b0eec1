using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Welritec.SCMS.Apps.Model;

namespace Welritec.SCMS.Apps.Helpers.REST
{
    public static class VoterApiHelper
    {
        /// <summary>
        /// The block's voters changed after since, without their images.
        /// </summary>
        public static Task<ApiResult<List<VoterInfo>>> SyncDownAsync(long since, int blockId) =>
            Api.Call(HttpMethod.Get, $"{Constant.SyncDownUri}?blockId={blockId}&since={since}", null, new List<VoterInfo>());

        public static Task<ApiResult<bool>> SyncUpAsync(List<VoterInfo> voters) =>
            Api.Call<bool>(HttpMethod.Post, Constant.SyncUpUri, voters);

        /// <summary>
        /// The voters marked by this user's mobile.
        /// </summary>
        public static Task<ApiResult<List<VoterInfo>>> MyMarkedVoters() =>
            Api.Call(HttpMethod.Get, Constant.MarkedVotersUri, null, new List<VoterInfo>());

        /// <summary>
        /// The voter and its household, with images; UnknownVoterSearch when the server does not know the CNIC.
        /// </summary>
        public static Task<ApiResult<List<VoterInfo>>> SearchVoter(long cnic) =>
            Api.Call(HttpMethod.Get, Constant.SearchVoterUri + cnic, null, new List<VoterInfo>());
    }
}
