using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Converters
{
    /// <summary>
    /// Text colour of one choice in a row of choices: light (on the highlighted background) when the
    /// value equals the parameter (compared as text), grey otherwise.
    /// </summary>
    public class CompareToColorConverter : IValueConverter
    {
        private static readonly Color SelectedColor = Color.FromArgb("#FDFDFD");
        private static readonly Color NotSelectedColor = Color.FromArgb("#70717D");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool equal = value != null && parameter != null &&
                string.Equals(System.Convert.ToString(value, CultureInfo.InvariantCulture),
                    System.Convert.ToString(parameter, CultureInfo.InvariantCulture), StringComparison.Ordinal);
            return equal ? SelectedColor : NotSelectedColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
