/*
 * Integer indices for the network characteristics, listed in the same order as the matching
 * EBLEParameter entries.
 */
namespace FenvoVex.Common.Constants
{
    public static class BleCharaceracteristics
    {
        public const int SSID = 0x0;
        public const int Password = 0x1;
        public const int StaticIP = 0x2;
        public const int StaticNetmask = 0x3;
        public const int StaticGateway = 0x4;
        public const int StaticDNS_1 = 0x5;
        public const int StaticDNS_2 = 0x6;

        /// <summary>
        /// Values 0x07 to 0x0A are skipped; the status group resumes at 0x0B, which is 11.
        /// </summary>
        public const int ConnectionStatus = 0x0B;
        public const int ConnectionStatusString = 0x0C;
        public const int ConnectionType = 0x0D;
        public const int DHCPStaticIP = 0x0E;      
    }
}
