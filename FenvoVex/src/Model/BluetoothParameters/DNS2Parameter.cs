/*
 * Stores an IP address string for the Bluetooth parameter whose UUID has 5007 as its 16-bit part.
 * Bytes are converted to text with ByteArrayHelper.ReadIp and back with GetByteArrayForIPAddress.
 */
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    public class DNS2Parameter : BluetoothParameter
    {
        private string dNS2;

        public DNS2Parameter() : base("00005007-0000-1000-8000-00805F9B34FB", "5007", "00005000-0000-1000-8000-00805F9B34FB", 4, true, true, false)
        { }

        public string DNS2
        {
            get => dNS2;
            set
            {
                // An ordinal match returns early, so an unchanged address raises no notification.
                if (string.Equals(dNS2, value, StringComparison.Ordinal))
                    return;

                dNS2 = value;
                OnPropertyChanged(nameof(DNS2));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            // Null data is skipped and the stored address stays as it was.
            if (data != null)
            {
                DNS2 = ByteArrayHelper.ReadIp(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            var bytes = ByteArrayHelper.GetByteArrayForIPAddress(DNS2);

            result = bytes.ToArray();

            return result;
        }
    }
}
