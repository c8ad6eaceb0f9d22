/*
 * Creates, once per process, the MSAL helper and the downstream API helper from an
 * appsettings.json embedded in the assembly. It reads the AzureAdB2C and DownstreamApi sections.
 * The sign-in, token and reset calls it forwards all use the downstream API's configured scopes.
 * MsalClientHelper.InitializePublicClientAppAsync must still run before these calls, because they
 * need the built client.
 */
using FenvoVex.Model;

using Microsoft.Extensions.Configuration;

using System.Reflection;
using System.Runtime.CompilerServices;

namespace FenvoVex.MsalClient
{
	public class PublicClientSingleton
	{
		public bool UseEmbedded { get; set; } = false;

		/// <summary>
		/// Created by the static initializer, so the embedded settings are read the first time the
		/// type is used.
		/// </summary>
		public static PublicClientSingleton Instance { get; private set; } = new PublicClientSingleton();

		public DownstreamApiHelper DownstreamApiHelper { get; }

		/// <summary>
		/// Static, so each construction replaces it; it holds the configuration parsed from the
		/// embedded JSON.
		/// </summary>
		private static IConfiguration AppConfiguration;

		public MsalClientHelper MsalClientHelper { get; }

		/// <summary>
		/// Inlining could change which assembly GetCallingAssembly reports, which would change the
		/// resource name built from it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private PublicClientSingleton()
		{
			var executingAssembly = Assembly.GetExecutingAssembly();
			// The resource name is the calling assembly's name plus ".appsettings.json", but the
			// lookup is made in the executing assembly.
			var assemblyName = Assembly.GetCallingAssembly().GetName().Name + ".appsettings.json";

            using Stream stream = executingAssembly.GetManifestResourceStream(assemblyName);
            AppConfiguration = new ConfigurationBuilder().AddJsonStream(stream).Build();
            var azureADB2CConfig = AppConfiguration.GetSection("AzureAdB2C").Get<AzureAdb2cConfig>();

            MsalClientHelper = new MsalClientHelper(azureADB2CConfig);
            var downstreamApiOptions = AppConfiguration.GetSection("DownstreamApi").Get<DownStreamApiConfig>();

            // The API helper receives the same MsalClientHelper instance, so both share one client
            // and its AuthResult.
            DownstreamApiHelper = new DownstreamApiHelper(downstreamApiOptions, MsalClientHelper);
        }

        public async Task<UserContext> SignInAsync()
		{
			return await SignInAsync(GetScopes()).ConfigureAwait(false);
		}

		/// <summary>
		/// Signs in
		/// </summary>
		/// <param name="scopes"></param>
		/// <returns></returns>
		public async Task<UserContext> SignInAsync(string[] scopes)
		{
			return await MsalClientHelper.SignInUserAndAcquireAccessToken(scopes).ConfigureAwait(false);
		}

		/// <summary>
		/// Call AcquireTokenSilent (which returns the cached access token)
		/// </summary>
		/// <returns></returns>
		public async Task<UserContext> AquireToken()
		{
			return await MsalClientHelper.AcquireAccessToken(GetScopes()).ConfigureAwait(false);
		}

		public async Task<UserContext> ResetPasswordAsync()
		{
			return await MsalClientHelper.ResetPasswordAsync(GetScopes()).ConfigureAwait(false);
		}

		public async Task<UserContext> ResetPhoneNumberAsync()
		{
			return await MsalClientHelper.ResetPhoneNumberAsync(GetScopes()).ConfigureAwait(false);
		}

		internal async Task SignOutAsync()
		{
			await MsalClientHelper.SignOutUserAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Every forwarding method here uses these scopes, taken from the DownstreamApi section's
		/// ScopesArray.
		/// </summary>
		internal string[] GetScopes()
		{
			return DownstreamApiHelper.DownstreamApiConfig.ScopesArray;
		}
		
	}
}
