namespace FenvoVex.Model.BluetoothParameters
{
    /// <summary>
    /// A parameter whose characteristic UUID has no class of its own (the JSON fallback subtype).
    /// Its bytes are kept as they are.
    /// </summary>
    public class UnknownExpression : BluetoothParameter
    {
        private byte[] data;

        /// <summary>
        /// The 16-bit id is taken from the 128-bit UUID ("0000xxxx-..."); the size is unknown (0).
        /// </summary>
        public UnknownExpression(string bluetoothParamId)
            : base(bluetoothParamId, bluetoothParamId?.Length >= 8 ? bluetoothParamId.Substring(4, 4) : bluetoothParamId,
                "00005000-0000-1000-8000-00805F9B34FB", 0, true, true, false)
        { }

        public override void SetObjectFromBytes(byte[] data)
        {
            this.data = data;
        }

        public override byte[] GetBytesFromObject()
        {
            return data;
        }
    }
}
