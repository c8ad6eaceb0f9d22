namespace FenvoVex.MsalClient
{
    /// <summary>
    /// Holds the "DownstreamApi" settings (scopes, API addresses, environment flags). The calls to
    /// the API go through the app's own HTTP clients, so the sign-in helper it is made with is not
    /// needed here.
    /// </summary>
    public class DownstreamApiHelper
    {
        public DownstreamApiHelper(DownStreamApiConfig downstreamApiConfig, MsalClientHelper msalClientHelper)
        {
            DownstreamApiConfig = downstreamApiConfig;
        }

        public DownStreamApiConfig DownstreamApiConfig { get; }
    }
}
