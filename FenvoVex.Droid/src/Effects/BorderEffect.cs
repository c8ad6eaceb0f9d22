/*
 * Swaps the attached native control's background for a white rounded rectangle with a thin colored
 * outline, and puts the saved background back when the effect is detached. Failures in either step
 * are written to the console and not thrown.
 */
using System;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics.Drawables;
using Android.Graphics;
using AudioManager = Android.Media.AudioManager;
using FenvoVex.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


namespace FenvoVex.Droid.Effects
{
    public class BorderEffect : PlatformEffect
    {
        private Android.Graphics.Drawables.Drawable originalBackground;
        protected override void OnAttached()
        {
            try
            {
                // Kept so OnDetached can restore exactly the background the control had before.
                originalBackground = Control.Background;

                var border = new GradientDrawable();
                border.SetShape(ShapeType.Rectangle);
                border.SetCornerRadius(getPixelSize(25));
                border.SetColor(global::Xamarin.Forms.Color.White.ToAndroid());
                // The stroke width of 2 is in raw pixels, while the corner radius goes through
                // getPixelSize.
                border.SetStroke(2, global::Xamarin.Forms.Color.FromHex("#FFC81C5D").ToAndroid());
                Control.SetBackground(border);
            }
            catch (global::System.Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        private int getPixelSize(int dp)
        {
            // Converts dp to the nearest whole pixel. For example, 25 dp at density 2.625 gives
            // 65.625 + 0.5 = 66.125, which truncates to 66.
            return (int)(0.5f + dp * MainActivity.Instance.Resources.DisplayMetrics.Density);
        }

        protected override void OnDetached()
        {
            try
            {
                Control.Background = originalBackground;
            }
            catch (global::System.Exception ex)
            {
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }
    }  
}
