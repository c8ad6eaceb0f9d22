/*
 * Full 128-bit UUID strings for BLE characteristics; entries also listed in EBLEParameterShortId
 * carry that short id as their digits five to eight.
 */
namespace FenvoVex.Common.Constants
{
    public static class EBLEParameter
    {
        /// <summary>
        /// This and the 500x and 501x entries use the Bluetooth base UUID form, with the short id
        /// in the 0000xxxx slot.
        /// </summary>
        public const string SwVersion = "00002001-0000-1000-8000-00805F9B34FB";
        /// <summary>
        /// Command is outside the base form, and it and Disconnect have no entry in
        /// EBLEParameterShortId.
        /// </summary>
        public const string Command = "00060001-F8CE-11E4-ABF4-0002A5D5C51C";
        public const string Disconnect = "0000700F-0000-1000-8000-00805F9B34FB";

        public const string SSID = "00005001-0000-1000-8000-00805F9B34FB";
        public const string Pword = "00005002-0000-1000-8000-00805F9B34FB";
        public const string StaticIP = "00005003-0000-1000-8000-00805F9B34FB";
        public const string StaticNetmask = "00005004-0000-1000-8000-00805F9B34FB";
        public const string StaticGateway = "00005005-0000-1000-8000-00805F9B34FB";
        public const string DNS1 = "00005006-0000-1000-8000-00805F9B34FB";
        public const string DNS2 = "00005007-0000-1000-8000-00805F9B34FB";

        public const string ConnectionStatus = "00005012-0000-1000-8000-00805F9B34FB";
        public const string ConnectionStatusString = "00005013-0000-1000-8000-00805F9B34FB";
        public const string ConnectionType = "00005014-0000-1000-8000-00805F9B34FB";
        public const string DHCPStaticIp = "00005015-0000-1000-8000-00805F9B34FB";
    }
}
