/*
 * Level a report was opened from, in the same order as the display type.
 */
namespace FenvoVex.Common.Constants
{
    public enum EnergyUsageReportOpenedAtLevel
    {
        Hub,
        Zone,
        Appliance
    }
}
