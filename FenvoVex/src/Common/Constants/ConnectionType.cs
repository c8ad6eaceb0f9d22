/*
 * Hub link kind with explicit values: Ethernet 0, Wi-Fi 1, ThreeG 2.
 */
namespace FenvoVex.Common.Constants
{
    public enum ConnectionType
    {
        Ethernet = 0x0,
        Wifi = 0x1,
        ThreeG = 0x2
    }
}
