using System;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.Maui.Charts;

namespace FenvoVex.Model.TimeSeriesReports.Charts
{
    /// <summary>
    /// Everything one chart card of the energy report shows: title, series, axes and legend. A
    /// chart with no series is not visible.
    /// </summary>
    public class TsiChartConfig : ObservableObject
    {
        private string title;
        private TimeSpan interval;
        private ChartSeriesCollection chartData;
        private ChartAxis primaxyAxis;
        private ChartAxis secondaryAxis;
        private ChartLegend legend;

        public string Title
        {
            get => title;
            set
            {
                if (SetProperty(ref title, value))
                    OnPropertyChanged(nameof(AutomationId));
            }
        }

        /// <summary>
        /// Length of one step on the time axis.
        /// </summary>
        public TimeSpan Interval
        {
            get => interval;
            set => SetProperty(ref interval, value);
        }

        public ChartSeriesCollection ChartData
        {
            get => chartData;
            set
            {
                if (!SetProperty(ref chartData, value))
                    return;

                OnPropertyChanged(nameof(ChartIsVisible));
                OnPropertyChanged(nameof(AutomationId));
            }
        }

        /// <summary>
        /// The x (time) axis; the name is spelled as the callers use it.
        /// </summary>
        public ChartAxis PrimaxyAxis
        {
            get => primaxyAxis;
            set => SetProperty(ref primaxyAxis, value);
        }

        /// <summary>
        /// The y (kWh) axis.
        /// </summary>
        public ChartAxis SecondaryAxis
        {
            get => secondaryAxis;
            set => SetProperty(ref secondaryAxis, value);
        }

        public ChartLegend Legend
        {
            get => legend;
            set => SetProperty(ref legend, value);
        }

        public bool ChartIsVisible => ChartData != null && ChartData.Count > 0;

        /// <summary>
        /// Names the card for accessibility: the title and the kind of series it shows.
        /// </summary>
        public string AutomationId => $"{Title}-{ChartData?.FirstOrDefault()?.GetType().Name ?? "empty"}";
    }
}
