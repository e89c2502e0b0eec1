/*
 * Sends JSON requests to the server and turns every outcome, thrown exceptions included, into an
 * ApiResult rather than an exception. Each Call builds its own client with TokenHandler, which
 * puts the current Settings.Token on the request as a bearer header just before it goes out.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Welritec.SCMS.Apps.Helpers.REST
{
    public static class Api
    {
        /// <summary>
        /// An authorized client sends the current sign-in token with every request.
        /// </summary>
        public static HttpClient CreateHttpClient(bool authorized) =>
            authorized ? new HttpClient(new TokenHandler()) : new HttpClient();

        /// <summary>
        /// The same kind of client as CreateHttpClient(true).
        /// </summary>
        public static HttpClient CreateAnalysisClient() => CreateHttpClient(true);

        /// <summary>
        /// Sends body as JSON and reads the JSON answer. 401 gives Unauthorized, 404 UnknownVoterSearch,
        /// any other failure Failure with the server's text; Result then stays fallback.
        /// </summary>
        internal static async Task<ApiResult<T>> Call<T>(HttpMethod method, string url, object body = null, T fallback = default(T))
        {
            var ret = new ApiResult<T>(fallback);
            try
            {
                // Every call is authorized, whatever the endpoint, and its client is disposed when
                // the call is done.
                using (var client = CreateHttpClient(true))
                using (var request = new HttpRequestMessage(method, url))
                {
                    if (body != null)
                        request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                    var resp = await client.SendAsync(request);
                    var text = await resp.Content.ReadAsStringAsync();
                    if (resp.IsSuccessStatusCode)
                    {
                        // A success with an empty body keeps fallback as Result, for example the
                        // default false for bool.
                        if (text.Length > 0)
                            ret.Result = JsonConvert.DeserializeObject<T>(text);
                        return ret;
                    }
                    ret.Status = resp.StatusCode == HttpStatusCode.Unauthorized ? ApiStatus.Unauthorized
                        : resp.StatusCode == HttpStatusCode.NotFound ? ApiStatus.UnknownVoterSearch : ApiStatus.Failure;
                    // An empty error body falls back to the reason phrase of the status line.
                    ret.ErrorString = text.Length > 0 ? text : resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                // Network, timeout and JSON errors land here and become Failure, with the
                // exception's message as the error text.
                AppCenter.TrackError(e);
                ret.Status = ApiStatus.Failure;
                ret.ErrorString = e.Message;
            }
            return ret;
        }

        class TokenHandler : DelegatingHandler
        {
            public TokenHandler() : base(new HttpClientHandler()) { }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // The token is read on each send, so a token saved after the client was made is
                // still used.
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Settings.Token);
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
