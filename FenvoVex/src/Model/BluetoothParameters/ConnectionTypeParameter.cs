/*
 * Holds a single-byte connection type for a Bluetooth parameter and raises a property change
 * whenever the decoded byte differs from the stored one.
 */
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    public class ConnectionTypeParameter : BluetoothParameter
    {
        private byte connectionType;

        public ConnectionTypeParameter() : base("00005014-0000-1000-8000-00805F9B34FB", "5014", "00005000-0000-1000-8000-00805F9B34FB", 1, true, true, false)
        { }

        public byte ConnectionType
        {
            get => connectionType;
            set
            {
                // Skipping equal values keeps repeated reads of the same byte from firing
                // notifications.
                if (connectionType == value)
                    return;

                connectionType = value;
                OnPropertyChanged(nameof(ConnectionType));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                // Only the first byte is read and any further bytes are ignored. An empty array
                // throws IndexOutOfRangeException.
                ConnectionType = data[0];
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            var bytes = ByteArrayHelper.GetBytes(ConnectionType);

            result = bytes.ToArray();

            return result;
        }
    }
}
