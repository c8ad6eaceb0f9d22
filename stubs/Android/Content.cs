// Stand-in for Mono.Android's Android.Content/OS/Net/Provider/Res: contexts, intents, broadcasts and resources of the phone.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Microsoft.Maui.ApplicationModel;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string WifiService = "wifi";

        /// <summary>Every permission is granted on this phone.</summary>
        public Android.Content.PM.Permission CheckSelfPermission(string permission) => Android.Content.PM.Permission.Granted;

        private static readonly List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> s_receivers = new();
        private static readonly Dictionary<string, Java.Lang.Object> s_services = new();

        public virtual Context ApplicationContext => Application.Context;

        public Resources Resources => Resources.System;

        public Resources.Theme Theme => new Resources.Theme();

        public PackageManager PackageManager => new PackageManager();

        /// <summary>The system services of the phone, one of each per process.</summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            lock (s_services)
            {
                if (!s_services.TryGetValue(name, out Java.Lang.Object service))
                {
                    service = name switch
                    {
                        WifiService => new Android.Net.Wifi.WifiManager(),
                        LocationService => new Android.Locations.LocationManager(),
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        NotificationService => new NotificationManager(),
                        _ => null,
                    };
                    s_services[name] = service;
                }
                return service;
            }
        }

        /// <summary>Opens what the intent names; the phone's screen being absent, it says what it would open.</summary>
        public virtual void StartActivity(Intent intent)
        {
            Console.WriteLine("[android] open " + (intent.Data?.ToString() ?? intent.Action ?? intent.Component?.Name));
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (s_receivers)
            {
                s_receivers.Add((receiver, filter, this));
            }
            return null;
        }

        /// <summary>Delivers the intent to every receiver whose filter has its action, on the main thread.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<(BroadcastReceiver Receiver, IntentFilter Filter, Context Context)> matches;
            lock (s_receivers)
            {
                matches = s_receivers.Where(r => r.Filter.HasAction(intent.Action)).ToList();
            }
            foreach (var match in matches)
            {
                MainThread.BeginInvokeOnMainThread(() => match.Receiver.OnReceive(match.Context, intent));
            }
        }
    }

    public class ContextWrapper : Context
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new();

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public bool HasAction(string action) => _actions.Contains(action);
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; }

        /// <summary>The activity class the intent starts.</summary>
        public Type Component { get; }

        public Android.Net.Uri Data { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>The extras put on the intent; null when there are none.</summary>
        public Android.OS.Bundle Extras { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public string GetStringExtra(string name) => Extras?.Get(name) as string;

        public bool GetBooleanExtra(string name, bool defaultValue) => Extras?.Get(name) is bool value ? value : defaultValue;

        private Intent Put(string name, object value)
        {
            Extras ??= new Android.OS.Bundle();
            Extras.Put(name, value);
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        private static readonly string[] s_features =
        {
            "android.hardware.bluetooth_le", "android.hardware.camera", "android.hardware.camera.flash",
            "android.hardware.location", "android.hardware.wifi",
        };

        public bool HasSystemFeature(string name) => Array.IndexOf(s_features, name) >= 0;
    }
}

namespace Android.Content.Res
{
    /// <summary>The framework's resources on this phone (display density 2.75, gesture navigation).</summary>
    public sealed class Resources : Java.Lang.Object
    {
        internal const float Density = 2.75f;

        private static readonly (string Name, string Type, int Id, float Value)[] s_framework =
        {
            ("config_navBarInteractionMode", "integer", 0x010e00a5, 2),
            ("status_bar_height", "dimen", 0x01050224, 24 * Density),
        };

        public static Resources System { get; } = new Resources();

        public Configuration Configuration { get; } = new Configuration();

        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" ? s_framework.FirstOrDefault(r => r.Name == name && r.Type == defType).Id : 0;

        public int GetInteger(int id) => (int)Find(id);

        public int GetDimensionPixelSize(int id) => (int)Math.Round(Find(id));

        private static float Find(int id)
        {
            foreach (var resource in s_framework)
            {
                if (resource.Id == id)
                {
                    return resource.Value;
                }
            }
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public sealed class Theme : Java.Lang.Object
        {
            /// <summary>Reads theme attributes; the app theme sets actionBarSize to 56dp.</summary>
            public TypedArray ObtainStyledAttributes(int[] attrs) =>
                new TypedArray(attrs.Select(a => a == Android.Resource.Attribute.ActionBarSize ? 56 * Density : (float?)null).ToArray());
        }

        public sealed class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    public sealed class Configuration : Java.Lang.Object
    {
        /// <summary>The user's font size setting (1 = normal).</summary>
        public float FontScale { get; set; } = 1f;
    }

    public sealed class TypedArray : Java.Lang.Object
    {
        private readonly float?[] _values;

        internal TypedArray(float?[] values)
        {
            _values = values;
        }

        public float GetDimension(int index, float defValue) => _values[index] ?? defValue;
    }
}

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new();

        internal void Put(string key, object value) => _values[key] = value;

        internal object Get(string key) => _values.TryGetValue(key, out object value) ? value : null;
    }

    public interface IBinder
    {
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
    }

    /// <summary>Named by a `using static` in the app; nothing of it is used.</summary>
    public sealed class CalendarContract
    {
        private CalendarContract()
        {
        }
    }
}

namespace Android.Icu.Text
{
    /// <summary>Named by a `using static` in the app; nothing of it is used.</summary>
    public abstract class CaseMap
    {
        private CaseMap()
        {
        }
    }
}

namespace Android.Hardware
{
    /// <summary>Named by a `using` alias in the app; nothing of it is used.</summary>
    public sealed class Camera
    {
        private Camera()
        {
        }
    }
}
