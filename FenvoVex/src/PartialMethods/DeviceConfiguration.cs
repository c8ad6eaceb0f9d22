/*
 * Asks the package manager of MainActivity.Instance whether the device declares the camera flash
 * system feature, and returns false if the query throws.
 */
namespace FenvoVex.PartialMethods
{
    using Android.Content;
    using AndroidHardware = Android.Hardware;
    using AndroidCamera = Android.Hardware.Camera;

    public static class DeviceConfiguration
    {
        public static bool HasTorch()
        {
            try
            {
                return MainActivity.Instance.PackageManager.HasSystemFeature("android.hardware.camera.flash");
            }
            catch
            {
                return false;
            }
        }
    }
}
