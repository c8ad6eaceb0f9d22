/*
 * Reports whether the camera permission is granted, checking at run time through the shared main
 * activity.
 */
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Content;
using FenvoVex.Common.DependancyService;
using Xamarin.Forms;

namespace FenvoVex.Droid.DependancyObjects
{
    public class CheckCameraPermissions : ICheckCameraPermissions
    {
        public bool IsCameraServiceEnabled()
        {

            // API 22 and below grant manifest permissions at install time, so only API 23 and up
            // need this runtime check.
            if ((int)Build.VERSION.SdkInt > 22)
            {
                if (PermissionChecker.CheckSelfPermission(MainActivity.Instance, Manifest.Permission.Camera) == (int)Permission.Granted)
                {

                    return true;
                }
                else
                {

                    return false;
                }
            }
            else
            {

                return true;
            }
        }
    }
}
