// Stand-in for Plugin.BLE (not served here): CrossBluetoothLE.Current, its adapter, and the device/service/characteristic objects of the simulated hub.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.Extensions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        private static readonly Lazy<BluetoothLE> current = new(() => new BluetoothLE());

        public static IBluetoothLE Current => current.Value;
    }

    /// <summary>
    /// The phone's Bluetooth. On unless FENVOVEX_BLUETOOTH=off|unknown; SetState is the phone's switch.
    /// </summary>
    public sealed class BluetoothLE : IBluetoothLE
    {
        private readonly Adapter adapter;

        public BluetoothLE()
        {
            State = (Environment.GetEnvironmentVariable("FENVOVEX_BLUETOOTH") ?? "").ToLowerInvariant() switch
            {
                "off" => BluetoothState.Off,
                "unknown" => BluetoothState.Unknown,
                _ => BluetoothState.On
            };
            adapter = new Adapter(this, SimulatedHub.Load());
        }

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public BluetoothState State { get; private set; }
        public bool IsAvailable => true;
        public bool IsOn => State == BluetoothState.On;
        public IAdapter Adapter => adapter;

        /// <summary>Switches Bluetooth; turning it off drops every link (DeviceConnectionLost).</summary>
        public void SetState(BluetoothState state)
        {
            var old = State;
            if (old == state)
            {
                return;
            }

            State = state;
            if (state != BluetoothState.On)
            {
                adapter.DropAll("Bluetooth was turned off");
            }

            StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, state));
        }
    }

    internal sealed class Adapter : IAdapter
    {
        private readonly BluetoothLE ble;
        private readonly Device hubDevice;
        private readonly object gate = new();
        private readonly List<IDevice> discovered = new();
        private CancellationTokenSource scanCts;

        public Adapter(BluetoothLE ble, SimulatedHub hub)
        {
            this.ble = ble;
            hubDevice = hub == null ? null : new Device(this, hub);
        }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;

        public bool IsScanning { get; private set; }
        public int ScanTimeout { get; set; } = 10000;
        public ScanMode ScanMode { get; set; } = ScanMode.LowPower;

        public IReadOnlyList<IDevice> DiscoveredDevices
        {
            get
            {
                lock (gate)
                {
                    return discovered.ToList();
                }
            }
        }

        public IReadOnlyList<IDevice> ConnectedDevices =>
            hubDevice != null && hubDevice.State == DeviceState.Connected ? new IDevice[] { hubDevice } : Array.Empty<IDevice>();

        public Task StartScanningForDevicesAsync(Guid[] serviceUuids, Func<IDevice, bool> deviceFilter = null,
            bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            return StartScanningForDevicesAsync(new ScanFilterOptions { ServiceUuids = serviceUuids }, deviceFilter, allowDuplicatesKey, cancellationToken);
        }

        public async Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions = null, Func<IDevice, bool> deviceFilter = null,
            bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            if (!ble.IsOn)
            {
                throw new InvalidOperationException("Bluetooth is not on; cannot scan.");
            }

            CancellationTokenSource cts;
            lock (gate)
            {
                if (IsScanning)
                {
                    return;
                }

                IsScanning = true;
                discovered.Clear();
                cts = scanCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            }

            var timedOut = false;
            try
            {
                var scan = Task.Delay(ScanTimeout > 0 ? ScanTimeout : Timeout.Infinite, cts.Token);
                // The hub advertises about every half second while it has no BLE link.
                while (!scan.IsCompleted)
                {
                    await Task.WhenAny(scan, Task.Delay(Random.Shared.Next(300, 700)));
                    if (scan.IsCompleted || hubDevice == null || hubDevice.State != DeviceState.Disconnected || !Matches(scanFilterOptions, deviceFilter))
                    {
                        continue;
                    }

                    bool first;
                    lock (gate)
                    {
                        first = !discovered.Contains(hubDevice);
                        if (first)
                        {
                            discovered.Add(hubDevice);
                        }
                    }

                    hubDevice.UpdateRssi();
                    if (first || allowDuplicatesKey)
                    {
                        DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = hubDevice });
                    }
                }

                timedOut = scan.Status == TaskStatus.RanToCompletion;
            }
            finally
            {
                lock (gate)
                {
                    IsScanning = false;
                    if (scanCts == cts)
                    {
                        scanCts = null;
                    }
                }

                cts.Dispose();
            }

            if (timedOut)
            {
                ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
            }
        }

        private bool Matches(ScanFilterOptions filter, Func<IDevice, bool> deviceFilter)
        {
            if (filter?.ServiceUuids?.Length > 0 && !filter.ServiceUuids.Contains(SimulatedHub.ServiceUuid))
            {
                return false;
            }

            if (filter?.DeviceNames?.Length > 0 && !filter.DeviceNames.Contains(hubDevice.Name))
            {
                return false;
            }

            if (filter?.DeviceAddresses?.Length > 0 && !filter.DeviceAddresses.Contains(hubDevice.Hub.Address, StringComparer.OrdinalIgnoreCase))
            {
                return false;
            }

            return deviceFilter == null || deviceFilter(hubDevice);
        }

        public Task StopScanningForDevicesAsync()
        {
            lock (gate)
            {
                scanCts?.Cancel();
            }

            return Task.CompletedTask;
        }

        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (device is not Device d || d != hubDevice)
            {
                throw new DeviceConnectionException(device?.Id ?? Guid.Empty, device?.Name, "Unknown device.");
            }

            if (!ble.IsOn)
            {
                throw new DeviceConnectionException(d.Id, d.Name, "Bluetooth is not on.");
            }

            if (d.State == DeviceState.Connected)
            {
                return;
            }

            d.State = DeviceState.Connecting;
            try
            {
                await Task.Delay(Random.Shared.Next(400, 800), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                d.State = DeviceState.Disconnected;
                throw;
            }

            if (!ble.IsOn)
            {
                d.State = DeviceState.Disconnected;
                throw new DeviceConnectionException(d.Id, d.Name, "Bluetooth was turned off while connecting.");
            }

            d.State = DeviceState.Connected;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = d });
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (hubDevice == null || hubDevice.Id != deviceGuid)
            {
                throw new DeviceConnectionException(deviceGuid, null, "Device not found.");
            }

            await ConnectToDeviceAsync(hubDevice, connectParameters, cancellationToken);
            return hubDevice;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is Device d && d.State != DeviceState.Disconnected)
            {
                d.Drop();
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = d });
            }

            return Task.CompletedTask;
        }

        public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices(Guid[] services = null)
        {
            if (hubDevice == null || (services?.Length > 0 && !services.Contains(SimulatedHub.ServiceUuid)))
            {
                return Array.Empty<IDevice>();
            }

            var bonded = hubDevice.NativeDevice is Android.Bluetooth.BluetoothDevice native && native.BondState == Android.Bluetooth.Bond.Bonded;
            return bonded || hubDevice.State == DeviceState.Connected ? new IDevice[] { hubDevice } : Array.Empty<IDevice>();
        }

        internal void DropAll(string reason)
        {
            StopScanningForDevicesAsync();
            if (hubDevice != null && hubDevice.State != DeviceState.Disconnected)
            {
                hubDevice.Drop();
                DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = hubDevice, ErrorMessage = reason });
            }
        }
    }

    internal sealed class Device : IDevice
    {
        private readonly Service service;

        public Device(Adapter adapter, SimulatedHub hub)
        {
            Hub = hub;
            Id = hub.DeviceId;
            Name = hub.BluetoothName;
            NativeDevice = new Android.Bluetooth.BluetoothDevice(hub.Address, hub.BluetoothName);
            service = new Service(this);
            UpdateRssi();
        }

        public SimulatedHub Hub { get; }
        public Guid Id { get; }
        public string Name { get; }
        public int Rssi { get; private set; }
        public object NativeDevice { get; }
        public DeviceState State { get; set; }

        internal void UpdateRssi() => Rssi = -52 - Random.Shared.Next(12);

        internal void Drop()
        {
            State = DeviceState.Disconnected;
            foreach (var c in service.Characteristics)
            {
                c.Unsubscribe();
            }
        }

        internal void EnsureConnected()
        {
            if (State != DeviceState.Connected)
            {
                throw new DeviceConnectionException(Id, Name, $"Device {Name} is not connected.");
            }
        }

        public async Task<IReadOnlyList<IService>> GetServicesAsync(CancellationToken cancellationToken = default)
        {
            EnsureConnected();
            await Task.Delay(150, cancellationToken);
            return new IService[] { service };
        }

        public async Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
        {
            return (await GetServicesAsync(cancellationToken)).FirstOrDefault(s => s.Id == id);
        }

        /// <summary>The hub accepts an ATT MTU of up to 247 bytes.</summary>
        public async Task<int> RequestMtuAsync(int requestValue)
        {
            EnsureConnected();
            await Task.Delay(50);
            return Math.Clamp(requestValue, 23, 247);
        }

        public Task<bool> UpdateRssiAsync()
        {
            if (State != DeviceState.Connected)
            {
                return Task.FromResult(false);
            }

            UpdateRssi();
            return Task.FromResult(true);
        }

        public bool UpdateConnectionInterval(ConnectionInterval interval) => State == DeviceState.Connected;

        public void Dispose()
        {
        }

        public override string ToString() => Name;
    }

    internal sealed class Service : IService
    {
        public Service(Device device)
        {
            Device = device;
            Characteristics = SimulatedHub.Gatt.Select(g => new Characteristic(this, g.Id, g.Properties)).ToList();
        }

        internal List<Characteristic> Characteristics { get; }
        public Guid Id => SimulatedHub.ServiceUuid;
        public string Name => "Network connection";
        public bool IsPrimary => true;
        public IDevice Device { get; }
        internal Device Owner => (Device)Device;

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
        {
            Owner.EnsureConnected();
            return Task.FromResult<IReadOnlyList<ICharacteristic>>(Characteristics.ToList<ICharacteristic>());
        }

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
        {
            Owner.EnsureConnected();
            return Task.FromResult<ICharacteristic>(Characteristics.FirstOrDefault(c => c.Id == id));
        }

        public void Dispose()
        {
        }
    }

    internal sealed class Characteristic : ICharacteristic
    {
        private readonly Service service;
        private readonly int shortId;
        private bool subscribed;

        public Characteristic(Service service, int shortId, CharacteristicPropertyType properties)
        {
            this.service = service;
            this.shortId = shortId;
            Properties = properties;
            Id = shortId.UuidFromPartial();
            service.Owner.Hub.Notified += OnHubNotified;
        }

        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Guid Id { get; }
        public string Uuid => Id.ToString().ToUpperInvariant();
        public string Name => $"0x{shortId:X4}";
        public byte[] Value { get; private set; } = Array.Empty<byte>();
        public string StringValue => SimulatedHub.DecodeString(Value);
        public CharacteristicPropertyType Properties { get; }
        public bool CanRead => Properties.HasFlag(CharacteristicPropertyType.Read);
        public bool CanWrite => (Properties & (CharacteristicPropertyType.Write | CharacteristicPropertyType.WriteWithoutResponse)) != 0;
        public bool CanUpdate => (Properties & (CharacteristicPropertyType.Notify | CharacteristicPropertyType.Indicate)) != 0;
        public IService Service => service;

        public async Task<(byte[] data, int resultCode)> ReadAsync(CancellationToken cancellationToken = default)
        {
            if (!CanRead)
            {
                throw new InvalidOperationException($"Characteristic {Uuid} does not support read.");
            }

            if (service.Owner.State != DeviceState.Connected)
            {
                throw new CharacteristicReadException($"Device {service.Owner.Name} is not connected.");
            }

            await Task.Delay(40, cancellationToken);
            Value = service.Owner.Hub.Read(shortId);
            return (Value, 0);
        }

        public async Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
        {
            if (!CanWrite)
            {
                throw new InvalidOperationException($"Characteristic {Uuid} does not support write.");
            }

            service.Owner.EnsureConnected();
            await Task.Delay(40, cancellationToken);
            return service.Owner.Hub.Write(shortId, data ?? Array.Empty<byte>());
        }

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            if (!CanUpdate)
            {
                throw new InvalidOperationException($"Characteristic {Uuid} does not support notify or indicate.");
            }

            service.Owner.EnsureConnected();
            subscribed = true;
            return Task.CompletedTask;
        }

        public Task StopUpdatesAsync(CancellationToken cancellationToken = default)
        {
            subscribed = false;
            return Task.CompletedTask;
        }

        internal void Unsubscribe() => subscribed = false;

        private void OnHubNotified(int id, byte[] value)
        {
            if (id != shortId || !subscribed || service.Owner.State != DeviceState.Connected)
            {
                return;
            }

            Value = value;
            ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
        }

        public override string ToString() => Uuid;
    }
}
