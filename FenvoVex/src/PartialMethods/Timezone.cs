/*
 * Reports the Id string of the .NET local time zone and whether Android's system clock setting
 * uses the 24-hour format, read through the activity's application context.
 */
using System;
using Android.Content;
using Android.Runtime;
using FenvoVex.Common.Util;

namespace FenvoVex.PartialMethods
{
    public static class Timezone
    {
        public static string GetTimeZone()
        {
            var timeZone = TimeZoneInfo.Local;
            var timeZoneStr = timeZone.Id.ToString();
            return timeZoneStr;
        }

        public static bool Is24Hour()
        {
            var activity = MainActivity.Instance;
            return Android.Text.Format.DateFormat.Is24HourFormat(activity.ApplicationContext);
        }
    }
}
