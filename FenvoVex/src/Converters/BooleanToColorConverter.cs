using System;
using System.Collections;
using System.Globalization;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Converters
{
    /// <summary>
    /// TrueColor for true, FalseColor for false. Besides a bool, the value may be a list of validation
    /// errors or a text: non-empty counts as true. Null counts as false.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public Color TrueColor { get; set; }

        public Color FalseColor { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isTrue = value switch
            {
                null => false,
                bool flag => flag,
                string text => text.Length > 0,
                IEnumerable items => items.GetEnumerator().MoveNext(),
                _ => true
            };
            return isTrue ? TrueColor : FalseColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
