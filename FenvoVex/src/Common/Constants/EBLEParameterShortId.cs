/*
 * Four-digit forms of EBLEParameter UUIDs, taken from digits five to eight of each; Command and
 * Disconnect have none here.
 */
namespace FenvoVex.Common.Constants
{
    public static class EBLEParameterShortId
    {
        public const string SwVersion = "2001";
        public const string SSID = "5001";
        public const string Pword = "5002";
        public const string StaticIP = "5003";
        public const string StaticNetmask = "5004";
        public const string StaticGateway = "5005";
        public const string DNS1 = "5006";
        public const string DNS2 = "5007";

        /// <summary>
        /// The status group jumps from 5007 to 5012.
        /// </summary>
        public const string ConnectionStatus = "5012";
        public const string ConnectionStatusString = "5013";
        public const string ConnectionType = "5014";
        public const string DHCPStaticIp = "5015";
    }
}
