/*
 * Defines a MAUI platform permission for Android API level 31 and later that requests Bluetooth
 * scan and connect, both flagged as runtime permissions.
 */
using Microsoft.Maui.ApplicationModel;
using System.Runtime.Versioning;

namespace FenvoVex.PartialMethods
{
    [SupportedOSPlatform("Android31.0")]
    public class BlePermission : Permissions.BasePlatformPermission
    {
        public (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            // A new array is built on each read.
            get => new List<(string androidPermission, bool isRuntime)>
                {
                (Android.Manifest.Permission.BluetoothScan, true),
                (Android.Manifest.Permission.BluetoothConnect, true)
                }.ToArray();
        }
    }
}
