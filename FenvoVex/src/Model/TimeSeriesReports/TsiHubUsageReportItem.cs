using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model.TimeSeriesReports.Charts;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Model.TimeSeriesReports
{
    /// <summary>
    /// Report item for the whole hub: its totals are the sums of its zones', its round chart splits
    /// the current total by zone and its line chart has one line per zone (the zone's appliances
    /// added up). The report range and custom dates set here are passed on to the zones.
    /// </summary>
    public class TsiHubUsageReportItem : BaseTsiUsageReportItem
    {
        private string _hubId;
        private string _hubName;
        private ObservableCollection<TsiZoneUsageReportItem> _zones = new ObservableCollection<TsiZoneUsageReportItem>();

        public string HubId
        {
            get => _hubId;
            set
            {
                if (string.Equals(_hubId, value, StringComparison.Ordinal))
                    return;

                _hubId = value;
                OnPropertyChanged(nameof(Id));
                OnPropertyChanged(nameof(HubId));
            }
        }

        public string HubName
        {
            get => _hubName;
            set
            {
                if (string.Equals(_hubName, value, StringComparison.Ordinal))
                    return;

                _hubName = value;
                OnPropertyChanged(nameof(Title));
                OnPropertyChanged(nameof(RoundChartXPath));
                OnPropertyChanged(nameof(HubName));
            }
        }

        /// <summary>
        /// The hub's zones. The hub's totals follow the zones' totals as they change.
        /// </summary>
        public ObservableCollection<TsiZoneUsageReportItem> Zones
        {
            get => _zones;
            set
            {
                if (Equals(_zones, value))
                    return;

                foreach (var zone in _zones ?? Enumerable.Empty<TsiZoneUsageReportItem>())
                {
                    zone.PropertyChanged -= Zone_PropertyChanged;
                }

                _zones = value;

                foreach (var zone in _zones ?? Enumerable.Empty<TsiZoneUsageReportItem>())
                {
                    zone.PropertyChanged += Zone_PropertyChanged;
                }

                RaiseTotalsChanged();
                OnPropertyChanged(nameof(Zones));
            }
        }

        public override string Id => HubId;

        public override string Title => HubName;

        public override string RoundChartXPath => HubName;

        public override double CurrentTotal => Math.Round(ZoneList.Sum(x => x.CurrentTotal), 2);

        public override double PreviousTotal => Math.Round(ZoneList.Sum(x => x.PreviousTotal), 2);

        public override bool IsCurrentTotalHigher => CurrentTotal > PreviousTotal;

        /// <summary>
        /// Each zone's colour under the key its chart line uses (its name, or its id when it has no
        /// name), in zone order.
        /// </summary>
        public override Dictionary<string, Color> Colors
        {
            get
            {
                var colors = new Dictionary<string, Color>();
                foreach (var zone in ZoneList)
                {
                    colors[SeriesKey(zone)] = zone.IconColor;
                }

                return colors;
            }
        }

        public override ObservableCollection<BaseTsiUsageReportItem> RoundChartData => new ObservableCollection<BaseTsiUsageReportItem>(ZoneList);

        public override EnergyUsageReportRange ReportRange
        {
            get => base.ReportRange;
            set
            {
                base.ReportRange = value;
                foreach (var zone in ZoneList)
                {
                    zone.ReportRange = value;
                }
            }
        }

        public override DateTime CustomStartDate
        {
            get => base.CustomStartDate;
            set
            {
                base.CustomStartDate = value;
                foreach (var zone in ZoneList)
                {
                    zone.CustomStartDate = value;
                }
            }
        }

        public override DateTime CustomEndDate
        {
            get => base.CustomEndDate;
            set
            {
                base.CustomEndDate = value;
                foreach (var zone in ZoneList)
                {
                    zone.CustomEndDate = value;
                }
            }
        }

        public override async Task<Dictionary<string, ObservableCollection<TsiChartDataItem>>> GetCustomLinearChartData(DateTime startDate, DateTime endDate, TimeSpan interval, bool keepOriginalDifference = false)
        {
            var result = new Dictionary<string, ObservableCollection<TsiChartDataItem>>();
            foreach (var zone in ZoneList)
            {
                // The zone's per-appliance buckets are added up per time frame into one line.
                var zoneData = await zone.GetCustomLinearChartData(startDate, endDate, interval, keepOriginalDifference);
                var zoneItems = new Dictionary<string, List<TsiChartDataItem>>
                {
                    { SeriesKey(zone), zoneData.SelectMany(x => x.Value).ToList() }
                };

                var zoneLine = await TsiChartDataHelper.GetDataForChart(zoneItems, startDate, endDate, interval, zone.IconColor);
                foreach (var series in zoneLine)
                {
                    result[series.Key] = series.Value;
                }
            }

            return result;
        }

        private IEnumerable<TsiZoneUsageReportItem> ZoneList => Zones ?? Enumerable.Empty<TsiZoneUsageReportItem>();

        private static string SeriesKey(TsiZoneUsageReportItem zone) =>
            string.IsNullOrWhiteSpace(zone.ZoneName) ? zone.ZoneId : zone.ZoneName;

        private void Zone_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CurrentTotal) || e.PropertyName == nameof(PreviousTotal))
            {
                RaiseTotalsChanged();
            }
        }

        private void RaiseTotalsChanged()
        {
            OnPropertyChanged(nameof(CurrentTotal));
            OnPropertyChanged(nameof(PreviousTotal));
            OnPropertyChanged(nameof(IsCurrentTotalHigher));
            OnPropertyChanged(nameof(RoundChartData));
        }
    }
}
