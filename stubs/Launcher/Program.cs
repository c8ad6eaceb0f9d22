// Stand-in for the phone's screen and system (no Android device here): starts the app as Android does, prints its pages, runs typed commands.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Identity.Client;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace FenvoVex.Launcher;

/// <summary>What is on top of the screen (a page, or the topmost popup over it), its view model and its printed lines.</summary>
internal sealed record Screen(object Top, object ViewModel, string Header, List<(string Name, string Text)> Lines);

/// <summary>A sign-in page the app opened, waiting for its answer.</summary>
internal sealed record PendingSignIn(SignInRequest Request, TaskCompletionSource<SignInAnswer> Answer);

internal static class Program
{
    private const int QuietMs = 300;
    private const int MaxSettleMs = 2000;
    private const int BusyMs = 10000;
    private const int AwaitMs = 5000;

    private static readonly SemaphoreSlim Gate = new(1, 1);
    private static readonly SemaphoreSlim Poke = new(0);
    private static volatile PendingSignIn pendingSignIn;
    private static volatile bool navigating;
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Screen> Seen = new();
    private static Screen last;
    private static Shell hookedShell;

    /// <summary>Starts FenvoVex's MainApplication and MainActivity (or those of the assembly given by --app PATH),
    /// then reads commands from stdin, one a line, until "quit" or the end of the input.</summary>
    private static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--app");
        Type[] types = at >= 0 && at + 1 < args.Length ? Assembly.LoadFrom(Path.GetFullPath(args[at + 1])).GetTypes() : null;
        Type applicationType = types?.FirstOrDefault(t => t.Name == "MainApplication") ?? Type.GetType("FenvoVex.MainApplication, FenvoVex");
        Type activityType = types?.FirstOrDefault(t => t.Name == "MainActivity") ?? Type.GetType("FenvoVex.MainActivity, FenvoVex");
        if (applicationType == null || activityType == null)
        {
            Console.Error.WriteLine("launcher: MainApplication or MainActivity is not in the app's build.");
            return 1;
        }
        SignInPage.Handler = AskSignIn;
        UserDialogs.Shown += (_, e) => Console.WriteLine(e.Kind switch
        {
            UserDialogKind.Toast => $"[toast] {e.Text}",
            UserDialogKind.Loading => $"[loading] {e.Text}",
            _ => $"[loading hidden] {e.Text}",
        });
        Snackbar.Shown += (_, s) => Console.WriteLine($"[snackbar] {s.Text}");
        Popup.OpenPopupsChanged += (_, _) => Poke.Release();

        var app = Android.App.Instrumentation.NewApplication(applicationType);
        Android.App.Instrumentation.CallApplicationOnCreate(app);
        Android.App.Instrumentation.StartActivitySync(new Android.Content.Intent(app, activityType));
        Run(async () =>
        {
            await OnMain(() =>
            {
                HookShell();
                Application.Current.Windows[0].PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(Window.Page))
                    {
                        HookShell();
                        Poke.Release();
                    }
                };
            });
            await Settle();
            await Refresh(true);
        });
        _ = Task.Run(WatchAsync);

        string line;
        while ((line = Console.In.ReadLine()?.Trim()) != null && line != "quit")
        {
            if (line.Length > 0 && !line.StartsWith('#'))
            {
                Console.WriteLine("> " + line);
                Run(() => Execute(line));
            }
        }
        if (line == "quit")
        {
            Console.WriteLine("> quit");
        }
        Console.Out.Flush();
        Environment.Exit(0);
        return 0;
    }

    /// <summary>Runs one step under the gate (nothing else prints the screen meanwhile); an exception is printed and the launcher goes on.</summary>
    private static void Run(Func<Task> step)
    {
        Gate.Wait();
        try
        {
            step().GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            while ((ex is TargetInvocationException || ex is AggregateException) && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            Console.WriteLine($"! {ex.GetType().Name}: {ex.Message}");
            if (ex.TargetSite?.DeclaringType?.Assembly != typeof(Program).Assembly)
            {
                foreach (string frame in (ex.StackTrace ?? string.Empty).Split('\n').Take(3))
                {
                    Console.WriteLine("!   " + frame.Trim());
                }
            }
        }
        finally
        {
            Gate.Release();
        }
    }

    /// <summary>Prints what the app shows on its own (a navigation, a popup, a sign-in request) between commands.</summary>
    private static async Task WatchAsync()
    {
        while (true)
        {
            await Poke.WaitAsync();
            await Task.Delay(50);
            while (Poke.CurrentCount > 0)
            {
                await Poke.WaitAsync();
            }
            Run(async () =>
            {
                await Settle();
                await Refresh(false);
            });
        }
    }

    private static Task<SignInAnswer> AskSignIn(SignInRequest request)
    {
        var answer = new TaskCompletionSource<SignInAnswer>(TaskCreationOptions.RunContinuationsAsynchronously);
        pendingSignIn = new PendingSignIn(request, answer);
        Console.WriteLine($"[signin] {request}: answer with signin <email> [name] | signin phone <email|-> <number> | signin forgot | signin cancel");
        Poke.Release();
        return answer.Task;
    }

    private static async Task Execute(string line)
    {
        string[] words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string first = words.Length > 1 ? words[1] : null;
        string rest = words.Length > 2 ? words[2] : null;
        string all = words.Length > 1 ? line.Substring(line.IndexOf(' ') + 1).Trim() : null;
        switch (words[0])
        {
            case "show":
            case "popup":
                Screen screen = await OnMain(Capture);
                if (words[0] == "popup" && screen.Top is not Popup)
                {
                    Console.WriteLine("(no popup)");
                    return;
                }
                Print(last = screen);
                return;
            case "loading":
                Console.WriteLine(UserDialogs.CurrentLoading is string text ? $"[loading] {text}" : "(no loading dialog)");
                return;
            case "wait":
                await Task.Delay(int.Parse(first ?? "1000", CultureInfo.InvariantCulture));
                break;
            case "tap":
                await OnMain(() => Tap(Require(first, "tap <Command> [argument]"), rest));
                break;
            case "answer":
                Require(first, "answer <Command> [argument] | answer close [value] | answer outside");
                await AwaitFor(() => Popup.OpenPopups.Count > 0, "popup");
                await OnMain(() => Answer(first, rest));
                break;
            case "set":
                await OnMain(() => Set(Require(first, "set <Property> <value>"), rest ?? string.Empty));
                break;
            case "scan":
                Require(all, "scan <text>");
                await AwaitFor(() => Camera.MAUI.CameraView.Current != null, "camera view");
                bool seen = await OnMain(() => Camera.MAUI.CameraView.Current.Show(all));
                Console.WriteLine(seen ? "(the camera sees the code)" : "(the camera is not detecting codes)");
                break;
            case "back":
                await OnMain(Back);
                break;
            case "goto":
                await await OnMain(() => Shell.Current.GoToAsync(Require(all, "goto <route>")));
                break;
            case "network":
                Android.Net.ConnectivityManager.SetConnected(first switch
                {
                    "on" => true,
                    "off" => false,
                    _ => throw new ArgumentException("usage: network on|off"),
                });
                break;
            case "signin":
                await AnswerSignIn(Require(first, "signin <email> [name] | signin phone <email|-> <number> | signin forgot | signin cancel"), rest);
                break;
            default:
                throw new ArgumentException("commands: show, tap, set, popup, answer, loading, scan, back, goto, network, signin, wait, quit");
        }
        await Settle();
        await Refresh(true);
    }

    private static string Require(string value, string usage) =>
        string.IsNullOrEmpty(value) ? throw new ArgumentException("usage: " + usage) : value;

    /// <summary>Waits (bounded) for what a command acts on, e.g. a popup the app is about to open.</summary>
    private static async Task AwaitFor(Func<bool> condition, string what)
    {
        for (int waited = 0; !condition(); waited += 50)
        {
            if (waited >= AwaitMs)
            {
                throw new InvalidOperationException($"there is no {what}");
            }
            await Task.Delay(50);
        }
    }

    private static async Task AnswerSignIn(string first, string rest)
    {
        await AwaitFor(() => pendingSignIn != null, "sign-in page open");
        string[] more = rest?.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
        SignInAnswer answer = first switch
        {
            "cancel" => SignInAnswer.Cancel,
            "forgot" => new SignInAnswer { ForgotPassword = true },
            "phone" => new SignInAnswer
            {
                Email = more.Length > 0 && more[0] != "-" ? more[0] : null,
                PhoneNumber = more.Length > 1 ? more[1] : throw new ArgumentException("usage: signin phone <email|-> <number>"),
            },
            _ => new SignInAnswer { Email = first, Name = rest },
        };
        Interlocked.Exchange(ref pendingSignIn, null).Answer.SetResult(answer);
    }

    // ---- acting on the screen (main thread) ----

    /// <summary>Android's back button: dismisses the open popup, else goes to the window (Shell back navigation).</summary>
    private static void Back()
    {
        if (Popup.OpenPopups.LastOrDefault() is Popup popup)
        {
            Console.WriteLine(popup.TapOutside() ? "(popup dismissed)" : "(this popup cannot be dismissed)");
        }
        else if (Application.Current?.Windows.FirstOrDefault() is not IWindow window || !window.BackButtonClicked())
        {
            Console.WriteLine("(back not handled: Android would close the app)");
        }
    }

    private static void Tap(string name, string argument)
    {
        object viewModel = Capture().ViewModel ?? throw new InvalidOperationException("there is no page");
        PropertyInfo property = Property(viewModel, name) ?? Property(viewModel, name + "Command");
        if (property?.GetValue(viewModel) is not ICommand command)
        {
            throw new ArgumentException($"{TypeName(viewModel)} has no command {name}");
        }
        Type type = ParameterType(command) ?? typeof(object);
        if (argument == null && type.IsValueType && Nullable.GetUnderlyingType(type) == null)
        {
            throw new ArgumentException($"{property.Name} needs an argument ({type.Name})");
        }
        object parameter = argument == null ? null : Argument(viewModel, argument, type);
        if (!command.CanExecute(parameter))
        {
            Console.WriteLine($"({property.Name} is disabled)");
            return;
        }
        command.Execute(parameter);
    }

    private static void Answer(string first, string rest)
    {
        Popup popup = Popup.OpenPopups.Last();
        if (first == "outside")
        {
            Console.WriteLine(popup.TapOutside() ? "(popup dismissed)" : "(this popup cannot be dismissed)");
        }
        else if (first == "close")
        {
            popup.Close(rest is "true" or "false" ? bool.Parse(rest) : rest == null ? null : Argument(popup.BindingContext ?? popup, rest, typeof(object)));
        }
        else
        {
            Tap(first, rest);
        }
    }

    private static void Set(string path, string value)
    {
        object viewModel = Capture().ViewModel ?? throw new InvalidOperationException("there is no page");
        int dot = path.LastIndexOf('.');
        object target = dot > 0 ? GetPath(viewModel, path.Substring(0, dot)) : viewModel;
        PropertyInfo property = target == null ? null : Property(target, path.Substring(dot + 1));
        if (property?.SetMethod?.IsPublic != true)
        {
            throw new ArgumentException($"{TypeName(target)} has no settable property {path.Substring(dot + 1)}");
        }
        property.SetValue(target, Argument(viewModel, value, property.PropertyType));
    }

    /// <summary>
    /// A typed argument: "#N Path" is item N of the collection at Path (a property path of the view model, a number picks an item: Groups.0; without
    /// Path, its first collection whose items fit the type), "@Path" the value at Path, "null" null, "true"/"false" a bool,
    /// any other text (a colour such as #0D3BA8 too) is converted to the type (string, number, bool, enum name, date, time span, Guid).
    /// </summary>
    private static object Argument(object viewModel, string text, Type type)
    {
        string[] parts = text.StartsWith('#') ? text.Substring(1).Split(' ', 2, StringSplitOptions.RemoveEmptyEntries) : null;
        if (parts?.Length > 0 && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int index))
        {
            IEnumerable items = parts.Length > 1
                ? GetPath(viewModel, parts[1]) as IEnumerable ?? throw new ArgumentException($"{parts[1]} is not a collection")
                : Readable(viewModel.GetType()).Where(p => p.PropertyType != typeof(string)).Select(p => p.GetValue(viewModel)).OfType<IEnumerable>()
                    .FirstOrDefault(c => type != typeof(string) && type.IsInstanceOfType(c.Cast<object>().FirstOrDefault()))
                  ?? throw new ArgumentException($"{TypeName(viewModel)} has no collection of {type.Name}; use #N Collection");
            return items.Cast<object>().ElementAtOrDefault(index) ?? throw new ArgumentException($"there is no item #{index}");
        }
        if (text.StartsWith('@') || text == "null")
        {
            return text == "null" ? null : GetPath(viewModel, text.Substring(1));
        }
        Type plain = Nullable.GetUnderlyingType(type) ?? type;
        return plain == typeof(object) && text is "true" or "false" ? bool.Parse(text)
            : plain == typeof(string) || plain == typeof(object) ? text
            : plain.IsEnum ? Enum.Parse(plain, text, true)
            : plain == typeof(DateTime) ? DateTime.Parse(text, CultureInfo.InvariantCulture)
            : plain == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
            : plain == typeof(TimeSpan) ? TimeSpan.Parse(text, CultureInfo.InvariantCulture)
            : plain == typeof(Guid) ? Guid.Parse(text)
            : plain.IsPrimitive || plain == typeof(decimal) ? Convert.ChangeType(text, plain, CultureInfo.InvariantCulture)
            : throw new ArgumentException($"cannot make a {plain.Name} from text; use #N [Collection] or @Property");
    }

    private static object GetPath(object root, string path)
    {
        foreach (string name in path.Split('.'))
        {
            if (int.TryParse(name, out int index) && root is IEnumerable list)
            {
                root = list.Cast<object>().ElementAtOrDefault(index);
                continue;
            }
            PropertyInfo property = root == null ? null : Property(root, name);
            root = property == null ? throw new ArgumentException($"{TypeName(root)} has no property {name}") : property.GetValue(root);
        }
        return root;
    }

    /// <summary>A public property by name; the most derived one where a class hides its base's.</summary>
    private static PropertyInfo Property(object target, string name) =>
        target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);

    /// <summary>The parameter type of a typed command (RelayCommand&lt;T&gt;, AsyncRelayCommand&lt;T&gt;, Command&lt;T&gt;), or null.</summary>
    private static Type ParameterType(ICommand command)
    {
        for (Type type = command.GetType(); type != null; type = type.BaseType)
        {
            if (type.IsGenericType && type.Name.Contains("Command") && type.GetGenericArguments().Length == 1)
            {
                return type.GetGenericArguments()[0];
            }
        }
        return null;
    }

    // ---- reading the screen (main thread) ----

    private static Screen Capture()
    {
        HookShell();
        Page page = Application.Current?.Windows.FirstOrDefault()?.Page;
        page = page?.Navigation.ModalStack.LastOrDefault() ?? page;
        page = page is Shell shell ? shell.CurrentPage ?? shell : page is NavigationPage navigation ? navigation.CurrentPage : page;
        var popups = Popup.OpenPopups;
        Element top = popups.Count > 0 ? popups[^1] : page;
        if (top == null)
        {
            return new Screen(null, null, "== (no page)", new List<(string, string)>());
        }
        object viewModel = top.BindingContext ?? top;
        string header = page == null ? "(no page)" : $"{TypeName(page)} \"{page.Title}\"";
        header = top is Popup ? $"== popup {TypeName(top)} ({popups.Count} open) over {header}" : "== " + header;
        header += viewModel == top ? " (no view model)" : $" : {TypeName(viewModel)}";
        return new Screen(top, viewModel, header, Describe(viewModel));
    }

    /// <summary>Does what Android's Shell renderer does: shows the Shell's current ShellContent, so that the Shell creates
    /// its page (from its ContentTemplate, through DI) and sends it Appearing; and watches the Shell's navigation.</summary>
    private static void HookShell()
    {
        Shell shell = Shell.Current;
        if (shell != null && shell != hookedShell)
        {
            hookedShell = shell;
            shell.Navigating += (_, _) => navigating = true;
            shell.Navigated += (_, _) =>
            {
                navigating = false;
                Poke.Release();
            };
        }
    }

    /// <summary>One line per public property the app declares: simple values, collections, the app's own objects, commands.</summary>
    private static List<(string Name, string Text)> Describe(object viewModel)
    {
        var lines = new List<(string, string)>();
        foreach (PropertyInfo property in Readable(viewModel.GetType()))
        {
            string text;
            try
            {
                object value = property.GetValue(viewModel);
                text = value is ICommand command ? CommandState(command)
                    : typeof(ICommand).IsAssignableFrom(property.PropertyType) ? "null"
                    : Format(value, 0);
            }
            catch (Exception ex)
            {
                text = "!" + (ex.InnerException ?? ex).GetType().Name;
            }
            if (text != null)
            {
                lines.Add((property.Name, text.Length > 240 ? text.Substring(0, 239) + "…" : text));
            }
        }
        return lines;
    }

    private static string CommandState(ICommand command)
    {
        Type parameter = ParameterType(command);
        object sample = parameter != null && parameter.IsValueType ? Activator.CreateInstance(parameter) : null;
        string state = command.CanExecute(sample) ? "enabled" : "disabled";
        return parameter == null ? state : $"{state} ({parameter.Name})";
    }

    /// <summary>The public readable properties that the app declares (not those of framework base classes such as ObservableObject).</summary>
    private static IEnumerable<PropertyInfo> Readable(Type type) =>
        type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetMethod != null && p.GetIndexParameters().Length == 0 && !IsFramework(p.DeclaringType))
            .GroupBy(p => p.Name)
            .Select(g => g.First());

    private static bool IsFramework(Type type)
    {
        string name = type.Assembly.GetName().Name;
        return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft.", StringComparison.Ordinal)
            || name.StartsWith("CommunityToolkit.", StringComparison.Ordinal) || name is "mscorlib" or "netstandard" or "Mono.Android";
    }

    private static bool IsSimple(Type type) =>
        type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
        || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(DateOnly) || type == typeof(TimeOnly);

    /// <summary>A value as one line: simple values as they are, collections as [count] and their first items, the app's
    /// own objects as {their simple properties}; null (not shown) for framework objects, and below the first level.</summary>
    private static string Format(object value, int depth)
    {
        switch (value)
        {
            case null:
                return "null";
            case string text:
                return "\"" + text.Replace("\r", "").Replace("\n", "\\n") + "\"";
            case DateTime date:
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            case IFormattable formattable when IsSimple(value.GetType()):
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            case bool or char:
                return value.ToString();
            case IEnumerable items:
                var list = items.Cast<object>().Take(1000).ToList();
                return depth > 0 || list.Count == 0 ? $"[{list.Count}]"
                    : $"[{list.Count}] " + string.Join("; ", list.Take(3).Select(Item)) + (list.Count > 3 ? "; …" : string.Empty);
        }
        return IsFramework(value.GetType()) || depth > 0 ? null : Item(value);
    }

    /// <summary>An item or object: its own ToString if it has one, else up to six of its simple non-null properties.</summary>
    private static string Item(object item)
    {
        if (item == null || IsSimple(item.GetType()))
        {
            return Format(item, 1);
        }
        if (item.GetType().GetMethod("ToString", Type.EmptyTypes)?.DeclaringType is Type owner && owner != typeof(object) && !IsFramework(owner))
        {
            return item.ToString();
        }
        var parts = new List<string>();
        foreach (PropertyInfo property in Readable(item.GetType()).Where(p => !typeof(ICommand).IsAssignableFrom(p.PropertyType)))
        {
            object value;
            try
            {
                value = property.GetValue(item);
            }
            catch (Exception)
            {
                continue;
            }
            if (value != null && Format(value, 1) is string text && parts.Count < 6)
            {
                parts.Add($"{property.Name}={text}");
            }
        }
        return "{" + string.Join(", ", parts) + "}";
    }

    // ---- printing and settling ----

    private static void Print(Screen screen)
    {
        var text = new StringBuilder(screen.Header).AppendLine();
        foreach (var (name, value) in screen.Lines)
        {
            text.Append("  ").Append(name).Append(": ").AppendLine(value);
        }
        Console.Write(text.ToString());
    }

    /// <summary>Prints the whole screen when another page or popup is on top, else the lines changed since last printed;
    /// back on a page or popup shown before (same view model): its header, "(again)", and the lines changed since then.</summary>
    private static async Task Refresh(bool command)
    {
        Screen now = await OnMain(Capture);
        Screen before = last;
        if (before == null || now.Top != before.Top || now.ViewModel != before.ViewModel)
        {
            before = now.Top != null && Seen.TryGetValue(now.Top, out Screen shown) && shown.ViewModel == now.ViewModel ? shown : null;
            if (before == null)
            {
                Print(now);
            }
            else
            {
                Console.WriteLine(now.Header + " (again)");
            }
            command = false;
        }
        if (before != null)
        {
            var old = before.Lines.ToDictionary(l => l.Name, l => l.Text);
            var changed = now.Lines.Where(l => !old.TryGetValue(l.Name, out string text) || text != l.Text).ToList();
            changed.ForEach(l => Console.WriteLine($"  ~ {l.Name}: {l.Text}"));
            if (changed.Count == 0 && command)
            {
                Console.WriteLine("  (no change)");
            }
        }
        if (now.Top != null)
        {
            Seen.AddOrUpdate(now.Top, now);
        }
        last = now;
    }

    /// <summary>Waits until the screen has not changed for QuietMs (longer while a loading dialog or a navigation is on),
    /// bounded; stops at once when the app waits for the sign-in page.</summary>
    private static async Task Settle()
    {
        var started = DateTime.UtcNow;
        var quietSince = started;
        string before = null;
        while (pendingSignIn == null)
        {
            await Task.Delay(50);
            Screen screen = await OnMain(Capture);
            string now = screen.Header + string.Concat(screen.Lines.Select(l => l.Name + l.Text)) + UserDialogs.CurrentLoading;
            var time = DateTime.UtcNow;
            if (now != before)
            {
                before = now;
                quietSince = time;
            }
            bool busy = navigating || UserDialogs.CurrentLoading != null;
            if ((!busy && (time - quietSince).TotalMilliseconds >= QuietMs) || (time - started).TotalMilliseconds >= (busy ? BusyMs : MaxSettleMs))
            {
                return;
            }
        }
    }

    private static Task OnMain(Action work) => OnMain(() =>
    {
        work();
        return true;
    });

    /// <summary>Runs on the app's main thread; fails when the main thread stays busy (the app would be "not responding").</summary>
    private static async Task<T> OnMain<T>(Func<T> work)
    {
        Task<T> task = MainThread.InvokeOnMainThreadAsync(work);
        if (await Task.WhenAny(task, Task.Delay(BusyMs)) != task)
        {
            throw new TimeoutException("the app's main thread does not respond");
        }
        return await task;
    }

    private static string TypeName(object value) => value?.GetType().Name ?? "null";
}
