/*
 * Process-wide settings for MSAL's interactive calls: the parent window they open over and a
 * redirect URI built from the client id.
 */
namespace FenvoVex.MsalClient
{
	public class PlatformConfig
	{
		public object ParentWindow { get; set; }

		public static PlatformConfig Instance { get; } = new PlatformConfig();

		private PlatformConfig() { }

		public string RedirectUri { get; set; } = $"msal{ PublicClientSingleton.Instance.MsalClientHelper.AzureADB2CConfig.ClientId}://auth";
	}
}
