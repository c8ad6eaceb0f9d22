// Stand-in for the Android implementations of MAUI Essentials (Preferences, Connectivity, MainThread, DeviceInfo, AppInfo, ...)
// and for the phone's main thread, set into MAUI's plain net10.0 build by reflection.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace Android.App
{
    /// <summary>The phone's services. Install() runs once, when the application starts (MauiApplication's constructor).</summary>
    public static class DeviceServices
    {
        internal const string PackageName = "com.Brisaro.Fires";

        private static readonly object s_lock = new();
        private static bool s_installed;

        /// <summary>Where the phone keeps its data: $FENVOVEX_DEVICE_DIR, else ~/.fenvovex-device.</summary>
        public static string DeviceDirectory { get; } = Environment.GetEnvironmentVariable("FENVOVEX_DEVICE_DIR") is { Length: > 0 } dir
            ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".fenvovex-device");

        public static void Install()
        {
            lock (s_lock)
            {
                if (s_installed)
                {
                    return;
                }
                s_installed = true;
            }
            Directory.CreateDirectory(DeviceDirectory);
            MainLooper looper = MainLooper.Instance;
            DispatcherProvider.SetCurrent(looper);
            Type mainThreadImplementation = typeof(MainThread).GetNestedType("MainThreadImplementation", BindingFlags.NonPublic);
            SetStatic(typeof(MainThread), "s_mainThreadImplementation", Activator.CreateInstance(mainThreadImplementation,
                (Func<bool>)(() => !looper.IsDispatchRequired), (Action<Action>)(action => looper.Dispatch(action))));
            typeof(Preferences).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { DevicePreferences.Instance });
            SetStatic(typeof(Connectivity), "currentImplementation", DeviceConnectivity.Instance);
            SetStatic(typeof(DeviceInfo), "currentImplementation", new PhoneInfo());
            SetStatic(typeof(AppInfo), "currentImplementation", new PhoneAppInfo());
            SetStatic(typeof(Browser), "defaultImplementation", new PhoneBrowser());
            SetStatic(typeof(Launcher), "defaultImplementation", new PhoneLauncher());
            SetStatic(typeof(DeviceDisplay), "currentImplementation", new PhoneDisplay());
            SetStatic(typeof(Share), "defaultImplementation", new PhoneShare());
            SetStatic(typeof(Geolocation), "defaultImplementation", new PhoneGeolocation());
            SetStatic(typeof(FileSystem), "currentImplementation", new PhoneFileSystem());
        }

        private static void SetStatic(Type type, string field, object value) =>
            (type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static)
                ?? throw new MissingFieldException(type.FullName, field)).SetValue(null, value);

        /// <summary>Opens an address as Android would, in the app that handles it (printed).</summary>
        internal static bool Open(string address)
        {
            new Android.Content.ContextWrapper().StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView).SetData(Android.Net.Uri.Parse(address)));
            return true;
        }
    }

    /// <summary>The phone's main (UI) thread: one thread that runs posted work in order, with a SynchronizationContext,
    /// so awaits in UI code come back to it. An exception there is printed (a phone would close the app).</summary>
    internal sealed class MainLooper : IDispatcher, IDispatcherProvider
    {
        public static readonly MainLooper Instance = new();

        private readonly BlockingCollection<Action> _queue = new();
        private readonly Thread _thread;

        private MainLooper()
        {
            _thread = new Thread(Loop) { Name = "main", IsBackground = true };
            _thread.Start();
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        public IDispatcher GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Dispatch(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new LooperTimer(this);

        private void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            foreach (Action action in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[android] uncaught exception on the main thread: " + ex);
                }
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly MainLooper _looper;

            public LooperContext(MainLooper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Dispatch(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (!_looper.IsDispatchRequired)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                _looper.Dispatch(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                    }
                    done.Set();
                });
                done.Wait();
                if (error != null)
                {
                    throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private sealed class LooperTimer : IDispatcherTimer
        {
            private readonly MainLooper _looper;
            private Timer _timer;

            public LooperTimer(MainLooper looper)
            {
                _looper = looper;
            }

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer != null;
            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                _timer = new Timer(_ => _looper.Dispatch(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }

            private void OnTick()
            {
                if (!IsRunning)
                {
                    return;
                }
                if (!IsRepeating)
                {
                    Stop();
                }
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Android's shared preferences, kept in DeviceDirectory/preferences.json (one section per shared name).</summary>
    internal sealed class DevicePreferences : IPreferences
    {
        public static readonly DevicePreferences Instance = new();

        private const string DefaultStore = DeviceServices.PackageName + ".microsoft.maui.essentials.preferences";
        private readonly string _path = Path.Combine(DeviceServices.DeviceDirectory, "preferences.json");
        private Dictionary<string, Dictionary<string, string>> _stores;

        public bool ContainsKey(string key, string sharedName) => Read(key, sharedName) != null;

        public void Remove(string key, string sharedName) => Change(sharedName, store => store.Remove(key));

        public void Clear(string sharedName) => Change(sharedName, store => store.Clear());

        public void Set<T>(string key, T value, string sharedName) => Change(sharedName, store =>
        {
            if (value == null)
            {
                store.Remove(key);
            }
            else
            {
                store[key] = value switch
                {
                    DateTime date => date.ToString("O", CultureInfo.InvariantCulture),
                    DateTimeOffset date => date.ToString("O", CultureInfo.InvariantCulture),
                    _ => Convert.ToString(value, CultureInfo.InvariantCulture),
                };
            }
        });

        public T Get<T>(string key, T defaultValue, string sharedName)
        {
            string text = Read(key, sharedName);
            if (text == null)
            {
                return defaultValue;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                object value = type == typeof(DateTime) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                    : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                    : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                return (T)value;
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }

        private string Read(string key, string sharedName)
        {
            lock (this)
            {
                return Load().TryGetValue(sharedName ?? DefaultStore, out var store) && store.TryGetValue(key, out string text) ? text : null;
            }
        }

        private void Change(string sharedName, Action<Dictionary<string, string>> change)
        {
            lock (this)
            {
                var stores = Load();
                string name = sharedName ?? DefaultStore;
                if (!stores.TryGetValue(name, out var store))
                {
                    stores[name] = store = new Dictionary<string, string>();
                }
                change(store);
                string temp = _path + ".tmp";
                File.WriteAllText(temp, JsonSerializer.Serialize(stores, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(temp, _path, true);
            }
        }

        private Dictionary<string, Dictionary<string, string>> Load() =>
            _stores ??= File.Exists(_path)
                ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(_path))
                : new Dictionary<string, Dictionary<string, string>>();
    }

    /// <summary>The phone's network: on (Wi-Fi with internet) until switched off by Android.Net.ConnectivityManager.SetConnected.</summary>
    internal sealed class DeviceConnectivity : IConnectivity
    {
        public static readonly DeviceConnectivity Instance = new();

        private volatile bool _connected = true;

        public NetworkAccess NetworkAccess => _connected ? NetworkAccess.Internet : NetworkAccess.None;

        public IEnumerable<ConnectionProfile> ConnectionProfiles => _connected ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public void SetConnected(bool connected)
        {
            if (_connected == connected)
            {
                return;
            }
            _connected = connected;
            var args = new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles);
            MainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(this, args));
        }
    }

    internal sealed class PhoneInfo : IDeviceInfo
    {
        public string Model => Android.OS.Build.Model;
        public string Manufacturer => Android.OS.Build.Manufacturer;
        public string Name => Android.OS.Build.Model;
        public string VersionString => Android.OS.Build.VERSION.Release;
        public Version Version => new Version(VersionString + ".0");
        public DevicePlatform Platform => DevicePlatform.Android;
        public DeviceIdiom Idiom => DeviceIdiom.Phone;
        public DeviceType DeviceType => DeviceType.Virtual;
    }

    internal sealed class PhoneAppInfo : IAppInfo
    {
        public string PackageName => DeviceServices.PackageName;
        public string Name => "FenvoVex";
        public string VersionString => "3.4.0";
        public Version Version => Version.Parse(VersionString);
        public string BuildString => "340";
        public AppTheme RequestedTheme => AndroidX.AppCompat.App.AppCompatDelegate.DefaultNightMode == AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes
            ? AppTheme.Dark
            : AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => Java.Util.Locale.DeviceCulture.TextInfo.IsRightToLeft ? LayoutDirection.RightToLeft : LayoutDirection.LeftToRight;

        /// <summary>Opens the app's page in the system settings.</summary>
        public void ShowSettingsUI() => DeviceServices.Open("package:" + PackageName);
    }

    internal sealed class PhoneBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options) => Task.FromResult(DeviceServices.Open(uri.OriginalString));
    }

    internal sealed class PhoneLauncher : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
        public Task<bool> OpenAsync(Uri uri) => Task.FromResult(DeviceServices.Open(uri.OriginalString));
        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(DeviceServices.Open("file://" + request.File.FullPath));
        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }

    /// <summary>A 1080 x 2400 screen at density 2.75, held upright; it never changes.</summary>
    internal sealed class PhoneDisplay : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }
        public DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400, Android.Content.Res.Resources.Density, DisplayOrientation.Portrait, DisplayRotation.Rotation0, 60f);
        public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged
        {
            add { }
            remove { }
        }
    }

    /// <summary>The share sheet: prints what would be shared.</summary>
    internal sealed class PhoneShare : IShare
    {
        public Task RequestAsync(ShareTextRequest request) => Print(request.Text ?? request.Uri);
        public Task RequestAsync(ShareFileRequest request) => Print(request.File.FullPath);
        public Task RequestAsync(ShareMultipleFilesRequest request) => Print(string.Join(", ", request.Files.Select(f => f.FullPath)));

        private static Task Print(string what)
        {
            Console.WriteLine("[android] share " + what);
            return Task.CompletedTask;
        }
    }

    /// <summary>The phone's position: where the Wi-Fi networks of wifi.json are (its "location").</summary>
    internal sealed class PhoneGeolocation : IGeolocation
    {
        public bool IsListeningForeground => false;
        public bool IsEnabled => true;

        public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged
        {
            add { }
            remove { }
        }

        public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed
        {
            add { }
            remove { }
        }

        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Here());

        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Here());

        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) =>
            throw new FeatureNotSupportedException("Listening for location changes is not used by the app.");

        public void StopListeningForeground()
        {
        }

        private static Location Here()
        {
            JsonElement location = Android.Net.Wifi.WifiManager.WifiFile.GetProperty("location");
            return new Location(location.GetProperty("latitude").GetDouble(), location.GetProperty("longitude").GetDouble(), DateTimeOffset.UtcNow)
            {
                Accuracy = 30,
            };
        }
    }

    /// <summary>App data and cache under DeviceDirectory; the app package is the program's folder.</summary>
    internal sealed class PhoneFileSystem : IFileSystem
    {
        public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(DeviceServices.DeviceDirectory, "files")).FullName;
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(DeviceServices.DeviceDirectory, "cache")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}

namespace Android.Net
{
    /// <summary>Switches the phone's network (as airplane mode would); Essentials' Connectivity then reports it and raises ConnectivityChanged.</summary>
    public static class ConnectivityManager
    {
        public static bool IsConnected => Android.App.DeviceConnectivity.Instance.NetworkAccess == NetworkAccess.Internet;

        public static void SetConnected(bool connected) => Android.App.DeviceConnectivity.Instance.SetConnected(connected);
    }
}
