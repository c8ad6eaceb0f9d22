/*
 * Styles rounded entries by converting their padding from dp to pixels, centering the text, and
 * replacing the background with a white rounded rectangle with a light outline. It also sets the
 * text size to 14 sp. Any exception during styling is logged and not thrown.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using FenvoVex.Controls;
using FenvoVex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TextAlignment = Android.Views.TextAlignment;

namespace FenvoVex.Droid.Renderers
{
    public class RoundedEntryRenderer : EntryRenderer
    {
        #region variables
        private bool _disposed = false;
        #endregion
        #region Constructor
        public RoundedEntryRenderer(Context context) : base(context)
        {

        }
        #endregion
        #region Methods
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);
                RoundedEntry view = null;
                // There is nothing to style before the native control exists or while the element
                // is being removed.
                if (Control == null || e.NewElement == null)
                {
                    return;
                }

                view = e.NewElement as RoundedEntry;
                
                // Padding is applied only when some side is non-zero, so an all-zero padding keeps
                // the native default.
                if (view.Padding.HorizontalThickness > 0.0 ||
                    view.Padding.VerticalThickness > 0.0)
                {
                    // Each side is cast to int before conversion, which drops fractions: 7.5 dp
                    // becomes 7 dp first.
                    Control.SetPadding(getPixelSize((int)view.Padding.Left),
                        getPixelSize((int)view.Padding.Top),
                        getPixelSize((int)view.Padding.Right),
                        getPixelSize((int)view.Padding.Bottom));
                }

                Control.Gravity = GravityFlags.Center;

                var border = new GradientDrawable();
                border.SetShape(ShapeType.Rectangle);
                border.SetCornerRadius(getPixelSize(25));
                border.SetColor(global::Xamarin.Forms.Color.White.ToAndroid());
                // The stroke width of 2 is in raw pixels, and only the 25 dp corner radius is
                // converted.
                border.SetStroke(2, global::Xamarin.Forms.Color.FromHex("FFECECEC").ToAndroid());
                Control.SetBackground(border);
                Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            }
            catch(Exception ex)
            {
                FenvoVex.Common.Utils.Logger.LogException(ex, "OnElementChanged", typeof(RoundedEntryRenderer).ToString(), "");
            }
        }

        private int getPixelSize(int dp)
        {
            // Adds 0.5 before truncating so the result rounds to the nearest pixel. For example,
            // 10 dp at density 2.625 gives 26.25 + 0.5 = 26.75, which becomes 26.
            return (int)(0.5f + dp * MainActivity.Instance.Resources.DisplayMetrics.Density);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed) return;

                _disposed = true;
                base.Dispose(disposing);
            }
            catch { }
        }
        #endregion
    }
}
