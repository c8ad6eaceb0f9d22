using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// How long ago a time was ("Just now", "5 min ago", "3 h ago", "Yesterday", "4 days ago"), or its date
    /// after a week. A time without kind is taken as UTC, as the server sends it.
    /// </summary>
    public class DateTimeToTimeAgoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DateTime time)
            {
                return string.Empty;
            }

            DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            TimeSpan ago = DateTime.UtcNow - utc;
            if (ago < TimeSpan.FromMinutes(1))
            {
                return "Just now";
            }

            if (ago < TimeSpan.FromHours(1))
            {
                return $"{(int)ago.TotalMinutes} min ago";
            }

            if (ago < TimeSpan.FromDays(1))
            {
                return $"{(int)ago.TotalHours} h ago";
            }

            if (ago < TimeSpan.FromDays(2))
            {
                return "Yesterday";
            }

            return ago < TimeSpan.FromDays(7)
                ? $"{(int)ago.TotalDays} days ago"
                : DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToLocalTime().ToString("d MMM yyyy", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
