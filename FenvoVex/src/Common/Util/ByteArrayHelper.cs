using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// Encodings of the hub's BLE characteristic values: text is UTF-8 without terminator (read up to the
    /// first zero byte), an IPv4 address is 4 bytes in network order (a.b.c.d as a, b, c, d; all zero means
    /// "not set"), numbers are little-endian.
    /// </summary>
    public static class ByteArrayHelper
    {
        /// <summary>
        /// UTF-8 bytes of the text; null or empty gives an empty array.
        /// </summary>
        public static byte[] GetBytes(string value)
        {
            return string.IsNullOrEmpty(value) ? Array.Empty<byte>() : Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// A one-byte value.
        /// </summary>
        public static byte[] GetBytes(byte value)
        {
            return new[] { value };
        }

        /// <summary>
        /// The UTF-8 text up to the first zero byte (zero padding is dropped).
        /// </summary>
        public static string ReadString(byte[] data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            int length = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, length < 0 ? data.Length : length);
        }

        /// <summary>
        /// A copy of the bytes reordered between this machine's order and little-endian (the same
        /// reordering both ways): unchanged on a little-endian machine, reversed on a big-endian one.
        /// </summary>
        public static byte[] ToLittleEndian(byte[] data)
        {
            byte[] copy = data == null ? Array.Empty<byte>() : (byte[])data.Clone();
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(copy);
            }

            return copy;
        }

        /// <summary>
        /// The dotted IPv4 address in the first 4 bytes; empty when there are fewer than 4 bytes or all
        /// four are zero (no address set).
        /// </summary>
        public static string ReadIp(byte[] data)
        {
            if (data == null || data.Length < 4 || data.Take(4).All(b => b == 0))
            {
                return string.Empty;
            }

            return string.Join(".", data.Take(4));
        }

        /// <summary>
        /// The 4 bytes of a dotted IPv4 address; null, empty or blank gives 4 zero bytes (no address).
        /// Throws FormatException for anything that is not four numbers 0-255 separated by dots.
        /// </summary>
        public static byte[] GetByteArrayForIPAddress(string address)
        {
            if (string.IsNullOrWhiteSpace(address))
            {
                return new byte[4];
            }

            string[] parts = address.Trim().Split('.');
            var bytes = new byte[4];
            if (parts.Length != 4 || !Enumerable.Range(0, 4).All(i =>
                    byte.TryParse(parts[i], NumberStyles.None, CultureInfo.InvariantCulture, out bytes[i])))
            {
                throw new FormatException($"'{address}' is not an IPv4 address.");
            }

            return bytes;
        }
    }
}
