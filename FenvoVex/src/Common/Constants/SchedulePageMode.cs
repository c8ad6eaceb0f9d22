/*
 * Schedule page scope, zone 0 or appliance 1, same values as ProfilePageMode.
 */
namespace FenvoVex.Common.Constants
{
    public enum SchedulePageMode
    {
        Zone = 0x0,
        Appliance = 0x1
    }
}
