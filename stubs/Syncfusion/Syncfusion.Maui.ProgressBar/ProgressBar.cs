// Stand-in for Syncfusion.Maui.ProgressBar (not served here): SfLinearProgressBar; Progress is kept between Minimum and Maximum.
using Syncfusion.Licensing;

namespace Syncfusion.Maui.ProgressBar
{
    public class SfLinearProgressBar : View
    {
        public static readonly BindableProperty MinimumProperty = BindableProperty.Create(nameof(Minimum), typeof(double), typeof(SfLinearProgressBar), 0d);
        public static readonly BindableProperty MaximumProperty = BindableProperty.Create(nameof(Maximum), typeof(double), typeof(SfLinearProgressBar), 100d);
        public static readonly BindableProperty ProgressProperty = BindableProperty.Create(nameof(Progress), typeof(double), typeof(SfLinearProgressBar), 0d,
            coerceValue: (b, v) => Math.Clamp((double)v, ((SfLinearProgressBar)b).Minimum, Math.Max(((SfLinearProgressBar)b).Minimum, ((SfLinearProgressBar)b).Maximum)));
        public static readonly BindableProperty ProgressFillProperty = BindableProperty.Create(nameof(ProgressFill), typeof(Brush), typeof(SfLinearProgressBar));
        public static readonly BindableProperty TrackFillProperty = BindableProperty.Create(nameof(TrackFill), typeof(Brush), typeof(SfLinearProgressBar));
        public static readonly BindableProperty ProgressHeightProperty = BindableProperty.Create(nameof(ProgressHeight), typeof(double), typeof(SfLinearProgressBar), 5d);
        public static readonly BindableProperty TrackHeightProperty = BindableProperty.Create(nameof(TrackHeight), typeof(double), typeof(SfLinearProgressBar), 5d);
        public static readonly BindableProperty ProgressCornerRadiusProperty = BindableProperty.Create(nameof(ProgressCornerRadius), typeof(CornerRadius), typeof(SfLinearProgressBar), default(CornerRadius));
        public static readonly BindableProperty TrackCornerRadiusProperty = BindableProperty.Create(nameof(TrackCornerRadius), typeof(CornerRadius), typeof(SfLinearProgressBar), default(CornerRadius));

        public SfLinearProgressBar()
        {
            SyncfusionLicenseProvider.ValidateLicense();
        }

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }

        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        public double Progress { get => (double)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }

        public Brush ProgressFill { get => (Brush)GetValue(ProgressFillProperty); set => SetValue(ProgressFillProperty, value); }

        public Brush TrackFill { get => (Brush)GetValue(TrackFillProperty); set => SetValue(TrackFillProperty, value); }

        public double ProgressHeight { get => (double)GetValue(ProgressHeightProperty); set => SetValue(ProgressHeightProperty, value); }

        public double TrackHeight { get => (double)GetValue(TrackHeightProperty); set => SetValue(TrackHeightProperty, value); }

        public CornerRadius ProgressCornerRadius { get => (CornerRadius)GetValue(ProgressCornerRadiusProperty); set => SetValue(ProgressCornerRadiusProperty, value); }

        public CornerRadius TrackCornerRadius { get => (CornerRadius)GetValue(TrackCornerRadiusProperty); set => SetValue(TrackCornerRadiusProperty, value); }
    }
}
