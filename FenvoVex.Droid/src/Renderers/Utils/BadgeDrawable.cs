using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace FenvoVex.Droid.Renderers.Utils
{
    /// <summary>
    /// Filled red dot drawn in the top-right corner of its canvas, hidden until SetVisible(true).
    /// </summary>
    public class BadgeDrawable : Drawable
    {
        Paint mBadgePaint;
        private bool mWillDraw;

        public override int Opacity
        {
            get
            {
                return 100;
            }
        }

        public BadgeDrawable(Context context)
        {
            mBadgePaint = new Paint
            {
                Color = Color.ParseColor("#E43E5C"),
                AntiAlias = true
            };
            mBadgePaint.SetStyle(Paint.Style.Fill);
        }

        public override void Draw(Canvas canvas)
        {
            if (!mWillDraw)
            {
                return;
            }

            // Size comes from the canvas clip, not from the drawable's Bounds.
            Rect bounds = canvas.ClipBounds;
            float width = bounds.Right - bounds.Left;
            float height = bounds.Bottom - bounds.Top;

            // Position the badge in the top-right quadrant of the icon.
            /*Using Min of width and height to ensure it fits in square and 
             * not stretch in case of rectangular layout*/
            float radius = ((Math.Min(width, height) / 2) - 10) / 2;
            // A 48×48 clip gives radius (24 − 10) / 2 = 7 and centre (41, 7), touching the top and
            // right edges. Sides of 20 or less give a radius of zero or below.
            float centerX = width - radius;
            float centerY = radius;

            // Draw badge circle.
            canvas.DrawCircle(centerX, centerY, radius, mBadgePaint);
        }

        public override void SetAlpha(int alpha)
        {
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
        }

        /// <summary>
        /// Separate from Drawable.SetVisible(bool, bool); only this flag controls whether Draw
        /// paints. Invalidation requests a redraw.
        /// </summary>
        public void SetVisible(bool visible)
        {
            mWillDraw = visible;
            InvalidateSelf();
        }
    }
}
