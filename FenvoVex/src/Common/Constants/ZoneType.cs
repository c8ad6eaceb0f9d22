/*
 * Zone kinds 1 and 2 with no zero member, so the default is unnamed.
 */
namespace FenvoVex.Common.Constants
{
    public enum ZoneType
    {
        WaterHeater = 0x1,
        Heating = 0x2
    }
}
