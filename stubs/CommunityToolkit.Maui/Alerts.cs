// Stand-in for CommunityToolkit.Maui (not served here): Snackbar, whose Show announces the text through a static event instead of drawing it.
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Core.Primitives;

namespace CommunityToolkit.Maui.Core
{
    public interface ISnackbar
    {
        string Text { get; }

        TimeSpan Duration { get; }

        Task Show(CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Core.Primitives
{
    public class SnackbarOptions
    {
        public Color BackgroundColor { get; set; } = Colors.LightGray;

        public Color TextColor { get; set; } = Colors.Black;

        public CornerRadius CornerRadius { get; set; } = new CornerRadius(4);

        public Microsoft.Maui.Font Font { get; set; } = Microsoft.Maui.Font.Default;

        public Microsoft.Maui.Font ActionButtonFont { get; set; } = Microsoft.Maui.Font.Default;
    }
}

namespace CommunityToolkit.Maui.Alerts
{
    public class Snackbar : ISnackbar
    {
        /// <summary>Raised when a snackbar is shown; the screen stand-in prints its text.</summary>
        public static event EventHandler<Snackbar> Shown;

        /// <summary>The text of the last snackbar shown.</summary>
        public static string LastShownText { get; private set; }

        public string Text { get; init; }

        public Action Action { get; init; }

        public string ActionButtonText { get; init; }

        public TimeSpan Duration { get; init; }

        public SnackbarOptions VisualOptions { get; init; }

        public IView Anchor { get; init; }

        public static ISnackbar Make(string message, Action action = null, string actionButtonText = "OK",
            TimeSpan? duration = null, SnackbarOptions visualOptions = null, IView anchor = null)
        {
            return new Snackbar
            {
                Text = message,
                Action = action,
                ActionButtonText = actionButtonText,
                Duration = duration ?? TimeSpan.FromSeconds(3),
                VisualOptions = visualOptions ?? new SnackbarOptions(),
                Anchor = anchor
            };
        }

        public Task Show(CancellationToken token = default)
        {
            token.ThrowIfCancellationRequested();
            LastShownText = Text;
            Shown?.Invoke(null, this);
            return Task.CompletedTask;
        }
    }
}
