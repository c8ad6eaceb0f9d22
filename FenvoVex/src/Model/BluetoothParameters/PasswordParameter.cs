/*
 * Holds a text value for a Bluetooth parameter, decoding received bytes with
 * ByteArrayHelper.ReadString and encoding them in GetBytesFromObject. Its constructor matches
 * SSIDParameter's except for the first flag, which is false here.
 */
using System.Linq;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;

namespace FenvoVex.Model.BluetoothParameters
{
    public class PasswordParameter : BluetoothParameter
    {
        private string password;

        public PasswordParameter() : base("00005002-0000-1000-8000-00805F9B34FB", "5002", "00005000-0000-1000-8000-00805F9B34FB", 32, false, true, false)
        { }

        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal))
                    return;

                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public override void SetObjectFromBytes(byte[] data)
        {
            if (data != null)
            {
                Password = ByteArrayHelper.ReadString(data);
            }
        }

        public override byte[] GetBytesFromObject()
        {
            byte[] result;

            byte[] bytes;

            // A null or empty Password is not handed to ByteArrayHelper.GetBytes. Instead,
            // Constants.GetEmptyByteArray builds an array sized by ParameterSize.
            if (string.IsNullOrEmpty(Password))
            {
                bytes = Constants.GetEmptyByteArray(ParameterSize);
            }
            else
            {
                bytes = ByteArrayHelper.GetBytes(Password);
            }

            // ToArray makes a new array from whichever branch ran.
            result = bytes.ToArray();

            return result;
        }
    }
}
