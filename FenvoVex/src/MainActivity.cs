namespace FenvoVex;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using CommunityToolkit.Mvvm.Messaging;
using global::Android.Runtime;
using global::Android.Views;
using global::Android.Widget;
using global::Microsoft.Identity.Client;
using global::Microsoft.Maui.Handlers;
using global::Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using AndroidX.AppCompat.App;
using System.Runtime.Versioning;
using Microsoft.Maui.Platform;

/// <summary>
/// This class is the starting point for the Microsoft Authentication Library.It enabales MAUI to locate the redirect URI the wiil be used in the authentication request.
/// </summary>
[Activity(Theme = "@style/MainTheme", Exported = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
[IntentFilter(new[] { Intent.ActionView },
              Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
              DataHost = "auth",
              DataScheme = "msalYOUR_CLIENT_ID")]
public class MainActivity : MauiAppCompatActivity
{
    internal static MainActivity Instance { get; private set; }
    private const double MaxPointSize = 1.3;
    private const double MinPointSize = .85;
    internal static readonly string CHANNEL_ID = "my_notification_channel";
    internal static readonly int NOTIFICATION_ID = 100;
    public MainActivity()
    {
        // Appending to the shared Label and Entry mappers makes every label and entry created
        // afterwards go through UpdateText.
        PropertyMapperExtensions.AppendToMapping<ILabel, ILabelHandler>(LabelHandler.Mapper, "mycustomization", UpdateText);
        PropertyMapperExtensions.AppendToMapping<IEntry, IEntryHandler>(EntryHandler.Mapper, "mycustomization", UpdateText);
    }

    protected override void OnStart()
    {
        base.OnStart();
        if ((int)global::Android.OS.Build.VERSION.SdkInt < 33)
        {
            return;
        }
        // The early return already excludes older versions; this second check is what lets the
        // platform analyzer accept the call to the API 33-only PermissionRequest.
        if (OperatingSystem.IsOSPlatformVersionAtLeast("Android", 33))
        {

            PermissionRequest(0);
        }
    }
    protected override void OnPostCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnPostCreate(savedInstanceState);
        }
        catch
        {

        }
    }
    [SupportedOSPlatform("android33.0")]
    private void PermissionRequest(int requestLocationId)
    {
        string[] permission = { Android.Manifest.Permission.PostNotifications };
        if (CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != global::Android.Content.PM.Permission.Granted)
        {
            RequestPermissions(permission, (int)requestLocationId);
        }
    }
    protected override void OnCreate(Bundle? savedInstanceState)
    {
        try
        {
            base.OnCreate(savedInstanceState);
        }
        catch
        {

        }
        this.Window.SetNavigationBarColor(Android.Graphics.Color.Black);
        // This must match the scheme and host declared in the IntentFilter above, so the browser
        // sign-in returns to this activity.
        FenvoVex.MsalClient.PlatformConfig.Instance.RedirectUri = $"msal{FenvoVex.MsalClient.PublicClientSingleton.Instance.MsalClientHelper.AzureADB2CConfig.ClientId}://auth";
        FenvoVex.MsalClient.PlatformConfig.Instance.ParentWindow = this;
        // Initialize the MSAL client
        _ = Task.Run(async () => await FenvoVex.MsalClient.PublicClientSingleton.Instance.MsalClientHelper.InitializePublicClientAppAsync()).Result;
        Instance = this;
        // Platform.Init must run before MAUI Essentials APIs that need the current activity are
        // used.
        Microsoft.Maui.ApplicationModel.Platform.Init(this, savedInstanceState);
        if (this.Intent.Extras != null)
        {
            try
            {
                // ShowLocalNotification puts a "type" extra on its tap intent; a non-blank value
                // means the app was opened from a notification.
                string type = this.Intent.GetStringExtra("type");
                if (!string.IsNullOrWhiteSpace(type))
                {
                    // remember that a notification was clicked so that the MAUI app knows how to start.
                    WeakReferenceMessenger.Default.Send(new FenvoVex.Common.Constants.MessengerTypes.NotificationReceivedMessage(true));
                }
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, this);
            }
        }
        // Each ReportsReadyMessage posts a notification whose tap reopens this activity with type
        // "OpenTsiEnergyReportPage" and the message value as subtype.
        WeakReferenceMessenger.Default.Register<FenvoVex.Common.Constants.MessengerTypes.ReportsReadyMessage>(this, (recipient, sender) =>
        {
            this.ShowLocalNotification(Resx.LanguageResources.ReportDataReady, Resx.LanguageResources.ReportDataFinishedLoading, "OpenTsiEnergyReportPage", sender.Value);
        });
        try
        {
            // The channel must exist before ShowLocalNotification posts to CHANNEL_ID on API 26
            // and later.
            CreateNotificationChannel();
        }
        catch (Exception ex)
        {
            FenvoVex.Common.Util.Logger.LogException(ex, this);
        }
    }
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
    {
        // Forwarding the result lets pending MAUI permission requests complete.
        Microsoft.Maui.ApplicationModel.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
    }
    protected override void OnActivityResult(int requestCode, [GeneratedEnum] global::Android.App.Result resultCode, global::Android.Content.Intent? data)
    {
        base.OnActivityResult(requestCode, resultCode, data);
        // MSAL needs this to resume an interactive sign-in that returns through an activity
        // result.
        AuthenticationContinuationHelper.SetAuthenticationContinuationEventArgs(requestCode, resultCode, data);
    }
    private void CreateNotificationChannel()
    {
        if ((int)global::Android.OS.Build.VERSION.SdkInt < 26)
        {
            // Notification channels are new in API 26 (and not a part of the
            // support library). There is no need to create a notification
            // channel on older versions of Android.
            return;
        }
        NotificationChannel channel = new NotificationChannel(CHANNEL_ID, "Notifications", global::Android.App.NotificationImportance.Default)
        {
            Description = "Firebase Cloud Messages appear in this channel"
        };
        NotificationManager? notificationManager = (NotificationManager)GetSystemService(NotificationService);
        notificationManager.CreateNotificationChannel(channel);
    }

    private void ShowLocalNotification(string title, string body, string type = "", string subtype = "")
    {
        //To enable the system to launch the target activity.     
        Intent intent = new Intent(this, typeof(MainActivity));
        // ClearTop removes any activities above an existing MainActivity instead of stacking
        // another copy on top of them.
        intent.AddFlags(ActivityFlags.ClearTop);
        intent.PutExtra("type", type);
        intent.PutExtra("subtype", subtype);
        PendingIntent pendingIntent;
        // From API 31 a PendingIntent must declare its mutability, or creating it fails.
        if(OperatingSystem.IsOSPlatformVersionAtLeast("Android", 31))
        {
            pendingIntent = PendingIntent.GetActivity(this, NOTIFICATION_ID, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Mutable);
        }
        else
        {
            pendingIntent = PendingIntent.GetActivity(this, NOTIFICATION_ID, intent, PendingIntentFlags.OneShot);
        }

        NotificationCompat.Builder notificationCompat = new NotificationCompat.Builder(this, CHANNEL_ID)
            .SetSmallIcon(Resource.Drawable.launcher_icon_small_notification)
            .SetColor((int)Android.Graphics.Color.Red)
            .SetContentTitle(title)
            .SetContentText(body)
            .SetAutoCancel(true)
            .SetContentIntent(pendingIntent);
        NotificationManager notificationManager = NotificationManager.FromContext(this);
        // The fixed id 0 makes each new notification replace the previous one instead of adding
        // another.
        notificationManager.Notify(0, notificationCompat.Build());
    }
    private void UpdateText(IEntryHandler handler, IEntry entry)
    {
        try
        {
            ((TextView)handler.PlatformView).SetIncludeFontPadding(false);
            ((TextView)handler.PlatformView).SetTextSize(Android.Util.ComplexUnitType.Dip, (float)this.GetNewFontSize(entry.Font.Size));
        }
        catch
        {

        }
    }
    private void UpdateText(ILabelHandler handler, ILabel label)
    {
        try
        {
            // StaticLabel keeps its declared size and never follows the system font scale.
            if (label is FenvoVex.Controls.StaticLabel)
            {
                ((TextView)handler.PlatformView).SetIncludeFontPadding(false);
                ((TextView)handler.PlatformView).SetTextSize(Android.Util.ComplexUnitType.Dip, (float)label.Font.Size);
                return;
            }
            ((TextView)handler.PlatformView).SetIncludeFontPadding(false);
            ((TextView)handler.PlatformView).SetTextSize(Android.Util.ComplexUnitType.Dip, (float)this.GetNewFontSize(label.Font.Size));
        }
        catch
        {

        }
    }
    // The scale is clamped to 0.85–1.3; for a 14-point font, a system scale of 2.0 gives 18.2 and
    // a scale of 0.8 gives 11.9.
    protected double GetNewFontSize(double fontsize)
    {
        float fontScale = Android.Content.Res.Resources.System.Configuration.FontScale;
        if (fontScale> MaxPointSize)
        {
            fontScale = 1.3F;
        }
        else if (fontScale < MinPointSize)
        {
            fontScale = .85F;
        }       
        return (double)(fontsize * fontScale);
    }
}
