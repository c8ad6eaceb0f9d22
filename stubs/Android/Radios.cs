// Stand-in for Mono.Android's Wi-Fi, location and Bluetooth services: the phone's radios, with the networks of wifi.json around it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Net.Wifi
{
    /// <summary>A Wi-Fi network around the phone (from wifi.json), with the password it really has.</summary>
    public sealed class KnownNetwork
    {
        public string Ssid { get; set; }
        /// <summary>MHz: 24xx is 2.4 GHz, 5xxx is 5 GHz.</summary>
        public int Frequency { get; set; }
        /// <summary>dBm, e.g. -45 (strong) to -85 (weak).</summary>
        public int Level { get; set; }
        public string Password { get; set; }
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(KnownNetwork network)
        {
            Ssid = network.Ssid;
            Frequency = network.Frequency;
            Level = network.Level;
        }

        public string Ssid { get; }
        public int Frequency { get; }
        public int Level { get; }
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string ExtraResultsUpdated = "resultsUpdated";
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        private static readonly Lazy<JsonElement> s_file = new(() =>
            JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "wifi.json"))).RootElement);

        private static readonly Lazy<IReadOnlyList<KnownNetwork>> s_known = new(() =>
            s_file.Value.GetProperty("networks").Deserialize<List<KnownNetwork>>(new JsonSerializerOptions { PropertyNameCaseInsensitive = true }));

        private readonly object _lock = new();
        private IList<ScanResult> _scanResults = new List<ScanResult>();
        private bool _scanning;

        /// <summary>The networks in range of the phone, read from stubs/Android/wifi.json (copied beside the program).</summary>
        public static IReadOnlyList<KnownNetwork> KnownNetworks => s_known.Value;

        /// <summary>The whole of wifi.json (its "location" is where these networks, and so the phone, are).</summary>
        internal static JsonElement WifiFile => s_file.Value;

        public bool IsWifiEnabled { get; private set; } = true;

        /// <summary>The results of the last completed scan.</summary>
        public IList<ScanResult> ScanResults
        {
            get
            {
                lock (_lock)
                {
                    return _scanResults.ToList();
                }
            }
        }

        public bool SetWifiEnabled(bool enabled)
        {
            IsWifiEnabled = enabled;
            return true;
        }

        /// <summary>Starts a scan that ends about a second later with the scan-results broadcast.
        /// Refused (false) while Wi-Fi is off or a scan is still running.</summary>
        public bool StartScan()
        {
            lock (_lock)
            {
                if (!IsWifiEnabled || _scanning)
                {
                    return false;
                }
                _scanning = true;
            }
            Task.Delay(1000).ContinueWith(_ =>
            {
                lock (_lock)
                {
                    _scanResults = KnownNetworks.Select(n => new ScanResult(n)).ToList();
                    _scanning = false;
                }
                Intent intent = new Intent(ScanResultsAvailableAction).PutExtra(ExtraResultsUpdated, true);
                Android.App.Application.Context.SendBroadcast(intent);
            });
            return true;
        }
    }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>Location is switched on on this phone.</summary>
        public bool IsProviderEnabled(string provider) => provider == GpsProvider || provider == NetworkProvider;
    }
}

namespace Android.Bluetooth
{
    public enum Bond
    {
        None = 10,
        Bonding = 11,
        Bonded = 12,
    }

    /// <summary>The phone's Bluetooth adapter; it keeps the bond state of every device by address.</summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        private readonly Dictionary<string, (string Name, Bond State)> _devices = new();

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled => true;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get
            {
                lock (_devices)
                {
                    return _devices.Where(d => d.Value.State == Bond.Bonded).Select(d => new BluetoothDevice(d.Key, d.Value.Name)).ToList();
                }
            }
        }

        internal void Register(string address, string name)
        {
            lock (_devices)
            {
                Bond state = _devices.TryGetValue(address, out var known) ? known.State : Bond.None;
                _devices[address] = (name ?? known.Name, state);
            }
        }

        internal Bond GetState(string address)
        {
            lock (_devices)
            {
                return _devices[address].State;
            }
        }

        /// <summary>Sets the state when it is one of the expected ones; tells whether it did.</summary>
        internal bool ChangeState(string address, Bond newState, params Bond[] from)
        {
            lock (_devices)
            {
                var device = _devices[address];
                if (!from.Contains(device.State))
                {
                    return false;
                }
                _devices[address] = (device.Name, newState);
                return true;
            }
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        public BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
            BluetoothAdapter.DefaultAdapter.Register(address, name);
        }

        public string Address { get; }

        public string Name { get; }

        public Bond BondState => BluetoothAdapter.DefaultAdapter.GetState(Address);

        /// <summary>Starts pairing (the user accepts): Bonding at once, Bonded a second later. False if not unbonded.</summary>
        public bool CreateBond()
        {
            if (!BluetoothAdapter.DefaultAdapter.ChangeState(Address, Bond.Bonding, Bond.None))
            {
                return false;
            }
            Task.Delay(1000).ContinueWith(_ => BluetoothAdapter.DefaultAdapter.ChangeState(Address, Bond.Bonded, Bond.Bonding));
            return true;
        }

        /// <summary>Hidden Java API, reached by reflection: Class.GetMethod("removeBond", null).Invoke(device, null).</summary>
        [Android.Runtime.Register("removeBond")]
        private bool RemoveBond() => BluetoothAdapter.DefaultAdapter.ChangeState(Address, Bond.None, Bond.Bonding, Bond.Bonded);

        public override bool Equals(object obj) => obj is BluetoothDevice other && other.Address == Address;

        public override int GetHashCode() => Address.GetHashCode();

        public override string ToString() => Address;
    }
}
