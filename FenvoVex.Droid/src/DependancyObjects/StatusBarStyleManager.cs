/*
 * Android implementation of the status bar style interface. Each of its four methods returns at
 * once without changing the status bar.
 */
using Android.OS;
using FenvoVex.Common.DependancyService;
using Xamarin.Forms;
using Android.Views;

namespace FenvoVex.Droid.DependancyObjects
{
    public class StatusBarStyleManager : IStatusBarStyleManager
    {
        public void SetDarkTheme()
        {
        }

        public void SetLightTheme()
        {
        }

        public void HideStatusBar()
        {
            
        }

        public void ShowStatusBar()
        {
           
        }
    }
}
