namespace FenvoVex;


using Android.App;
using AndroidX.AppCompat.App;
using global::Android.Runtime;
using Microsoft.Maui;
using Microsoft.Maui.Hosting;

[Application()]

public class MainApplication : MauiApplication
{

    public MainApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership)
    {
        // This forces light mode for the whole app, whatever the system dark theme setting is.
        AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
    }
    protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
