/*
 * Level whose energy data a report displays, numbered 0 to 2.
 */
namespace FenvoVex.Common.Constants
{
    public enum EnergyUsageReportDisplayType
    {
        Hub,
        Zone,
        Appliance
    }
}
