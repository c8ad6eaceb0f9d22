/*
 * Keeps an IP address as a string for a Bluetooth parameter. ByteArrayHelper.ReadIp turns received
 * bytes into that string, and GetByteArrayForIPAddress turns the string back into bytes.
 */
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    public class DNS1Parameter : BluetoothParameter
    {
        private string dNS1;

        public DNS1Parameter() : base("00005006-0000-1000-8000-00805F9B34FB", "5006", "00005000-0000-1000-8000-00805F9B34FB", 4, true, true, false)
        { }

        public string DNS1
        {
            get => dNS1;
            set
            {
                // Re-reading the same address text leaves DNS1 untouched and raises no
                // notification.
                if (string.Equals(dNS1, value, StringComparison.Ordinal))
                    return;

                dNS1 = value;
                OnPropertyChanged(nameof(DNS1));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                DNS1 = ByteArrayHelper.ReadIp(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            var bytes = ByteArrayHelper.GetByteArrayForIPAddress(DNS1);

            // ToArray copies the helper's result into a new array.
            result = bytes.ToArray();

            return result;
        }
    }
}
