/*
 * Holds one Bluetooth LE device in a static property that any code can read or replace.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace FenvoVex.BLE
{
    public static class BLECache
    {
        public static IDevice TargetBLEDevice { get; set; }
    }
}
