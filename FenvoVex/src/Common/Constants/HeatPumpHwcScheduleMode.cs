/*
 * Values 1, 2 and 4 with no zero member, so the default is unnamed.
 */
namespace FenvoVex.Common.Constants
{
    public enum HeatPumpHwcScheduleMode
    {
        Eco = 1,
        Comfort = 2,
        Standby = 4
    }
}
