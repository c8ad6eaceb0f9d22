/*
 * Newer-API scan callback: each scan result becomes a Device that is added to the adapter's list
 * and handed to the adapter, once per address-derived id.
 */
using Android.Bluetooth.LE;
using System.Linq;

namespace FenvoVex.Droid.BLE
{
    public class Api21BleScanCallback : ScanCallback
    {
        private readonly Adapter _adapter;

        public Api21BleScanCallback(Adapter adapter)
        {
            _adapter = adapter;
        }

        public override void OnScanFailed(ScanFailure errorCode)
        {
            base.OnScanFailed(errorCode);
        }

        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result);

            var deviceId = Device.DeviceIdFromAddress(result.Device.Address);

            if (_adapter.DiscoveredDevices.All(x => x.Id != deviceId))
            {
                // The raw advertisement bytes come from the parsed ScanRecord. Adding to the list
                // before calling HandleDiscoveredDevice means the handler sees the device already
                // recorded.
                var device = new Device(result.Device, null, null, result.Rssi, result.ScanRecord.GetBytes());
                _adapter.DiscoveredDevices.Add(device);
                _adapter.HandleDiscoveredDevice(device);
            }
        }
    }
}
