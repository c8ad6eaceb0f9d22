/*
 * Gives rounded buttons a corner radius that follows their size, padding converted from dp, and
 * text clipped to the lines that fit. OnElementChanged applies the padding and hooks the element's
 * SizeChanged and the native control's LayoutChange. SizeChanged sets the corner radius from the
 * shorter side, and LayoutChanged caps the line count with an end ellipsis. Dispose removes both
 * handlers.
 */
using System;
using Android.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using FenvoVex.Controls;
using FenvoVex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FenvoVex.Droid.Renderers
{
    public class RoundedButtonRenderer : ButtonRenderer
    {
        #region variables
        /// <summary>
        /// The element cast to RoundedButton, kept so Dispose can detach its SizeChanged handler.
        /// </summary>
        RoundedButton button;
        private bool _disposed = false;
        #endregion
        #region Constructor
        public RoundedButtonRenderer(Context context) : base(context)
        {
        }
        #endregion
        #region Methods
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {

            base.OnElementChanged(e);

            // Reset first so that, without a native control, no reference to an earlier element is
            // kept.
            button = null;
            if (Control != null)
            {
                button = e.NewElement as RoundedButton;
                // Padding values are converted from dp to pixels before going to SetPadding, as the
                // entry renderers do.
                if (button.Padding.HorizontalThickness > 0.0 ||
                    button.Padding.VerticalThickness > 0.0)
                {
                    Control.SetPadding((int)Context.ToPixels(button.Padding.Left),
                        (int)Context.ToPixels(button.Padding.Top), (int)Context.ToPixels(button.Padding.Right),
                        (int)Context.ToPixels(button.Padding.Bottom));
                }
            }

            // Removing the layout handler before adding it again on the same control keeps
            // LayoutChanged from being subscribed twice when the element is replaced.
            if (e.OldElement != null)
            {
                if(button !=null)
                    button.SizeChanged -= SizeChanged;
                if(Control !=null)
                    Control.LayoutChange -= LayoutChanged;
            }

            if (e.NewElement != null)
            {
                if (button != null)
                    button.SizeChanged += SizeChanged;
                if (Control != null)
                    Control.LayoutChange += LayoutChanged;
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (_disposed) return;

                if (disposing)
                {
                    if (button != null)
                        button.SizeChanged -= SizeChanged;
                    if (Control != null)
                        Control.LayoutChange -= LayoutChanged;
                }

                _disposed = true;
                base.Dispose(disposing);
            }
            catch { }
        }

        private void SizeChanged(object sender, EventArgs e)
        {
            try
            {
                if (Element != null)
                {
                    // The shorter side becomes the radius, so a 120 by 40 button gets CornerRadius
                    // 40. Convert.ToInt32 rounds to the nearest integer, with halves going to
                    // even.
                    int max = Convert.ToInt32(Math.Min(Element.Width, Element.Height));
                    Element.CornerRadius = max;
                }
            }
            catch { }
        }

        private void LayoutChanged(object sender, LayoutChangeEventArgs e)
        {
            try
            {
                if (Control != null)
                {
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                    // Integer division of the laid-out height in pixels by the line height gives
                    // whole lines: 100 px at 36 px per line allows 2. A zero line height throws,
                    // and the empty catch swallows it.
                    Control.SetMaxLines((e.Bottom - e.Top) / Control.LineHeight);
                }
            }
            catch { }
        }
        #endregion
    }
}
