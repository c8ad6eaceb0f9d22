/*
 * Lets shared code find out whether device location is on, and sends the user to the system
 * location settings screen to turn it on.
 */
using System;
using Android.Content;
using Android.Locations;
using FenvoVex.Common.DependancyService;
using Xamarin.Forms;

namespace FenvoVex.Droid.DependancyObjects
{
    public class LocationService : ILocationService
    {
        /// <summary>
        /// Is the location services enabled on the device ?
        /// </summary>
        /// <returns></returns>
        public bool IsGlobalLocationServiceEnabled()
        {
            var LocationManager = (LocationManager)MainActivity.Instance.GetSystemService(Context.LocationService);
            bool gps_enabled = LocationManager.IsProviderEnabled(LocationManager.GpsProvider);
            bool network_enabled = LocationManager.IsProviderEnabled(LocationManager.NetworkProvider);
            // Either provider is enough, so a device with only network location turned on still
            // counts as enabled.
            if (gps_enabled || network_enabled)
            {
                return true;
            }
            return false;

        }
        /// <summary>
        /// Go the Android setting page for location
        /// </summary>
        public bool EnableLocationService()
        {

            try
            {
                // The result is true as soon as the settings activity launches, whatever the user
                // then chooses there. It is false only when launching throws.
                var enableLocationIntent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                MainActivity.Instance.StartActivity(enableLocationIntent);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
