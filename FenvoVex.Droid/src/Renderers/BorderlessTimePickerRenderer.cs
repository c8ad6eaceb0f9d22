/*
 * Renders a Xamarin.Forms TimePicker on Android without the native background drawable and with 14
 * sp text. Any exception thrown during setup is logged, and repeated Dispose calls are ignored.
 */
using System;
using FenvoVex.Controls;
using FenvoVex.Common.Utils;

using Xamarin.Forms.Platform.Android;
using Android.Content;

namespace FenvoVex.Droid.Renderers
{
    public class BorderlessTimePickerRenderer : TimePickerRenderer
    {
        /// <summary>
        /// Marks disposal as done and is checked first in Dispose.
        /// </summary>
        bool _disposed = false;

        public BorderlessTimePickerRenderer(Context context) : base(context)
        {
        }


        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.TimePicker> e)
        {
            try
            {
                base.OnElementChanged(e);

                // A null NewElement means the picker is being removed, so there is nothing to
                // style.
                if (Control == null || e.NewElement == null)
                {
                    return;
                }
                Control.Background = null; // this removes the background 
                Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 14f);
            }
            catch (Exception err)
            {
                Logger.LogException(err, "OnElementChanged", typeof(BorderlessTimePickerRenderer).ToString());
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

                // The flag is set before the base call, so if base throws, the swallowed exception
                // still leaves later calls returning early.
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
