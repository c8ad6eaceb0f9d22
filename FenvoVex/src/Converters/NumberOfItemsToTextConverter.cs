using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// A count with its noun: "1 zone", "3 zones" (OneItemText for exactly one, MultiItemText otherwise).
    /// </summary>
    public class NumberOfItemsToTextConverter : IValueConverter
    {
        public string OneItemText { get; set; }

        public string MultiItemText { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long count = value == null ? 0 : System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return $"{count} {(count == 1 ? OneItemText : MultiItemText)}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
