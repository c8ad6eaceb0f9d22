/*
 * Represents one appliance's energy usage in a report. It holds the current-period and
 * previous-period telemetry lists and derives the totals and the comparison flag from them. Title
 * and colour come from the appliance's name and icon colour. The list setters raise change for the
 * totals and IsCurrentTotalHigher, and RaiseTotalsChangedEvents does the same when list contents
 * change in place. GetCustomLinearChartData wraps both lists in single-key dictionaries and passes
 * them, with the icon colour, to TsiChartDataHelper.GetDataForChart. The period labels come from
 * the base class, which reads the ReportRange kept here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model.TimeSeriesReports.Charts;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Model.TimeSeriesReports
{
    public class TsiApplianceUsageReportItem : BaseTsiUsageReportItem
    {
        /// <summary>
        /// Filled on the first read of Colors and reused by every later read.
        /// </summary>
        private Dictionary<string, Color> _colors = null;

        private string _applianceId;

        private string _applianceName;

        private string _applianceIcon;

        private string _applianceModel;

        private string _selectedColor;

        private Color _iconColor;

        private EnergyUsageReportRange _reportRange;

        private List<TsiEnergyUsageReportData> _currentPeriod;

        private List<TsiEnergyUsageReportData> _previousPeriodSummary;

        /// <summary>
        /// Id reads this value, so Id is re-notified as well.
        /// </summary>
        public string ApplianceId
        {
            get => _applianceId;
            set
            {
                if (string.Equals(_applianceId, value, StringComparison.Ordinal))
                {
                    return;
                }

                _applianceId = value;
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(ApplianceId));
            }
        }

        /// <summary>
        /// Title, RoundChartXPath and the Colors key all read the name, so each is re-notified.
        /// </summary>
        public string ApplianceName
        {
            get => _applianceName;
            set
            {
                if (string.Equals(_applianceName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _applianceName = value;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(Colors));
                OnPropertyChanged(nameof(RoundChartXPath));
                OnPropertyChanged(nameof(ApplianceName));
            }
        }

        public string ApplianceIcon
        {
            get => _applianceIcon;
            set
            {
                if (string.Equals(_applianceIcon, value, StringComparison.Ordinal))
                {
                    return;
                }

                _applianceIcon = value;
                OnPropertyChanged(nameof(ApplianceIcon));
            }
        }

        public string ApplianceModel
        {
            get => _applianceModel;
            set
            {
                if (string.Equals(_applianceModel, value, StringComparison.Ordinal))
                {
                    return;
                }

                _applianceModel = value;
                OnPropertyChanged(nameof(ApplianceModel));
            }
        }

        public string SelectedColor
        {
            get => _selectedColor;
            set
            {
                if (string.Equals(_selectedColor, value, StringComparison.Ordinal))
                {
                    return;
                }

                _selectedColor = value;
                OnPropertyChanged(nameof(SelectedColor));
            }
        }

        public override string Title => ApplianceName;

        /// <summary>
        /// Static Equals copes with null on either side; a change re-notifies Colors.
        /// </summary>
        public Color IconColor
        {
            get => _iconColor;
            set
            {
                if (Equals(_iconColor, value))
                {
                    return;
                }

                _iconColor = value;
                OnPropertyChanged(nameof(Colors));
                OnPropertyChanged(nameof(IconColor));
            }
        }

        public override string Id => ApplianceId;

        /// <summary>
        /// Sums TotalEnergy over CurrentPeriod on every read and rounds to two decimals, so 1.111
        /// and 2.222 give 3.33. An empty list yields 0, and a null list throws, so CurrentPeriod
        /// must be assigned before anything reads this.
        /// </summary>
        public override double CurrentTotal
        {
            get
            {
                double total = 0;
                foreach (var data in CurrentPeriod)
                {
                    total += data.TotalEnergy;
                }

                return Math.Round(total, 2);
            }
        }

        /// <summary>
        /// A single-entry map from ApplianceName to IconColor, created on the first read; each
        /// later read returns that same dictionary instance.
        /// </summary>
        public override Dictionary<string, Color> Colors
        {
            get
            {
                _colors ??= new Dictionary<string, Color>
                {
                    { ApplianceName, IconColor },
                };

                return _colors;
            }
        }

        /// <summary>
        /// Uses the same summing and rounding as CurrentTotal, over PreviousPeriodSummary.
        /// </summary>
        public override double PreviousTotal
        {
            get
            {
                double total = 0;
                foreach (var data in PreviousPeriodSummary)
                {
                    total += data.TotalEnergy;
                }

                return Math.Round(total, 2);
            }
        }

        /// <summary>
        /// Compares the rounded totals, so two totals that both round to 3.33 give false.
        /// </summary>
        public override bool IsCurrentTotalHigher
        {
            get
            {
                return CurrentTotal > PreviousTotal;
            }
        }

        /// <summary>
        /// Keeps its own backing field. The base period strings read this value through the virtual
        /// property, but this setter raises change only for ReportRange.
        /// </summary>
        public override EnergyUsageReportRange ReportRange
        {
            get => _reportRange;
            set
            {
                if (_reportRange == value)
                {
                    return;
                }

                _reportRange = value;
                OnPropertyChanged(nameof(ReportRange));
            }
        }

        public override string RoundChartXPath => ApplianceName;

        /// <summary>
        /// This item has no sub-items for the round chart.
        /// </summary>
        public override ObservableCollection<BaseTsiUsageReportItem> RoundChartData
        {
            get => null;
        }

        /// <summary>
        /// For lists, Equals compares references. Assigning a different list instance notifies,
        /// while editing the same list raises nothing; call RaiseTotalsChangedEvents after in-place
        /// edits.
        /// </summary>
        public List<TsiEnergyUsageReportData> CurrentPeriod
        {
            get => _currentPeriod;
            set
            {
                if (Equals(_currentPeriod, value))
                {
                    return;
                }

                _currentPeriod = value;
                OnPropertyChanged(nameof(CurrentTotal));
                OnPropertyChanged(nameof(IsCurrentTotalHigher));
                OnPropertyChanged(nameof(CurrentPeriod));
            }
        }

        public List<TsiEnergyUsageReportData> PreviousPeriodSummary
        {
            get => _previousPeriodSummary;
            set
            {
                if (Equals(_previousPeriodSummary, value))
                {
                    return;
                }

                _previousPeriodSummary = value;
                OnPropertyChanged(nameof(PreviousTotal));
                OnPropertyChanged(nameof(IsCurrentTotalHigher));
                OnPropertyChanged(nameof(PreviousPeriodSummary));
            }
        }

        /// <summary>
        /// Re-notifies the three computed values without touching either list.
        /// </summary>
        public void RaiseTotalsChangedEvents()
        {
            OnPropertyChanged(nameof(CurrentTotal));
            OnPropertyChanged(nameof(PreviousTotal));
            OnPropertyChanged(nameof(IsCurrentTotalHigher));
        }

        /// <summary>
        /// The series key is ApplianceName, or ApplianceId when the name is null or whitespace; the
        /// same key is used for both periods.
        /// </summary>
        public override async Task<Dictionary<string, ObservableCollection<TsiChartDataItem>>> GetCustomLinearChartData(DateTime startDate, DateTime endDate, TimeSpan interval, bool keepOriginalDifference = false)
        {
            var currentList = new Dictionary<string, List<TsiEnergyUsageReportData>>();
            if (!string.IsNullOrWhiteSpace(ApplianceName))
            {
                currentList.Add(ApplianceName, CurrentPeriod);
            }
            else
            {
                currentList.Add(ApplianceId, CurrentPeriod);
            }

            var previousList = new Dictionary<string, List<TsiEnergyUsageReportData>>();
            if (!string.IsNullOrWhiteSpace(ApplianceName))
            {
                previousList.Add(ApplianceName, PreviousPeriodSummary);
            }
            else
            {
                previousList.Add(ApplianceId, PreviousPeriodSummary);
            }

            // With keepOriginalDifference, both lists must be non-null, since Count is read. When
            // both also hold data, the gap between their first time stamps is passed on: 7 days if
            // the current data starts a week after the previous data. An empty list falls through
            // to null.
            if (keepOriginalDifference && CurrentPeriod.Count > 0 && PreviousPeriodSummary.Count > 0)
            {
                return await TsiChartDataHelper.GetDataForChart(currentList, previousList, startDate, endDate, interval, IconColor, CurrentPeriod.First().TimeStampInHubZone - PreviousPeriodSummary.First().TimeStampInHubZone);
            }

            return await TsiChartDataHelper.GetDataForChart(currentList, previousList, startDate, endDate, interval, IconColor, null);
        }
    }
}
