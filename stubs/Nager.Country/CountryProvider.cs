// Stand-in for Nager.Country and Nager.Country.Translation (not served here): countries and their names from .NET's RegionInfo data.
using System.Globalization;

namespace Nager.Country
{
    public interface ICountryInfo
    {
        /// <summary>English name, e.g. "United Kingdom".</summary>
        string CommonName { get; }

        /// <summary>ISO 3166-1 alpha-2 code, e.g. "GB".</summary>
        string Alpha2Code { get; }

        /// <summary>ISO 3166-1 alpha-3 code, e.g. "GBR".</summary>
        string Alpha3Code { get; }
    }

    /// <summary>Every country that a specific .NET culture names, once per two-letter code, ordered by English name.</summary>
    public class CountryProvider
    {
        private static readonly Lazy<IReadOnlyList<ICountryInfo>> Countries = new Lazy<IReadOnlyList<ICountryInfo>>(Load);

        public IEnumerable<ICountryInfo> GetCountries()
        {
            return Countries.Value;
        }

        private static IReadOnlyList<ICountryInfo> Load()
        {
            var countries = new Dictionary<string, ICountryInfo>();
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                RegionInfo region;
                try
                {
                    region = new RegionInfo(culture.Name);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                var code = region.TwoLetterISORegionName;
                if (code.Length == 2 && code.All(char.IsAsciiLetterUpper) && !countries.ContainsKey(code))
                {
                    countries[code] = new CountryInfo(region.EnglishName, code, region.ThreeLetterISORegionName);
                }
            }
            return countries.Values.OrderBy(c => c.CommonName, StringComparer.Ordinal).ToList();
        }

        private sealed record CountryInfo(string CommonName, string Alpha2Code, string Alpha3Code) : ICountryInfo;
    }
}

namespace Nager.Country.Translation
{
    public interface ITranslationProvider
    {
        string GetCountryTranslatedName(string alpha3Code, CultureInfo culture);
    }

    /// <summary>A country's name in a culture's language, as .NET's data (ICU) gives it.</summary>
    public class TranslationProvider : ITranslationProvider
    {
        /// <summary>The name of the country with that alpha-3 code in the culture's language; null for an unknown code.</summary>
        public string GetCountryTranslatedName(string alpha3Code, CultureInfo culture)
        {
            var country = new CountryProvider().GetCountries()
                .FirstOrDefault(c => string.Equals(c.Alpha3Code, alpha3Code, StringComparison.OrdinalIgnoreCase));
            if (country == null)
            {
                return null;
            }
            return new RegionInfo($"{culture.TwoLetterISOLanguageName}-{country.Alpha2Code}").NativeName;
        }
    }
}
