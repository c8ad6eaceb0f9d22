using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    /// <summary>
    /// The hub's subnet mask for a fixed (non-DHCP) network set-up; an empty value means "not set".
    /// </summary>
    public class StaticNetmaskParameter : BluetoothParameter
    {
        private string staticNetmask;

        /// <summary>
        /// Declared size is 4 bytes, one per IPv4 octet.
        /// </summary>
        public StaticNetmaskParameter() : base("00005004-0000-1000-8000-00805F9B34FB", "5004", "00005000-0000-1000-8000-00805F9B34FB", 4, true, true, false)
        { }

        public string StaticNetmask
        {
            get => staticNetmask;
            set
            {
                if (string.Equals(staticNetmask, value, StringComparison.Ordinal))
                    return;

                staticNetmask = value;
                OnPropertyChanged(nameof(StaticNetmask));
            }
        }

        /// <summary>
        /// Null data leaves the stored address unchanged.
        /// </summary>
        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                StaticNetmask = ByteArrayHelper.ReadIp(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            return ByteArrayHelper.GetByteArrayForIPAddress(StaticNetmask);
        }
    }
}
