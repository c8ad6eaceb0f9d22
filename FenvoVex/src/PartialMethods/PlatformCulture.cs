namespace FenvoVex.PartialMethods
{
    /// <summary>
    /// A platform locale such as "fr_CA" or "en-US", split into its language and region codes.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            PlatformString = platformCultureString.Replace("_", "-");
            var parts = PlatformString.Split('-');
            LanguageCode = parts[0];
            LocaleCode = parts.Length > 1 ? parts[1] : string.Empty;
        }

        public string PlatformString { get; }

        public string LanguageCode { get; }

        public string LocaleCode { get; }
    }
}
