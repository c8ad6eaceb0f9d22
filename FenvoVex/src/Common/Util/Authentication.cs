/*
 * Reads and writes the current user and the user's country in Akavache blob caches, and decodes
 * the JSON payload of a dot-separated ID token. The user is read from the UserAccount cache first,
 * falling back to LocalMachine. A hit in the fallback is copied back into UserAccount, and updates
 * write to both caches. Country updates set the running App's UserCountry and SocialLoginOnly
 * values from a constant country list, and the country check refreshes UserCountry.
 */
using System.Text;
using System.Reactive.Linq;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using Microsoft.Maui;
using Newtonsoft.Json.Linq;
using System.Data;

namespace FenvoVex.Common.Util
{
    public static class Authentication
    {
        public static JObject ParseIdToken(string? idToken)
        {
            // Keeps the second dot-separated segment, which is the payload in a
            // header.payload.signature token; a token without a dot throws
            // IndexOutOfRangeException.
            idToken = idToken.Split('.')[1];
            idToken = Base64UrlDecode(idToken);
            return JObject.Parse(idToken);
        }

        public static async Task<User?> GetUserFromCache()
        {
            // Catch turns any error from the read, including a missing key, into null so the
            // fallback cache is tried.
            var userDetails = await BlobCache.UserAccount.GetObject<User>("CurrentUser")
                .Catch(Observable.Return<User>(null));

            if (userDetails == null)
            {
                userDetails = await BlobCache.LocalMachine.GetObject<User>("CurrentUser")
                    .Catch(Observable.Return<User>(null));
                if (userDetails != null)
                {
                    // Copying the fallback hit into UserAccount lets the next lookup succeed at
                    // the first step.
                    await BlobCache.UserAccount.InsertObject("CurrentUser", userDetails);
                }
                else
                {
                    // When neither cache has the user, callers get an empty User rather than null.
                    return new User();
                }
            }

            return userDetails;
        }

        public static async Task UpdateUserInCache(User? userDetails)
        {
            await BlobCache.UserAccount.InsertObject("CurrentUser", userDetails);
            await BlobCache.LocalMachine.InsertObject("CurrentUser", userDetails);
        }

        public static async Task<CountryListItem?> GetUserCountryFromCache()
        {
            // On a read failure an empty CountryListItem is returned, so callers can read Name
            // without a null check.
            var currentCountry = await BlobCache.UserAccount.GetObject<CountryListItem>("UserCountry")
                .Catch(Observable.Return<CountryListItem>(new CountryListItem()));

            return currentCountry;
        }

        public static async Task UpdateUserCountryInCache(CountryListItem country)
        {
            await BlobCache.UserAccount.InsertObject("UserCountry", country);
            (Application.Current as App).SocialLoginOnly = Constants.Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(country.Name);
            (Application.Current as App).UserCountry = country.Name;
        }

        public static async Task<bool> IsUserCountrySocialOnlyLogin()
        {
            var currentCountry = await GetUserCountryFromCache();
            (Application.Current as App).UserCountry = currentCountry.Name;
            return Constants.Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(currentCountry.Name);
        }

        private static string Base64UrlDecode(string s)
        {
            // Maps the URL-safe alphabet back to standard Base64 before decoding.
            s = s.Replace('-', '+').Replace('_', '/');
            // Pads to a multiple of four, e.g. length 10 gives (4 - 2) % 4 = 2 '=' characters, and
            // length 8 gives (4 - 0) % 4 = 0.
            s = s.PadRight(s.Length + (4 - s.Length % 4) % 4, '=');
            var byteArray = Convert.FromBase64String(s);
            var decoded = Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            return decoded;
        }
    }
}
