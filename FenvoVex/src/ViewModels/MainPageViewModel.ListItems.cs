/*
 * Refreshes the main page's zone and appliance lists for the selected hub. UpdateListItems takes
 * the given zones, or loads them from the hub's local Akavache cache when none are passed. It then
 * reads the hub's cached appliance telemetry and writes display state onto each zone in place. A
 * heating zone combines the telemetry of all its appliances into one error state, one mode and an
 * average temperature, while any other zone is shown through its first appliance. The zones are
 * then sorted and grouped, and the bound collections are replaced on the main thread. SelectedHub
 * must be set, since both cache keys are built from its HubId.
 */
using Akavache;
using Acr.UserDialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Application = Microsoft.Maui.Controls.Application;
using Newtonsoft.Json;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services;
using FenvoVex.Resx;
using Microsoft.Maui.Devices;

namespace FenvoVex.ViewModels
{
    public partial class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// firstTimeLoaded suppresses the missing-telemetry error states, so zones show no error on
        /// the first load even when no telemetry has arrived yet.
        /// </summary>
        public async Task UpdateListItems(List<Zone> zonesAndAppliances, bool firstTimeLoaded = false)
        {
            Logger.LogEvent($"Executing UpdateListItems. Hub Id: {SelectedHub?.HubId}", this);
            
            try
            {
                if (zonesAndAppliances == null)
                {
                    // A missing key or a failed read yields an empty list through Catch instead of
                    // an exception, so a hub with nothing cached shows no zones.
                    zonesAndAppliances = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedHub.HubId}")
                        .Catch(Observable.Return(new List<Zone>()));
                    // The cache can hold a stored null, which Catch does not replace because it
                    // only handles errors, so this guard keeps the loop below from failing.
                    if (zonesAndAppliances == null)
                    {
                        zonesAndAppliances = new List<Zone>();
                    }
                }

                // Telemetry is cached per hub, separately from the zones, with the same empty-list
                // fallback when the key is absent or unreadable.
                var applianceListTelemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedHub.HubId}")
                    .Catch(Observable.Return(new List<ApplianceOverview>()));
                System.Console.WriteLine("_______APPLIANCE TELEM COUNT UPDATING DISPLAY " + applianceListTelemetry?.Count);
                if (applianceListTelemetry == null)
                {
                    applianceListTelemetry = new List<ApplianceOverview>();
                }
                    
                // Zones are changed in place, and these same instances are later placed into Zones
                // and ZonesGrouped.
                foreach (var zone in zonesAndAppliances)
                {
                    // Zone types are stored as strings, so the enum name is compared as text.
                    if (zone.ZoneType == ZoneType.Heating.ToString())
                    {
                        // The singular resource is used only for exactly one appliance; 1 gives
                        // the lowercase Product text, while 0 or 3 give the plural.
                        zone.ZoneSubText = $"{zone.Appliances.Count} {(zone.Appliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";

                        // Telemetry is tied to a heating zone by ZoneId, not by appliance
                        // membership, so its count can differ from zone.Appliances.
                        var applianceListForZone = applianceListTelemetry.Where(x => x.ZoneId == zone.ZoneId).ToList();
                        zone.HasTelemetry = applianceListForZone.Count > 0;
                        // Outside the first load, a count mismatch marks an error. With 3
                        // appliances, 0 readings give All and 2 readings give Partial, while 3
                        // readings give None.
                        if (!firstTimeLoaded && applianceListForZone.Count != zone.Appliances.Count)
                        {
                            zone.ZoneError = applianceListForZone.Count == 0 ? ZoneError.All : ZoneError.Partial;
                        }
                        else
                        {
                            zone.ZoneError = ZoneError.None;
                        }

                        if (applianceListForZone.Count > 0)
                        {
                            // This fallback is used for the zone average when no reading has a
                            // room temperature, and for appliances without an active setpoint.
                            const int DefaultTemperature = 7;
                            var compareValue = applianceListForZone.First();
                            // True when some reading's mode differs from the first reading's mode
                            // and is not HomeAllDay, OutAllDay or UserTimer. For example, Normal,
                            // Normal, HomeAllDay gives false, while Normal, Boost gives true.
                            var modesAreNotTheSame = applianceListForZone.Count(m =>
                                m.ModeToDisplay == compareValue.ModeToDisplay ||
                                m.ModeToDisplay == Mode.HomeAllDay ||
                                m.ModeToDisplay == Mode.OutAllDay ||
                                m.ModeToDisplay == Mode.UserTimer) != applianceListForZone.Count;

                            // True only when every reading carries the TimerMode flag.
                            var varModesAreEx = applianceListForZone.Count( x => x.ApplianceModes.HasFlag(EApplianceModes.TimerMode)) == applianceListForZone.Count;
                            
                            // Mixed is shown only when the modes disagree and not all readings are
                            // in timer mode. Otherwise the first reading's mode is used, and its
                            // three schedule modes are shown as Timer.
                            if (modesAreNotTheSame && !varModesAreEx)
                                zone.ModeToDisplay = Mode.Mixed;
                            else
                                zone.ModeToDisplay =
                                    (compareValue.ModeToDisplay == Mode.HomeAllDay ||
                                     compareValue.ModeToDisplay == Mode.OutAllDay ||
                                     compareValue.ModeToDisplay == Mode.UserTimer)
                                        ? Mode.Timer
                                        : compareValue.ModeToDisplay;

                            // Integer-style average over the readings that have a room temperature.
                            // For example, readings 20 and null give 20 / 1. With none, it is DefaultTemperature (7).
                            var roomTemperatureReadings = applianceListForZone.Where(x => x.RoomTemperature.HasValue).ToList();
                            zone.Temperature = roomTemperatureReadings.Count > 0 ? roomTemperatureReadings.Sum(x => x.RoomTemperature.Value) / roomTemperatureReadings.Count : DefaultTemperature;
                            zone.TemperatureString = $"{zone.Temperature}˚";

                            // Each appliance is matched by ApplianceId against this zone's
                            // readings only.
                            foreach (var appliance in zone.Appliances)
                            {
                                var applianceToCompare = applianceListForZone.FirstOrDefault(x =>
                                    x.ApplianceId == appliance.ApplianceId);

                                if (applianceToCompare != null)
                                {
                                    appliance.HasTelemetry = true;
                                    appliance.ModeToDisplay = applianceToCompare.ModeToDisplay;
                                    appliance.HasLock = applianceToCompare.HasLock;
                                    appliance.ExtraModeDetailsToDisplay = applianceToCompare.ModeExtraInfo;
                                    // A missing active setpoint becomes DefaultTemperature, which
                                    // is 7.
                                    appliance.CurrentSetpointTemperature = applianceToCompare.ActiveSetPointTemperature ?? DefaultTemperature;
                                    appliance.SetpointToDisplay = applianceToCompare.SetpointToDisplay;
                                }
                                else
                                {
                                    // Without a matching reading, only the telemetry and lock
                                    // flags are cleared; mode and setpoint values from an earlier
                                    // update stay on the appliance.
                                    appliance.HasTelemetry = false;
                                    appliance.HasLock = false;
                                }  
                            }
                        }
                        else
                        {
                            // When the zone has no readings, every appliance is flagged as having
                            // no telemetry, and the zone's mode and temperature keep their
                            // previous values.
                            foreach(var appliance in zone.Appliances)
                            {
                                appliance.HasTelemetry = false;
                                appliance.HasLock = false;
                            }
                        }
                    }
                    else
                    {
                        // A non-heating zone is shown through its first appliance only, and a zone
                        // with no appliances is left as it was.
                        var cylinderAppliance = zone.Appliances.FirstOrDefault();
                        if (cylinderAppliance != null)
                        {
                            zone.ZoneName = cylinderAppliance.FriendlyName;
                            zone.ZoneSubText = cylinderAppliance.ApplianceId;

                            // Unlike in heating zones, the reading is found by ApplianceId across
                            // all of the hub's telemetry.
                            var applianceToCompare = applianceListTelemetry.FirstOrDefault(x =>
                                x.ApplianceId == cylinderAppliance.ApplianceId);

                            zone.HasTelemetry = applianceToCompare != null;
                            // A single reading decides the error here, so it is either None or
                            // All, never Partial.
                            if (firstTimeLoaded || zone.HasTelemetry)
                            {
                                zone.ZoneError = ZoneError.None;
                            }
                            else
                            {
                                zone.ZoneError = ZoneError.All;
                            }

                            if (applianceToCompare != null)
                            {
                                // "ASHW Cylinder" appliances show the active setpoint for Boost
                                // and Normal, while other cylinders read a per-mode temperature;
                                // both show 7 for Holiday and 0 for any other mode.
                                if (cylinderAppliance.ApplianceType == "ASHW Cylinder")
                                {
                                    switch (applianceToCompare.ModeToDisplay)
                                    {
                                        case Mode.Boost:
                                        case Mode.Normal:
                                            zone.Temperature = applianceToCompare.ActiveSetPointTemperature ?? 0;
                                            break;

                                        case Mode.Holiday:
                                            zone.Temperature = 7;
                                            break;

                                        default:
                                            zone.Temperature = 0;
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (applianceToCompare.ModeToDisplay)
                                    {
                                        case Mode.Normal:
                                            zone.Temperature = applianceToCompare.NormalTemperature ?? 0;
                                            break;
                                        case Mode.Hygiene:
                                            zone.Temperature = applianceToCompare.HygieneTemperature ?? 0;
                                            break;
                                        case Mode.Boost:
                                            zone.Temperature = applianceToCompare.BoostTemperature ?? 0;
                                            break;
                                        case Mode.Holiday:
                                            zone.Temperature = 7;
                                            break;
                                        default:
                                            zone.Temperature = 0;
                                            break;
                                    }
                                }

                                // A value of zero or lower shows as "--˚", so a missing
                                // temperature (?? 0) or an unlisted mode gives "--˚", while
                                // Holiday gives "7˚".
                                zone.TemperatureString = $"{(zone.Temperature > 0 ? zone.Temperature.ToString() : "--")}˚";

                                zone.ModeToDisplay = applianceToCompare.ModeToDisplay;
                            }
                        }
                    }
                }

                // Sorting by name before GroupBy keeps each group in name order. The groups are
                // then ordered by descending header text, which depends on the localized resource
                // strings.
                var zonesSorted = zonesAndAppliances
                    .OrderBy(zone => zone.ZoneName)
                    .GroupBy(zone => zone.ZoneType == ZoneType.Heating.ToString() ? LanguageResources.ZonesUppercase : LanguageResources.HotWaterUppercase)
                    .OrderByDescending(zoneGroup => zoneGroup.Key)
                    .Select(zoneGroup => new Grouping<string, Zone>(zoneGroup.Key, zoneGroup));

                // Only appliances in heating zones are listed. They are grouped by each
                // appliance's ZoneName, with the groups in first-seen order after the FriendlyName
                // sort.
                var appliances = zonesAndAppliances.Where(z => z.ZoneType == ZoneType.Heating.ToString()).SelectMany(z => z.Appliances).ToList();
                var appliancesSorted = appliances
                    .OrderBy(appliance => appliance.FriendlyName)
                    .GroupBy(appliance => appliance.ZoneName)
                    .Select(applianceGroup => new Grouping<string, Appliance>(applianceGroup.Key, applianceGroup));

                // The sorting queries are deferred and run here, when the collections are built on
                // the main thread. The method does not wait for this callback, so it can return
                // before the lists change.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    Zones = new ObservableCollection<Zone>(zonesAndAppliances);
                    ZonesGrouped = new ObservableCollection<Grouping<string, Zone>>(zonesSorted);
                    AppliancesGrouped = new ObservableCollection<Grouping<string, Appliance>>(appliancesSorted);
                });

            }
            catch (Exception ex)
            {
                // An exception is passed to HandleError with the method name and is not rethrown.
                // If it occurs before the callback is queued, the lists keep their previous
                // contents.
                HandleError(ex, nameof(UpdateListItems));
            }
        }
    }
}
