// Stand-in for Acr.UserDialogs (not served here): loading messages and toasts; shown = recorded here, where a launcher reads them.
namespace Acr.UserDialogs;

public enum MaskType
{
    Black,
    Clear,
    Gradient,
    None,
}

public enum ToastPosition
{
    Bottom,
    Top,
}

public class ToastConfig
{
    public ToastConfig(string message)
    {
        Message = message;
    }

    public string Message { get; set; }
    public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);
    public ToastPosition Position { get; set; }
    public string Icon { get; set; }

    public ToastConfig SetDuration(int millis)
    {
        Duration = TimeSpan.FromMilliseconds(millis);
        return this;
    }

    public ToastConfig SetPosition(ToastPosition position)
    {
        Position = position;
        return this;
    }
}

/// <summary>A loading message: shown until hidden or disposed.</summary>
public interface IProgressDialog : IDisposable
{
    string Title { get; }
    void Hide();
}

public interface IUserDialogs
{
    IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    void ShowLoading(string title = null, MaskType? maskType = null);
    void HideLoading();
    IDisposable Toast(ToastConfig config);
}

public enum UserDialogKind
{
    Loading,
    LoadingHidden,
    Toast,
}

public class UserDialogEventArgs : EventArgs
{
    public UserDialogEventArgs(UserDialogKind kind, string text)
    {
        Kind = kind;
        Text = text;
    }

    public UserDialogKind Kind { get; }
    public string Text { get; }
}

/// <summary>
/// Entry point. What would be on screen is kept here: <see cref="CurrentLoading"/> (the newest loading message still
/// shown, or null), <see cref="Toasts"/> (every toast shown) and the <see cref="Shown"/> event for each change.
/// </summary>
public static class UserDialogs
{
    private static readonly List<ProgressDialog> Open = new List<ProgressDialog>();
    private static readonly List<ToastConfig> ShownToasts = new List<ToastConfig>();

    public static IUserDialogs Instance { get; } = new DialogsImpl();

    /// <summary>Raised when a loading message is shown or hidden and when a toast is shown.</summary>
    public static event EventHandler<UserDialogEventArgs> Shown;

    public static string CurrentLoading
    {
        get
        {
            lock (Open)
            {
                return Open.Count == 0 ? null : Open[^1].Title ?? string.Empty;
            }
        }
    }

    public static IReadOnlyList<ToastConfig> Toasts
    {
        get
        {
            lock (ShownToasts)
            {
                return ShownToasts.ToList();
            }
        }
    }

    private static void Raise(UserDialogKind kind, string text)
    {
        Shown?.Invoke(null, new UserDialogEventArgs(kind, text));
    }

    private sealed class ProgressDialog : IProgressDialog
    {
        public ProgressDialog(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public void Show()
        {
            lock (Open)
            {
                if (Open.Contains(this))
                {
                    return;
                }
                Open.Add(this);
            }
            Raise(UserDialogKind.Loading, Title);
        }

        public void Hide()
        {
            lock (Open)
            {
                if (!Open.Remove(this))
                {
                    return;
                }
            }
            Raise(UserDialogKind.LoadingHidden, Title);
        }

        public void Dispose()
        {
            Hide();
        }
    }

    private sealed class DialogsImpl : IUserDialogs
    {
        private ProgressDialog _shared;

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(title);
            if (show)
            {
                dialog.Show();
            }
            return dialog;
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            HideLoading();
            _shared = new ProgressDialog(title);
            _shared.Show();
        }

        public void HideLoading()
        {
            _shared?.Hide();
            _shared = null;
        }

        public IDisposable Toast(ToastConfig config)
        {
            lock (ShownToasts)
            {
                ShownToasts.Add(config);
            }
            Raise(UserDialogKind.Toast, config.Message);
            return new ToastHandle();
        }
    }

    private sealed class ToastHandle : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
