using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common;

namespace FenvoVex.Model.TimeSeriesReports.Charts
{
    /// <summary>
    /// Represents a single data point for TSI chart visualization, containing current and previous period data.
    /// </summary>
    /// <remarks>This class encapsulates all data needed to display a stacked bar chart item showing
    /// values over time with comparison to previous periods.</remarks>
    public class TsiChartDataItem : ObservableObject
    {
        private Color iconColor;
        private string title;
        private TimeSpan interval;
        private double currentST;
        private double currentT1;
        private double currentT2;
        private DateTime currentTimeFrame;
        private double previousST;
        private double previousT1;
        private double previousT2;
        private DateTime previousTimeFrame;
        private bool previousDataExists = false;

        public Color IconColor
        {
            get => iconColor;
            set
            {
                if (Equals(iconColor, value))
                    return;

                iconColor = value;
                OnPropertyChanged(nameof(IconColor));
            }
        }

        /// <summary>
        /// Gets or sets a title shown above the current data bar in the TSI chart
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;

                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Gets or sets the interval for the TSI chart.
        /// </summary>
        public TimeSpan Interval
        {
            get => interval;
            set
            {
                if (TimeSpan.Equals(interval, value))
                    return;

                interval = value;
                // Changing the interval changes which date format both period strings use, so
                // bindings to those strings are refreshed as well.
                OnPropertyChanged(nameof(CurrentPeriodString));
                OnPropertyChanged(nameof(PreviousPeriodString));
                OnPropertyChanged(nameof(Interval));
            }
        }

        /// <summary>
        /// Gets or sets the value for ST for the current timeframe.
        /// </summary>
        public double CurrentST
        {
            get => currentST;
            set
            {
                if (currentST == value)
                    return;

                currentST = value;
                // CurrentTotal is computed from the three current values and has no setter, so
                // each of them raises its change here.
                OnPropertyChanged(nameof(CurrentTotal));
                OnPropertyChanged(nameof(CurrentST));
            }
        }

        /// <summary>
        /// Gets or sets the value for T1 for the current timeframe.
        /// </summary>
        public double CurrentT1
        {
            get => currentT1;
            set
            {
                if (currentT1 == value)
                    return;

                currentT1 = value;
                OnPropertyChanged(nameof(CurrentTotal));
                OnPropertyChanged(nameof(CurrentT1));
            }
        }

        /// <summary>
        /// Gets or sets the value for T2 for the current timeframe.
        /// </summary>
        public double CurrentT2
        {
            get => currentT2;
            set
            {
                if (currentT2 == value)
                    return;

                currentT2 = value;
                OnPropertyChanged(nameof(CurrentTotal));
                OnPropertyChanged(nameof(CurrentT2));
            }
        }

        /// <summary>
        /// Gets or sets the start timestamp for the current timeframe.
        /// </summary>
        public DateTime CurrentTimeFrame
        {
            get => currentTimeFrame;
            set
            {
                if (DateTime.Equals(currentTimeFrame, value))
                    return;

                currentTimeFrame = value;
                // Only the current label depends on this timestamp; the previous label is
                // refreshed by PreviousTimeFrame and Interval.
                OnPropertyChanged(nameof(CurrentPeriodString));
                OnPropertyChanged(nameof(CurrentTimeFrame));
            }
        }

        /// <summary>
        /// Gets or sets the value for ST for the previous timeframe.
        /// </summary>
        public double PreviousST
        {
            get => previousST;
            set
            {
                if (previousST == value)
                    return;

                previousST = value;
                // PreviousTotal is computed from the three previous values and is refreshed here
                // in the same way as CurrentTotal.
                OnPropertyChanged(nameof(PreviousTotal));
                OnPropertyChanged(nameof(PreviousST));
            }
        }

        /// <summary>
        /// Gets or sets the value for T1 for the previous timeframe.
        /// </summary>
        public double PreviousT1
        {
            get => previousT1;
            set
            {
                if (previousT1 == value)
                    return;

                previousT1 = value;
                OnPropertyChanged(nameof(PreviousTotal));
                OnPropertyChanged(nameof(PreviousT1));
            }
        }

        /// <summary>
        /// Gets or sets the value for T2 for the previous timeframe.
        /// </summary>
        public double PreviousT2
        {
            get => previousT2;
            set
            {
                if (previousT2 == value)
                    return;

                previousT2 = value;
                OnPropertyChanged(nameof(PreviousTotal));
                OnPropertyChanged(nameof(PreviousT2));
            }
        }

        /// <summary>
        /// Gets or sets the start timestamp of the previous timeframe.
        /// </summary>
        public DateTime PreviousTimeFrame
        {
            get => previousTimeFrame;
            set
            {
                if (DateTime.Equals(previousTimeFrame, value))
                    return;

                previousTimeFrame = value;
                OnPropertyChanged(nameof(PreviousPeriodString));
                OnPropertyChanged(nameof(PreviousTimeFrame));
            }
        }

        /// <summary>
        /// Gets the total for the current timeframe.
        /// </summary>
        public double CurrentTotal => Math.Round(CurrentST + CurrentT1 + CurrentT2, 1);

        /// <summary>
        /// Gets the total for the previous timeframe.
        /// </summary>
        public double PreviousTotal => Math.Round(PreviousST + PreviousT1 + PreviousT2, 1);

        /// <summary>
        /// Gets or sets a value indicating whether previous data exists.
        /// </summary>
        public bool PreviousDataExists
        {
            get => previousDataExists;
            set
            {
                if (previousDataExists == value)
                    return;

                previousDataExists = value;
                OnPropertyChanged(nameof(PreviousDataExists));
            }
        }

        /// <summary>
        /// Gets a formatted string representation of the current period, formatted according to the interval.
        /// </summary>
        public string CurrentPeriodString
        {
            get
            {
                // Intervals longer than one day show only month and year, one day exactly adds the
                // day, and shorter intervals add the time. For example, with a one-hour interval a
                // timestamp shows as "05 Mar 2024 14:00".
                string currentPeriodString = CurrentTimeFrame.ToString("MMM yyyy");
                if (Interval == TimeSpan.FromDays(1))
                {
                    currentPeriodString = CurrentTimeFrame.ToString("dd MMM yyyy");
                }
                // This test is separate from the one-day test because the two cases exclude each
                // other, so at most one format replaces the month-year default.
                if (Interval < TimeSpan.FromDays(1))
                {
                    currentPeriodString = CurrentTimeFrame.ToString("dd MMM yyyy HH:mm");
                }
                return currentPeriodString;
            }
        }

        /// <summary>
        /// Gets a formatted string representation of the previous period, formatted according to the interval.
        /// </summary>
        public string PreviousPeriodString
        {
            get
            {
                // An unset timestamp (DateTime.MinValue) means there is no previous period, and
                // "N/A" is shown instead of a year-1 date.
                if (PreviousTimeFrame == default)
                    return "N/A";

                string previousPeriodString = PreviousTimeFrame.ToString("MMM yyyy");
                if (Interval == TimeSpan.FromDays(1))
                {
                    previousPeriodString = PreviousTimeFrame.ToString("dd MMM yyyy");
                }
                if (Interval < TimeSpan.FromDays(1))
                {
                    previousPeriodString = PreviousTimeFrame.ToString("dd MMM yyyy HH:mm");
                }
                return previousPeriodString;
            }
        }
    }
}
