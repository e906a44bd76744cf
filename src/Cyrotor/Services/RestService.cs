using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cyrotor.Services
{
    /// <summary>
    /// Calls to the app's REST API. Every URL is RoutePrefix + route, and every call gives up
    /// after RestServiceTimeout seconds.
    /// </summary>
    public static class RestService
    {
        public static string RoutePrefix = "";

        /// <summary>
        /// Seconds.
        /// </summary>
        public static int RestServiceTimeout = 30;

        // The per-call timeout comes from RestServiceTimeout, so the client's own is switched off.
        private static readonly HttpClient _client = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        /// <summary>
        /// GET of RoutePrefix + route + parms; returns the body. Throws when the server cannot be
        /// reached, does not answer in time or answers with an error status.
        /// </summary>
        public static async Task<string> GetREST(string route, string parms = "")
        {
            using (HttpResponseMessage response = await SendAsync(HttpMethod.Get, RoutePrefix + route + parms))
            {
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException(string.Format("GET {0} failed: {1} {2}", route, (int)response.StatusCode, response.ReasonPhrase));
                return body;
            }
        }

        /// <summary>
        /// Like GetREST, but a failure comes back as _result false with its message instead of an
        /// exception.
        /// </summary>
        public static async Task<RestResponse> GetJsonREST(string route)
        {
            var restResponse = new RestResponse();
            try
            {
                restResponse._jsonText = await GetREST(route);
                restResponse._result = true;
                restResponse._resultMessage = "";
            }
            catch (Exception ex)
            {
                restResponse._result = false;
                restResponse._resultMessage = ex.Message;
            }
            return restResponse;
        }

        /// <summary>
        /// POST of obj as JSON; returns the response body. Throws on failure like GetREST.
        /// </summary>
        public static async Task<string> PostByRouteREST(string route, object obj)
        {
            var content = new StringContent(JsonConvert.SerializeObject(obj), Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = await SendAsync(HttpMethod.Post, RoutePrefix + route, content))
            {
                string body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException(string.Format("POST {0} failed: {1} {2}", route, (int)response.StatusCode, response.ReasonPhrase));
                return body;
            }
        }

        /// <summary>
        /// Sends the request with the RestServiceTimeout limit; running out of time throws
        /// TimeoutException.
        /// </summary>
        internal static async Task<HttpResponseMessage> SendAsync(HttpMethod method, string url, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(RestServiceTimeout)))
            {
                try
                {
                    return await _client.SendAsync(request, cts.Token);
                }
                catch (OperationCanceledException) when (cts.IsCancellationRequested)
                {
                    throw new TimeoutException(string.Format("{0} {1} timed out after {2} s", method, url, RestServiceTimeout));
                }
            }
        }
    }
}
