/*
 * Renders entries with no native background, which removes the default Android edit text
 * underline, and fixes the text size at 14 sp.
 */
using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using FenvoVex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace FenvoVex.Droid.Renderers
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        #region variables
        private bool _disposed = false;
        #endregion
        #region Constructor
        public BorderlessEntryRenderer(Context context) : base(context)
        {

        }
        #endregion
        #region Methods
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);
                // There is nothing to style before the native control exists or while the element
                // is being removed.
                if (Control == null || e.NewElement == null)
                {
                    return;
                }

                Control.Background = null;
                Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Utils.Logger.LogException(ex, "OnElementChanged", typeof(BorderlessEntryRenderer).ToString(), "");
            }
}

        /// <summary>
        /// The flag makes repeat calls return early, so base Dispose is reached at most once. Any
        /// exception from it is swallowed.
        /// </summary>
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
