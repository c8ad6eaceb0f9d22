/*
 * Holds Azure AD B2C sign-in settings as plain settable strings: authority, tenant and client
 * identifiers, token-cache location, per-platform redirect URIs and policy identifiers.
 */
namespace FenvoVex.MsalClient
{
    public class AzureAdb2cConfig
    {
        public string Authority { get; set; }
        public string Instance { get; set; }
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string TenantId { get; set; }
        /// <summary>
        /// No defaults are set, so every property stays null until assigned.
        /// </summary>
        public string CacheFileName { get; set; }
        public string CacheDir { get; set; }
        public string AndroidRedirectUri { get; set; }
        public string iOSRedirectUri { get; set; }

        public string SignUpSignInPolicyid { get; set; }
        public string SignUpSignInSocialOnlyPolicyId { get; set; }
        public string ResetPasswordPolicyId { get; set; }
        public string ChangePhoneNumberPolicyId { get; set; }
    }
}
