namespace FenvoVex.MsalClient
{
    /// <summary>
    /// Parameters for downstream API (such as Microsoft Graph) and custom API web apps
    /// </summary>
    public class DownStreamApiConfig
    {
        public string Scopes { get; set; }

        /// <summary>
        /// Split on single spaces, so "a b" gives two scopes and "a  b" gives an empty middle
        /// entry. Null Scopes throws.
        /// </summary>
        public string[] ScopesArray => Scopes.Split(' ');

        public string ApiBaseUrl { get; set; }

        public string GuestApiBaseUrl { get; set; }

        public string EnvironmentOverlay { get; set; }

        public string AppCenterConfig { get; set; }

        public bool UseNavWorkaround { get; set; }
    }
}
