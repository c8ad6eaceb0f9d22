/*
 * Makes an entry look like a label in a rounded frame. It has the same white rounded background,
 * centered text and dp padding as the rounded entries, and its text can be selected while the soft
 * keyboard stays closed on focus. Custom action mode callbacks are attached for selection and for
 * insertion, and the insertion callback declines to create its menu. Styling exceptions are
 * logged.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using FenvoVex.Controls;
using FenvoVex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using TextAlignment = Android.Views.TextAlignment;

namespace FenvoVex.Droid.Renderers
{
    public class SelectableRoundedLabelRenderer : EntryRenderer
    {
        #region variables
        private bool _disposed = false;
        #endregion
        #region Constructor
        public SelectableRoundedLabelRenderer(Context context) : base(context)
        {

        }
        #endregion
        #region Methods
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);
                SelectableRoundedLabel view = null;
                // Styling is skipped until a native control exists, and while the element is being
                // removed.
                if (Control == null || e.NewElement == null)
                {
                    return;
                }

                view = e.NewElement as SelectableRoundedLabel;

                // Padding sides are truncated to whole dp before conversion, and padding is
                // applied only when some side is non-zero.
                if (view.Padding.HorizontalThickness > 0.0 ||
                    view.Padding.VerticalThickness > 0.0)
                {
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
                border.SetStroke(2, global::Xamarin.Forms.Color.FromHex("FFECECEC").ToAndroid());

                Control.SetBackground(border);
                Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                // Focusing the field, as selecting text does, no longer opens the soft keyboard.
                Control.ShowSoftInputOnFocus = false;
                Control.SetTextIsSelectable(true);
                // Menus for a text selection and for a caret position are both routed through
                // custom callbacks.
                Control.CustomSelectionActionModeCallback = new CustomSelectionActionModeCallback();
                Control.CustomInsertionActionModeCallback = new CustomInsertionActionModeCallback();
            }
            catch(Exception ex)
            {
                FenvoVex.Common.Utils.Logger.LogException(ex, "OnElementChanged", typeof(SelectableRoundedLabelRenderer).ToString(), "");
            }
        }

        private int getPixelSize(int dp)
        {
            // Uses the same dp to pixel rounding as the other renderers: 0.5 is added before
            // truncating.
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

    /// <summary>
    /// Returning false from OnCreateActionMode tells Android not to start the action mode, so the
    /// insertion menu that would offer paste never appears.
    /// </summary>
    internal class CustomInsertionActionModeCallback : Java.Lang.Object, ActionMode.ICallback
    {
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
            => false;
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
            => false;
        public bool OnPrepareActionMode(ActionMode mode, IMenu menu) => true;
        public void OnDestroyActionMode(ActionMode mode)
        {
        }
    }
}
