/*
 * Holds a two-byte unsigned status for one Bluetooth parameter and converts it to and from raw
 * bytes. SetObjectFromBytes decodes received bytes into ConnectionStatus, whose setter raises the
 * change notification. GetBytesFromObject goes the other way, and both directions pass through
 * ByteArrayHelper.ToLittleEndian.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model.BluetoothParameters;
using System.Linq;

namespace FenvoVex.Model.BluetoothParameters
{
    public class ConnectionStatusParameter : BluetoothParameter
    {
        private ushort connectionStatus;

        /// <summary>
        /// The first UUID is in the Bluetooth base form with 5012 as its 16-bit part, and the
        /// second argument repeats that part.
        /// </summary>
        public ConnectionStatusParameter() : base("00005012-0000-1000-8000-00805F9B34FB", "5012", "00005000-0000-1000-8000-00805F9B34FB", 2, true, true, false)
        { }

        public ushort ConnectionStatus
        {
            get => connectionStatus;
            set
            {
                if (connectionStatus == value)
                    return;

                connectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // BitConverter.ToUInt16 reads two bytes from index 0 of the array that
                // ToLittleEndian returns, and throws if there are fewer than two. Null data leaves
                // the value unchanged.
                ConnectionStatus = System.BitConverter.ToUInt16(ByteArrayHelper.ToLittleEndian(data), 0);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            var bytes = ByteArrayHelper.ToLittleEndian(System.BitConverter.GetBytes(ConnectionStatus));

            result = bytes.ToArray();

            return result;
        }
    }
}
