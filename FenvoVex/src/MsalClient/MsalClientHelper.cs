/*
 * Wraps MSAL for an Azure AD B2C tenant. The constructor prepares a builder with the client id,
 * the sign-up/sign-in policy authority, warning-level logging without PII and an iOS keychain
 * group. InitializePublicClientAppAsync must then run: it builds the client, attaches a file token
 * cache on Windows and returns the cached account. Accounts are chosen by matching a policy id
 * against each account's object id. Tokens come silently or through the system browser, with a
 * ui_locales parameter drawn from the app's resource languages. Apart from
 * SignInUserInteractivelyAsync, which only returns its result, the token methods store the result
 * in AuthResult. They then turn it into a UserContext through UpdateUserInfo, which also sets
 * login flags on the App.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;

using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensions.Msal;
using Microsoft.IdentityModel.Abstractions;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;

namespace FenvoVex.MsalClient
{
	public class MsalClientHelper
	{
		/// <summary>
		/// Message passed to each ThrowOn guard that checks whether PublicClientApplication has
		/// been built yet.
		/// </summary>
		private static string PCANotInitializedExceptionMessage =
		    "The PublicClientApplication needs to be initialized before calling this method. Use InitializePublicClientAppAsync() to initialize.";

		/// <summary>
		/// Last result of a sign-in, silent token or reset call; each such call overwrites it.
		/// </summary>
		public AuthenticationResult AuthResult { get; private set; }

		/// <summary>
		/// Null until InitializePublicClientAppAsync runs.
		/// </summary>
		public IPublicClientApplication PublicClientApplication { get; private set; }

		public AzureAdb2cConfig AzureADB2CConfig;
		/// <summary>
		/// Kept from the constructor so InitializePublicClientAppAsync can add the redirect URI and
		/// build the client later.
		/// </summary>
		private PublicClientApplicationBuilder PublicClientApplicationBuilder;

		public MsalClientHelper(AzureAdb2cConfig azureADB2CConfig)
		{
			AzureADB2CConfig = azureADB2CConfig;

			InitializePublicClientApplicationBuilder();
		}

		private void InitializePublicClientApplicationBuilder()
		{
			// The authority has the form "{Instance}/tfp/{Domain}/{policy}". The reset and
			// interactive calls reuse this form with other policy ids to reach other user flows.
			PublicClientApplicationBuilder = PublicClientApplicationBuilder.Create(AzureADB2CConfig.ClientId)
                 .WithExperimentalFeatures()
                  .WithB2CAuthority($"{AzureADB2CConfig.Instance}/tfp/{AzureADB2CConfig.Domain}/{AzureADB2CConfig.SignUpSignInPolicyid}")
                 .WithLogging(new IdentityLogger(EventLogLevel.Warning), enablePiiLogging: false)
                 .WithIosKeychainSecurityGroup("com.microsoft.adalcache");
		}

		/// <summary>
		/// Order matters: build, attach the cache, then look up the account. The result is null
		/// when no cached account matches the current sign-in policy.
		/// </summary>
		public async Task<IAccount> InitializePublicClientAppAsync()
		{
			// The redirect URI is "msal" + client id + "://auth". The client id is read through
			// PublicClientSingleton.Instance rather than this object's own config.
			PublicClientApplication = PublicClientApplicationBuilder
                 .WithRedirectUri($"msal{PublicClientSingleton.Instance.MsalClientHelper.AzureADB2CConfig.ClientId}://auth")
                 .Build();

			// The cache is attached before the lookup, so on Windows accounts saved in the cache
			// file are part of the search.
			await AttachTokenCache();
			return await FetchSignedInUserFromCache().ConfigureAwait(false);
		}

		/// <summary>
		/// Acts only on WinUI. On other platforms it returns null and attaches nothing. The account
		/// list it returns is not used by InitializePublicClientAppAsync.
		/// </summary>
		private async Task<IEnumerable<IAccount>> AttachTokenCache()
		{
			if (DeviceInfo.Current.Platform == DevicePlatform.WinUI)
            {
				StorageCreationProperties storageProperties =

				     new StorageCreationPropertiesBuilder(AzureADB2CConfig.CacheFileName, AzureADB2CConfig.CacheDir).Build();
				// Cache file named CacheFileName inside CacheDir, both taken from the B2C config.
				var msalcachehelper = await MsalCacheHelper.CreateAsync(storageProperties);
				msalcachehelper.RegisterCache(PublicClientApplication.UserTokenCache);
				return await PublicClientApplication.GetAccountsAsync().ConfigureAwait(false);
			}

			return null;
		}

		/// <summary>
		/// Tries silent acquisition when a cached account matches the current policy, otherwise
		/// signs in interactively. If MsalUiRequiredException escapes either branch, the fallback
		/// signs in interactively with the current policy, locale and parent window.
		/// </summary>
		public async Task<UserContext> SignInUserAndAcquireAccessToken(string[] scopes)
		{
			Exception<NullReferenceException>.ThrowOn(() => PublicClientApplication == null, PCANotInitializedExceptionMessage);

			// Fetched before the try so the catch block can pass the same account on to the
			// interactive sign-in.
			IAccount existingUser = await FetchSignedInUserFromCache().ConfigureAwait(false);

			try
			{
				if (existingUser != null)
				{
					AuthResult = await PublicClientApplication.AcquireTokenSilent(scopes, existingUser)
					                                          .ExecuteAsync().ConfigureAwait(false);
				}
				else
				{
					AuthResult = await SignInUserInteractivelyAsync(scopes);
				}
			}
			catch (MsalUiRequiredException)
			{
				AuthResult = await SignInUserInteractivelyAsync(scopes, existingUser).ConfigureAwait(false);
			}

			// Runs outside the try, so a failure while reading the tokens reaches the caller
			// instead of triggering another sign-in.
			var newContext = UpdateUserInfo(AuthResult);

			return newContext;
		}

		public async Task<UserContext> ResetPhoneNumberAsync(string[] scopes)
		{
			Exception<NullReferenceException>.ThrowOn(() => PublicClientApplication == null, PCANotInitializedExceptionMessage);
			if (PublicClientApplication == null) throw new NullReferenceException();


			// The interactive reset needs a system web view. Without one,
			// SystemBrowserNotAvailableException is thrown and AuthResult is left unchanged.
			if (PublicClientApplication.IsSystemWebViewAvailable)
			{
				IEnumerable<IAccount> accounts = await PublicClientApplication.GetAccountsAsync();
				Dictionary<string, string> extraQueryParameters = GetExtraQueryParameters();

				// Uses the change-phone-number policy both as the authority and for the account
				// hint. If no cached account matches that policy, the hint is null. The UI opens
				// over PlatformConfig.Instance.ParentWindow with the locale from
				// GetExtraQueryParameters.
				AuthResult = await PublicClientApplication
				                  .AcquireTokenInteractive(scopes)
				                  .WithAccount(GetAccountByPolicy(accounts,
				                                                  AzureADB2CConfig.ChangePhoneNumberPolicyId))
				                  .WithPrompt(Prompt.NoPrompt)
				                  .WithB2CAuthority($"{AzureADB2CConfig.Instance}/tfp/{AzureADB2CConfig.Domain}/{AzureADB2CConfig.ChangePhoneNumberPolicyId}")
				                  .WithParentActivityOrWindow(PlatformConfig.Instance.ParentWindow)
				                  .WithSystemWebViewOptions(new SystemWebViewOptions(){iOSHidePrivacyPrompt = true })
				                  .WithExtraQueryParameters(extraQueryParameters)
				                  .ExecuteAsync();

				var userContext = UpdateUserInfo(AuthResult);
				return userContext;
			}
			else
			{
				throw new SystemBrowserNotAvailableException("System browser with custom tabs not available");
			}
		}

        /// <summary>
        /// Same flow as ResetPhoneNumberAsync, except that ResetPasswordPolicyId selects the
        /// authority and the account hint.
        /// </summary>
        public async Task<UserContext> ResetPasswordAsync(string[] scopes)
        {
            Exception<NullReferenceException>.ThrowOn(() => PublicClientApplication == null, PCANotInitializedExceptionMessage);
            if (PublicClientApplication == null) throw new NullReferenceException();


            if (PublicClientApplication.IsSystemWebViewAvailable)
            {
                IEnumerable<IAccount> accounts = await PublicClientApplication.GetAccountsAsync();
                Dictionary<string, string> extraQueryParameters = GetExtraQueryParameters();
                
                AuthResult = await PublicClientApplication
                                  .AcquireTokenInteractive(scopes)
                                  .WithAccount(GetAccountByPolicy(accounts,
                                                                  AzureADB2CConfig.ResetPasswordPolicyId))
                                  .WithPrompt(Prompt.NoPrompt)
                                  .WithB2CAuthority($"{AzureADB2CConfig.Instance}/tfp/{AzureADB2CConfig.Domain}/{AzureADB2CConfig.ResetPasswordPolicyId}")
                                  .WithParentActivityOrWindow(PlatformConfig.Instance.ParentWindow)
                                  .WithSystemWebViewOptions(new SystemWebViewOptions(){iOSHidePrivacyPrompt = true })
                                  .WithExtraQueryParameters(extraQueryParameters)
                                  .ExecuteAsync();

				var userContext = UpdateUserInfo(AuthResult);
				return userContext;
			}
			else
			{
				throw new SystemBrowserNotAvailableException("System browser with custom tabs not available");
			}
		}

		/// <summary>
		/// Silent only: there is no interactive fallback, so any MSAL exception, including
		/// MsalUiRequiredException, goes to the caller. The silent call is made even when the cache
		/// lookup returned null.
		/// </summary>
		public async Task<UserContext> AcquireAccessToken(string[] scopes)
		{
			Exception<NullReferenceException>.ThrowOn(() => PublicClientApplication == null, PCANotInitializedExceptionMessage);

			IAccount existingUser = await FetchSignedInUserFromCache().ConfigureAwait(false);

			AuthResult = await PublicClientApplication.AcquireTokenSilent(scopes, existingUser)
			                                           .ExecuteAsync().ConfigureAwait(false);
			var newContext = UpdateUserInfo(AuthResult);

			return newContext;
		}

		/// <summary>
		/// Chooses the social-only policy when the App's SocialLoginOnly is set, and the normal
		/// sign-up/sign-in policy otherwise. The account hint comes from that same policy. The
		/// result is returned without being stored in AuthResult or passed to UpdateUserInfo.
		/// </summary>
		public async Task<AuthenticationResult> SignInUserInteractivelyAsync(string[] scopes, IAccount existingAccount = null)
		{
			Exception<NullReferenceException>.ThrowOn(() => PublicClientApplication == null, PCANotInitializedExceptionMessage);
			if (PublicClientApplication == null) throw new NullReferenceException();

			if (PublicClientApplication.IsSystemWebViewAvailable)
			{
				var extraQueryParameters = GetExtraQueryParameters();

				var accounts = await PublicClientApplication.GetAccountsAsync();

				// When the process cannot show UI, the device-code flow is used instead of the
				// browser.
				if (PublicClientApplication.IsUserInteractive())
				{
					var signInPolicyId = AzureADB2CConfig.SignUpSignInPolicyid;
					// Needs Application.Current to be the App type; if it is not, the cast yields
					// null and reading SocialLoginOnly throws.
					if ((Microsoft.Maui.Controls.Application.Current as App).SocialLoginOnly)
					{
						signInPolicyId = AzureADB2CConfig.SignUpSignInSocialOnlyPolicyId;
					}
					return await PublicClientApplication
					             .AcquireTokenInteractive(scopes)
					             .WithB2CAuthority($"{AzureADB2CConfig.Instance}/tfp/{AzureADB2CConfig.Domain}/{signInPolicyId}")
					             .WithAccount(GetAccountByPolicy(accounts, signInPolicyId))
					             .WithParentActivityOrWindow(PlatformConfig.Instance.ParentWindow)
					             .WithSystemWebViewOptions(new SystemWebViewOptions(){iOSHidePrivacyPrompt = true })
					             .WithExtraQueryParameters(extraQueryParameters)
					             .ExecuteAsync().ConfigureAwait(false);
				}
				else
				{
					return await PublicClientApplication
					             .AcquireTokenWithDeviceCode(scopes,
					                                         dcr =>
					                                         {
						                                         // The device-code instructions go only to the
						                                         // console. ExecuteAsync then waits for the user to
						                                         // finish signing in elsewhere.
						                                         Console.WriteLine(dcr.Message);
						                                         return Task.CompletedTask;
					                                         }).ExecuteAsync().ConfigureAwait(false);
				}
			}
			else
			{
				throw new SystemBrowserNotAvailableException("System browser with custom tabs not available");
			}
		}

		/// <summary>
		/// Removes the account matched by the current sign-in policy, which may be null. Unlike the
		/// overload below, this one throws through FetchSignedInUserFromCache when the client has
		/// not been built.
		/// </summary>
		public async Task SignOutUserAsync()
		{
			var existingUser = await FetchSignedInUserFromCache().ConfigureAwait(false);
			await SignOutUserAsync(existingUser).ConfigureAwait(false);
		}

		public async Task SignOutUserAsync(IAccount user)
		{
			// Returns without doing anything when the client has not been built yet.
			if (PublicClientApplication == null) return;
			await PublicClientApplication.RemoveAsync(user).ConfigureAwait(false);
		}

		public async Task<IAccount> FetchSignedInUserFromCache()
		{
			Exception<NullReferenceException>.ThrowOn(() => PublicClientApplication == null, PCANotInitializedExceptionMessage);

			var accounts = await PublicClientApplication.GetAccountsAsync();

			// With no running MAUI application there is no App to ask about social-only login, so
			// the standard sign-up/sign-in policy is used.
			if (Microsoft.Maui.Controls.Application.Current != null)
			{
				var signInPolicyId = AzureADB2CConfig.SignUpSignInPolicyid;
				if ((Microsoft.Maui.Controls.Application.Current as App).SocialLoginOnly)
				{
					signInPolicyId = AzureADB2CConfig.SignUpSignInSocialOnlyPolicyId;
				}
				return GetAccountByPolicy(accounts, signInPolicyId);

			}

			return GetAccountByPolicy(accounts, AzureADB2CConfig.SignUpSignInPolicyid);

		}

		/// <summary>
		/// Builds the context from both tokens. IsLoggedOn stays false until the last step, and the
		/// id token is parsed outside any try, so a malformed id token throws. A failure while
		/// reading the access token is only logged, and AccountIsSocialLogin then keeps its
		/// previous value.
		/// </summary>
		public UserContext UpdateUserInfo(AuthenticationResult ar)
		{
			var newContext = new UserContext { IsLoggedOn = false };
			JObject idToken = ParseIdToken(ar.IdToken);
			//Note when debugging with visual studio not all the profile claimes may appear, 
			//try the same code from a mobile device to see all claims
			try
			{
				JObject accessToken = ParseIdToken(ar.AccessToken);
				// The presence of an idp claim in the access token marks the account as social.
				// Its value is not examined.
				if (accessToken.ContainsKey("idp"))
				{
					// Social Login:
					(Microsoft.Maui.Controls.Application.Current as App).AccountIsSocialLogin = true;
				}
				else
				{
					// Email-Login
					(Microsoft.Maui.Controls.Application.Current as App).AccountIsSocialLogin = false;
				}
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, this);
			}
			newContext.AccessToken = ar.AccessToken;
			newContext.Name = idToken["name"]?.ToString();
			newContext.UserIdentifier = idToken["oid"]?.ToString();
			// A non-empty "signInNames.phoneNumber" claim both fills PhoneNumber and flags the App
			// user as a mobile user. Without it the flag is cleared and PhoneNumber stays unset.
			if (!string.IsNullOrEmpty(idToken["signInNames.phoneNumber"]?.ToString()))
			{
				newContext.PhoneNumber = idToken["signInNames.phoneNumber"]?.ToString();
				(Microsoft.Maui.Controls.Application.Current as App).IsMobileUser = true;
			}
			else
			{
				(Microsoft.Maui.Controls.Application.Current as App).IsMobileUser = false;
			}
			newContext.GivenName = idToken["given_name"]?.ToString();
			newContext.FamilyName = idToken["family_name"]?.ToString();

			// Only the first entry of the emails array is kept. If the claim is missing, not an
			// array or empty, EMailAddress stays unset.
			if (idToken["emails"] is JArray emails && emails.Any())
			{
				newContext.EMailAddress = emails[0].ToString();
			}

			newContext.IsLoggedOn = true;
			newContext.AuthenticationResult = ar;

			return newContext;
		}

		private static Dictionary<string, string> GetExtraQueryParameters()
		{
			// Returns a single ui_locales entry holding a two-letter language code.
			var locale = GetValidLocale();

			return new Dictionary<string, string>()
			{
				{ "ui_locales", locale }
			};
		}

		/// <summary>
		/// Lists every culture except the invariant one for which LanguageResources has its own
		/// resource set, and compares the first two letters of each name with the current
		/// culture's. For example, a current culture of "de-AT" with a supported "de" gives "de";
		/// if nothing matches, the result is "en".
		/// </summary>
		private static string GetValidLocale()
        {
			var locale = PartialMethods.Localize.GetCurrentCultureInfo(); ;
			var supportedLocaleInfos = new List<System.Globalization.CultureInfo>();
			var rm = new System.Resources.ResourceManager(typeof(LanguageResources));

			System.Globalization.CultureInfo[] cultureInfo = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures);

			foreach (System.Globalization.CultureInfo info in cultureInfo)
			{
				try
				{
					if (info.Equals(System.Globalization.CultureInfo.InvariantCulture))
						continue;
					// tryParents is false, so a culture counts as supported only with its own
					// resource set and not through a parent culture's.
					System.Resources.ResourceSet rs = rm.GetResourceSet(info, true, false);
					if (rs != null)
						supportedLocaleInfos.Add(info);
				}
				catch (System.Globalization.CultureNotFoundException) {  }
			}

			string resultLocale;
			if (supportedLocaleInfos.Any(x => x.Name.Substring(0, 2) == locale.Name.Substring(0, 2)))
			{
				resultLocale = locale.Name.Substring(0, 2);
			}
			else
			{
				resultLocale = "en";
			}

			return resultLocale;
		}

		/// <summary>
		/// Used for both the id token and the access token. It takes the second dot-separated
		/// segment (the JWT payload) and parses its JSON claims. A token with no dot throws
		/// IndexOutOfRangeException.
		/// </summary>
		private static JObject ParseIdToken(string idtoken)
		{
			idtoken = idtoken.Split('.')[1];
			idtoken = Base64UrlDecode(idtoken);
			return JObject.Parse(idtoken);
		}

		private static string Base64UrlDecode(string s)
		{
			// Converts base64url to standard base64 and pads the length to a multiple of 4. For
			// example, a length of 22 gains two '=' to reach 24, 23 gains one, and 24 gains none.
			s = s.Replace('-', '+').Replace('_', '/');
			s = s.PadRight(s.Length + ((4 - s.Length % 4) % 4), '=');
			var byteArray = Convert.FromBase64String(s);
			var decoded = System.Text.Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
			return decoded;
		}

		/// <summary>
		/// Cuts each account's ObjectId at its first dot and returns the first account whose
		/// remainder ends with the lowercased policy id. The comparison is case-sensitive, so, for
		/// example, "abc-b2c_1_susi" matches policy "B2C_1_SUSI". An empty list or no match gives
		/// null.
		/// </summary>
		private static IAccount GetAccountByPolicy(IEnumerable<IAccount> accounts, string policy)
		{
			foreach (var account in accounts)
			{
				var userIdentifier = account.HomeAccountId.ObjectId.Split('.')[0];
				if (userIdentifier.EndsWith(policy.ToLower())) return account;
			}

			return null;
		}
	}
}
