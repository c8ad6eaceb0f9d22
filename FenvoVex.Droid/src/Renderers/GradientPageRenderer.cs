/*
 * Paints a page's background with a diagonal linear gradient between two colors read from the
 * page. OnElementChanged copies the colors when a page first attaches, and
 * OnElementPropertyChanged updates them as either property changes. DispatchDraw then fills the
 * whole canvas with the gradient before the children draw over it.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using FenvoVex.Controls;
using FenvoVex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FenvoVex.Droid.Renderers
{
    public class GradientPageRenderer : PageRenderer
    {
        private Xamarin.Forms.Color StartColor { get; set; }
        private Xamarin.Forms.Color EndColor { get; set; }
        #region variables
        private bool _disposed = false;
        #endregion
        #region Constructor
        public GradientPageRenderer(Context context) : base(context)
        {

        }
        #endregion
        #region Methods

        protected override void DispatchDraw(Canvas canvas)
        {

            // The gradient runs from the bottom-left corner to the top-right. For example, a 400
            // by 800 view goes from (0, 800) to (400, 0).
            LinearGradient gradient = new LinearGradient(0, Height, Width, 0, StartColor.ToAndroid(), EndColor.ToAndroid(), Shader.TileMode.Mirror);
            Paint paint = new Paint() { Dither = true };
            paint.SetShader(gradient);
            canvas.DrawPaint(paint);

            // Calling base after painting keeps the page's child views drawn on top of the
            // gradient.
            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            // Colors are read only on a first attach. When an earlier page is being replaced, or
            // no element is present, this returns before reading them.
            if (e.OldElement != null || Element == null)
            {
                return;
            }

            try
            {
                // If the page is not a GradientContentPage, page is null and the dereference
                // throws. The empty catch then leaves both colors at their default values.
                var page = e.NewElement as GradientContentPage;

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

            if (e.PropertyName == nameof(GradientContentPage.StartColor))
            {
                StartColor = ((GradientContentPage)sender).StartColor;
            }
            else if (e.PropertyName == nameof(GradientContentPage.EndColor))
            {
                EndColor = ((GradientContentPage)sender).EndColor;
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
