/*
 * Holds the SSID text for a Bluetooth parameter whose UUID has 5001 as its 16-bit part. ReadString
 * decodes incoming bytes, and GetBytesFromObject encodes the current value.
 */
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    public class SSIDParameter : BluetoothParameter
    {
        private string sSID;

        public SSIDParameter() : base("00005001-0000-1000-8000-00805F9B34FB", "5001", "00005000-0000-1000-8000-00805F9B34FB", 32, true, true, false)
        { }

        public string SSID
        {
            get => sSID;
            set
            {
                if (string.Equals(sSID, value, StringComparison.Ordinal))
                    return;

                sSID = value;
                OnPropertyChanged(nameof(SSID));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Null data is ignored, so the previous SSID stays in place.
                SSID = ByteArrayHelper.ReadString(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            byte[] bytes;

            // Null and empty both take the ParameterSize-based array from
            // Constants.GetEmptyByteArray, so an unset SSID still encodes to a buffer instead of
            // reaching ByteArrayHelper.GetBytes.
            if (string.IsNullOrEmpty(SSID))
            {
                bytes = Constants.GetEmptyByteArray(ParameterSize);
            }
            else
            {
                bytes = ByteArrayHelper.GetBytes(SSID);
            }

            result = bytes.ToArray();

            return result;
        }
    }
}
