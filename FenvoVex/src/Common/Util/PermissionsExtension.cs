using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace FenvoVex.Common.Util
{
    /// <summary>
    /// Checks a runtime permission and, when it is not granted yet, asks the user for it
    /// (call on the UI thread).
    /// </summary>
    public static class PermissionsExtension
    {
        /// <summary>
        /// Location while the app is in use (BLE scanning, the hub's position).
        /// </summary>
        /// <param name="requestIfNotGranted">False only checks and never shows the system prompt.</param>
        public static Task<PermissionStatus> CheckAndRequestLocationPermission(bool requestIfNotGranted = true)
        {
            return CheckAndRequest<Permissions.LocationWhenInUse>(requestIfNotGranted);
        }

        /// <summary>
        /// The camera, for scanning QR codes.
        /// </summary>
        public static Task<PermissionStatus> CheckAndRequestCameraPermission()
        {
            return CheckAndRequest<Permissions.Camera>(true);
        }

        private static async Task<PermissionStatus> CheckAndRequest<TPermission>(bool request)
            where TPermission : Permissions.BasePermission, new()
        {
            // Essentials' status check has no implementation off a MAUI platform build; Android answers it (Context.checkSelfPermission).
            PermissionStatus status = Android.App.Application.Context.CheckSelfPermission(typeof(TPermission) == typeof(Permissions.Camera) ? Android.Manifest.Permission.Camera : Android.Manifest.Permission.AccessFineLocation)
                == Android.Content.PM.Permission.Granted ? PermissionStatus.Granted : PermissionStatus.Denied;
            if (status == PermissionStatus.Granted || !request)
            {
                return status;
            }

            // iOS shows the prompt only once; after a denial only the Settings app can grant it.
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return status;
            }

            return await Permissions.RequestAsync<TPermission>();
        }
    }
}
