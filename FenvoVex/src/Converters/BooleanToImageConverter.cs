using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// The image name TrueImage for true, FalseImage for false (or null).
    /// </summary>
    public class BooleanToImageConverter : IValueConverter
    {
        public string TrueImage { get; set; }

        public string FalseImage { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? TrueImage : FalseImage;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
