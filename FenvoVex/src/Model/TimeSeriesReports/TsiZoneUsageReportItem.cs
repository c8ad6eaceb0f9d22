using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using FenvoVex.Common.Constants;
using FenvoVex.Model.TimeSeriesReports.Charts;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Model.TimeSeriesReports
{
    /// <summary>
    /// Report item for one zone: its totals are the sums of its appliances', its round chart splits
    /// the current total by appliance and its line chart has one line per appliance. The report
    /// range and custom dates set here are passed on to the appliances.
    /// </summary>
    public class TsiZoneUsageReportItem : BaseTsiUsageReportItem
    {
        private string _zoneId;
        private string _zoneName;
        private string _zoneIcon;
        private Color _iconColor;

        public string ZoneId
        {
            get => _zoneId;
            set
            {
                if (string.Equals(_zoneId, value, StringComparison.Ordinal))
                    return;

                _zoneId = value;
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(ZoneId));
            }
        }

        public string ZoneName
        {
            get => _zoneName;
            set
            {
                if (string.Equals(_zoneName, value, StringComparison.Ordinal))
                    return;

                _zoneName = value;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(RoundChartXPath));
                OnPropertyChanged(nameof(ZoneName));
            }
        }

        public string ZoneIcon
        {
            get => _zoneIcon;
            set
            {
                if (string.Equals(_zoneIcon, value, StringComparison.Ordinal))
                    return;

                _zoneIcon = value;
                OnPropertyChanged(nameof(ZoneIcon));
            }
        }

        public Color IconColor
        {
            get => _iconColor;
            set
            {
                if (Equals(_iconColor, value))
                    return;

                _iconColor = value;
                OnPropertyChanged(nameof(IconColor));
            }
        }

        public List<TsiApplianceUsageReportItem> Appliances { get; } = new List<TsiApplianceUsageReportItem>();

        public override string Id => ZoneId;

        public override string Title => ZoneName;

        public override string RoundChartXPath => ZoneName;

        public override double CurrentTotal => Math.Round(Appliances.Sum(x => x.CurrentTotal), 2);

        public override double PreviousTotal => Math.Round(Appliances.Sum(x => x.PreviousTotal), 2);

        public override bool IsCurrentTotalHigher => CurrentTotal > PreviousTotal;

        /// <summary>
        /// Each appliance's colour under the key its chart line uses (its name, or its id when it
        /// has no name), in appliance order.
        /// </summary>
        public override Dictionary<string, Color> Colors
        {
            get
            {
                var colors = new Dictionary<string, Color>();
                foreach (var appliance in Appliances)
                {
                    colors[SeriesKey(appliance)] = appliance.IconColor;
                }

                return colors;
            }
        }

        public override ObservableCollection<BaseTsiUsageReportItem> RoundChartData => new ObservableCollection<BaseTsiUsageReportItem>(Appliances);

        public override EnergyUsageReportRange ReportRange
        {
            get => base.ReportRange;
            set
            {
                base.ReportRange = value;
                foreach (var appliance in Appliances)
                {
                    appliance.ReportRange = value;
                }
            }
        }

        public override DateTime CustomStartDate
        {
            get => base.CustomStartDate;
            set
            {
                base.CustomStartDate = value;
                foreach (var appliance in Appliances)
                {
                    appliance.CustomStartDate = value;
                }
            }
        }

        public override DateTime CustomEndDate
        {
            get => base.CustomEndDate;
            set
            {
                base.CustomEndDate = value;
                foreach (var appliance in Appliances)
                {
                    appliance.CustomEndDate = value;
                }
            }
        }

        /// <summary>
        /// Call after the appliances' period lists were refilled in place.
        /// </summary>
        public void RaiseTotalsChangedEvents()
        {
            OnPropertyChanged(nameof(CurrentTotal));
            OnPropertyChanged(nameof(PreviousTotal));
            OnPropertyChanged(nameof(IsCurrentTotalHigher));
            OnPropertyChanged(nameof(RoundChartData));
        }

        public override async Task<Dictionary<string, ObservableCollection<TsiChartDataItem>>> GetCustomLinearChartData(DateTime startDate, DateTime endDate, TimeSpan interval, bool keepOriginalDifference = false)
        {
            var result = new Dictionary<string, ObservableCollection<TsiChartDataItem>>();
            foreach (var appliance in Appliances)
            {
                var applianceData = await appliance.GetCustomLinearChartData(startDate, endDate, interval, keepOriginalDifference);
                foreach (var series in applianceData)
                {
                    result[series.Key] = series.Value;
                }
            }

            return result;
        }

        internal static string SeriesKey(TsiApplianceUsageReportItem appliance) =>
            string.IsNullOrWhiteSpace(appliance.ApplianceName) ? appliance.ApplianceId : appliance.ApplianceName;
    }
}
