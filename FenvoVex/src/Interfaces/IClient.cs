/*
 * Declares authenticated GET and POST helpers. POST bodies are passed as already-serialized
 * strings, and GET can force a token refresh or take a given AuthenticationResult.
 */
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace FenvoVex.Interfaces
{
    public interface IClient
    {
        Task<T> GetSecureAsync<T>(string apiUrl, bool forceRefreshToken = false);

        Task<T> PostSecureAsync<T>(string apiUrl, string jString);

        Task PostSecureAsyncNoRes(string apiUrl, string jString);

        Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false);
    }
}
