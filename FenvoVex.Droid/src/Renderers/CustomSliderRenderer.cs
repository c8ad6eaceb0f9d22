/*
 * Restyles the native Android slider with a 50-pixel oval thumb and tints both the progress track
 * and the thumb in one hex color. A second Dispose call returns early, so the base disposal runs
 * only once.
 */
using FenvoVex.Controls;

using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

using Android.Content;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace FenvoVex.Droid.Renderers
{
    public class CustomSliderRenderer : SliderRenderer
    {
        bool _disposed = false;

        public CustomSliderRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Slider> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var thumb = new ShapeDrawable(new Android.Graphics.Drawables.Shapes.OvalShape());
                // Intrinsic sizes are raw pixels, so the thumb's physical size varies with screen
                // density.
                thumb.SetIntrinsicHeight(50);
                thumb.SetIntrinsicWidth(50);
                Control.SetThumb(thumb);

                // SrcIn keeps each drawable's shape and alpha but replaces its colors with the
                // tint.
                Control.ProgressDrawable.SetColorFilter(Xamarin.Forms.Color.FromHex("#FFC81C5D").ToAndroid(), PorterDuff.Mode.SrcIn);
                // Thumb returns the oval set just above.
                Control.Thumb.SetColorFilter(Xamarin.Forms.Color.FromHex("#FFC81C5D").ToAndroid(), PorterDuff.Mode.SrcIn);
            }
        }


        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                base.Dispose(disposing);
            }
            catch
            {
                // swallow on purpose
            }
        }
    }
}
