/*
 * Checks whether location is on and opens the location settings screen, both through
 * MainActivity.Instance.
 */
namespace FenvoVex.PartialMethods
{
    using Android.Content;
    using Android.Locations;

    public static class LocationService
    {
        public static bool IsGlobalLocationServiceEnabled()
        {

            var locationManager = (LocationManager)MainActivity.Instance.GetSystemService(Context.LocationService);

            bool gpsEnabled = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
            bool networkEnabled = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);

            // Location counts as on if either the GPS or the network provider is enabled; only
            // both off gives false.
            if (gpsEnabled || networkEnabled)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// True only means the settings screen started without an exception, not that the user
        /// turned location on.
        /// </summary>
        public static bool EnableLocationService()
        {
            try
            {
                var intent = new Android.Content.Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                var activity = MainActivity.Instance;
                activity.StartActivity(intent);
                return true;
            }
            catch (System.Exception)
            {
                return false;

            }
        }
    }
}
