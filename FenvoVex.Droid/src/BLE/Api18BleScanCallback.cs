/*
 * Receives legacy LE scan hits and reports each device to the adapter once, keyed by an id derived
 * from its address.
 */
using Android.Bluetooth;
using Android.Runtime;
using System;
using System.Linq;
using Java.Lang;

namespace FenvoVex.Droid.BLE
{
    public class Api18BleScanCallback : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
    {
        private readonly Adapter _adapter;

        public Api18BleScanCallback(Adapter adapter)
        {
            _adapter = adapter;
        }

        public void OnLeScan(BluetoothDevice bleDevice, int rssi, byte[] scanRecord)
        {
            var deviceId = Device.DeviceIdFromAddress(bleDevice.Address);

            // All is true on an empty list, so the first hit is kept; repeat hits, even with a
            // fresh RSSI, are ignored.
            if (_adapter.DiscoveredDevices.All(x => x.Id != deviceId))
            {
                var device = new Device(bleDevice, null, null, rssi, scanRecord);
                _adapter.DiscoveredDevices.Add(device);
                _adapter.HandleDiscoveredDevice(device);
            }
        }
    }
}
