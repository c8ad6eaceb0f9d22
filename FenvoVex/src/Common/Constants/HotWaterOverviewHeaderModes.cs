/*
 * Hot water overview header mode: Home 0 or Holiday 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum HotWaterOverviewHeaderModes
    {
        Home = 0x0,
        Holiday = 0x1
    }
}
