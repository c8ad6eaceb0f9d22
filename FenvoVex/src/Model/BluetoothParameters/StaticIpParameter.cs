using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    /// <summary>
    /// The hub's static IP address for a fixed (non-DHCP) network set-up; an empty value means "not set".
    /// </summary>
    public class StaticIpParameter : BluetoothParameter
    {
        private string staticIp;

        /// <summary>
        /// Declared size is 4 bytes, one per IPv4 octet.
        /// </summary>
        public StaticIpParameter() : base("00005003-0000-1000-8000-00805F9B34FB", "5003", "00005000-0000-1000-8000-00805F9B34FB", 4, true, true, false)
        { }

        public string StaticIp
        {
            get => staticIp;
            set
            {
                if (string.Equals(staticIp, value, StringComparison.Ordinal))
                    return;

                staticIp = value;
                OnPropertyChanged(nameof(StaticIp));
            }
        }

        /// <summary>
        /// Null data leaves the stored address unchanged.
        /// </summary>
        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                StaticIp = ByteArrayHelper.ReadIp(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            return ByteArrayHelper.GetByteArrayForIPAddress(StaticIp);
        }
    }
}
