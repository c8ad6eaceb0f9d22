/*
 * Connect-to-hub popup outcome plus an optional Bluetooth parameter read result.
 */
using FenvoVex.Common.Constants;

namespace FenvoVex.Model
{
    public class ConnectToHubPopupResult
    {
        public EConnectToHubResult Result { get; set; }

        public ReadWriteBluetoothParamsResult? ReadBluetoothParamsResult { get; set; }
    }
}
