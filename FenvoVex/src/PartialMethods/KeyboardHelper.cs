/*
 * Hides the soft keyboard for the window of MainActivity.Instance and clears focus from the decor
 * view; failures are logged, not thrown.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;

namespace FenvoVex.PartialMethods
{
    public static class KeyboardHelper
    {
        public static void HideKeyboard()
        {
            try { 
            var context = MainActivity.Instance;

                if (context.GetSystemService(Context.InputMethodService) is InputMethodManager inputMethodManager)
                {
                    var activity = context;
                    // The token is null when no view has focus; the hide call is still made with
                    // it before focus is cleared.
                    var token = activity.CurrentFocus?.WindowToken;

                    inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);

                    activity.Window.DecorView.ClearFocus();
                }
            }
            catch (System.Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, nameof(HideKeyboard), typeof(KeyboardHelper).ToString());
            }
        }
    }
}
