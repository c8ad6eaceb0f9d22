using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// The value followed by a space and the parameter (default "kWh"), e.g. "12.5 kWh" or
    /// "Kitchen has no appliances"; an empty value stays empty.
    /// </summary>
    public class SufixConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = System.Convert.ToString(value, culture);
            return string.IsNullOrEmpty(text) ? string.Empty : $"{text} {parameter ?? "kWh"}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
