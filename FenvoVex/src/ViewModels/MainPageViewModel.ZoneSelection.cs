/*
 * Handles two actions on the main page: opening a tapped zone and marking the selected
 * notification as read. The CanNavigate flag guards zone selection, so a second tap cannot start
 * another navigation while one is running. Heating zones open the zone overview directly. Any
 * other zone is looked up in the hub's cached zone list and routed by its first appliance. Marking
 * a notification read updates the in-memory item, then, when online, the server, the local cache
 * and the badge count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Akavache;
using Acr.UserDialogs;
using Microsoft.Maui.Networking;
using CommunityToolkit.Mvvm.Input;

using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;

namespace FenvoVex.ViewModels
{
    public partial class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Execute the zone selected
        /// </summary>
        /// <param name="obj">Object</param>
        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before any await so repeated taps during navigation are ignored; the
                // finally block restores it even when an exception is thrown.
                CanNavigate = false;
                try
                {
                    FenvoVex.Common.Util.Logger.CurrentSelectedHubId = SelectedHub.HubId;
                    // The loading overlay is disposed when the try block is left, after navigation
                    // finishes or an exception occurs.
                    using var dlg = _dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black);
                    await Task.Delay(200);
                    SelectedZone = obj as Zone;
                    FenvoVex.Common.Util.Logger.LogEvent(
                        $"User has selected a zone. Hub Id: {SelectedHub?.HubId} Zone Id: {SelectedZone?.ZoneId}",
                        this
                    );
                    // If obj is not a Zone, SelectedZone is null and this access throws; the catch
                    // only logs it.
                    if (SelectedZone.ZoneType == ZoneType.Heating.ToString())
                    {
                        var param = new Dictionary<string, object>
                        {
                            { "selectedZone", SelectedZone.Clone() },
                            { "zoneTemp", SelectedZone.Temperature },
                            { "refreshZone", true }
                        };
                        await NavigationService.NavigateAsync("ZoneOverviewPage", param, true);
                    }
                    else
                    {
                        // Cache key is "Zones" plus the hub id, so hub 42 reads "Zones42"; a
                        // missing key or read error yields an empty list, and nothing is opened.
                        var hubs = await BlobCache.LocalMachine.GetObject<List<Zone>>(string.Format("Zones{0}", SelectedHub.HubId))
                            .Catch(Observable.Return(new List<Zone>()));

                        if (hubs != null)
                        {
                            // Only the first appliance of the cached zone decides the page; a zone
                            // absent from the cache or without appliances leaves the user on the
                            // current page.
                            var zone = hubs.FirstOrDefault(x => x.ZoneId == SelectedZone.ZoneId);
                            if (zone != null)
                            {
                                var appliance = zone.Appliances?.FirstOrDefault();
                                if (appliance != null)
                                {
                                    var param = new Dictionary<string, object>
                                    {
                                        { "selectedAppliance", appliance.Clone() },
                                        { "selectedZone", zone.Clone() },
                                        { "refreshAppliance", true }
                                    };

                                    // Type "ASHW Cylinder" opens the heat pump hot water page;
                                    // every other appliance type opens the general hot water page.
                                    var pageName = appliance.ApplianceType == "ASHW Cylinder" ? "HeatPumpHwcOverviewPage" : "HotWaterOverviewPage";
                                    await NavigationService.NavigateAsync(pageName, param, true);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    FenvoVex.Common.Util.Logger.LogException(e, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Mark the notification as read
        /// </summary>
        private async Task MarkNotificationRead()
        {
            FenvoVex.Common.Util.Logger.LogEvent("Executing MarkNotificationRead", this);

            try
            {
                if (SelectedNotification != null)
                {
                    // Set before the connectivity check, so the item shows as read even offline,
                    // though neither the server nor the cache is updated then.
                    SelectedNotification.IsRead = true;

                    if (Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                    {
                        FenvoVex.Common.Util.Logger.LogEvent($"Calling API to mark notification as read. Notification Id: {SelectedNotification.Id}", this);
                        await _apiService.MarkNotificationRead(SelectedNotification.Id);
                        FenvoVex.Common.Util.Logger.LogEvent($"Successfully marked notification as read. Notification Id: {SelectedNotification.Id}", this);

                        // Reached only after the API call returns; if it throws, the catch logs it
                        // and the cached list keeps its old state.
                        var notifications = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications")
                                    .Catch(Observable.Return(new List<Notification>()));
                        if (notifications == null)
                        {
                            notifications = new List<Notification>();
                        }
                        var notification = notifications.FirstOrDefault(x => x.Id == SelectedNotification.Id);
                        if (notification != null)
                        {
                            notification.IsRead = true;
                        }
                        // The whole list is written back even if no matching item was found; after
                        // a failed read this stores an empty list.
                        await BlobCache.LocalMachine.InsertObject("Notifications", notifications);
                        FenvoVex.Common.Util.Logger.LogEvent(
                            $"Local storage updated successfully. Notification marked as read. Notification Id: {SelectedNotification.Id}",
                            this
                        );
                        // The badge is refreshed only on this online path.
                        UpdateMessageCountOnBadge();
                    }
                }
            }
            catch (Exception e)
            {
                FenvoVex.Common.Util.Logger.LogException(e, this);
            }
        }
    }
}
