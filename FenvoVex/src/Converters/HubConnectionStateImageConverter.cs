using System;
using System.Globalization;
using FenvoVex.Common.Constants;
using Microsoft.Maui.Controls;

namespace FenvoVex.Converters
{
    /// <summary>
    /// The hub icon for a HubConnectionStatus: online (also with no appliances), issue, or offline
    /// (also unknown).
    /// </summary>
    public class HubConnectionStateImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                HubConnectionStatus.Online or HubConnectionStatus.NoAppliances => "ic_hub_online",
                HubConnectionStatus.Issue => "ic_hub_issue",
                _ => "ic_hub_offline"
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
