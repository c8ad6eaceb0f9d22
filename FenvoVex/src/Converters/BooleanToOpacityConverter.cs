using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// TrueOpacity (default 1) for true, FalseOpacity (default 0) for false or null. A parameter of
    /// "True" inverts the value first (opaque when false).
    /// </summary>
    public class BooleanToOpacityConverter : IValueConverter
    {
        public double TrueOpacity { get; set; } = 1;

        public double FalseOpacity { get; set; } = 0;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isTrue = value is true;
            if (bool.TryParse(parameter?.ToString(), out bool invert) && invert)
            {
                isTrue = !isTrue;
            }

            return isTrue ? TrueOpacity : FalseOpacity;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
