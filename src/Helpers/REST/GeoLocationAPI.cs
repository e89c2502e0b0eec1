using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Welritec.SCMS.Apps.Model;

namespace Welritec.SCMS.Apps.Helpers.REST
{
    public static class GeoLocationAPI
    {
        /// <summary>
        /// Every constituency, national and provincial.
        /// </summary>
        public static Task<ApiResult<IEnumerable<GeolocationDTO>>> GetNationalConstituencyList() =>
            Api.Call<IEnumerable<GeolocationDTO>>(HttpMethod.Get, Constant.ConstituenciesUri, null, new List<GeolocationDTO>());

        /// <summary>
        /// The signed-in user's constituency; Result is null while none is chosen.
        /// </summary>
        public static Task<ApiResult<GeolocationDTO>> GetUserGeoLocation() =>
            Api.Call<GeolocationDTO>(HttpMethod.Get, Constant.UserGeoLocationUri);

        public static Task<ApiResult<bool>> UpdateUserGeoLocation(int id, string code) =>
            Api.Call<bool>(HttpMethod.Post, Constant.UserGeoLocationUri, new { id, code });

        /// <summary>
        /// The other blocks of the block's constituency.
        /// </summary>
        public static Task<ApiResult<List<GeolocationDTO>>> GetSiblingGeolocations(int blockId) =>
            Api.Call(HttpMethod.Get, Constant.SiblingsUri + blockId, null, new List<GeolocationDTO>());
    }
}
