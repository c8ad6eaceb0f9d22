// Stand-in for Syncfusion.Maui.Carousel (not served here): SfCarousel and its items; a new SelectedIndex (a swipe or a binding) raises SelectionChanged.
using System.Collections;
using Syncfusion.Licensing;

namespace Syncfusion.Maui.Core.Carousel
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int oldIndex, int currentIndex)
        {
            OldIndex = oldIndex;
            CurrentIndex = currentIndex;
        }

        public int OldIndex { get; }

        public int CurrentIndex { get; }
    }
}

namespace Syncfusion.Maui.Carousel
{
    public class SfCarouselItem : BindableObject
    {
        public static readonly BindableProperty ItemContentProperty = BindableProperty.Create(nameof(ItemContent), typeof(View), typeof(SfCarouselItem));

        public View ItemContent { get => (View)GetValue(ItemContentProperty); set => SetValue(ItemContentProperty, value); }
    }

    public class SfCarousel : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfCarousel));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfCarousel), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfCarousel)b).SelectionChanged?.Invoke(b, new Core.Carousel.SelectionChangedEventArgs((int)o, (int)n)));
        public static readonly BindableProperty ItemWidthProperty = BindableProperty.Create(nameof(ItemWidth), typeof(int), typeof(SfCarousel), 150);
        public static readonly BindableProperty ItemHeightProperty = BindableProperty.Create(nameof(ItemHeight), typeof(int), typeof(SfCarousel), 150);
        public static readonly BindableProperty RotationAngleProperty = BindableProperty.Create(nameof(RotationAngle), typeof(int), typeof(SfCarousel), 45);
        public static readonly BindableProperty OffsetProperty = BindableProperty.Create(nameof(Offset), typeof(float), typeof(SfCarousel), 60f);
        public static readonly BindableProperty ScaleOffsetProperty = BindableProperty.Create(nameof(ScaleOffset), typeof(float), typeof(SfCarousel), 0.8f);
        public static readonly BindableProperty SelectedItemOffsetProperty = BindableProperty.Create(nameof(SelectedItemOffset), typeof(float), typeof(SfCarousel), 120f);

        public SfCarousel()
        {
            SyncfusionLicenseProvider.ValidateLicense();
        }

        public event EventHandler<Core.Carousel.SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public int ItemWidth { get => (int)GetValue(ItemWidthProperty); set => SetValue(ItemWidthProperty, value); }

        public int ItemHeight { get => (int)GetValue(ItemHeightProperty); set => SetValue(ItemHeightProperty, value); }

        public int RotationAngle { get => (int)GetValue(RotationAngleProperty); set => SetValue(RotationAngleProperty, value); }

        public float Offset { get => (float)GetValue(OffsetProperty); set => SetValue(OffsetProperty, value); }

        public float ScaleOffset { get => (float)GetValue(ScaleOffsetProperty); set => SetValue(ScaleOffsetProperty, value); }

        public float SelectedItemOffset { get => (float)GetValue(SelectedItemOffsetProperty); set => SetValue(SelectedItemOffsetProperty, value); }
    }
}
