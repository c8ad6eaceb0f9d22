/*
 * Drives the main page's navigation and hub handling: opening info, help, unit, settings, energy
 * report and appliance pages, loading the hub list, and switching between the hub list and a
 * single hub's overview. Almost every command shares the CanNavigate flag, clearing it before
 * awaiting and restoring it in a finally block, so a repeated tap while one action runs is
 * ignored. The hub list comes from GetHubs, which reads the Akavache "Hubs" entry and calls
 * GetHubsFromServer when the entry is stale or a refresh is forced. Choosing a hub sets
 * SelectedHub and ShowHubOverview, and back handling reverses those steps before leaving the page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.MsalClient;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using Application = Microsoft.Maui.Controls.Application;

namespace FenvoVex.ViewModels
{
    public partial class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Runs as async void, so any exception must be caught here. The CanNavigate check stops a
        /// double tap from pushing the page twice, and the finally block reopens navigation even if
        /// NavigateAsync throws.
        /// </summary>
        async void LaunchInfoPage(object obj)
        {
            Logger.LogEvent("User has pressed the info page button", this);
            if(CanNavigate)
            {
                // Cleared before the await so taps that arrive while navigation is in progress
                // fall through the check above.
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("InfoPage", null, true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same guarded pattern as LaunchInfoPage, targeting the help page.
        /// </summary>
        async void LaunchHelpPage(object obj)
        {
            Logger.LogEvent("User has pressed the help page button", this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("HelpPage", null, true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same guarded pattern as LaunchInfoPage, targeting the temperature unit selection page.
        /// </summary>
        async void LaunchTempUnitSelectionPage(object obj)
        {
            Logger.LogEvent("User has pressed the temp unit selection page button", this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("TempUnitSelectionPage", null, true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Wraps OnPhoneNumberReset in the CanNavigate guard so the reset flow cannot be started
        /// twice at once.
        /// </summary>
        async void ExecuteChangePhoneNumber(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await OnPhoneNumberReset();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Runs the phone number reset through the auth client, sends the new number to the API,
        /// and then copies the number the API returned into the cached user. Any exception in any
        /// step is swallowed, so callers never see a failure, and the cache changes only if every
        /// step up to UpdateUserInCache succeeds.
        /// </summary>
        async Task OnPhoneNumberReset()
        {
            try
            {
                UserContext result = await PublicClientSingleton.Instance.ResetPhoneNumberAsync();
                UserContext databaseContext = await _apiService.UpdatePhoneNumber(result.PhoneNumber);
                // A null response from the API leaves the cached user untouched.
                if (databaseContext != null)
                {
                    Logger.LogEvent($"User returned from API", this);
                    User currUser = await Authentication.GetUserFromCache();
                    // The cached value comes from the API response, not from the number returned
                    // by the reset call.
                    currUser.PhoneNumber = databaseContext.PhoneNumber;
                    await Authentication.UpdateUserInCache(currUser);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts as the fetch function for GetHubs. Throwing NoInternetException sends the failure
        /// to that subscription's error handler instead of returning a result. The finally block
        /// clears IsHubsRefreshing on success and on failure, ending the refresh state set by
        /// ExecuteRefreshHubsCommand.
        /// </summary>
        public async Task<List<Hub>> GetHubsFromServer()
        {
            try
            {
                // Only full Internet access passes; constrained, local-only or unknown access also
                // throws.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new NoInternetException("No internet connection - cant get hubs from server");
                }
                Logger.LogEvent("Calling API to get hubs from server", this);
                // Handle when your app can connect to the internet
                List<Hub> result = await _apiService.GetHubs();
                // The count is null-safe because the API result may be null, which GetHubs then
                // turns into an empty list.
                Logger.LogEvent($"Successfully got hubs from server. Number of Hubs: {result?.Count}", this);
                return result;
            }
            finally
            {
                IsHubsRefreshing = false;
            }
        }

        /// <summary>
        /// Sets the refreshing flag and forces a server fetch. GetHubs only subscribes and returns,
        /// so this catch sees synchronous errors only; the flag is cleared later in
        /// GetHubsFromServer's finally.
        /// </summary>
        public void ExecuteRefreshHubsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the refresh hubs button.", this);
            try
            {
                IsHubsRefreshing = true;
                GetHubs(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Back has two levels: from a hub's overview it returns to the hub list on the same page,
        /// otherwise it leaves the page. The selected hub id in the logger is cleared either way.
        /// </summary>
        public async void ExecuteBackCommand()
        {
            Logger.LogEvent("User has pressed the back button.", this);
            try
            {
                if(!ShowHubOverview)
                {
                    Logger.LogEvent("Navigating back from Overview", this);
                    Logger.CurrentSelectedHubId = string.Empty;
                    await NavigationService.GoBackAsync();
                }
                else 
                {
                    Logger.CurrentSelectedHubId = string.Empty;
                    ExecuteBackToHubsList();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Both branches cancel running work and force a hub list refresh. Only when a hub overview
        /// is showing does it also clear the app's service mode state, drop the hub, zone and
        /// appliance selection, and assign new empty zone and appliance collections.
        /// </summary>
        public void ExecuteBackToHubsList()
        {
            Logger.LogEvent("Executing ExecuteBackToHubsList", this);
            try
            {
                if (ShowHubOverview)
                {
                    CancelRunningTaskAndCreateNewToken();
                    ExecuteRefreshHubsCommand(null);
                    (Application.Current as App).CurrentHubInServiceMode = false;
                    (Application.Current as App).CurrentServiceModePin = string.Empty;
                    // Turning ShowHubOverview off switches the page back to the hub list, and
                    // makes the next back press leave the page.
                    ShowHubOverview = false;
                    SelectedHub = null;
                    SelectedZone = null;
                    SelectedAppliance = null;
                    Zones = new ObservableCollection<Zone>();
                    Appliances = new ObservableCollection<Appliance>();
                    ZonesGrouped = new ObservableCollection<Grouping<string, Zone>>();
                    AppliancesGrouped = new ObservableCollection<Grouping<string, Appliance>>();
                }
                else
                {
                    CancelRunningTaskAndCreateNewToken();
                    ExecuteRefreshHubsCommand(null);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Calls the base handler first, then rebuilds the display; failures go to HandleError
        /// instead of only being logged.
        /// </summary>
        public override void OnResume(object recipient, Common.Constants.MessengerTypes.OnResumeMessage sender)
        {
            Logger.LogEvent("Executing OnResume", this);
            base.OnResume(recipient, sender);
            try
            {
                SetupDisplay();
            }
            catch(Exception ex)
            {
                HandleError(ex, nameof(OnResume), nameof(MainPageViewModel));
            }
        }

        /// <summary>
        /// If a usage report for the selected hub is cached, opens the report page with that report
        /// and a request to refresh from the server; otherwise shows the first-load popup. A null
        /// SelectedHub throws at the first HubId access, which is logged, and CanNavigate is still
        /// restored.
        /// </summary>
        public async void ExecuteOpenTsiEnergyUsageCommand(object obj)
        {
            Logger.LogEvent("User has pressed the open energy usage button. Hub Id: " + SelectedHub?.HubId, this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.CurrentSelectedHubId = SelectedHub.HubId;
                    using IDisposable loading = _dialogs.Loading(LanguageResources.Loading, maskType: MaskType.Black);
                    // The loading dialog created on the line above is disposed when the try block
                    // exits, so it covers the cache lookups and the navigation.
                    bool hasReport = await TsiCacheHelper.HasEnergyReport(SelectedHub.HubId);
                    if (hasReport)
                    {
                        TsiEnergyUsageReport existingReport = await TsiCacheHelper.GetTsiUsageReport(SelectedHub.HubId);
                        var reportParam = new Dictionary<string, object>
                        {
                            { "title", SelectedHub.FriendlyName },
                            { "hubId", SelectedHub.HubId },
                            { "openedAtLevel", EnergyUsageReportOpenedAtLevel.Hub },
                            { "loadData", true },
                            { "forceRefreshFromServer", true },
                            { "existingReport", existingReport }
                        };
                        await NavigationService.NavigateAsync("TsiEnergyUsageReportPage", reportParam, true);
                    }
                    else
                    {
                        // With no cached report there is nothing to open, so the popup is shown
                        // instead of navigating.
                        await ShowFirstLoadPopup();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The IsZonesAndAppliancesRefreshing check stops a second pull from starting another load
        /// while one is in flight; this method sets the flag but never clears it.
        /// </summary>
        public void ExecuteRefreshZonesAndAppliancesCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteRefreshZonesAndAppliancesCommand. Hub Id: " + SelectedHub?.HubId, this);
            try
            {
                if (!IsZonesAndAppliancesRefreshing)
                {
                    IsZonesAndAppliancesRefreshing = true;
                    GetZonesAndAppliances();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Passes null, which ExecuteOpenTsiEnergyUsageCommand does not read.
        /// </summary>
        void OpenEnergyReports()
        {
            ExecuteOpenTsiEnergyUsageCommand(null);
        }

        /// <summary>
        /// A Hub argument replaces SelectedHub; any other argument keeps the current selection.
        /// Service users get a context dialog of actions for the hub, while other users go straight
        /// to hub settings.
        /// </summary>
        async void ExecuteOpenHubSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (obj is Hub)
                    {
                        SelectedHub = obj as Hub;
                    }

                    Logger.LogEvent("User has pressed open hub settings button. Hub Id: " + SelectedHub?.HubId, this);

                    // With no hub selected, the command only logs and restores CanNavigate.
                    if(SelectedHub != null)
                    {
                        Logger.CurrentSelectedHubId = SelectedHub.HubId;
                        if ((Application.Current as App).UserIsService)
                        {
                            DialogConfig contextDialogConfig = new();
                            List<ButtonConfig> dialogItems = new()
                            {
                                new()
                                {
                                    Text = LanguageResources.HubSettings,
                                    ButtonAction = async () =>
                                    {
                                        await OpenHubSettings();
                                    }
                                }
                            };
                            // The release action is offered only for hubs the user does not reach
                            // through service mode, so such a hub shows two buttons and any other
                            // hub shows three.
                            if(!SelectedHub.UserHasAccessThroughServiceMode)
                            {
                                dialogItems.Add(new()
                                {
                                    Text = LanguageResources.ReleaseHub,
                                    ButtonAction = async () =>
                                    {
                                        await OpenReleaseHub();
                                    }
                                });
                            }
                            dialogItems.Add(new()
                            {
                                Text = LanguageResources.TestHubStatus,
                                ButtonAction = async () =>
                                {
                                    await OpenTestHub();
                                }
                            });
                            contextDialogConfig.Buttons = dialogItems;
                            // The button actions capture no hub themselves; each reads SelectedHub
                            // when it runs.
                            await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
                        }
                        else
                        {
                            await OpenHubSettings();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Passes the hub and the current ShowHubOverview value to the settings page; SelectedHub
        /// must be set, or the HubId access throws.
        /// </summary>
        async Task OpenHubSettings()
        {
            Logger.LogEvent("Executing OpenHubSettings. Hub Id: " + SelectedHub?.HubId, this);
            Logger.CurrentSelectedHubId = SelectedHub.HubId;
            var param = new Dictionary<string, object>
            {
                { "SelectedHub", SelectedHub },
                { "fromOverview", ShowHubOverview }
            };
            await NavigationService.NavigateAsync("HubSettingsPage", param, true);
        }

        /// <summary>
        /// Sends only the hub id to the release page, unlike the settings and test pages, which
        /// receive the whole hub.
        /// </summary>
        async Task OpenReleaseHub()
        {
            Logger.LogEvent("Executing OpenReleaseHub. Hub Id: " + SelectedHub?.HubId, this);
            var param = new Dictionary<string, object>
            {
                { "hubId", SelectedHub.HubId }
            };
            await NavigationService.NavigateAsync("ServiceReleaseHub", param, true);
        }
        /// <summary>
        /// Passes the selected hub object to the hub test page.
        /// </summary>
        async Task OpenTestHub()
        {
            Logger.LogEvent("Executing OpenTestHub. Hub Id: " + SelectedHub?.HubId, this);
            var param = new Dictionary<string, object>
            {
                { "SelectedHub", SelectedHub }
            };
            await NavigationService.NavigateAsync("ServiceTestHub", param, true);
        }

        /// <summary>
        /// Runs synchronously, so CanNavigate is back on as soon as NavigateToOverviewPage returns.
        /// An argument that is not a Hub leaves SelectedHub null, and NavigateToOverviewPage then
        /// logs the resulting exception.
        /// </summary>
        void ExecuteHubSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        SelectedHub = obj as Hub;
                        Logger.CurrentSelectedHubId = SelectedHub?.HubId;
                        Logger.LogEvent("User has selected a hub. Hub Id: " + SelectedHub?.HubId, this);
                        NavigateToOverviewPage(false);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, this);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Switches the page into the single hub overview: records the hub id and time zone, picks
        /// the tab, and starts loading zones and appliances. For example, showApplianceList true
        /// with loadList false selects the second tab and marks a refresh in progress without
        /// starting a load.
        /// </summary>
        void NavigateToOverviewPage(bool showApplianceList, bool loadList = true)
        {
            Logger.LogEvent($"Executing {nameof(NavigateToOverviewPage)}. Hub Id: {SelectedHub?.HubId} Show appliance list: {showApplianceList} Load List: {loadList}", this);
            try
            {
                Logger.CurrentSelectedHubId = SelectedHub.HubId;
                (Application.Current as App).TimeZoneForSelectedHub = SelectedHub.TimeZoneName;
                // The first tab is selected unless the appliance list is requested.
                FirstTabSelected = !showApplianceList;
                ShowHubOverview = true;
                // Set even when loadList is false, which blocks
                // ExecuteRefreshZonesAndAppliancesCommand until the flag is cleared elsewhere.
                IsZonesAndAppliancesRefreshing = true;
                if (loadList)
                    GetZonesAndAppliances();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Guarded navigation to the add hub flow, with no parameters.
        /// </summary>
        async void ExecuteOpenAddHub(object obj)
        {
            Logger.LogEvent("User has pressed add hub button.",this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("AddHubVerifyPage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Guarded navigation to the service control hub flow, with no parameters.
        /// </summary>
        async void ExecuteOpenControlHubCommand(object obj)
        {
            Logger.LogEvent("User has pressed open control hub button.", this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("ServiceControlHubVerifyPage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
              
        /// <summary>
        /// Uses Akavache GetAndFetchLatest on the "Hubs" key: a cached list is emitted first, and
        /// the server is called when the predicate allows, so the subscriber can run twice, once
        /// for cached and once for fresh data. Errors from the fetch, such as NoInternetException,
        /// reach HandleError through the error callback.
        /// </summary>
        void GetHubs(bool force = false)
        {
            Logger.LogEvent($"Executing GetHubs.", this);
            try
            {
                BlobCache.LocalMachine.GetAndFetchLatest("Hubs", async () => { return await GetHubsFromServer(); },
                        offset =>
                        {
                            // The offset is when the cached entry was written. An entry written 30
                            // hours ago gives elapsed > 24h and triggers a fetch; one written 2
                            // hours ago is fetched only when force is true.
                            TimeSpan elapsed = DateTimeOffset.Now - offset;
                            return force || elapsed > new TimeSpan(hours: 24, minutes: 0, seconds: 0);
                        }
                    ).Subscribe(hubs =>
                    {
                        if (hubs != null)
                        {
                            // Hubs reached through service mode are left out, and the rest are
                            // sorted by FriendlyName.
                            Hubs = new ObservableCollection<Hub>(hubs.Where(x => x.UserHasAccessThroughServiceMode == false).OrderBy(h => h.FriendlyName));
                        }
                        else
                        {
                            Hubs = new ObservableCollection<Hub>();
                        }
                        // True when the filtered list is empty, including when every hub returned
                        // is a service mode hub.
                        HasNoHubs = Hubs == null || Hubs.Count < 1;
                        Logger.LogEvent($"Successfully got hubs. Number of hubs: {Hubs?.Count}", this);
                    }, 
                        err => HandleError(err, nameof(GetHubs), nameof(MainPageViewModel).ToString())
                    );
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Shows a loading indicator, then opens the appliance page with clones of the tapped
        /// appliance and its zone plus refresh flags. The zone must be in Zones: First throws when
        /// none matches, and the exception is logged without navigating.
        /// </summary>
        async void ExecuteApplianceSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.CurrentSelectedHubId = SelectedHub.HubId;
                    using IDisposable loading = _dialogs.Loading(LanguageResources.Loading, maskType: MaskType.None);
                    // Keeps the loading indicator up for at least 200 ms before the appliance is
                    // resolved and navigation starts.
                    await Task.Delay(200);
                    SelectedAppliance = obj as Appliance;
                    Logger.CurrentSelectedApplianceId = SelectedAppliance?.ApplianceId;
                    Logger.LogEvent($"User has selected an appliance. Hub Id: {SelectedHub?.HubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this);
                    // Matching is on ZoneId, so an appliance whose zone was removed from Zones
                    // stops here with an exception.
                    Zone zone = Zones.First(x => x.ZoneId == SelectedAppliance.ZoneId);

                    var param = new Dictionary<string, object>
                        {
                            { "selectedAppliance", SelectedAppliance.Clone() },
                            { "selectedZone", zone.Clone() },
                            { "zoneTemp", zone.Temperature },
                            { "refreshZone", true},
                            { "refreshTimerDetails", true},
                            { "loadCarousel", true },
                            { "refreshAppliance", true},
                        };
                    await NavigationService.NavigateAsync("ApplianceOverviewPage", param, true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The tab index arrives as the command parameter: "0" selects the first tab and any other
        /// value selects the second. A null parameter throws at ToString, which is logged, and
        /// CanNavigate is still restored.
        /// </summary>
        void ExecuteTabTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    FirstTabSelected = obj.ToString() == "0";
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
