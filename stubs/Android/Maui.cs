// Stand-in for MAUI's Android layer (Microsoft.Maui.Core/Essentials, net10.0-android): the application and activity that host the MAUI app.
using System;
using Android.App;
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    /// <summary>The Android application that builds the MAUI app in OnCreate.</summary>
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership)
        {
            DeviceServices.Install();
            Current = this;
        }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; protected set; }

        public IApplication Application { get; protected set; }

        protected abstract MauiApp CreateMauiApp();

        public override void OnCreate()
        {
            MauiApp mauiApp = CreateMauiApp();
            Services = mauiApp.Services;
            IPlatformApplication.Current = this;
            Application = Services.GetRequiredService<IApplication>();
            Application.Handler = new PlatformElementHandler<IApplication>(new MauiContext(Services), this);
            base.OnCreate();
        }
    }

    /// <summary>The activity that shows the MAUI app: OnCreate creates its window from the application.</summary>
    public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            IApplication application = MauiApplication.Current.Application;
            var context = new MauiContext(MauiApplication.Current.Services);
            IWindow window = application.CreateWindow(new ActivationState(context));
            window.Handler = new PlatformElementHandler<IWindow>(context, this);
            window.Created();
            window.Activated();
            if (window is Microsoft.Maui.Controls.Window controlsWindow)
            {
                ShowShellContent(controlsWindow.Page as Microsoft.Maui.Controls.Shell);
                controlsWindow.PropertyChanged += (_, e) =>
                {
                    // After the window has taken the new page in (it does so after this event), as the platform would.
                    if (e.PropertyName == nameof(Microsoft.Maui.Controls.Window.Page))
                        controlsWindow.Dispatcher.Dispatch(() => ShowShellContent(controlsWindow.Page as Microsoft.Maui.Controls.Shell));
                };
            }
        }

        /// <summary>As Android's shell renderer does, creates the page of the shell's current content, now and whenever
        /// its navigation state changes, so that Shell.CurrentPage is there.</summary>
        private static void ShowShellContent(Microsoft.Maui.Controls.Shell shell)
        {
            if (shell == null)
                return;
            void Show() => (shell.CurrentItem?.CurrentItem?.CurrentItem as Microsoft.Maui.Controls.IShellContentController)?.GetOrCreateContent();
            shell.Navigated += (_, _) => Show();
            shell.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(Microsoft.Maui.Controls.Shell.CurrentState))
                    Show();
            };
            Show();
        }
    }

    /// <summary>A handler with no drawing: it gives the element its MauiContext (services, handlers) and its platform object,
    /// which is what Shell navigation and DI-created pages need.</summary>
    internal sealed class PlatformElementHandler<TElement> : ElementHandler<TElement, object>
        where TElement : class, IElement
    {
        private readonly object _platform;

        public PlatformElementHandler(IMauiContext context, object platform) : base(new PropertyMapper<TElement, PlatformElementHandler<TElement>>())
        {
            _platform = platform;
            SetMauiContext(context);
        }

        protected override object CreatePlatformElement() => _platform;
    }

    /// <summary>Members that Essentials has only in its Android build, on MAUI's own Platform class (C# 14 static extensions).</summary>
    public static class AndroidPlatformExtensions
    {
        extension(Microsoft.Maui.ApplicationModel.Platform)
        {
            /// <summary>Sets up the Essentials implementations of this phone (once).</summary>
            public static void Init(Activity activity, Bundle bundle) => DeviceServices.Install();

            /// <summary>Hands a permission answer to Essentials; none of its requests is ever pending, as every permission is granted.</summary>
            public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
            {
            }
        }
    }
}
