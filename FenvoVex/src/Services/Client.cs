using FenvoVex.Common.Util;
using FenvoVex.MsalClient;
using FenvoVex.Services.Interfaces;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FenvoVex.Services
{
    /// <summary>
    /// Signed-in HTTP client for the cloud API. Routes are relative to DownstreamApi:ApiBaseUrl and
    /// carry the user's access token. A call past its timeout ends in TaskCanceledException; a
    /// failed call ends in the exception the view models' HandleError reacts to.
    /// </summary>
    public class Client : IClient
    {
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public async Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
            return await SendAsync<T>(HttpMethod.Get, ApiBaseUrl, apiUrl, null, await GetAccessTokenAsync(), timeout);
        }

        public async Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false)
        {
            return await SendAsync<T>(HttpMethod.Get, ApiBaseUrl, apiUrl, null, ar.AccessToken, 50000);
        }

        public async Task<T> PostSecureAsync<T>(string apiUrl, string jString, int timeout = 50000)
        {
            return await SendAsync<T>(HttpMethod.Post, ApiBaseUrl, apiUrl, jString, await GetAccessTokenAsync(), timeout);
        }

        public async Task PostSecureAsyncNoRes(string apiUrl, string jString)
        {
            await SendAsync<object>(HttpMethod.Post, ApiBaseUrl, apiUrl, jString, await GetAccessTokenAsync(), 100000);
        }

        private static string ApiBaseUrl => PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.ApiBaseUrl;

        private static async Task<string> GetAccessTokenAsync()
        {
            try
            {
                var userContext = await PublicClientSingleton.Instance.AquireToken();
                if (string.IsNullOrEmpty(userContext?.AccessToken))
                    throw new TokenFetchException("No access token");

                return userContext.AccessToken;
            }
            catch (TokenFetchException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TokenFetchException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Sends one request and reads its JSON reply as T (default for an empty body). The status
        /// codes the API uses for a lost session, lost access, a deleted item and a hub that did
        /// not answer become their own exceptions; any other failure is an HttpRequestException.
        /// </summary>
        internal static async Task<T> SendAsync<T>(HttpMethod method, string baseUrl, string apiUrl, string jString, string accessToken, int timeout)
        {
            using var request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + apiUrl);
            if (accessToken != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            if (jString != null)
                request.Content = new StringContent(jString, Encoding.UTF8, "application/json");

            using var cancellation = new CancellationTokenSource(timeout);
            var response = await HttpClient.SendAsync(request, cancellation.Token);
            if (typeof(T) == typeof(HttpResponseMessage))
                return (T)(object)response;

            using (response)
            {
                string body = await response.Content.ReadAsStringAsync(cancellation.Token);
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        throw new TokenFetchException(body);
                    case HttpStatusCode.Forbidden:
                        throw new NoAccessException(body);
                    case HttpStatusCode.NotFound:
                    case HttpStatusCode.Gone:
                        throw new ItemNoLongerExistsException(body);
                    case HttpStatusCode.GatewayTimeout:
                        throw new DeviceDidNotReplyException(body);
                }

                if (!response.IsSuccessStatusCode)
                    throw new HttpRequestException($"{method} {apiUrl}: {(int)response.StatusCode} {body}", null, response.StatusCode);

                return string.IsNullOrWhiteSpace(body) ? default : JsonConvert.DeserializeObject<T>(body);
            }
        }
    }
}
