using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Converters
{
    /// <summary>
    /// Colour of an energy trend (value: whether the current total is higher than the previous one):
    /// red for higher, green for lower, grey when unknown.
    /// </summary>
    public class TsiTrendColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                true => Color.FromArgb("#D62945"),
                false => Color.FromArgb("#4CAF50"),
                _ => Color.FromArgb("#70717D")
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
