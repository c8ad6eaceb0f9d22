/*
 * Gives popup pages the same diagonal gradient background as gradient content pages, using colors
 * taken from a GradientPopupPage. The colors are copied once in OnElementChanged and kept current
 * in OnElementPropertyChanged. DispatchDraw fills the canvas with them before base drawing puts
 * the popup's content on top.
 */
using System;
using System.ComponentModel;
using Acr.UserDialogs;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using FenvoVex.Controls;
using FenvoVex.Droid.Renderers;
using FenvoVex.Popups;
using Rg.Plugins.Popup.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FenvoVex.Droid.Renderers
{
    public class GradientPopupPageRenderer : CustomPopupPageRenderer
    {
        private Xamarin.Forms.Color StartColor { get; set; }
        private Xamarin.Forms.Color EndColor { get; set; }
        #region variables
        private bool _disposed = false;
        #endregion
        #region Constructor
        public GradientPopupPageRenderer(Context context) : base(context)
        {

        }
        #endregion
        #region Methods

        protected override void DispatchDraw(Canvas canvas)
        {

            // The gradient goes corner to corner from (0, Height) to (Width, 0). For example, a
            // 300 by 500 popup runs from bottom-left (0, 500) to top-right (300, 0).
            LinearGradient gradient = new LinearGradient(0, Height, Width, 0, StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Mirror);
            Paint paint = new Paint() { Dither = true };
            paint.SetShader(gradient);
            canvas.DrawPaint(paint);

            // Base drawing runs last so the popup's children stay visible above the painted
            // gradient.
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);
          
            // Returns before reading colors whenever an earlier element is being swapped out or no
            // element is attached.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            try
            {
                // A page of any other type makes page null, and the resulting exception is
                // swallowed by the empty catch, leaving both colors unset.
                var page = e.NewElement as GradientPopupPage;

                StartColor = page.StartColor;
                EndColor = page.EndColor;

            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (Element == null)
            {
                return;
            }

            if (e.PropertyName == nameof(GradientPopupPage.StartColor))
            {
                StartColor = ((GradientPopupPage)sender).StartColor;
            }
            else if (e.PropertyName == nameof(GradientPopupPage.EndColor))
            {
                EndColor = ((GradientPopupPage)sender).EndColor;
            }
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
