/*
 * Abstracts reading and setting the platform's current culture for localization.
 */
using System.Globalization;

namespace FenvoVex.Common.DependancyService
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);
    }
}
