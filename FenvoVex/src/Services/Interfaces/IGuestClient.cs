using System.Threading.Tasks;

namespace FenvoVex.Services.Interfaces
{
    /// <summary>
    /// Mirrors IClient, but without the overload that takes an AuthenticationResult. Its
    /// PostSecureAsync also has no timeout parameter.
    /// </summary>
    public interface IGuestClient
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
        /// <param name="jstring">Request body to call</param>
        Task<T> PostSecureAsync<T>(string apiUrl, string jstring);

        /// <summary>
        ///     This function used to post json without any response.
        /// </summary>
        /// <param name="apiUrl">URL to call</param>
        /// <param name="jstring">Request body to call</param>
        Task PostSecureAsyncNoRes(string apiUrl, string jstring);
    }
}
