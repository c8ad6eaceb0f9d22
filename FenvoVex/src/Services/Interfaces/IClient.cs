using Microsoft.Identity.Client;
using System.Threading.Tasks;

namespace FenvoVex.Services.Interfaces
{
    /// <summary>
    /// Makes authenticated calls to the cloud API. Timeouts are given in milliseconds and default
    /// to 50000, which is 50 seconds. PostSecureAsyncNoRes has no timeout parameter.
    /// </summary>
    public interface IClient
    {
        /// <summary>
        ///     This function will return an deserialize the return value to the expected object type
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="apiUrl">URL to call</param>
        /// <param name="timeout">Time in milliseconds to wait</param>
        /// <param name="forceRefreshToken">Option to override to refresh token</param>
        Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false);
        
        /// <summary>
        ///     This function will return an deserialize the return value to the expected object type
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="apiUrl">URL to call</param>
        /// <param name="jString">Request body to call</param>
        /// <param name="timeout">Time in milliseconds to wait</param>
        Task<T> PostSecureAsync<T>(string apiUrl, string jString, int timeout = 50000);

        /// <summary>
        ///     This function used to post json without any response.
        /// </summary>
        /// <param name="apiUrl">URL to call</param>
        /// <param name="jString">Request body to call</param>
        Task PostSecureAsyncNoRes(string apiUrl, string jString);

        /// <summary>
        ///     This function will return an deserialize the return value to the expected object type
        /// </summary>
        /// <typeparam name="T">Expected return type</typeparam>
        /// <param name="apiUrl">URL to call</param>
        /// <param name="ar">Auth token</param>
        /// <param name="forceRefreshToken">Option to override to refresh token</param>
        Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false);
    }
}
