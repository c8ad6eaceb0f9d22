/*
 * Gives shared code the identifier of the device's local time zone, as TimeZoneInfo.Local reports
 * it.
 */
using System;
using FenvoVex.Common.DependancyService;
using Xamarin.Forms;

namespace FenvoVex.Droid.DependancyObjects
{
    public class Timezone : ITimezone
    {
        public string GetTimeZone()
        {
            return TimeZoneInfo.Local.Id.ToString();
        }
    }
}
