/*
 * Builds per-zone, per-appliance energy usage report items from telemetry lists keyed by appliance
 * id, and answers date-range questions about that telemetry. The report object holds the hub, its
 * zones with their appliances, and the telemetry dictionary. GetTsiZoneUsageReportItems walks the
 * zones and gives each appliance an icon colour. It splits each appliance's telemetry into a
 * current window and an equally long window just before it, either building new items or updating
 * an existing collection in place. HasRange and GetMinimumDate read the same dictionary, so
 * ZonesAndAppliances and ApplianceTelemetryData must be set before any of these methods is called.
 * Each telemetry record carries a raw timestamp, three energy parts summed into a total, and
 * separately stored hub-zone and device-zone times.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using Microsoft.Maui.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TimeZoneConverter;

namespace FenvoVex.Model.TimeSeriesReports
{
    /// <summary>
    /// Observable holder of one hub's report inputs. Each property setter returns early on an equal
    /// value, so PropertyChanged fires only on a real change.
    /// </summary>
    public class TsiEnergyUsageReport : ObservableObject
    {
        string hubId;
        public string HubId
        {
            get
            {
                return hubId;
            }
            set
            {
                // string.Equals here is an ordinal, case-sensitive comparison, and two nulls count
                // as equal.
                if (string.Equals(hubId, value)) return;
                {
                    hubId = value;
                    OnPropertyChanged(nameof(HubId));
                }
            }
        }

        Hub hub;
        public Hub Hub
        {
            get
            {
                return hub;
            }
            set
            {
                // The static object.Equals returns true for the same reference or two nulls;
                // otherwise it asks the current hub's Equals.
                if (Equals(hub, value)) return;
                {
                    hub = value;
                    OnPropertyChanged(nameof(Hub));
                }
            }
        }

        /// <summary>
        /// Zones in display order; each zone's Appliances list decides which appliance items are
        /// built.
        /// </summary>
        List<Zone> zonesAndAppliances;
        public List<Zone> ZonesAndAppliances
        {
            get
            {
                return zonesAndAppliances;
            }
            set
            {
                // List<T> does not override Equals, so this is a reference check: changing the
                // contents of the same list raises no notification, only assigning a different
                // list does.
                if (Equals(zonesAndAppliances, value)) return;
                {
                    zonesAndAppliances = value;
                    OnPropertyChanged(nameof(ZonesAndAppliances));
                }
            }
        }

        /// <summary>
        /// Telemetry per appliance, keyed by ApplianceId. Appliances without a key get empty
        /// periods in a new report and count as having no range in HasRange's appliance branch.
        /// </summary>
        IDictionary<string, List<TsiEnergyUsageReportData>> applianceTelemetryData;
        public IDictionary<string, List<TsiEnergyUsageReportData>> ApplianceTelemetryData
        {
            get
            {
                return applianceTelemetryData;
            }
            set
            {
                if (Equals(applianceTelemetryData, value)) return;
                {
                    applianceTelemetryData = value;
                    OnPropertyChanged(nameof(ApplianceTelemetryData));
                }
            }
        }

        /// <summary>
        /// With includeHours false both windows are compared by calendar date only; with true,
        /// exact times are used. isMonthly widens the window to whole months before filtering. When
        /// existingCollection is given, its items are updated in place and returned, and zones or
        /// appliances not already in it are not added.
        /// </summary>
        public ObservableCollection<TsiZoneUsageReportItem> GetTsiZoneUsageReportItems(DateTime startTime, DateTime endTime, ObservableCollection<TsiZoneUsageReportItem> existingCollection = null, bool includeHours = false, bool isMonthly=false)
        {
            // The selected hub's time zone is kept on the App as a Windows id and is converted to
            // an IANA id before lookup; Application.Current must be this app's App type.
            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(TZConvert.WindowsToIana((Microsoft.Maui.Controls.Application.Current as App).TimeZoneForSelectedHub));

            // Both bounds are moved into hub-local time so they compare directly with
            // TimeStampInHubZone. ToUniversalTime treats an Unspecified kind as local time and
            // leaves a Utc kind unchanged.
            startTime = TimeZoneInfo.ConvertTimeFromUtc(startTime.ToUniversalTime(), timeZoneInfo);
            endTime = TimeZoneInfo.ConvertTimeFromUtc(endTime.ToUniversalTime(), timeZoneInfo);

            if (existingCollection == null)
            {
                var tsiZoneUsageReportItems = new ObservableCollection<TsiZoneUsageReportItem>();

                foreach (var zone in ZonesAndAppliances)
                {
                    var tsiZoneUsageReportItem = new TsiZoneUsageReportItem();
                    tsiZoneUsageReportItem.ZoneName = zone.ZoneName;
                    tsiZoneUsageReportItem.ZoneIcon = zone.Icon;
                    tsiZoneUsageReportItem.IconColor = zone.IconColor;
                    tsiZoneUsageReportItem.ZoneId = zone.ZoneId;
                    // This finds the current zone in the same list, so appliances is that zone's
                    // own Appliances list, or null.
                    var appliances = ZonesAndAppliances.Where(x => x == zone).FirstOrDefault()?.Appliances;

                    var tsiApplianceUsageReportItems = new List<TsiApplianceUsageReportItem>();

                    // Palette state is reset for each zone, so every zone starts its appliance
                    // colours at the first palette entry with blend factor 0.7.
                    int iCounter = 0;
                    bool secondSetOfColors = false;
                    double iconOpacityFactor = 0.7;

                    if (appliances != null)
                    {
                        foreach (var appliance in appliances)
                        {
                            var tsiApplianceUsageReportItem = new TsiApplianceUsageReportItem();
                            tsiApplianceUsageReportItem.ApplianceId = appliance.ApplianceId;
                            tsiApplianceUsageReportItem.ApplianceName = appliance.FriendlyName;
                            tsiApplianceUsageReportItem.ApplianceIcon = appliance.Icon;
                            tsiApplianceUsageReportItem.ApplianceModel = appliance.ApplianceModel;
                            // SelectedColor is the zone colour with its alpha scaled to a tenth,
                            // kept as an ARGB hex string; it is compared as a string below.
                            tsiApplianceUsageReportItem.SelectedColor = zone.IconColor.MultiplyAlpha(0.1f).ToArgbHex(true);

                            // First pass: appliances take the palette colours unchanged, in order.
                            // After the palette is used up, later appliances get palette colours
                            // blended toward SelectedColor. Example with a palette of 8:
                            // appliances 1 to 8 take entries 0 to 7, and appliance 9 gets entry 0
                            // blended at factor 0.7.
                            if (!secondSetOfColors)
                            {
                                tsiApplianceUsageReportItem.IconColor = Color.FromArgb(Constants.ZoneIconColorList[iCounter]);
                                iCounter++;
                                if (iCounter >= Constants.ZoneIconColorList.Count)
                                {
                                    secondSetOfColors = true;
                                    iCounter = 0;
                                }
                            }
                            else
                            {
                                // A palette entry whose 10%-alpha hex equals this zone's
                                // SelectedColor is skipped, so an appliance is not tinted toward
                                // its own zone colour. The counter then moves past it. If the
                                // skipped entry is the last one in the palette, the counter wraps
                                // to the start.
                                if (tsiApplianceUsageReportItem.SelectedColor != Color.FromArgb(Constants.ZoneIconColorList[iCounter]).MultiplyAlpha(0.1f).ToArgbHex(true))
                                {
                                    tsiApplianceUsageReportItem.IconColor = Color.FromArgb(Constants.ZoneIconColorList[iCounter]).Blend(Color.FromArgb(tsiApplianceUsageReportItem.SelectedColor), iconOpacityFactor);
                                }
                                else
                                {
                                    iCounter = (iCounter + 1) % Constants.ZoneIconColorList.Count;
                                    tsiApplianceUsageReportItem.IconColor = Color.FromArgb(Constants.ZoneIconColorList[iCounter]).Blend(Color.FromArgb(tsiApplianceUsageReportItem.SelectedColor), iconOpacityFactor);
                                }
                                iCounter++;
                                if (iCounter >= Constants.ZoneIconColorList.Count)
                                {
                                    // Each time the blended pass wraps, the blend factor drops by
                                    // 0.2, giving 0.7, 0.5 and 0.3 for the second, third and
                                    // fourth uses of the palette.
                                    iconOpacityFactor -= 0.2;
                                    iCounter = 0;
                                }
                            }

                            if (ApplianceTelemetryData.ContainsKey(appliance.ApplianceId))
                            {
                                var tsiEnergyUsageReportDataList = ApplianceTelemetryData[appliance.ApplianceId];

                                // Month widening: a 15th-to-20th range becomes the 1st of the
                                // start month to the last day of the end month, both at midnight.
                                // startTime and endTime are the method's own parameters, so the
                                // widened values stay for later appliances; widening them again
                                // gives the same result.
                                if (isMonthly)
                                {
                                    startTime = new DateTime(startTime.Year, startTime.Month, 1);
                                    endTime = new DateTime(endTime.Year, endTime.Month, DateTime.DaysInMonth(endTime.Year, endTime.Month));
                                }

                                if (!includeHours)
                                {
                                    // Date mode keeps every sample whose calendar day lies in the
                                    // inclusive range, whatever its time of day.
                                    tsiApplianceUsageReportItem.CurrentPeriod = (tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone.Date >= startTime.Date && y.TimeStampInHubZone.Date <= endTime.Date)).ToList();
                                }
                                else
                                {
                                    // Hour mode compares full timestamps, with both ends
                                    // inclusive.
                                    tsiApplianceUsageReportItem.CurrentPeriod = (tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone >= startTime && y.TimeStampInHubZone <= endTime)).ToList();
                                }

                                DateTime previousDateStart;

                                if (!includeHours)
                                {
                                    // The previous window has the same number of days as the
                                    // current one and ends the day before startTime. Example: the
                                    // 10th to the 16th gives days = 6; start minus 6 is the 4th,
                                    // minus one more day is the 3rd, so the previous window is the
                                    // 3rd to the 9th, seven days like the current one.
                                    var days = endTime.Date - startTime.Date;
                                    previousDateStart = (startTime.Subtract(days)).Date - TimeSpan.FromDays(1);
                                }
                                else
                                {
                                    // Hour mode shifts back by the exact span: 10:00 to 14:00
                                    // gives a previous window from 06:00 up to, but not including,
                                    // 10:00.
                                    var days = endTime - startTime;
                                    previousDateStart = (startTime.Subtract(days));
                                }

                                var kvp = new List<TsiEnergyUsageReportData>();

                                if (!includeHours)
                                {
                                    // The upper bound excludes startTime's own date, so no sample
                                    // is counted in both periods; previousDateStart is already a
                                    // midnight, so comparing against .Date keeps its whole day.
                                    kvp.AddRange((tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone.Date < startTime.Date && y.TimeStampInHubZone.Date >= previousDateStart)).ToList());
                                }
                                else
                                {
                                    kvp.AddRange((tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone < startTime && y.TimeStampInHubZone >= previousDateStart)).ToList());
                                }

                                tsiApplianceUsageReportItem.PreviousPeriodSummary = kvp;
                            }
                            else
                            {
                                // Appliances with no telemetry still get an item with two empty
                                // lists, so the zone's appliance items match the zone model.
                                tsiApplianceUsageReportItem.CurrentPeriod = new List<TsiEnergyUsageReportData>() { };
                                tsiApplianceUsageReportItem.PreviousPeriodSummary = new List<TsiEnergyUsageReportData>() { };
                            }

                            tsiZoneUsageReportItem.Appliances.Add(tsiApplianceUsageReportItem);
                        }
                    }
                    // These items are new, so no totals-changed events are raised here, unlike in
                    // the update branch.
                    tsiZoneUsageReportItems.Add(tsiZoneUsageReportItem);
                }
                return tsiZoneUsageReportItems;
            }
            else
            {
                // Update path: only appliances that have telemetry get new period lists; the
                // others keep the lists they already had.
                foreach (var tsiZoneUsageReportItem in existingCollection)
                {
                    foreach (var tsiApplianceUsageReportItem in tsiZoneUsageReportItem.Appliances)
                    {
                        if (ApplianceTelemetryData.ContainsKey(tsiApplianceUsageReportItem.ApplianceId))
                        {
                            var tsiEnergyUsageReportDataList = ApplianceTelemetryData[tsiApplianceUsageReportItem.ApplianceId];

                            if (isMonthly)
                            {
                                startTime = new DateTime(startTime.Year, startTime.Month, 1);
                                endTime = new DateTime(endTime.Year, endTime.Month, DateTime.DaysInMonth(endTime.Year, endTime.Month));
                            }

                            if (!includeHours)
                            {
                                // On this path CurrentPeriod is filtered after the isMonthly
                                // widening, so it and the previous window both use the
                                // widened bounds.
                                tsiApplianceUsageReportItem.CurrentPeriod = (tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone.Date >= startTime.Date && y.TimeStampInHubZone.Date <= endTime.Date)).ToList();
                            }
                            else
                            {
                                tsiApplianceUsageReportItem.CurrentPeriod = (tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone >= startTime && y.TimeStampInHubZone <= endTime)).ToList();
                            }

                            DateTime previousDateStart;

                            // In date mode the difference is taken between whole days, so a
                            // time-of-day gap between the bounds does not move previousDateStart.
                            if (!includeHours)
                            {
                                var days = endTime.Date - startTime.Date;
                                previousDateStart = (startTime.Subtract(days)).Date - TimeSpan.FromDays(1);
                            }
                            else
                            {
                                var days = endTime - startTime;
                                previousDateStart = (startTime.Subtract(days));
                            }

                            var kvp = new List<TsiEnergyUsageReportData>();

                            if (!includeHours)
                            {
                                kvp.AddRange((tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone.Date < startTime.Date && y.TimeStampInHubZone.Date >= previousDateStart)).ToList());
                            }
                            else
                            {
                                kvp.AddRange((tsiEnergyUsageReportDataList.Where(y => y.TimeStampInHubZone < startTime && y.TimeStampInHubZone >= previousDateStart)).ToList());
                            }

                            tsiApplianceUsageReportItem.PreviousPeriodSummary = kvp;
                            // Each appliance announces its totals after both of its lists are
                            // replaced, and each zone announces once after all of its appliances
                            // are updated.
                            tsiApplianceUsageReportItem.RaiseTotalsChangedEvents();
                        }
                    }
                    tsiZoneUsageReportItem.RaiseTotalsChangedEvents();
                }
                return existingCollection;
            }
        }

        /// <summary>
        /// Tells whether telemetry holds data on startDate's calendar day and anything at or before
        /// endDate. zoneId wins over applianceId; with neither set, all appliances are checked.
        /// </summary>
        public bool HasRange(DateTime startDate, DateTime endDate, string zoneId = "", string applianceId = "")
        {
            if (!string.IsNullOrEmpty(zoneId))
            {
                var zoneAppliances = ZonesAndAppliances.Where(x => x.ZoneId == zoneId).FirstOrDefault()?.Appliances;
                var applianceTelemetryDataForZone = ApplianceTelemetryData.Where(x => zoneAppliances.Any(y => y.ApplianceId == x.Key)).ToDictionary(x => x.Key, y => y.Value);
                // One of the zone's appliances must have a sample on the start day, and some
                // telemetry list must have a sample no later than endDate; the two samples may
                // differ.
                return applianceTelemetryDataForZone.Any(x => x.Value.Any(y => y.TimeStampInHubZone.Date == startDate.Date)) &&
                        ApplianceTelemetryData.Any(x => x.Value.Any(y => y.TimeStampInHubZone <= endDate));
            }
            else if(!String.IsNullOrEmpty(applianceId))
            {
                // An appliance that has no telemetry entry has no range.
                if (!ApplianceTelemetryData.TryGetValue(applianceId, out var applianceTelemetryDataForAppliance))
                    return false;
                // Here a single sample must meet both conditions: it falls on the start day and is
                // at or before endDate.
                return applianceTelemetryDataForAppliance.Any(x => x.TimeStampInHubZone.Date == startDate.Date && x.TimeStampInHubZone <= endDate);

            }
            // Both conditions over all appliances; different samples may satisfy each one.
            return ApplianceTelemetryData.Any(x => x.Value.Any(y => y.TimeStampInHubZone.Date == startDate.Date)) &&
                   ApplianceTelemetryData.Any(x => x.Value.Any(y => y.TimeStampInHubZone <= endDate));
        }

        /// <summary>
        /// Returns the earliest hub-zone timestamp. In the zone and all-appliance branches it looks
        /// at every non-empty list. Min throws when every list is empty.
        /// </summary>
        public DateTime GetMinimumDate(string zoneId = "", string applianceId = "")
        {
            if (!string.IsNullOrEmpty(zoneId))
            {
                var zoneAppliances = ZonesAndAppliances.Where(x => x.ZoneId == zoneId).FirstOrDefault()?.Appliances;
                var applianceTelemetryDataForZone = ApplianceTelemetryData.Where(x => zoneAppliances.Any(y => y.ApplianceId == x.Key)).ToDictionary(x => x.Key, y => y.Value);
                return applianceTelemetryDataForZone.Where(x => x.Value.Count > 0).SelectMany(x => x.Value).Min(y => y.TimeStampInHubZone);
            }
            else if (!String.IsNullOrEmpty(applianceId))
            {
               // applianceId must be a key with a non-empty list; otherwise the indexer throws
               // KeyNotFoundException or Min throws InvalidOperationException.
               var applianceTelemetryData = ApplianceTelemetryData[applianceId];
               return applianceTelemetryData.Min(y => y.TimeStampInHubZone);
            }
            return ApplianceTelemetryData.Where(x => x.Value.Count > 0).SelectMany(x => x.Value).Min(y => y.TimeStampInHubZone);
        }
    }


    /// <summary>
    /// One telemetry sample. TimeStampInHubZone and TimeStampInDeviceZone are stored values, not
    /// computed from TS, so each must be set on its own.
    /// </summary>
    public class TsiEnergyUsageReportData : ObservableObject
    {
        long _ts;

        /// <summary>
        /// Raw timestamp. Setting it also notifies TimeStampInUTCZone, because that value is
        /// computed from TS.
        /// </summary>
        public long TS
        {
            get
            {
                return _ts;
            }
            set
            {
                if (_ts == value) return;
                _ts = value;
                OnPropertyChanged(nameof(TimeStampInUTCZone));
                OnPropertyChanged(nameof(TS));
            }
        }

        double st;
        /// <summary>
        /// ST, T1 and T2 each also notify TotalEnergy, since TotalEnergy is their sum.
        /// </summary>
        public double ST
        {
            get
            {
                return st;
            }
            set
            {
                if (st == value) return;
                st = value;
                OnPropertyChanged(nameof(TotalEnergy));
                OnPropertyChanged(nameof(ST));
            }
        }

        double t1;
        public double T1
        {
            get
            {
                return t1;
            }
            set
            {
                if (t1 == value) return;
                t1 = value;
                OnPropertyChanged(nameof(TotalEnergy));
                OnPropertyChanged(nameof(T1));
            }
        }

        double t2;
        public double T2
        {
            get
            {
                return t2;
            }
            set
            {
                if (t2 == value) return;
                t2 = value;
                OnPropertyChanged(nameof(TotalEnergy));
                OnPropertyChanged(nameof(T2));
            }
        }

        public double TotalEnergy
        {
            get
            {
                // Computed on every read, with no stored value; for example 1.5, 0.25 and 0.25
                // give 2.0.
                return ST + T1 + T2;
            }
        }

        DateTime timeStampInHubZone;
        public DateTime TimeStampInHubZone
        {
            get
            {
                return timeStampInHubZone;
            }
            set
            {
                // DateTime.Equals compares ticks only, not Kind, so a value that differs only in
                // Kind raises no notification.
                if (DateTime.Equals(timeStampInHubZone, value)) return;
                timeStampInHubZone = value;
                OnPropertyChanged(nameof(TimeStampInHubZone));
            }
        }


        DateTime timeStampInDeviceZone;
        public DateTime TimeStampInDeviceZone
        {
            get
            {
                return timeStampInDeviceZone;
            }
            set
            {
                if (DateTime.Equals(timeStampInDeviceZone, value)) return;
                timeStampInDeviceZone = value;
                OnPropertyChanged(nameof(TimeStampInDeviceZone));
            }
        }

        public DateTime TimeStampInUTCZone
        {
            get
            {
                // Converted from TS by DateTimeHelper on each read, so it always follows the
                // current TS.
                return DateTimeHelper.UnixTimeStampToDateTime(TS);
            }
        }
    }
}
