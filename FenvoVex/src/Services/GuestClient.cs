using FenvoVex.MsalClient;
using FenvoVex.Services.Interfaces;
using System.Net.Http;
using System.Threading.Tasks;

namespace FenvoVex.Services
{
    /// <summary>
    /// HTTP client for the calls made without a signed-in user (DownstreamApi:GuestApiBaseUrl, no
    /// token); replies and failures are read as the Client reads them.
    /// </summary>
    public class GuestClient : IGuestClient
    {
        public Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
            return Client.SendAsync<T>(HttpMethod.Get, GuestApiBaseUrl, apiUrl, null, null, timeout);
        }

        public Task<T> PostSecureAsync<T>(string apiUrl, string jstring)
        {
            return Client.SendAsync<T>(HttpMethod.Post, GuestApiBaseUrl, apiUrl, jstring, null, 50000);
        }

        public Task PostSecureAsyncNoRes(string apiUrl, string jstring)
        {
            return Client.SendAsync<object>(HttpMethod.Post, GuestApiBaseUrl, apiUrl, jstring, null, 100000);
        }

        private static string GuestApiBaseUrl => PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.GuestApiBaseUrl;
    }
}
