/*
 * Reads screen measurements and the navigation style from the Android resources of the application
 * behind MainActivity.Instance. Sizes come back in pixels. The two navigation checks read the same
 * system integer with opposite tests, and both answer true when it cannot be read.
 */
using Android.Content.Res;

namespace FenvoVex.PartialMethods
{
    public static class DisplayService
    {
        public static int GetSoftButtonsHeight()
        {
            var context = MainActivity.Instance;

            // Reads the theme's action bar size attribute, not a navigation bar dimension;
            // GetDimension converts it to pixels, the cast truncates, and the result is 0 when the
            // attribute is absent.
            TypedArray styledAttributes = context.Application.ApplicationContext.Theme.ObtainStyledAttributes(new int[] { Android.Resource.Attribute.ActionBarSize });
            int actionBarHeight = (int)styledAttributes.GetDimension(0, 0);

            return actionBarHeight;
        }

        public static bool HasSoftButtonBar()
        {
            try
            {
                var context = MainActivity.Instance;
                Resources resources = context.Application.Resources;

                var id = resources.GetIdentifier("config_navBarInteractionMode", "integer", "android");
                if (id > 0)
                {
                    // A value of 0 counts as a button bar, while any positive value counts as a
                    // gesture bar in HasGestureBar, so once the value is read the two checks never
                    // both return true.
                    return resources.GetInteger(id) == 0;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return true;
            }
        }

        public static int GetStatusBarHeight()
        {
            // -1 means the system status_bar_height dimension was not found.
            int result = -1;

            var context = MainActivity.Instance;

            var resourceId = context.Application.Resources.GetIdentifier("status_bar_height", "dimen", "android");

            if (resourceId > 0)
            {
                result = context.Application.Resources.GetDimensionPixelSize(resourceId);
            }

            return result;
        }

        public static bool HasGestureBar()
        {
            try
            {
                var context = MainActivity.Instance;
                Resources resources = context.Application.Resources;

                var id = resources.GetIdentifier("config_navBarInteractionMode", "integer", "android");
                if (id > 0)
                {
                    return resources.GetInteger(id) > 0;
                }
                else
                {
                    return true;
                }
            }
            catch
            {
                return true;
            }
        }
    }
}
