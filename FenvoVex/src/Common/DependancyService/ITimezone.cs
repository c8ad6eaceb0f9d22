/*
 * Abstracts retrieving the device time zone, returned as a plain string.
 */
namespace FenvoVex.Common.DependancyService
{
    public interface ITimezone
    {
        string GetTimeZone();
    }
}
