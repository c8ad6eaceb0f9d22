using System;
using System.Globalization;
using FenvoVex.Common.Constants;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// The band name of a Wi-Fi network (EWifiFrequency): FrequencyTwoG, FrequencyFiveG, or empty when unknown.
    /// </summary>
    public class WifiFrequencyConverter : IValueConverter
    {
        public string FrequencyTwoG { get; set; }

        public string FrequencyFiveG { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                EWifiFrequency.TwoG => FrequencyTwoG,
                EWifiFrequency.FiveG => FrequencyFiveG,
                _ => string.Empty
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
