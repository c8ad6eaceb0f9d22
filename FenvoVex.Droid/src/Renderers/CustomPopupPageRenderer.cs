/*
 * Passes touch events to the popup page renderer. If dispatch throws, the exception is logged and
 * the event is reported as not consumed instead of being propagated.
 */
using System;
using FenvoVex.Common.Utils;
using Android.Content;
using Android.Views;
using Rg.Plugins.Popup.Droid.Renderers;

namespace FenvoVex.Droid.Renderers
{
    public class CustomPopupPageRenderer : PopupPageRenderer
    {

        public CustomPopupPageRenderer(Context context) : base(context)
        {

        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            try
            {
                return base.DispatchTouchEvent(e);
            }
            catch (Exception err)
            {
                Logger.LogException(err, "DispatchTouchEvent", typeof(CustomPopupPageRenderer).ToString());
                return false;
            }
        }
    }
}
