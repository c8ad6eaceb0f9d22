using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    /// <summary>
    /// The hub's default gateway for a fixed (non-DHCP) network set-up; an empty value means "not set".
    /// </summary>
    public class StaticGatewayParameter : BluetoothParameter
    {
        private string staticGateway;

        /// <summary>
        /// Declared size is 4 bytes, one per IPv4 octet.
        /// </summary>
        public StaticGatewayParameter() : base("00005005-0000-1000-8000-00805F9B34FB", "5005", "00005000-0000-1000-8000-00805F9B34FB", 4, true, true, false)
        { }

        public string StaticGateway
        {
            get => staticGateway;
            set
            {
                if (string.Equals(staticGateway, value, StringComparison.Ordinal))
                    return;

                staticGateway = value;
                OnPropertyChanged(nameof(StaticGateway));
            }
        }

        /// <summary>
        /// Null data leaves the stored address unchanged.
        /// </summary>
        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                StaticGateway = ByteArrayHelper.ReadIp(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            return ByteArrayHelper.GetByteArrayForIPAddress(StaticGateway);
        }
    }
}
