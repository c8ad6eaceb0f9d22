/*
 * Holds a text status for one Bluetooth parameter. SetObjectFromBytes decodes received bytes
 * through ByteArrayHelper.ReadString into ConnectionStatus, and GetBytesFromObject encodes the
 * value back with ByteArrayHelper.GetBytes.
 */
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    public class ConnectionStatusStringParameter : BluetoothParameter
    {
        private string connectionStatus;

        public ConnectionStatusStringParameter() : base("00005013-0000-1000-8000-00805F9B34FB", "5013", "00005000-0000-1000-8000-00805F9B34FB", 32, true, true, false)
        { }

        public string ConnectionStatus
        {
            get => connectionStatus;
            set
            {
                // Ordinal comparison means only an exact character match skips the notification,
                // and setting null over null also returns early.
                if (string.Equals(connectionStatus, value, StringComparison.Ordinal))
                    return;

                connectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                ConnectionStatus = ByteArrayHelper.ReadString(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            var bytes = ByteArrayHelper.GetBytes(ConnectionStatus);

            // ToArray returns a new array, so callers don't share the helper's buffer.
            result = bytes.ToArray();

            return result;
        }
    }
}
