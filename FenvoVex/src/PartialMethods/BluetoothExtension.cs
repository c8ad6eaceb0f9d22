/*
 * Android-side Bluetooth helpers for Plugin.BLE devices. They remove or create a pairing bond on
 * the native BluetoothDevice behind an IDevice, read its bond state, open the system Bluetooth
 * settings and request the runtime Bluetooth permission. Bond removal calls removeBond by name
 * through reflection, while bond creation calls CreateBond and then polls BondState with delays.
 * Most methods catch their own exceptions and report failure through a log line, false or a
 * default state instead of throwing.
 */
using Android.Bluetooth;
using Android.Runtime;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using Java.Lang;
using Java.Lang.Reflect;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using System.Linq;
using Method = Java.Lang.Reflect.Method;

namespace FenvoVex.PartialMethods
{
    public static partial class BluetoothExtension
    {
        public static void RemoveBond(IDevice device)
        {
            try
            {
                // Only devices the OS lists as connected or paired are considered, so a device
                // missing from this list goes to the else branch like one without a bond.
                var devs = Plugin.BLE.CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices();

                // Find device on which remove bond has to be performed
                var nativeDevice = devs.FirstOrDefault(x => x.Id == device.Id);


                var bluetoothDevice = device?.NativeDevice as BluetoothDevice;
                // Looks up the parameterless removeBond method on the device's Java class; if
                // NativeDevice is not a BluetoothDevice, the null-conditional chain gives null and
                // the cast keeps it null.
                Method method = (Method)bluetoothDevice?.Class.GetMethod("removeBond", null);

                // Both the paired-list match and the reflected method are required, and a miss on
                // either one logs the same "Method is null" line.
                if (nativeDevice != null && method != null)
                {

                    Logger.LogEvent($"Found exisitng bond: {device?.Name}.", nameof(RemoveBond), nameof(BluetoothExtension));

                    // The inner catch turns a failed invoke into a warning, so the outer handler
                    // sees only failures from the lookup steps.
                    try
                    {
                        Logger.LogEvent($"Invoking method to remove bond: {device?.Name}.", nameof(RemoveBond), nameof(BluetoothExtension));
                        method.Invoke(bluetoothDevice, null);
                        Logger.LogEvent($"Method invoked ok: {device?.Name}.", nameof(RemoveBond), nameof(BluetoothExtension));
                    }
                    catch (System.Exception ex)
                    {
                        Logger.LogEvent($"[Warning]: Can't remove bond {ex.Message}", nameof(RemoveBond), typeof(BluetoothExtension).ToString());
                    }
                    
                }

                else
                {
                    Logger.LogEvent($"Method is null: {device?.Name}.", nameof(RemoveBond), nameof(BluetoothExtension));
                }

                return;
            }
            catch (System.Exception ex)
            {
                Logger.LogEvent($"Error removing bond: {ex.Message}", nameof(RemoveBond), typeof(BluetoothExtension).ToString());
            }

        }
        /// <summary>
        /// Starts pairing and polls the bond state every 500 ms until it settles: Bonded, None after
        /// Bonding, or still None after 10 polls without Bonding.
        /// </summary>
        public static async Task<bool> CreateBond(IDevice device)
        {
            try
            {
                Logger.LogEvent($"Trying to create bond: {device.Name}.", nameof(CreateBond), nameof(BluetoothExtension));

                var bluetoothDevice = device.NativeDevice as BluetoothDevice;
                // This is the state before pairing starts; if it is already Bonding and the first
                // poll reads None, the loop ends at once.
                var bondState = bluetoothDevice.BondState;

                bluetoothDevice.CreateBond();

                // Example: polls reading None, None, Bonding, Bonded end on the fourth poll with
                // true, after three 500 ms waits. Ten straight None polls end on the tenth poll,
                // about 4.5 s in. The counter drops only when None follows a state other than
                // Bonding.
                var pollsBeforeBonding = 10;
                while (true)
                {
                    var newState = bluetoothDevice.BondState;
                    // None ends the loop after Bonding has been seen. A state of None just after
                    // CreateBond, before Bonding starts, keeps polling for 10 polls; after them it
                    // is failure: the pairing call failed, or failed faster than a poll.
                    if ((newState == Bond.None && (bondState == Bond.Bonding || --pollsBeforeBonding == 0)) || (newState == Bond.Bonded))
                    {
                        break;
                    }
                    else
                    {
                        bondState = newState;
                    }

                    await Task.Delay(500).ConfigureAwait(continueOnCapturedContext: false);
                }

                Logger.LogEvent($"Bond state: {bluetoothDevice.BondState}: {device?.Name}.", nameof(CreateBond), nameof(BluetoothExtension));

                // BondState is read again rather than taken from the last poll, so the result is
                // the state at return time.
                return bluetoothDevice.BondState == Bond.Bonded;
            }
            catch (System.Exception ex)
            {
                Logger.LogEvent($"Error removing bond: {ex.Message}", nameof(CreateBond), typeof(BluetoothExtension).ToString());
                return false;
            }
        }

        /// <summary>
        /// Maps the native bond state to EBondState; any other native value, or an exception such
        /// as a NativeDevice that is not a BluetoothDevice, leaves the default None.
        /// </summary>
        public static EBondState GetBondState(IDevice device)
        {
            EBondState state = EBondState.None;

            try
            {
                Logger.LogEvent($"Trying to get bond state: {device.Name}.", nameof(CreateBond), nameof(BluetoothExtension));

                var bluetoothDevice = device.NativeDevice as BluetoothDevice;

                if (bluetoothDevice.BondState == Bond.Bonded)
                {
                    state = EBondState.Bonded;
                }

                if (bluetoothDevice.BondState == Bond.Bonding)
                {
                    state = EBondState.Bonding;
                }

                if (bluetoothDevice.BondState == Bond.None)
                {
                    state = EBondState.None;
                }

                Logger.LogEvent($"Create bond returned {state}: {device?.Name}.", nameof(CreateBond), nameof(BluetoothExtension));

            }
            catch (System.Exception ex)
            {
                Logger.LogEvent($"Error getting bond state: {ex.Message}", nameof(CreateBond), typeof(BluetoothExtension).ToString());
            }

            return state;
        }

        /// <summary>
        /// True only means StartActivity returned without throwing, not that the user changed
        /// anything.
        /// </summary>
        public static bool OpenSettings()
        {
            try
            {
                var intent = new Android.Content.Intent(Android.Provider.Settings.ActionBluetoothSettings);
                var activity = MainActivity.Instance;
                activity.StartActivity(intent);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Below API level 31 this reports Granted without asking. From 31 on, it checks the
        /// BlePermission status, prompts only when it is not already granted and returns what the
        /// prompt yields.
        /// </summary>
        public static async Task<Microsoft.Maui.ApplicationModel.PermissionStatus> RequestPermissionAsync()
        {
            if (OperatingSystem.IsOSPlatformVersionAtLeast("Android", 31) == false)
            {
                return Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;
            }

            var permission = new BlePermission();
            var status = await permission.CheckStatusAsync().ConfigureAwait(false);

            if (status != Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                status = await permission.RequestAsync().ConfigureAwait(false);
            }

            return status;
        }
    }
}
