/*
 * Holds one byte for a Bluetooth parameter whose UUID has 5015 as its 16-bit part. It decodes the
 * byte in SetObjectFromBytes and encodes it with ByteArrayHelper.GetBytes.
 */
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    public class DHCPStaticIpParameter : BluetoothParameter
    {
        private byte dHCPStaticIp;

        public DHCPStaticIpParameter() : base("00005015-0000-1000-8000-00805F9B34FB", "5015", "00005000-0000-1000-8000-00805F9B34FB", 1, true, true, false)
        { }

        public byte DHCPStaticIp
        {
            get => dHCPStaticIp;
            set
            {
                if (dHCPStaticIp == value)
                    return;

                dHCPStaticIp = value;
                OnPropertyChanged(nameof(DHCPStaticIp));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Reads data[0] alone, so extra bytes are dropped and an empty array throws
                // IndexOutOfRangeException. Null leaves the stored byte as it was.
                DHCPStaticIp = data[0];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            var bytes = ByteArrayHelper.GetBytes(DHCPStaticIp);

            result = bytes.ToArray();

            return result;
        }
    }
}
