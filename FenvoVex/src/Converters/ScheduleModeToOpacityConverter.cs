using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// Opacity of one of the three heat-pump cylinder mode buttons: the parameter is the button's
    /// position (1 Eco, 2 Comfort, 3 Standby) and the value the selected HeatPumpHwcScheduleMode
    /// (1, 2, 4); the selected button is opaque, the others are dimmed.
    /// </summary>
    public class ScheduleModeToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !int.TryParse(parameter?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int position)
                || position < 1 || position > 3)
            {
                return 0.5;
            }

            int mode = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return mode == 1 << (position - 1) ? 1.0 : 0.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
