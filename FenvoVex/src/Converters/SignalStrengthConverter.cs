using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// Wi-Fi icon for a signal strength in dBm: strong (-67 dBm or better) or medium.
    /// </summary>
    public class SignalStrengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int dbm = value == null ? int.MinValue : System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return dbm >= -67 ? "ic_wifi_h" : "ic_wifi_m";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
