/*
 * Cylinder kind the holiday settings target: HWC 0 or heat pump 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum HolidaySettingsMode
    {
        HWC = 0x0,
        HeatPumpHWC = 0x1
    }
}
