using System.Diagnostics;
using System.Net.Http;
using System.Windows.Input;
using CommunityToolkit.Maui.Views;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Microsoft.Identity.Client;
using Xunit;

namespace FenvoVex.Tests;

/// <summary>
/// The replacement server and the app on its phone, started as the launcher starts them: the
/// server from its seed alone, the app through MainApplication and MainActivity, with the phone's
/// data in a folder of its own. The sign-in page answers with <see cref="NextSignIn"/>.
/// </summary>
public sealed class Phone : IDisposable
{
    private readonly Process _server;

    public Phone()
    {
        string root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "FenvoVex.slnx")))
            root = Path.GetDirectoryName(root);
        string work = Directory.CreateTempSubdirectory("fenvovex-tests-").FullName;
        Environment.SetEnvironmentVariable("FENVOVEX_DEVICE_DIR", Path.Combine(work, "device"));

        string configuration = Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)));
        string server = Path.Combine(root, "stubs", "Server", "bin", configuration, "net10.0", "FenvoVex.Server.dll");
        using (var probe = new System.Net.Sockets.TcpClient())
        {
            try
            {
                probe.Connect("127.0.0.1", 5080);
            }
            catch (System.Net.Sockets.SocketException)
            {
            }
            if (probe.Connected)
                throw new InvalidOperationException("Something already listens on 127.0.0.1:5080; stop the replacement server before the tests.");
        }
        _server = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { server, "--reset", $"--Server:StateFile={Path.Combine(work, "state.json")}" }, RedirectStandardOutput = true, RedirectStandardError = true });
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        using (var http = new HttpClient())
        {
            for (int i = 0; ; i++)
            {
                try
                {
                    http.GetAsync("http://127.0.0.1:5080/api/Identity/GetMinimumAppVersionByMobileAppName").Result.EnsureSuccessStatusCode();
                    break;
                }
                catch when (i < 100)
                {
                    Thread.Sleep(200);
                }
            }
        }

        SignInPage.Handler = request => Task.FromResult(NextSignIn);
        var app = Android.App.Instrumentation.NewApplication(typeof(MainApplication));
        Android.App.Instrumentation.CallApplicationOnCreate(app);
        Android.App.Instrumentation.StartActivitySync(new Android.Content.Intent(app, typeof(MainActivity)));
        StartPage = WaitFor<ContentPage>(page => page is not LoadingPage).Result;
    }

    /// <summary>
    /// The page the start went on to from the loading page.
    /// </summary>
    public ContentPage StartPage { get; }

    /// <summary>What the sign-in page answers next.</summary>
    public SignInAnswer NextSignIn { get; set; }

    public T Get<T>() => (T)App.ServiceProvider.GetService(typeof(T));

    /// <summary>
    /// What is on top of the screen: the topmost popup, else the shell's current page.
    /// </summary>
    public Element Top => Popup.OpenPopups.Count > 0 ? Popup.OpenPopups[^1] : Shell.Current?.CurrentPage;

    /// <summary>
    /// Waits until the screen shows a <typeparamref name="T"/> and returns it.
    /// </summary>
    public async Task<T> WaitFor<T>(Func<T, bool> condition = null, int timeoutMs = 10000) where T : Element
    {
        var watch = Stopwatch.StartNew();
        while (true)
        {
            if (await MainThread.InvokeOnMainThreadAsync(() => Top) is T top && (condition == null || condition(top)))
                return top;
            if (watch.ElapsedMilliseconds > timeoutMs)
                throw new TimeoutException($"{typeof(T).Name} did not open; on screen: {await MainThread.InvokeOnMainThreadAsync(() => Top)}");
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// Taps a command of what is on screen, as the user would.
    /// </summary>
    public Task Tap(Element on, string command, object parameter = null) => MainThread.InvokeOnMainThreadAsync(() =>
        ((ICommand)on.BindingContext.GetType().GetProperty(command).GetValue(on.BindingContext)).Execute(parameter));

    /// <summary>
    /// The email of the user signed in through <see cref="SignIn"/>, or null.
    /// </summary>
    public string SignedIn { get; private set; }

    /// <summary>
    /// Signs the user in as a user would (after signing the last one out): country, sign-in page,
    /// terms for a new user; ends on the main page (null for a service engineer, who ends on MainPageService).
    /// </summary>
    public async Task<MainPage> SignIn(string email, string name)
    {
        if (SignedIn == email)
            return await WaitFor<ContentPage>(p => p is MainPage or MainPageService) as MainPage;
        if (SignedIn != null)
            await SignOut();

        NextSignIn = new SignInAnswer { Email = email, Name = name };
        await Tap(await WaitFor<LoginSignup>(), nameof(LoginSignupViewModel.UserSignInSignUpCommand));
        for (var watch = Stopwatch.StartNew(); ; await Task.Delay(50))
        {
            var top = await MainThread.InvokeOnMainThreadAsync(() => Top);
            if (top is DialogCountryPicker)
                await Tap(top, nameof(DialogCountryPickerViewModel.OKCommand));
            else if (top is DialogMessageTerms)
                await Tap(top, nameof(DialogMessageTermsViewModel.AcceptButtonCommand));
            else if (top is MainPage or MainPageService)
            {
                SignedIn = email;
                return top as MainPage;
            }
            else if (watch.ElapsedMilliseconds > 15000)
                throw new TimeoutException($"sign-in stopped on {top}");
        }
    }

    /// <summary>
    /// Signs out from the settings tab and confirms; ends on the sign-in page.
    /// </summary>
    public async Task SignOut()
    {
        await Home();
        await Tap(await WaitFor<ContentPage>(p => p is MainPage or MainPageService), nameof(MainPageViewModel.SignOutCommand));
        await Choose(await WaitFor<MessageDialog>(), LanguageResources.SignOut);
        await WaitFor<LoginSignup>();
        SignedIn = null;
    }

    /// <summary>
    /// Types into a bound property.
    /// </summary>
    public Task Set(Element on, string property, object value) => MainThread.InvokeOnMainThreadAsync(() =>
        on.BindingContext.GetType().GetProperty(property).SetValue(on.BindingContext, value));

    /// <summary>
    /// What a hub does once it has its network: tells the server it is online.
    /// </summary>
    public Task HubOnline(string hubId) => Sim($"hubs/{hubId}/online");

    /// <summary>What the simulated hub or appliance does (the replacement server's /sim routes).</summary>
    public async Task Sim(string path, bool ensure = true)
    {
        using var http = new HttpClient();
        var response = await http.PostAsync($"http://127.0.0.1:5080/sim/{path}", null);
        if (ensure)
            response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Back to the main page through the app's own navigation (popups closed), from whatever an earlier test left open.
    /// </summary>
    public Task Home() => MainThread.InvokeOnMainThreadAsync(async () =>
    {
        while (Popup.OpenPopups.Count > 0)
            await Popup.OpenPopups[^1].CloseAsync();
        if (SignedIn != null && Shell.Current?.CurrentPage is not (MainPage or MainPageService))
            await Get<FenvoVex.Services.Interfaces.INavigationService>().GoBackToRootAsync();
    });

    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
    }

    /// <summary>
    /// The addresses the phone opens (browser, store) while <paramref name="action"/> runs.
    /// </summary>
    public async Task<List<string>> Opened(Func<Task> action) =>
        (await Printed(action)).Split('\n').Where(l => l.StartsWith("[android] open ")).Select(l => l.Substring(15).Trim()).ToList();

    /// <summary>What the phone prints (browser, share sheet) while the action runs.</summary>
    public async Task<string> Printed(Func<Task> action)
    {
        var screen = Console.Out;
        var seen = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(seen));
        try
        {
            await action();
            await Task.Delay(200);
        }
        finally
        {
            Console.SetOut(screen);
        }
        return seen.ToString();
    }

    /// <summary>Taps the button of that text on an open message dialog or context menu.</summary>
    public Task Choose(Element dialog, string button) =>
        Tap(dialog, nameof(MessageDialogViewModel.ActionSelectedCommand),
            ((MessageDialogViewModel)dialog.BindingContext).DialogConfig.Buttons.Single(b => b.Text == button));
}

/// <summary>
/// The codes printed on the hubs and appliances of the server's seed file.
/// </summary>
public static class Seed
{
    private static readonly System.Text.Json.JsonElement Root = System.Text.Json.JsonDocument.Parse(File.ReadAllText(
        Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs", "Server", "seed.json"))).RootElement;

    public static string HubCode(string hubId) => Code("hubs", "hubId", hubId);

    public static string ApplianceCode(string applianceId) => Code("appliances", "applianceId", applianceId);

    private static string Code(string list, string key, string id) =>
        Root.GetProperty(list).EnumerateArray().Single(e => e.GetProperty(key).GetString() == id).GetProperty("securityCode").GetString();
}

[CollectionDefinition("phone")]
public class PhoneCollection : ICollectionFixture<Phone>
{
}
