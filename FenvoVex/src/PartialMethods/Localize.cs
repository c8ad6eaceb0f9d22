/*
 * Maps Android locale settings to .NET cultures. The default Java locale is rewritten with dashes,
 * reduced through a fixed language table and turned into a CultureInfo, which SetLocale can apply
 * to the current thread. The country and 24-hour clock queries read the platform directly and fall
 * back to an empty string and true on failure.
 */
using Java.Util;
using System.Globalization;
using FenvoVex.Common.Util;

namespace FenvoVex.PartialMethods
{
    public static class Localize
    {
        public static System.Globalization.CultureInfo GetCurrentCultureInfo()
        {
            string languageCode = "en";
            CultureInfo result;

            try
            {
                var androidLocale = Java.Util.Locale.Default;
                // Example: an en_GB locale becomes en-GB, and the table then reduces it to
                // platformCulture.LanguageCode; a language outside the table becomes en.
                languageCode = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));
                result = new CultureInfo(languageCode);
            }
            catch (System.Exception ex)
            {
                // languageCode still holds its initial en if the failure came before the table
                // lookup returned.
                System.Console.WriteLine(languageCode + " couldn't be set, using 'en' (" + ex.Message + ")");
                result = new CultureInfo("en");
            }

            return result;
        }

        public static void SetLocale(CultureInfo ci)
        {
            // Only the calling thread's cultures change; other threads keep theirs.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            System.Console.WriteLine("CurrentCulture set: " + ci.Name);
        }




        public static string GetCountry()
        {
            try
            {
                return Java.Util.Locale.Default.Country;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static bool IsTwentyFourHourFormat()
        {
            try
            {
                return Android.Text.Format.DateFormat.Is24HourFormat(Android.App.Application.Context);
            }
            catch
            {
                return true;
            }
        }

        static string AndroidToDotnetLanguage(string androidLanguage)
        {
            System.Console.WriteLine("Android Language:" + androidLanguage);
            string language;
            var platformCulture = new PlatformCulture(androidLanguage);

            // Only en-US and fr-CA keep a region. The other listed languages and all other en and
            // fr locales keep the language code alone, and unlisted languages fall back to en.
            switch (platformCulture.LanguageCode)
            {
                case "de":
                case "es":
                case "nl":
                case "pl":
                case "ru": //do not include a suffix-country for these, dotnet needs 'ru' instead of 'ru-RU'
                    language = platformCulture.LanguageCode;
                    break;
                case "en":
                    if (androidLanguage == "en-US")
                        language = androidLanguage; //if Androidlanguage is en-US then keep it
                    else
                        language = platformCulture.LanguageCode; //default to en, remove region for except for en-US
                    break;
                case "fr":
                    if (androidLanguage == "fr-CA")
                        language = androidLanguage; //if Androidlanguage is fr-CA or keep it
                    else
                        language = platformCulture.LanguageCode; //default to fr, remove region for except for fr-CA
                    break;
                default:
                    language = "en";
                    break;
            }

            System.Console.WriteLine($".NET Language/Locale:" + language);
            return language;
        }
    }
}
