/*
 * Hides the soft keyboard for whichever view has focus in the shared main activity, then clears
 * focus. Any exception is logged and not passed to the caller.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;
using FenvoVex.Common.DependancyService;
using Xamarin.Forms;


namespace FenvoVex.Droid.DependancyObjects
{
    public class KeyboardHelper : IKeyboardHelper
    {
        /// <summary>
        /// Hide keyboards.
        /// </summary>
        public void HideKeyboard()
        {
            try
            {
                var activity = MainActivity.Instance;
                var inputMethodManager = activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
                if (inputMethodManager != null && activity != null)
                {
                    // With nothing focused the token is null, and the hide request is still made
                    // with it.
                    var token = activity.CurrentFocus?.WindowToken;
                    inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);
                    // Clearing focus after hiding leaves no view focused once the keyboard is
                    // gone.
                    activity.Window.DecorView.ClearFocus();
                }
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Utils.Logger.LogException(ex, "HideKeyboard", typeof(KeyboardHelper).ToString(), "");
            }
        }
    }
}
