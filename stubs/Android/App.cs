// Stand-in for Mono.Android's Android.App/Views/Widget/Text and AndroidX AppCompat/Core: application, activities, views, notifications.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.Maui.ApplicationModel;

namespace Android.App
{
    public class Application : ContextWrapper
    {
        public Application()
        {
            Context = this;
        }

        /// <summary>The application's context (the running application).</summary>
        public static Context Context { get; private set; }

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : ContextWrapper
    {
        public Application Application => (Application)Application.Context;

        public Android.Views.Window Window { get; } = new Android.Views.Window();

        /// <summary>The intent that started the activity.</summary>
        public Intent Intent { get; internal set; }

        /// <summary>The view that has the focus; none, as no view of this phone takes focus.</summary>
        public Android.Views.View CurrentFocus => null;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>The user allows every request; the answer comes back on the main thread, as from the system dialog.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            Console.WriteLine("[android] permission granted: " + string.Join(", ", permissions));
            Permission[] results = permissions.Select(_ => Permission.Granted).ToArray();
            MainThread.BeginInvokeOnMainThread(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);

        internal void PerformStart() => OnStart();

        internal void PerformPostCreate(Bundle bundle) => OnPostCreate(bundle);
    }

    /// <summary>What Android's system does to start the app, here called by whoever plays the system (the launcher).
    /// Each call runs on the main thread and returns when it is done.</summary>
    public static class Instrumentation
    {
        /// <summary>Creates the application class as the system does, with (IntPtr, JniHandleOwnership).</summary>
        public static Application NewApplication(Type applicationType)
        {
            DeviceServices.Install();
            return RunOnMainThread(() => (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer));
        }

        public static void CallApplicationOnCreate(Application application) => RunOnMainThread(() =>
        {
            application.OnCreate();
            return application;
        });

        /// <summary>Creates the intent's activity and takes it through OnCreate, OnStart and OnPostCreate.</summary>
        public static Activity StartActivitySync(Intent intent) => RunOnMainThread(() =>
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformPostCreate(null);
            return activity;
        });

        private static T RunOnMainThread<T>(Func<T> work)
        {
            DeviceServices.Install();
            return MainThread.IsMainThread ? work() : MainThread.InvokeOnMainThreadAsync(work).GetAwaiter().GetResult();
        }
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Color { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
    }

    /// <summary>The status bar's notifications: a posted one is printed as a line.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly Dictionary<string, NotificationChannel> s_channels = new();

        public static NotificationManager FromContext(Context context) =>
            (NotificationManager)context.GetSystemService(Context.NotificationService);

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (s_channels)
            {
                s_channels[channel.Id] = channel;
            }
        }

        public void Notify(int id, Notification notification)
        {
            bool hasChannel;
            lock (s_channels)
            {
                hasChannel = notification.ChannelId != null && s_channels.ContainsKey(notification.ChannelId);
            }
            // Since Android 8 a notification for a channel that was never created is not shown.
            Console.WriteLine(hasChannel
                ? $"[android] notification {id}: {notification.Title} - {notification.Text}"
                : $"[android] notification {id} not shown: no channel {notification.ChannelId}");
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        Immutable = 0x04000000,
        UpdateCurrent = 0x08000000,
        CancelCurrent = 0x10000000,
        NoCreate = 0x20000000,
        OneShot = 0x40000000,
    }

    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(Intent intent, PendingIntentFlags flags)
        {
            Intent = intent;
            Flags = flags;
        }

        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, flags);
    }
}

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.Notification _notification = new();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon) => Set(() => _notification.SmallIcon = icon);
            public Builder SetColor(int argb) => Set(() => _notification.Color = argb);
            public Builder SetContentTitle(string title) => Set(() => _notification.Title = title);
            public Builder SetContentText(string text) => Set(() => _notification.Text = text);
            public Builder SetAutoCancel(bool autoCancel) => Set(() => _notification.AutoCancel = autoCancel);
            public Builder SetContentIntent(Android.App.PendingIntent intent) => Set(() => _notification.ContentIntent = intent);

            public Android.App.Notification Build() => _notification;

            private Builder Set(Action set)
            {
                set();
                return this;
            }
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }

    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }
}

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        private sealed class WindowBinder : IBinder
        {
        }

        private static readonly IBinder s_windowToken = new WindowBinder();

        public IBinder WindowToken => s_windowToken;

        /// <summary>No view of this phone ever takes the focus, so there is none to clear.</summary>
        public void ClearFocus()
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View();

        public Android.Graphics.Color NavigationBarColor { get; private set; }

        public void SetNavigationBarColor(Android.Graphics.Color color) => NavigationBarColor = color;
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Hides the soft keyboard; this phone has no screen, so no keyboard is ever up and nothing is hidden.</summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Text
{
    public static class TextUtils
    {
        public enum TruncateAt
        {
            Start,
            Middle,
            End,
            Marquee,
        }
    }
}

namespace Android.Text.Format
{
    public static class DateFormat
    {
        /// <summary>The phone's 24-hour setting follows its locale's time pattern.</summary>
        public static bool Is24HourFormat(Context context) => Java.Util.Locale.DeviceCulture.DateTimeFormat.ShortTimePattern.Contains('H');
    }
}

namespace Android.Widget
{
    /// <summary>The view that MAUI's Label (and, as EditText, Entry) handler draws with on Android.</summary>
    public class TextView : Android.Views.View
    {
        public Android.Text.TextUtils.TruncateAt? Ellipsize { get; set; }

        public int MaxLines { get; private set; } = int.MaxValue;

        public bool IncludeFontPadding { get; private set; } = true;

        /// <summary>The text size in pixels.</summary>
        public float TextSize { get; private set; }

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        public void SetIncludeFontPadding(bool includePad) => IncludeFontPadding = includePad;

        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) =>
            TextSize = unit == Android.Util.ComplexUnitType.Px ? size : size * Android.Content.Res.Resources.Density;
    }

    public class EditText : TextView
    {
    }
}

namespace AndroidX.AppCompat.Widget
{
    public class AppCompatTextView : Android.Widget.TextView
    {
    }
}
