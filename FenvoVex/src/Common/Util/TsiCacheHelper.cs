/*
 * Keeps per-hub energy telemetry in the Akavache LocalMachine cache, under a key made of a prefix
 * plus the hub id, next to a second key that holds the newest Unix timestamp stored.
 * StoreUsageReport merges an incoming batch into the cached per-appliance point lists and
 * refreshes that stamp. GetTsiUsageReport reads the batch back and drops data for appliances that
 * are in no cached zone or were installed after the stamp. It then joins the data with the cached
 * hub and zones. The other methods read or delete the same two keys, and every method reloads the
 * entity from the cache instead of holding it in memory.
 */
using Akavache;
using FenvoVex.Model;
using FenvoVex.Model.TimeSeriesReports;
using Microsoft.Maui.Controls;
using System;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using TimeZoneConverter;

namespace FenvoVex.Common.Util
{
    public static class TsiCacheHelper
    {
        /// <summary>
        /// Static, so it is shared by every hub: while one StoreUsageReport call is running, any
        /// other call, for any hub, returns at once and its batch is dropped, not queued.
        /// </summary>
        private static bool isStoring = false;
        /// <summary>
        /// Cache entry key prefix for the energy usage report of a hub.
        /// </summary>
        const string CACHE_ENTRY_KEY_ENERGY_USAGE = "TsiEnergyUsageCacheEntity";
        /// <summary>
        /// Key prefix for the largest TS that StoreUsageReport has written for a hub; readers treat
        /// 0, which is also what a failed read yields, as no stamp.
        /// </summary>
        const string REPORTS_CACHE_LAST_UPDATED = "ReportsCacheLastUpdated";

        /// <summary>
        /// Gets the usage report using the cache and appliance telemetry data found.
        /// </summary>
        /// <returns>The tsi usage report.</returns>
        /// <param name="hubId">Hub identifier.</param>
        public static async Task<TsiEnergyUsageReport> GetTsiUsageReport(string hubId)
        {
            // Keys join prefix and hub id with no separator, e.g. hub "H1" gives
            // "TsiEnergyUsageCacheEntityH1". A failed read is replaced by a new entity instead of
            // an exception.
            var usageReportCache = await BlobCache.LocalMachine.GetObject<TsiEnergyUsageCacheEntity>(string.Format("{0}{1}", CACHE_ENTRY_KEY_ENERGY_USAGE, hubId)).Catch(Observable.Return(new TsiEnergyUsageCacheEntity()));
            // Null is returned whenever the entity carries no telemetry dictionary, including the
            // substituted entity if its dictionary starts out null.
            if (usageReportCache.ApplianceTelemetryData == null)
            {
                return null;
            }
            var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>())) ?? new List<Hub>();
            var currentHub = hubs.FirstOrDefault(x => x.HubId == hubId);
            var usageReport = new TsiEnergyUsageReport();
            usageReport.HubId = hubId;
            usageReport.Hub = currentHub;
            usageReport.ZonesAndAppliances = await BlobCache.LocalMachine.GetObject<List<Zone>>(string.Format("{0}{1}", "Zones", hubId)).Catch(Observable.Return(new List<Zone>()));
            // Telemetry whose key matches no ApplianceId in any zone is orphaned. ToList takes a
            // snapshot so the loop can remove keys from the dictionary the query was built on.
            var orphanedTelemetry = usageReportCache.ApplianceTelemetryData.Where(x => !usageReport.ZonesAndAppliances.Any(y => y.Appliances.Any(z => z.ApplianceId == x.Key))).ToList();
            foreach (var x in orphanedTelemetry)
            {
                // RemoveApplianceFromReport reloads and rewrites the stored entity, and the next
                // line keeps the in-memory copy in step with it.
                await RemoveApplianceFromReport(x.Key, hubId);
                usageReportCache.ApplianceTelemetryData.Remove(x.Key);
            }
            var matchedAppliances = usageReport.ZonesAndAppliances.SelectMany(x => x.Appliances).Where(x => x.InstallationDate.HasValue);
            var tsLastUpdated = await BlobCache.LocalMachine.GetObject<long>(string.Format("{0}{1}", REPORTS_CACHE_LAST_UPDATED, hubId)).Catch(Observable.Return(0L));
            // With no stamp (0), no appliance can be judged newer than the cached data, so this
            // pruning is skipped.
            if ((usageReportCache.ApplianceTelemetryData != null) && (tsLastUpdated != 0))
            {
                DateTime lastUpdated = tsLastUpdated.UnixTimeStampToDateTime();
                foreach (var appliance in matchedAppliances)
                {
                    // An appliance installed after the last stored reading has data that predates
                    // its installation, so that data is dropped from both the cache and this
                    // report. Example: stamp at 10:00, installation at 11:00, so the appliance is
                    // removed.
                    if ((usageReportCache.ApplianceTelemetryData.ContainsKey(appliance.ApplianceId)) && (appliance.InstallationDate.Value > lastUpdated))
                    {
                        await RemoveApplianceFromReport(appliance.ApplianceId, hubId);
                        usageReportCache.ApplianceTelemetryData.Remove(appliance.ApplianceId);
                    }
                }
            }
            // The selected hub's Windows time zone id is converted to IANA before lookup. Each
            // point then gets its TS rendered in the hub's zone and in the device's local zone.
            var currentHubTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TZConvert.WindowsToIana(((Application.Current as App).TimeZoneForSelectedHub)));
            foreach (var x in usageReportCache.ApplianceTelemetryData)
            {
                foreach (var y in x.Value)
                {
                    y.TimeStampInHubZone = y.TS.UnixTimeStampToDateTime(currentHubTimeZone);
                    y.TimeStampInDeviceZone = y.TS.UnixTimeStampToDateTime().ToLocalTime();
                }
            }

            //This is for the alpha high schore to aggregate the 2 cylinder setting on the UI.
            var AtoStZones = usageReport.ZonesAndAppliances.Where(z => z.ZoneType == "WaterHeater").ToList();
            // The loop runs over a copy, so zones can be taken out of the report's list.
            // Water-heater zones with no appliances, or with any "ASHW Cylinder" appliance, are
            // dropped from the report only; the cached zones stay unchanged.
            foreach (var z in AtoStZones)
            {
                if (z.Appliances.Count < 1)
                {
                    usageReport.ZonesAndAppliances.Remove(z);
                }
                if (z.Appliances.Any(x => x.ApplianceType == "ASHW Cylinder"))
                {
                    usageReport.ZonesAndAppliances.Remove(z);
                }
            }
            AtoStZones = usageReport.ZonesAndAppliances.Where(z => z.ZoneType == "WaterHeater").ToList();
            // With several water-heater zones left, each later zone's first appliance moves into
            // the first zone with its ZoneId rewritten, and that zone leaves the report. Example:
            // A[a1], B[b1] becomes A[a1, b1]. The first zone itself is skipped because it already
            // holds its own first appliance.
            if (AtoStZones.Count >1)
            {
                var firstAtoStZone = AtoStZones.First();
                foreach (var z in AtoStZones)
                {
                    if (!firstAtoStZone.Appliances.Contains(z.Appliances.First()))
                    {
                        var appliance = z.Appliances.First();
                        appliance.ZoneId = firstAtoStZone.ZoneId;
                        firstAtoStZone.Appliances.Add(appliance);
                        usageReport.ZonesAndAppliances.Remove(z);
                    }
                }
            }

            // The returned telemetry is the pruned dictionary, with the time stamps added above;
            // nothing here writes it back to the cache.
            usageReport.ApplianceTelemetryData = usageReportCache.ApplianceTelemetryData;
            return usageReport;
        }

        public static async Task<bool> HasEnergyReport(string hubId)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Get succeeds only if the key exists. The error callback covers a missing key, so the
            // task always completes with true or false.
            var cacheGetSubscription = BlobCache.LocalMachine.Get(string.Format("{0}{1}", CACHE_ENTRY_KEY_ENERGY_USAGE, hubId)).Subscribe(x =>
            {
                tcs.SetResult(true);
            }, ex =>
            {
                tcs.SetResult(false);
            });
            var hasEnergyReport = await tcs.Task;
            if (hasEnergyReport)
            {
                var tsLastUpdated = await BlobCache.LocalMachine.GetObject<long>(string.Format("{0}{1}", REPORTS_CACHE_LAST_UPDATED, hubId)).Catch(Observable.Return(0L));

                if (tsLastUpdated != 0)
                {
                    var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>())) ?? new List<Hub>();
                    var currentHub = hubs.FirstOrDefault(x => x.HubId == hubId);
                    DateTime lastUpdated = tsLastUpdated.UnixTimeStampToDateTime();

                    // A hub installed after the last stored reading makes the whole cached report
                    // stale, so both keys are invalidated and false is returned. A hub missing
                    // from "Hubs" gives a null date, and the comparison is then false.
                    if (currentHub?.InstallationDate > lastUpdated)
                    {
                        await TsiCacheHelper.RemoveHubFromReport(hubId);
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the usage report in the cache entity.
        /// </summary>
        /// <returns>The usage report.</returns>
        /// <param name="usageReport">Usage report.</param>
        /// <param name="hubId">Hub identifier.</param>
        public static async Task StoreUsageReport(TsiEnergyUsageReport usageReport, string hubId)
        {
            if (isStoring)
            {
                return;
            }

            isStoring = true;
            TsiEnergyUsageCacheEntity usageReportCache = null;
            try
            {
                // The entity is loaded, changed in memory, and written back whole under the same
                // key.
                usageReportCache = await BlobCache.LocalMachine.GetObject<TsiEnergyUsageCacheEntity>(string.Format("{0}{1}", CACHE_ENTRY_KEY_ENERGY_USAGE, hubId)).Catch(Observable.Return(new TsiEnergyUsageCacheEntity()));
                if ((usageReportCache != null) && (usageReportCache.ApplianceTelemetryData != null))
                {
                    // Merging relies on each cached list being in ascending time order, with First
                    // as the oldest point and Last as the newest.
                    foreach (var x in usageReport.ApplianceTelemetryData)
                    {
                        if (usageReportCache.ApplianceTelemetryData.ContainsKey(x.Key))
                        {
                            var insertAtBeginning = false;
                            if (x.Value.Any() && usageReportCache.ApplianceTelemetryData[x.Key].Count > 0)
                            {
                                var xLastPoint = x.Value.Last();
                                var usageReportCacheFirstPoint = usageReportCache.ApplianceTelemetryData[x.Key].First();
                                // An incoming batch that ends before the cached list begins is
                                // skipped, so nothing from it is stored for that appliance.
                                if (xLastPoint.TimeStampInUTCZone < usageReportCacheFirstPoint.TimeStampInUTCZone)
                                {
                                    continue;
                                }
                                else if (xLastPoint.TS == usageReportCacheFirstPoint.TS)
                                {
                                    usageReportCacheFirstPoint.ST = xLastPoint.ST;
                                    usageReportCacheFirstPoint.T1 = xLastPoint.T1;
                                    usageReportCacheFirstPoint.T2 = xLastPoint.T2;
                                    x.Value.Remove(xLastPoint);
                                }
                                else
                                {
                                    var usageReportCacheEntryLastPoint = x.Value.First();
                                    var cacheTempUsageReportLastPoint = usageReportCache.ApplianceTelemetryData[x.Key].Last();
                                    // If the incoming first point is at or before the cached last
                                    // point, the batch goes to the end via AddRange. A point with
                                    // a matching TS overwrites the cached last point's values, and
                                    // the points the cache already holds are removed, so no TS
                                    // appears twice.
                                    if (usageReportCacheEntryLastPoint.TimeStampInUTCZone <= cacheTempUsageReportLastPoint.TimeStampInUTCZone)
                                    {
                                        insertAtBeginning = true;
                                        // Example: cached [100, 110] plus incoming [105, 110,
                                        // 120]. Point 110 takes the incoming values, 105 and 110
                                        // are dropped, and AddRange leaves [100, 110, 120].
                                        var matchingPoint = x.Value.FirstOrDefault(p => p.TS == cacheTempUsageReportLastPoint.TS);
                                        if (matchingPoint != null)
                                        {
                                            cacheTempUsageReportLastPoint.ST = matchingPoint.ST;
                                            cacheTempUsageReportLastPoint.T1 = matchingPoint.T1;
                                            cacheTempUsageReportLastPoint.T2 = matchingPoint.T2;
                                        }
                                        x.Value.RemoveAll(p => p.TimeStampInUTCZone <= cacheTempUsageReportLastPoint.TimeStampInUTCZone);
                                    }
                                }
                            }
                            else if (x.Value.Any())
                            {
                                // An empty cached list is replaced by the incoming list. An empty
                                // incoming list falls through to InsertRange, which adds nothing.
                                usageReportCache.ApplianceTelemetryData[x.Key] = x.Value;
                                continue;
                            }

                            if (!insertAtBeginning)
                            {
                                usageReportCache.ApplianceTelemetryData[x.Key].InsertRange(0, x.Value);
                            }
                            else
                            {
                                usageReportCache.ApplianceTelemetryData[x.Key].AddRange(x.Value);

                            }

                        }
                        else
                        {
                            usageReportCache.ApplianceTelemetryData.Add(x.Key, x.Value);
                        }
                    }
                }
                else
                {
                    if (usageReportCache == null)
                    {
                        usageReportCache = new TsiEnergyUsageCacheEntity();
                    }
                    // With no cached entity or dictionary, the incoming dictionary becomes the
                    // whole cached telemetry.
                    usageReportCache.ApplianceTelemetryData = usageReport.ApplianceTelemetryData;
                }
                await BlobCache.LocalMachine.InsertObject<TsiEnergyUsageCacheEntity>(string.Format("{0}{1}", CACHE_ENTRY_KEY_ENERGY_USAGE, hubId), usageReportCache);
                if (usageReportCache.ApplianceTelemetryData.Any(x => x.Value.Count > 0))
                {
                    // The stamp is the largest TS across all non-empty lists. It is left unchanged
                    // when every list is empty.
                    var maxTs = usageReportCache.ApplianceTelemetryData.Where(x => x.Value.Count > 0).Max(y => y.Value.Max(z => z.TS));
                    await BlobCache.LocalMachine.InsertObject<long>(string.Format("{0}{1}", REPORTS_CACHE_LAST_UPDATED, hubId), maxTs);
                }
                usageReportCache = null;
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown, so callers cannot tell that the batch was not
                // stored.
                Logger.LogException(ex);
            }
            finally
            {
                // Clearing the flag in finally lets later stores run even after a failure.
                isStoring = false;
            }

        }

        /// <summary>
        /// Removes the appliance from report.
        /// </summary>
        /// <returns>The appliance from report.</returns>
        /// <param name="applianceId">Appliance identifier.</param>
        /// <param name="hubId">Hub identifier.</param>
        public static async Task RemoveApplianceFromReport(string applianceId, string hubId)
        {
            var usageReportCache = await BlobCache.LocalMachine.GetObject<TsiEnergyUsageCacheEntity>(string.Format("{0}{1}", CACHE_ENTRY_KEY_ENERGY_USAGE, hubId)).Catch(Observable.Return(new TsiEnergyUsageCacheEntity()));
            // The entity is written back even when the appliance was absent. A failed read
            // substitutes a new entity, and if that entity has a dictionary it is written too.
            if ((usageReportCache != null) && (usageReportCache.ApplianceTelemetryData != null))
            {
                if (usageReportCache.ApplianceTelemetryData.ContainsKey(applianceId))
                {
                    usageReportCache.ApplianceTelemetryData.Remove(applianceId);
                }
                await BlobCache.LocalMachine.InsertObject<TsiEnergyUsageCacheEntity>(string.Format("{0}{1}", CACHE_ENTRY_KEY_ENERGY_USAGE, hubId), usageReportCache);
            }

        }

        /// <summary>
        /// Gets the time of the latest cached report data in UTC.
        /// </summary>
        /// <returns>The time of the latest cached report data.</returns>
        /// <param name="hubId">Hub identifier.</param>

        public static async Task<DateTime> GetLastUpdateInUTC(string hubId)
        {
            var tsLastUpdated = await BlobCache.LocalMachine.GetObject<long>(string.Format("{0}{1}", REPORTS_CACHE_LAST_UPDATED, hubId)).Catch(Observable.Return(0L));
            if (tsLastUpdated != 0)
            {
                return tsLastUpdated.UnixTimeStampToDateTime();
            }
            else
            {
                // With no cached readings either, the latest time is the zero stamp (1970).
                var energyUsageCacheEntity = await TsiCacheHelper.GetTsiUsageReport(hubId);
                // The fallback calls GetTsiUsageReport, which can also prune and rewrite cached
                // telemetry. If no report exists, or every list is empty, the result is 0.
                var latest = energyUsageCacheEntity?.ApplianceTelemetryData.Where(x => x.Value.Count > 0).Select(x => x.Value.Max(y => y.TS)).DefaultIfEmpty().Max() ?? 0;
                return latest.UnixTimeStampToDateTime();
            }

        }

        /// <summary>
        /// Invalidates both keys. Afterwards HasEnergyReport returns false, and GetLastUpdateInUTC
        /// falls back to scanning a report.
        /// </summary>
        public static async Task RemoveHubFromReport(string hubId)
        {
            await BlobCache.LocalMachine.InvalidateObject<TsiEnergyUsageCacheEntity>(string.Format("{0}{1}", CACHE_ENTRY_KEY_ENERGY_USAGE, hubId));
            await BlobCache.LocalMachine.InvalidateObject<long>(string.Format("{0}{1}", REPORTS_CACHE_LAST_UPDATED, hubId));
        }

    }
}
