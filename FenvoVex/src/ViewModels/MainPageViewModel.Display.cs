/*
 * Refreshes the main page's view-model state for the chosen tab and reloads zones and appliance
 * telemetry for the selected hub. SetupDisplay clears selections for each section it handles and
 * reads cached lists from Akavache's LocalMachine store to set the empty-state flags. It then
 * calls GetHubs, GetUsersForHubs, GetNotifications or GetZonesAndAppliances to load fresh data.
 * RefreshZonesFromServer fetches zones and then appliance overviews for SelectedHub, writes both
 * to the cache, and pushes them to the list through UpdateListItems. It checks the cancellation
 * token between steps and clears IsZonesAndAppliancesRefreshing on every exit, the flag
 * SetupDisplay sets before reloading zones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using Constants = FenvoVex.Common.Constants;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Syncfusion.Maui.Charts;

namespace FenvoVex.ViewModels
{
    public partial class MainPageViewModel : BaseViewModel
    {
        #region Methods

        /// <summary>
        /// A tab of -1 runs every section below, while any other value runs only the sections whose
        /// test matches, and those tests depend on UserIsService. Because the method is async void,
        /// callers cannot await it, so any exception is caught and logged at the end rather than
        /// propagated.
        /// </summary>
        public async void SetupDisplay(int tab = -1)
        {
            try
            {
                if (tab == (int) Constants.HubTabs.MyHubs || tab == -1)
                {
                    // With the hub overview showing, only the zone and appliance selection is
                    // cleared and the hub's zones reload; otherwise the hub selection itself is
                    // dropped and the hub list is refreshed.
                    if (ShowHubOverview)
                    {
                        SelectedZone = null;
                        SelectedAppliance = null;
                        Logger.CurrentSelectedApplianceId = string.Empty;
                        IsZonesAndAppliancesRefreshing = true;
                        GetZonesAndAppliances();

                        // The hub list is not refreshed while the current hub is in service mode.
                        if (((App)Application.Current).CurrentHubInServiceMode == false)
                        {
                            GetHubs(true);
                        }
                    }
                    else
                    {
                        // The logger's stored ids are cleared along with the selections so later
                        // log entries don't carry the ids of a hub that is no longer open.
                        SelectedHub = null;
                        Logger.CurrentSelectedHubId = string.Empty;
                        SelectedZone = null;
                        SelectedAppliance = null;
                        Logger.CurrentSelectedApplianceId = string.Empty;

                        // Leaving the hub also ends its service mode, so the next hub opened does
                        // not inherit the service pin.
                        IsHubsRefreshing = true;
                        ((App) Application.Current).CurrentHubInServiceMode = false;
                        ((App) Application.Current).CurrentServiceModePin = string.Empty;
                        GetHubs(true);
                    }
                }

                if (tab == -1 || (UserIsService == false && tab == (int)Constants.HubTabs.Users))
                {
                    SelectedUser = null;

                    // Catch turns a missing key or a failed read into an empty list, so the flags
                    // below are set instead of an exception reaching the outer handler.
                    List<Hub> hubs = await BlobCache.LocalMachine
                        .GetObject<List<Hub>>("Hubs")
                        .Catch(Observable.Return(new List<Hub>()));

                    List<HubUser> hubUsers = await BlobCache.LocalMachine
                        .GetObject<List<HubUser>>("HubUsers")
                        .Catch(Observable.Return(new List<HubUser>()));

                    // Example: hubs with roles "Primary" and "Guest" give true, and an empty list
                    // gives false.
                    HasPrimaryHubs = hubs != null && hubs.Any(h => h.RoleName == "Primary");
                    // A null or empty cached list counts as having no users, so HasNoUsers becomes
                    // true.
                    HasNoUsers = hubUsers == null || hubUsers.Count < 1;

                    GetUsersForHubs(true);
                }

                // Service users reach the notification list from the Notifications tab and other
                // users from the Reports tab.
                if (tab == -1 || (UserIsService &&  tab == (int)Constants.HubTabs.Notifications) || !UserIsService && tab == (int)Constants.HubTabs.Reports)
                {
                    SelectedNotification = null;

                    ObservableCollection<Notification> notifications = await BlobCache.LocalMachine
                        .GetObject<ObservableCollection<Notification>>("Notifications")
                        .Catch(Observable.Return(new ObservableCollection<Notification>()));

                    HasNoNotifications = notifications == null || notifications.Count < 1;
                    GetNotifications(true);

                    // Preferences.Get returns 0 when no unread count has been stored, which is
                    // then passed to the badge update.
                    UpdateNotificationBadgeVisibility(this, new Constants.MessengerTypes.UnreadNotificationCountMessage(Preferences.Get("UnreadNotifications", 0)));
                }

                // For service users this section is selected by tab index 2, and for other users
                // by the More tab.
                if (tab == -1 || (UserIsService && tab == 2) || (!UserIsService && tab == (int)Constants.HubTabs.More))
                {
                    try
                    {
                        // The key is per user, and a missing value defaults to now, which counts
                        // as new. Example: first use 10 days ago is later than 30 days back, so
                        // the flag is true; 40 days ago gives false.
                        if (Preferences.Get($"FirstUsedAppWithPartners{((App)Application.Current).CurrentUserId}", DateTime.Now) > DateTime.Now.AddDays(-30))
                        {
                            ShowNewForRelatedProductsAndServices = true;
                        }
                        else
                        {
                            ShowNewForRelatedProductsAndServices = false;
                        }
                    }
                    catch (Exception)
                    {
                        ShowNewForRelatedProductsAndServices = false;
                    }

                    // The forgot-password option is shown only for accounts that are neither
                    // mobile nor social logins.
                    ShowForgotPassword = !((App)Application.Current).IsMobileUser && !((App)Application.Current).AccountIsSocialLogin;

                    IsMobileUser = ((App)Application.Current).IsMobileUser;
                    User user = await Authentication.GetUserFromCache();
                    UsersName = user.FullName;
                    UsersEmail = user.EmailAddress;
                    // Takes the first letter of each name, so "Ada" and "Lee" give "AL"; a null
                    // name contributes nothing to the concatenation.
                    UsersInitials = user.FirstName?.Substring(0, 1) + user.LastName?.Substring(0, 1);

                    // Wait blocks until the cache read finishes, and a missing key yields 0; any
                    // code other than Fahrenheit displays Celsius.
                    int temperatureUnitCode = BlobCache.LocalMachine
                        .GetObject<int>("TemperatureUnit")
                        .Catch(Observable.Return(0))
                        .Wait();

                    if (temperatureUnitCode == (int)Constants.TemperatureUnitType.Fahrenheit)
                    {
                        TemperatureUnit = "Fahrenheit °F";
                    }
                    else
                    {
                        TemperatureUnit = "Celsius °C";
                    }

                    // Raises the change notification so bound views re-read EnergyReportsWifiOnly.
                    OnPropertyChanged(nameof(EnergyReportsWifiOnly));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Does nothing while offline apart from clearing the refresh flag. Cancellation is
        /// rethrown to the caller, but any other failure is reported through HandleError, drops the
        /// cached telemetry and clears the list.
        /// </summary>
        public async Task RefreshZonesFromServer(CancellationToken capturedToken, bool firstTimeLoaded = false)
        {
            try
            {
                Logger.LogEvent($"Calling API to refresh zones from server. Hub Id: {SelectedHub?.HubId}", this,
                    string.Empty, nameof(RefreshZonesFromServer));

                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    // Checking before each await stops work early once the token is cancelled, so
                    // results from a superseded refresh are not written.
                    capturedToken.ThrowIfCancellationRequested();

                    List<Zone> zones =
                        await _apiService.GetZonesForHub(SelectedHub.HubId);

                    capturedToken.ThrowIfCancellationRequested();

                    if (zones != null)
                    {
                        Logger.LogEvent($"Zones returned from server. Hub Id: {SelectedHub?.HubId}", this,
                            string.Empty, nameof(RefreshZonesFromServer));
                        
                        // Zones are cached under a per-hub key so each hub keeps its own list.
                        await BlobCache.LocalMachine.InsertObject($"Zones{SelectedHub.HubId}", zones);
                        
                        List<Hub> hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                            .Catch(Observable.Return(new List<Hub>()));

                        if (hubs == null)
                        {
                            hubs = new List<Hub>();
                        }

                        // Keeps the cached hub's zone count in step with the server; for example,
                        // 3 zones returned sets NumberOfZones to 3 before the hub list is saved
                        // back.
                        Hub currentHub = hubs.FirstOrDefault(x => x.HubId == SelectedHub.HubId);

                        if (currentHub != null)
                        {
                            currentHub.NumberOfZones = zones.Count;

                            await BlobCache.LocalMachine.InsertObject("Hubs", hubs);
                        }

                        Logger.LogEvent($"Local storage updated successfully. Hub Id: {SelectedHub?.HubId}", this,
                            string.Empty, nameof(RefreshZonesFromServer));

                        capturedToken.ThrowIfCancellationRequested();

                        // On first load the zones are shown at once, before telemetry arrives; the
                        // finally block later updates them again with the telemetry in place.
                        if (firstTimeLoaded)
                        {
                            await UpdateListItems(zones, firstTimeLoaded);
                        }

                        capturedToken.ThrowIfCancellationRequested();

                        // Flattens every zone's appliances so one overview request covers the
                        // whole hub.
                        List<Appliance> appliances = zones.SelectMany(x => x.Appliances).ToList();

                        if (appliances.Count > 0)
                        {
                            try
                            {
                                try
                                {
                                    Logger.LogEvent($"Calling Api to get appliance overview. Hub Id: {SelectedHub?.HubId} Number of appliances: {appliances.Count}", this,
                                        string.Empty, nameof(RefreshZonesFromServer));

                                    capturedToken.ThrowIfCancellationRequested();

                                    List<ApplianceOverview> applianceDetails = await _apiService.GetApplianceOverview(SelectedHub.HubId, appliances.Select(x => x.ApplianceId).ToList());

                                    capturedToken.ThrowIfCancellationRequested();

                                    await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{SelectedHub.HubId}", applianceDetails);

                                    Logger.LogEvent($"Appliance details returned from server successfully. Hub Id: {SelectedHub?.HubId} Number of Appliances: {applianceDetails?.Count}", this,
                                        string.Empty, nameof(RefreshZonesFromServer));
                                }
                                catch (Exception ex)
                                {
                                    // Cancellation passes through, while other failures drop the
                                    // cached telemetry so stale readings are not shown, and the
                                    // finally block still refreshes the list.
                                    if (ex is OperationCanceledException)
                                    {
                                        throw;
                                    }

                                    await BlobCache.LocalMachine.Invalidate($"ApplianceTelemetry{SelectedHub.HubId}");

                                    Logger.LogException(ex, this);
                                }
                            }
                            finally
                            {
                                // Runs whether or not the overview call succeeded, so the list
                                // always reflects the new zones.
                                capturedToken.ThrowIfCancellationRequested();

                                await UpdateListItems(zones, false);

                                capturedToken.ThrowIfCancellationRequested();
                            }
                        }
                        else
                        {
                            // With no appliances there is no telemetry to show, so any cached
                            // entry for this hub is removed.
                            await BlobCache.LocalMachine.Invalidate($"ApplianceTelemetry{SelectedHub.HubId}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation is passed on so the caller can tell a superseded refresh from a
                // failure.
                if (ex is OperationCanceledException)
                {
                    throw;
                }

                HandleError(ex, nameof(RefreshZonesFromServer), nameof(MainPageViewModel));

                // Failures in this cleanup are swallowed so they cannot hide the error already
                // handled above.
                try
                {
                    await BlobCache.LocalMachine.Invalidate($"ApplianceTelemetry{SelectedHub.HubId}");
                    await UpdateListItems(null, false);
                }
                catch
                {
                }
            }
            finally
            {
                // Runs on every exit path, including cancellation, so the refresh indicator never
                // stays on.
                IsZonesAndAppliancesRefreshing = false;
            }
        }

        #endregion
    }
}
