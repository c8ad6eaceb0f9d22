using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Converters
{
    /// <summary>
    /// ContainsColor when the list holds the parameter (compared as text; enums by number, so day 1 is
    /// Monday), DoesNotContainsColor otherwise.
    /// </summary>
    public class ListContainsToColorConverter : IValueConverter
    {
        public Color ContainsColor { get; set; }

        public Color DoesNotContainsColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string wanted = Text(parameter);
            bool contains = value is IEnumerable items && wanted != null && items.Cast<object>().Any(item => Text(item) == wanted);
            return contains ? ContainsColor : DoesNotContainsColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static string Text(object value)
        {
            return value is Enum ? System.Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                : System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
