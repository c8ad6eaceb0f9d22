/*
 * A ContentPage that exposes two bindable colors, meant as the ends of a gradient. Nothing in this
 * class paints them, so drawing is left to other code that reads StartColor and EndColor. Both
 * default to white, which gives a plain white result until either one is set. Bindings to them are
 * one-way by default.
 */
using Xamarin.Forms;

namespace FenvoVex.Controls
{
    public class GradientContentPage : ContentPage
    {
        public static readonly BindableProperty StartColorProperty =
       BindableProperty.Create(nameof(StartColor), typeof(Color), typeof(Color),
            Color.White, BindingMode.OneWay, propertyChanged: null);

        public static readonly BindableProperty EndColorProperty =
        BindableProperty.Create(nameof(EndColor), typeof(Color), typeof(Color),
            Color.White, BindingMode.OneWay, propertyChanged: null);

        public Color StartColor
        {
            get => (Color)GetValue(StartColorProperty);
            set => SetValue(StartColorProperty, value);
        }

        public Color EndColor
        {
            get => (Color)GetValue(EndColorProperty);
            set => SetValue(EndColorProperty, value);
        }

        public GradientContentPage()
        {
        }
    }
}
