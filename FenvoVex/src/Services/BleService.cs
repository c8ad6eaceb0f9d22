using FenvoVex.BLE;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.BluetoothParameters;
using FenvoVex.PartialMethods;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;

namespace FenvoVex.Services
{
    /// <summary>
    /// Talks to the hub being set up over Bluetooth LE: scans, connects and bonds, then reads and
    /// writes the characteristics of its network-connection service. One instance for the app; it
    /// holds the device it paired with last.
    /// </summary>
    public class BleService
    {
        private const int RequestedMtu = 512;
        private static readonly TimeSpan MtuTimeout = TimeSpan.FromSeconds(10);

        private BleDevice _connectedDevice;

        /// <summary>
        /// Starts a scan of timeoutMs milliseconds on the shared adapter and returns at once; the
        /// caller listens to the adapter's DeviceDiscovered and ScanTimeoutElapsed events.
        /// </summary>
        /// <exception cref="BluetoothNotSwitchedOnException">Bluetooth is off.</exception>
        public Task StartScanning(int timeoutMs)
        {
            var ble = CrossBluetoothLE.Current;
            if (!ble.IsOn)
            {
                throw new BluetoothNotSwitchedOnException($"Bluetooth is {ble.State}.");
            }

            ble.Adapter.ScanTimeout = timeoutMs;
            ble.Adapter.StartScanningForDevicesAsync()
                .ContinueWith(t => t.Exception.LogException(this), TaskContinuationOptions.OnlyOnFaulted);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Stops a running scan.
        /// </summary>
        public Task StopScanning()
        {
            return CrossBluetoothLE.Current.Adapter.StopScanningForDevicesAsync();
        }

        /// <summary>
        /// Connects to the device, negotiates the MTU, bonds if not bonded yet and discovers the
        /// network-connection characteristics; the device then becomes the connected device (and
        /// BLECache.TargetBLEDevice). False when bonding fails or the hub lacks the service.
        /// </summary>
        /// <exception cref="MtuTimeoutException">The hub did not answer the MTU request in time.</exception>
        public async Task<bool> PairWithDevice(IDevice device, string hubId)
        {
            Logger.LogEvent($"Connecting to {device.Name}", this, hubId);
            await CrossBluetoothLE.Current.Adapter.ConnectToDeviceAsync(device);

            int mtu;
            try
            {
                mtu = await device.RequestMtuAsync(RequestedMtu).TimeoutAfter(MtuTimeout);
            }
            catch (TimeoutException ex)
            {
                throw new MtuTimeoutException($"MTU request to {device.Name} timed out.", ex);
            }

            if (BluetoothExtension.GetBondState(device) != EBondState.Bonded && !await BluetoothExtension.CreateBond(device))
            {
                Logger.LogEvent($"Bonding with {device.Name} failed", this, hubId);
                return false;
            }

            var service = await device.GetServiceAsync(new Guid(EBLEService.ServiceNetworkConnection));
            if (service == null)
            {
                Logger.LogEvent($"{device.Name} has no network connection service", this, hubId);
                return false;
            }

            var characteristics = await service.GetCharacteristicsAsync();
            _connectedDevice = new BleDevice
            {
                ApplianceId = hubId,
                TargetBleDevice = device,
                MtuSize = mtu,
                Characteristics = characteristics.ToList()
            };
            BLECache.TargetBLEDevice = device;
            return true;
        }

        /// <summary>
        /// The device of the last successful PairWithDevice, with its characteristics; null before.
        /// </summary>
        public BleDevice GetConnectedDevice()
        {
            return _connectedDevice;
        }

        /// <summary>
        /// True when the adapter has any device connected.
        /// </summary>
        public bool IsADeviceConnected()
        {
            return CrossBluetoothLE.Current.Adapter.ConnectedDevices.Any();
        }

        /// <summary>
        /// Asks the connected device for another connection interval.
        /// </summary>
        public Task UpdateConnectionInterval(ConnectionInterval interval)
        {
            _connectedDevice?.TargetBleDevice?.UpdateConnectionInterval(interval);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Writes each parameter's Value to its characteristic; every parameter that could not be
        /// written is listed in FailedParams.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> WriteBluetoothParameters(List<BluetoothParameter> parameters)
        {
            var result = new ReadWriteBluetoothParamsResult();
            foreach (var parameter in parameters)
            {
                var characteristic = FindCharacteristic(parameter);
                if (characteristic == null)
                {
                    result.FailedParams[parameter.BluetoothParamId] = EFailedBLEReadWriteType.CharacteristicNotDiscovered;
                    continue;
                }

                try
                {
                    var status = await characteristic.WriteAsync(parameter.Value);
                    if (status != 0)
                    {
                        Logger.LogEvent($"Write of {parameter.ParameterId16Bit} returned status {status}", this);
                        result.FailedParams[parameter.BluetoothParamId] = EFailedBLEReadWriteType.CharacteristicFailedWrite;
                    }
                }
                catch (Exception ex)
                {
                    ex.LogException(this, parameter.ParameterId16Bit);
                    result.FailedParams[parameter.BluetoothParamId] = EFailedBLEReadWriteType.CharacteristicFailedWrite;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads each parameter from its characteristic into its Value; the parameters read are in
        /// BluetoothParameters, the others in FailedParams.
        /// </summary>
        public async Task<ReadWriteBluetoothParamsResult> ReadBluetoothParameters(List<BluetoothParameter> parameters)
        {
            var result = new ReadWriteBluetoothParamsResult();
            foreach (var parameter in parameters)
            {
                var characteristic = FindCharacteristic(parameter);
                if (characteristic == null)
                {
                    result.FailedParams[parameter.BluetoothParamId] = EFailedBLEReadWriteType.CharacteristicNotDiscovered;
                    continue;
                }

                try
                {
                    if (!parameter.IsReadable)
                    {
                        throw new InvalidOperationException($"Parameter {parameter.ParameterId16Bit} cannot be read.");
                    }

                    var (data, status) = await characteristic.ReadAsync();
                    if (status != 0)
                    {
                        throw new InvalidOperationException($"Read of {parameter.ParameterId16Bit} returned status {status}.");
                    }

                    parameter.Value = data;
                    result.BluetoothParameters.Add(parameter);
                }
                catch (Exception ex)
                {
                    ex.LogException(this, parameter.ParameterId16Bit);
                    result.FailedParams[parameter.BluetoothParamId] = EFailedBLEReadWriteType.CharacteristicFailedRead;
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the hub's network settings: SSID, static IP, netmask, gateway, both DNS servers,
        /// connection type and DHCP/static addressing (the Wi-Fi password cannot be read).
        /// </summary>
        public Task<ReadWriteBluetoothParamsResult> ReadNetworkSettingsAsync()
        {
            return ReadBluetoothParameters(new List<BluetoothParameter>
            {
                new SSIDParameter(),
                new StaticIpParameter(),
                new StaticNetmaskParameter(),
                new StaticGatewayParameter(),
                new DNS1Parameter(),
                new DNS2Parameter(),
                new ConnectionTypeParameter(),
                new DHCPStaticIpParameter()
            });
        }

        /// <summary>
        /// Turns the parameters of ReadNetworkSettingsAsync into settings for the edit page. A hub on
        /// DHCP gets no static address fields; without a readable connection type, a hub with an
        /// SSID counts as Wi-Fi.
        /// </summary>
        public HubNetworkSettings MapNetworkSettings(ReadWriteBluetoothParamsResult result)
        {
            var parameters = result?.BluetoothParameters ?? new List<BluetoothParameter>();
            var ssid = parameters.OfType<SSIDParameter>().FirstOrDefault()?.SSID;
            var connectionType = parameters.OfType<ConnectionTypeParameter>().FirstOrDefault()?.ConnectionType;
            var isDhcp = parameters.OfType<DHCPStaticIpParameter>().FirstOrDefault()?.DHCPStaticIp == 0;

            return new HubNetworkSettings
            {
                ConnectionType = connectionType.HasValue
                    ? (ConnectionType)connectionType.Value
                    : string.IsNullOrEmpty(ssid) ? ConnectionType.Ethernet : ConnectionType.Wifi,
                SSID = ssid,
                StaticIP = isDhcp ? null : parameters.OfType<StaticIpParameter>().FirstOrDefault()?.StaticIp,
                StaticIPSubnet = isDhcp ? null : parameters.OfType<StaticNetmaskParameter>().FirstOrDefault()?.StaticNetmask,
                StaticIPGateway = isDhcp ? null : parameters.OfType<StaticGatewayParameter>().FirstOrDefault()?.StaticGateway,
                DnsServer1 = parameters.OfType<DNS1Parameter>().FirstOrDefault()?.DNS1,
                DnsServer2 = parameters.OfType<DNS2Parameter>().FirstOrDefault()?.DNS2
            };
        }

        private ICharacteristic FindCharacteristic(BluetoothParameter parameter)
        {
            var id = new Guid(parameter.BluetoothParamId);
            return _connectedDevice?.Characteristics?.FirstOrDefault(c => c.Id == id);
        }
    }
}
