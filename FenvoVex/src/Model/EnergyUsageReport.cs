/*
 * Holds a hub's energy data: the zones with their appliances, plus readings for the last year, the
 * last 28 days and the last 24 hours. Last7Days is derived from Last28Days on each read. It pairs
 * every recent reading with the one from a week earlier for the same appliance and zone, so a view
 * can compare current and previous values.
 */
using FenvoVex.Common.Validation;
using FenvoVex.Common.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenvoVex.Model
{
    public class EnergyUsageReport : ValidatableBase
    {
        private string _hubId;
        public string HubId 
        {
            get => _hubId;
            set
            {
                if (string.Equals(_hubId, value))
                    return;
                _hubId = value;
                OnPropertyChanged(nameof(HubId));
            }
        }

        private List<Zone> _zonesAndAppliances;
        /// <summary>
        /// List of appliances in each zone.
        /// </summary>
        public List<Zone> ZonesAndAppliances 
        { 
            get => _zonesAndAppliances;
            set
            {
                if (object.Equals(_zonesAndAppliances, value))
                    return;
                _zonesAndAppliances = value;
                OnPropertyChanged(nameof(ZonesAndAppliances));
            }
        }

        private List<EnergyUsageReportData> _lastYear;
        public List<EnergyUsageReportData> LastYear 
        {
            get => _lastYear;
            set
            {
                if (object.Equals(_lastYear, value))
                    return;
                _lastYear = value;
                OnPropertyChanged(nameof(LastYear));
            }
        }

        private List<EnergyUsageReportData> _last28Days;
        public List<EnergyUsageReportData> Last28Days 
        {
            get => _last28Days;
            set
            {
                if (object.Equals(_last28Days, value))
                    return;
                _last28Days = value;
                // Last7Days has no field of its own, so replacing Last28Days must also notify it.
                OnPropertyChanged(nameof(Last7Days));
                OnPropertyChanged(nameof(Last28Days));
            }
        }

        public List<EnergyUsageReportData> Last7Days 
        {
            get
            {
                // Keeps readings dated on or after today minus 7 days; with today the 20th, that
                // is the 13th through the 20th, eight calendar dates, and the list is rebuilt on
                // every read.
                var last7Days = Last28Days.Where(x => x.Datapoint.Date >= DateTime.Today.AddDays(-7)).ToList().Clone();
                foreach (var item in last7Days)
                {
                    // Looks back exactly seven days with matching ApplianceId and ZoneId, so a
                    // reading on the 15th takes CS, CT1 and CT2 from the 8th into PS, PT1 and PT2;
                    // a reading with no match keeps the previous values it already had.
                    var previous = Last28Days.FirstOrDefault(x => x.Datapoint.Date == item.Datapoint.Date.AddDays(-7) && x.ApplianceId == item.ApplianceId && x.ZoneId == item.ZoneId);
                    if (previous == null)
                        continue;
                    item.PS = previous.CS;
                    item.PT1 = previous.CT1;
                    item.PT2 = previous.CT2;
                }
                return last7Days;
            }
        }

        private List<EnergyUsageReportData> _last24Hours;
        public List<EnergyUsageReportData> Last24Hours 
        {
            get => _last24Hours;
            set
            {
                if (object.Equals(_last24Hours, value))
                    return;
                _last24Hours = value;
                OnPropertyChanged(nameof(Last24Hours));

            }
        }
    }
}
