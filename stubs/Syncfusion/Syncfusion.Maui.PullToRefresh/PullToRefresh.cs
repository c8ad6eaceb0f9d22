// Stand-in for Syncfusion.Maui.PullToRefresh (not served here): SfPullToRefresh; Pull() is the user's pull gesture.
using System.Windows.Input;
using Syncfusion.Licensing;

namespace Syncfusion.Maui.PullToRefresh
{
    public enum PullToRefreshTransitionType
    {
        SlideOnTop,
        Push
    }

    /// <summary>Shows PullableContent (as its Content); a pull sets IsRefreshing, raises Refreshing and runs RefreshCommand.</summary>
    public class SfPullToRefresh : ContentView
    {
        public static readonly BindableProperty PullableContentProperty = BindableProperty.Create(nameof(PullableContent), typeof(View), typeof(SfPullToRefresh),
            propertyChanged: (b, o, n) => ((SfPullToRefresh)b).Content = (View)n);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(SfPullToRefresh), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(SfPullToRefresh));
        public static readonly BindableProperty ProgressColorProperty = BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(SfPullToRefresh));
        public static readonly BindableProperty ProgressBackgroundProperty = BindableProperty.Create(nameof(ProgressBackground), typeof(Brush), typeof(SfPullToRefresh));
        public static readonly BindableProperty ProgressThicknessProperty = BindableProperty.Create(nameof(ProgressThickness), typeof(double), typeof(SfPullToRefresh), 3d);
        public static readonly BindableProperty RefreshViewHeightProperty = BindableProperty.Create(nameof(RefreshViewHeight), typeof(double), typeof(SfPullToRefresh), 48d);
        public static readonly BindableProperty RefreshViewWidthProperty = BindableProperty.Create(nameof(RefreshViewWidth), typeof(double), typeof(SfPullToRefresh), 48d);
        public static readonly BindableProperty RefreshViewThresholdProperty = BindableProperty.Create(nameof(RefreshViewThreshold), typeof(double), typeof(SfPullToRefresh), 0d);
        public static readonly BindableProperty PullingThresholdProperty = BindableProperty.Create(nameof(PullingThreshold), typeof(double), typeof(SfPullToRefresh), 120d);
        public static readonly BindableProperty TransitionModeProperty = BindableProperty.Create(nameof(TransitionMode), typeof(PullToRefreshTransitionType), typeof(SfPullToRefresh), PullToRefreshTransitionType.SlideOnTop);

        public SfPullToRefresh()
        {
            SyncfusionLicenseProvider.ValidateLicense();
        }

        public event EventHandler<EventArgs> Refreshing;

        public View PullableContent { get => (View)GetValue(PullableContentProperty); set => SetValue(PullableContentProperty, value); }

        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }

        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }

        public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }

        public Brush ProgressBackground { get => (Brush)GetValue(ProgressBackgroundProperty); set => SetValue(ProgressBackgroundProperty, value); }

        public double ProgressThickness { get => (double)GetValue(ProgressThicknessProperty); set => SetValue(ProgressThicknessProperty, value); }

        public double RefreshViewHeight { get => (double)GetValue(RefreshViewHeightProperty); set => SetValue(RefreshViewHeightProperty, value); }

        public double RefreshViewWidth { get => (double)GetValue(RefreshViewWidthProperty); set => SetValue(RefreshViewWidthProperty, value); }

        public double RefreshViewThreshold { get => (double)GetValue(RefreshViewThresholdProperty); set => SetValue(RefreshViewThresholdProperty, value); }

        public double PullingThreshold { get => (double)GetValue(PullingThresholdProperty); set => SetValue(PullingThresholdProperty, value); }

        public PullToRefreshTransitionType TransitionMode { get => (PullToRefreshTransitionType)GetValue(TransitionModeProperty); set => SetValue(TransitionModeProperty, value); }

        /// <summary>The user pulls the content down past the threshold; ignored while disabled or already refreshing.</summary>
        public bool Pull()
        {
            if (!IsEnabled || IsRefreshing)
            {
                return false;
            }
            IsRefreshing = true;
            Refreshing?.Invoke(this, EventArgs.Empty);
            if (RefreshCommand?.CanExecute(null) == true)
            {
                RefreshCommand.Execute(null);
            }
            return true;
        }
    }
}
