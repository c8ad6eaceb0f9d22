// Stand-in for the hub device (Plugin.BLE is not served here): the hub's GATT network service, its Wi-Fi/LAN connection attempt, and its "online" report to the replacement server.
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Extensions;

namespace Plugin.BLE
{
    /// <summary>
    /// One hub in range, named as a hub of stubs/Server/seed.json. Service 0x5000 holds: 5001 SSID (32, RW), 5002 password (32, W),
    /// 5003-5007 static IP, netmask, gateway, DNS1, DNS2 (4 bytes each, RW), 5012 connection status (ushort, RW), 5013 status text
    /// (32, R + notify), 5014 connection type (1: 0 Ethernet, 1 Wi-Fi, RW), 5015 addressing (1: 0 DHCP, 1 static, RW).
    /// Writing 5012 = 2000 applies the settings held and starts a connection attempt that moves 5012 through
    /// 101 → 102 (Wi-Fi) → 301 → 400 → 0 and notifies 5013 on every change; a failure stops at 201/202/303.
    /// </summary>
    internal sealed class SimulatedHub
    {
        public const ushort WaitingForNewSettings = 2000, NetworkConnecting = 101, SearchingForNetwork = 102, IncorrectPassword = 201,
            NetworkNotFound = 202, CloudConnecting = 301, CloudUnreachable = 303, ConnectedToInternet = 400, Connected = 0;

        public static readonly Guid ServiceUuid = 0x5000.UuidFromPartial();

        public static readonly (int Id, CharacteristicPropertyType Properties)[] Gatt =
        {
            (0x5001, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5002, CharacteristicPropertyType.Write),
            (0x5003, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5004, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5005, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5006, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5007, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5012, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5013, CharacteristicPropertyType.Read | CharacteristicPropertyType.Notify),
            (0x5014, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
            (0x5015, CharacteristicPropertyType.Read | CharacteristicPropertyType.Write),
        };

        private const int GattInvalidLength = 13;
        private static readonly HttpClient http = new() { Timeout = TimeSpan.FromSeconds(10) };

        private readonly object gate = new();
        private readonly byte[][] addresses = { new byte[4], new byte[4], new byte[4], new byte[4], new byte[4] };
        private string ssid = "", password = "", statusText = "Waiting for new settings";
        private byte connectionType, addressing;
        private ushort status = WaitingForNewSettings;
        private bool bigEndian;
        private int run;

        private SimulatedHub(string hubId, string bluetoothName)
        {
            HubId = hubId;
            BluetoothName = bluetoothName;
            var mac = System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(hubId)).Take(6).ToArray();
            Address = string.Join(":", mac.Select(b => b.ToString("X2")));
            DeviceId = Guid.Parse("00000000-0000-0000-0000-" + Convert.ToHexString(mac));
        }

        /// <summary>Raised with a characteristic's short id and value when the hub notifies it.</summary>
        public event Action<int, byte[]> Notified;

        public string HubId { get; }
        public string BluetoothName { get; }
        public string Address { get; }
        public Guid DeviceId { get; }

        /// <summary>The first hub of the seed file, or the one FENVOVEX_BLE_HUB names; null (nothing in range) without one.</summary>
        public static SimulatedHub Load()
        {
            var path = Environment.GetEnvironmentVariable("FENVOVEX_SEED");
            path = string.IsNullOrEmpty(path) ? FindFile(Path.Combine("stubs", "Server", "seed.json")) : path;
            try
            {
                using var doc = ParseJson(path);
                var wanted = Environment.GetEnvironmentVariable("FENVOVEX_BLE_HUB");
                foreach (var hub in ArrayIn(doc.RootElement, "hubs"))
                {
                    var id = Text(hub, "id") ?? Text(hub, "hubId");
                    if (id != null && (string.IsNullOrEmpty(wanted) || string.Equals(id, wanted, StringComparison.OrdinalIgnoreCase)))
                    {
                        return new SimulatedHub(id, Text(hub, "bluetoothName") ?? id);
                    }
                }

                Console.Error.WriteLine($"[Plugin.BLE] no hub {wanted} in {path}: no hub is in Bluetooth range.");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[Plugin.BLE] cannot read the hub seed file ({path ?? "stubs/Server/seed.json not found"}): {ex.Message.TrimEnd('.')}. No hub is in Bluetooth range.");
            }

            return null;
        }

        public byte[] Read(int id)
        {
            lock (gate)
            {
                return id switch
                {
                    0x5001 => EncodeString(ssid),
                    >= 0x5003 and <= 0x5007 => (byte[])addresses[id - 0x5003].Clone(),
                    0x5012 => bigEndian ? new[] { (byte)(status >> 8), (byte)status } : new[] { (byte)status, (byte)(status >> 8) },
                    0x5013 => EncodeString(statusText),
                    0x5014 => new[] { connectionType },
                    0x5015 => new[] { addressing },
                    _ => throw new InvalidOperationException($"Characteristic 0x{id:X4} is not readable.")
                };
            }
        }

        /// <summary>Returns the GATT status: 0, or 13 when the value does not fit the characteristic.</summary>
        public int Write(int id, byte[] data)
        {
            lock (gate)
            {
                switch (id)
                {
                    case 0x5001 or 0x5002:
                        if (data.Length > 32)
                        {
                            return GattInvalidLength;
                        }

                        if (id == 0x5001)
                        {
                            ssid = DecodeString(data);
                        }
                        else
                        {
                            password = DecodeString(data);
                        }

                        return 0;
                    case >= 0x5003 and <= 0x5007:
                        if (data.Length > 4)
                        {
                            return GattInvalidLength;
                        }

                        addresses[id - 0x5003] = data.Concat(new byte[4 - data.Length]).ToArray();
                        return 0;
                    case 0x5014 or 0x5015:
                        if (data.Length != 1)
                        {
                            return GattInvalidLength;
                        }

                        if (id == 0x5014)
                        {
                            connectionType = data[0];
                        }
                        else
                        {
                            addressing = data[0];
                        }

                        return 0;
                    case 0x5012:
                        if (data.Length is 0 or > 2)
                        {
                            return GattInvalidLength;
                        }

                        // The hub answers in the byte order the app used for 2000 (little-endian unless it wrote 07 D0).
                        var value = data.Length == 1 ? data[0] : (ushort)(data[0] | data[1] << 8);
                        if (data.Length == 2 && data[0] == 0x07 && data[1] == 0xD0)
                        {
                            bigEndian = true;
                            value = WaitingForNewSettings;
                        }
                        else if (value == WaitingForNewSettings)
                        {
                            bigEndian = false;
                        }

                        status = value;
                        if (value == WaitingForNewSettings)
                        {
                            statusText = "Applying new settings";
                            var wifi = ssid.Length > 0;
                            connectionType = (byte)(wifi ? 1 : 0);
                            addressing = (byte)(addresses[0].Any(b => b != 0) ? 1 : 0);
                            _ = ConnectAsync(++run, wifi, ssid, password);
                        }

                        return 0;
                    default:
                        throw new InvalidOperationException($"Characteristic 0x{id:X4} is not writable.");
                }
            }
        }

        private async Task ConnectAsync(int attempt, bool wifi, string network, string key)
        {
            try
            {
                await Task.Delay(300);
                Notify(attempt);
                await Task.Delay(1500);
                if (!SetStatus(attempt, NetworkConnecting, wifi ? "Connecting to Wi-Fi" : "Connecting to Ethernet"))
                {
                    return;
                }

                await Task.Delay(1500);
                if (wifi)
                {
                    if (!SetStatus(attempt, SearchingForNetwork, "Searching for " + network))
                    {
                        return;
                    }

                    await Task.Delay(1500);
                    var known = WifiPassword(network, out var actual);
                    if (!known || actual != key)
                    {
                        await FinishAsync(attempt, known ? IncorrectPassword : NetworkNotFound,
                            known ? "Incorrect Wi-Fi password" : "Wi-Fi network not found");
                        return;
                    }
                }

                if (!SetStatus(attempt, CloudConnecting, "Connecting to cloud"))
                {
                    return;
                }

                var online = await ReportOnlineAsync(wifi ? "wifi" : "lan", wifi ? network : "");
                if (online && SetStatus(attempt, ConnectedToInternet, "Connected to internet"))
                {
                    await Task.Delay(1500);
                }

                await FinishAsync(attempt, online ? Connected : CloudUnreachable, online ? "Connected" : "Cannot reach the cloud");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[Plugin.BLE] hub {HubId}: connection attempt failed: {ex.Message}");
            }
        }

        /// <summary>Sets the final status and repeats its notification for half a minute, as the hub keeps reporting it.</summary>
        private async Task FinishAsync(int attempt, ushort code, string text)
        {
            Console.Error.WriteLine($"[Plugin.BLE] hub {HubId} ({BluetoothName}): {text} (status {code}).");
            for (var i = 0; i < 10 && SetStatus(attempt, code, text); i++)
            {
                await Task.Delay(3000);
            }
        }

        private bool SetStatus(int attempt, ushort code, string text)
        {
            lock (gate)
            {
                if (attempt != run)
                {
                    return false;
                }

                status = code;
                statusText = text;
            }

            return Notify(attempt);
        }

        private bool Notify(int attempt)
        {
            byte[] value;
            lock (gate)
            {
                if (attempt != run)
                {
                    return false;
                }

                value = EncodeString(statusText);
            }

            Notified?.Invoke(0x5013, value);
            return true;
        }

        private async Task<bool> ReportOnlineAsync(string type, string network)
        {
            var url = $"{ServerUrl().TrimEnd('/')}/sim/hubs/{Uri.EscapeDataString(HubId)}/online";
            try
            {
                using var response = await http.PostAsJsonAsync(url, new { connectionType = type, ssid = network });
                if (response.IsSuccessStatusCode)
                {
                    return true;
                }

                Console.Error.WriteLine($"[Plugin.BLE] hub {HubId}: POST {url} answered {(int)response.StatusCode}.");
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[Plugin.BLE] hub {HubId}: POST {url} failed: {ex.Message}");
            }

            return false;
        }

        /// <summary>FENVOVEX_SERVER_URL, else 127.0.0.1 on the Server:Port of stubs/Server/appsettings.json (5080).</summary>
        private static string ServerUrl()
        {
            var url = Environment.GetEnvironmentVariable("FENVOVEX_SERVER_URL");
            if (!string.IsNullOrEmpty(url))
            {
                return url;
            }

            var port = "5080";
            try
            {
                using var doc = ParseJson(FindFile(Path.Combine("stubs", "Server", "appsettings.json")));
                var server = doc.RootElement.EnumerateObject().FirstOrDefault(p => p.Name.Equals("Server", StringComparison.OrdinalIgnoreCase)).Value;
                port = Text(server, "Port") ?? port;
            }
            catch (Exception)
            {
                // No settings file beside the program or above it: the default port.
            }

            return "http://127.0.0.1:" + port;
        }

        /// <summary>The password of a 2.4 GHz network around (the phone's Wi-Fi list, stubs/Android/wifi.json); false when the hub cannot see it.</summary>
        private static bool WifiPassword(string network, out string actual)
        {
            actual = null;
            try
            {
                var known = Android.Net.Wifi.WifiManager.KnownNetworks.FirstOrDefault(n => n.Ssid == network && n.Frequency < 3000);
                actual = known?.Password ?? "";
                return known != null;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"[Plugin.BLE] cannot read the Wi-Fi list: {ex.Message}");
                return false;
            }
        }

        public static string DecodeString(byte[] data)
        {
            var end = Array.IndexOf(data, (byte)0);
            return Encoding.UTF8.GetString(data, 0, end < 0 ? data.Length : end);
        }

        private static byte[] EncodeString(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            return bytes.Length > 32 ? bytes[..32] : bytes;
        }

        private static string FindFile(string relative)
        {
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, relative)))
                    {
                        return Path.Combine(dir.FullName, relative);
                    }
                }
            }

            return null;
        }

        private static JsonDocument ParseJson(string path) => JsonDocument.Parse(File.ReadAllText(path ?? throw new FileNotFoundException("not found")),
            new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });

        /// <summary>The root array, or the array under the named property (any case), or the first array property.</summary>
        private static IEnumerable<JsonElement> ArrayIn(JsonElement root, string name)
        {
            if (root.ValueKind == JsonValueKind.Array)
            {
                return root.EnumerateArray().ToList();
            }

            var arrays = root.EnumerateObject().Where(p => p.Value.ValueKind == JsonValueKind.Array).ToList();
            var chosen = arrays.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (chosen.Value.ValueKind != JsonValueKind.Array)
            {
                chosen = arrays.FirstOrDefault();
            }

            return chosen.Value.ValueKind == JsonValueKind.Array ? chosen.Value.EnumerateArray().ToList() : Enumerable.Empty<JsonElement>();
        }

        private static string Text(JsonElement item, string name)
        {
            if (item.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            foreach (var p in item.EnumerateObject())
            {
                if (p.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind is not (JsonValueKind.Null or JsonValueKind.Undefined))
                {
                    return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
                }
            }

            return null;
        }
    }
}
