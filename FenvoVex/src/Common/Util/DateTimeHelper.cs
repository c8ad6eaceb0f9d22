using System;

namespace FenvoVex.Common.Util
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// Converts a Unix timestamp (seconds since 1970-01-01 UTC) to a UTC DateTime, or, when a time zone
        /// is given, to the time in that zone.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(this long unixTimeStamp, TimeZoneInfo timeZone = null)
        {
            DateTime utc = DateTime.UnixEpoch.AddSeconds(unixTimeStamp);
            return timeZone == null ? utc : TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone);
        }
    }
}
