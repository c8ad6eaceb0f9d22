// Stand-in for CommunityToolkit.Maui (not served here): the pre-v12 Popup and Page.ShowPopupAsync; open popups are kept in a public stack.
namespace CommunityToolkit.Maui.Views
{
    /// <summary>
    /// A popup whose ShowPopupAsync task completes with the value passed to Close/CloseAsync.
    /// Open popups are listed in <see cref="OpenPopups"/> (last = topmost); <see cref="OpenPopupsChanged"/>
    /// fires on every show and close, so a screen stand-in can find and answer them.
    /// </summary>
    public class Popup : ContentView
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(Popup), Colors.White);

        public static readonly BindableProperty SizeProperty =
            BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));

        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty =
            BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        private static readonly object Gate = new object();
        private static readonly List<Popup> Open = new List<Popup>();

        private readonly TaskCompletionSource<object> result =
            new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);

        /// <summary>Raised after a popup was shown or closed.</summary>
        public static event EventHandler OpenPopupsChanged;

        /// <summary>The popups now shown, bottom first, topmost last.</summary>
        public static IReadOnlyList<Popup> OpenPopups
        {
            get
            {
                lock (Gate)
                {
                    return Open.ToArray();
                }
            }
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public Size Size
        {
            get => (Size)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public bool CanBeDismissedByTappingOutsideOfPopup
        {
            get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty);
            set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value);
        }

        /// <summary>The result when the user taps outside a dismissable popup.</summary>
        public object ResultWhenUserTapsOutsideOfPopup { get; set; }

        public bool IsOpen
        {
            get
            {
                lock (Gate)
                {
                    return Open.Contains(this);
                }
            }
        }

        /// <summary>Closes the popup; its ShowPopupAsync task completes with <paramref name="result"/>.</summary>
        public void Close(object result = null)
        {
            Finish(result, null);
        }

        public Task CloseAsync(object result = null, CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            Finish(result, null);
            return Task.CompletedTask;
        }

        /// <summary>The user taps outside the popup: closes it if it may be dismissed that way.</summary>
        public bool TapOutside()
        {
            if (!IsOpen || !CanBeDismissedByTappingOutsideOfPopup)
            {
                return false;
            }
            Finish(ResultWhenUserTapsOutsideOfPopup, null);
            return true;
        }

        internal Task<object> Show(Page page, CancellationToken token)
        {
            if (result.Task.IsCompleted)
            {
                // Closed before it was shown: nothing to wait for.
                return result.Task;
            }
            lock (Gate)
            {
                if (Open.Contains(this))
                {
                    throw new InvalidOperationException("This popup is already shown.");
                }
                Open.Add(this);
            }
            Parent = page;
            if (token.CanBeCanceled)
            {
                token.Register(() => Finish(null, token));
            }
            OpenPopupsChanged?.Invoke(this, EventArgs.Empty);
            return result.Task;
        }

        private void Finish(object value, CancellationToken? cancelled)
        {
            bool wasOpen;
            lock (Gate)
            {
                wasOpen = Open.Remove(this);
            }
            if (cancelled.HasValue)
            {
                result.TrySetCanceled(cancelled.Value);
            }
            else
            {
                result.TrySetResult(value);
            }
            if (wasOpen)
            {
                Parent = null;
                OpenPopupsChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public static class PopupExtensions
    {
        /// <summary>Shows the popup over the page and completes when it is closed, with the value it was closed with.</summary>
        public static Task<object> ShowPopupAsync(this Page page, Popup popup, CancellationToken token = default)
        {
            ArgumentNullException.ThrowIfNull(page);
            ArgumentNullException.ThrowIfNull(popup);
            return popup.Show(page, token);
        }
    }
}
