/*
 * Heat pump cylinder overview header modes with explicit values 0 to 2.
 */
namespace FenvoVex.Common.Constants
{
    public enum HeatPumpHwcOverviewHeaderModes
    {
        Standby = 0x0,
        Timer = 0x1,
        Holiday = 0x2
    }
}
