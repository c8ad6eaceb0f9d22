/*
 * Shows one hub's zones and products on two tabs and routes taps to the pages for zones,
 * appliances, energy usage and hub settings. On navigation or refresh, GetZonesAndAppliances first
 * renders zones cached under the hub's id. RefreshZonesFromServer then fetches zones and appliance
 * telemetry from the API and writes them to the cache. UpdateListItems reads the telemetry back
 * from that cache, so each cache write must come before the display rebuild. Navigation handlers
 * share the CanNavigate flag to block overlapping taps, and IsRefreshing keeps loads from
 * overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using FenvoVex.Resx;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class HubOverviewPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only in RefreshZonesFromServer, for the zone list and the appliance telemetry of
        /// the selected hub.
        /// </summary>
        private IAPIService _apiService;

        /// <summary>
        /// All commands are assigned once in the constructor. Every navigating handler checks
        /// CanNavigate, clears it while it runs and restores it in a finally block, so a second tap
        /// during navigation is ignored.
        /// </summary>
        public ICommand ZoneSelectedCommand { get; set; }
        public ICommand OpenEnergyUsageCommand { get; set; }
        public ICommand ApplianceSelectedCommand { get; set; }
        public ICommand TabTappedCommand { get; set; }
        public ICommand OpenAddHubCommand { get; set; }
        public ICommand OpenHubSettingsCommand { get; set; }
        public ICommand AddProductZoneCommand { get; set; }
        public ICommand RefreshCommand { get; set; }
        
        /// <summary>
        /// Set from the "selectedHub" navigation parameter in OnNavigatingTo and possibly swapped
        /// for the cached copy in OnNavigatedTo. Its HubId keys every cache entry ("Zones{id}",
        /// "ApplianceTelemetry{id}") and every API call here, so a null hub makes each load or
        /// navigation step throw into its catch block.
        /// </summary>
        private Hub _SelectedHub;
        public Hub SelectedHub
        {
            get { return _SelectedHub; }
            set { SetProperty(ref _SelectedHub, value); }
        }

        /// <summary>
        /// True shows the zones tab and false the products tab. It starts true and changes on tab
        /// taps or when the "showApplianceList" parameter is true.
        /// </summary>
        private bool _FirstTabSelected;
        public bool FirstTabSelected
        {
            get { return _FirstTabSelected; }
            set { SetProperty(ref _FirstTabSelected, value); }
        }

        /// <summary>
        /// Holds the plain products label until UpdateListItems appends the heating appliance
        /// count.
        /// </summary>
        private string _AppliancesTabText;
        public string AppliancesTabText
        {
            get { return _AppliancesTabText; }
            set { SetProperty(ref _AppliancesTabText, value); }
        }

        /// <summary>
        /// Serves both as bound refresh state and as the re-entry guard checked by
        /// ExecuteRefreshCommand and OnNavigatedTo. It is cleared in the finally blocks of the load
        /// path.
        /// </summary>
        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        /// <summary>
        /// Flat list of heating and hot water zones. ExecuteApplianceSelectedCommand searches it to
        /// find an appliance's zone.
        /// </summary>
        private ObservableCollection<Zone> _Zones;
        public ObservableCollection<Zone> Zones
        {
            get { return _Zones; }
            set { SetProperty(ref _Zones, value); }
        }
        /// <summary>
        /// Copied from App.UserIsService once, when the view model is built; later changes to the
        /// app flag do not reach it.
        /// </summary>
        private bool _UserIsService = App.UserIsService;
        public bool UserIsService
        {
            get { return _UserIsService; }
            set { SetProperty(ref _UserIsService, value); }
        }

        /// <summary>
        /// Zones split under two localized headers, one for heating zones and one for hot water
        /// zones, and rebuilt on every UpdateListItems.
        /// </summary>
        private ObservableCollection<Grouping<string, Zone>> _ZonesGrouped;
        public ObservableCollection<Grouping<string, Zone>> ZonesGrouped
        {
            get { return _ZonesGrouped; }
            set { SetProperty(ref _ZonesGrouped, value); }
        }

        /// <summary>
        /// Holds only appliances from heating zones. Hot water cylinders appear on the zones tab
        /// but never here.
        /// </summary>
        private ObservableCollection<Appliance> _Appliances;
        public ObservableCollection<Appliance> Appliances
        {
            get { return _Appliances; }
            set { SetProperty(ref _Appliances, value); }
        }

        private ObservableCollection<Grouping<string, Appliance>> _AppliancesGrouped;
        public ObservableCollection<Grouping<string, Appliance>> AppliancesGrouped
        {
            get { return _AppliancesGrouped; }
            set { SetProperty(ref _AppliancesGrouped, value); }
        }

        private Zone _SelectedZone;
        public Zone SelectedZone
        {
            get { return _SelectedZone; }
            set { SetProperty(ref _SelectedZone, value); }
        }

        private Appliance _SelectedAppliance;
        public Appliance SelectedAppliance
        {
            get { return _SelectedAppliance; }
            set { SetProperty(ref _SelectedAppliance, value); }
        }

        /// <summary>
        /// Recomputed in the finally block of UpdateListItems from the Zones count, so it tracks
        /// the last display rebuild.
        /// </summary>
        private bool _HasNoZones;
        public bool HasNoZones
        {
            get { return _HasNoZones; }
            set { SetProperty(ref _HasNoZones, value); }
        }

        /// <summary>
        /// Recomputed in the finally block of UpdateListItems from the Appliances count.
        /// </summary>
        private bool _HasNoAppliances;
        public bool HasNoAppliances
        {
            get { return _HasNoAppliances; }
            set { SetProperty(ref _HasNoAppliances, value); }
        }

        /// <summary>
        /// Starts on the zones tab with the tab label carrying no count. Data loading waits for
        /// OnNavigatedTo.
        /// </summary>
        public HubOverviewPageViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
            TabTappedCommand = new Command(ExecuteTabTappedCommand);
            OpenEnergyUsageCommand = new Command(ExecuteOpenEnergyUsageCommand);
            OpenAddHubCommand = new Command(ExecuteOpenAddHub);
            OpenHubSettingsCommand = new Command(ExecuteOpenHubSettingsCommand);
            AddProductZoneCommand = new Command(ExecuteAddProductZoneCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
            FirstTabSelected = true;
            AppliancesTabText = LanguageResources.ProductsUppercase;
        }

        /// <summary>
        /// Opens the energy report scoped to the hub level and asks it to load fresh data from the
        /// server. A null SelectedHub throws while the parameters are built, and the exception is
        /// logged.
        /// </summary>
        public async void ExecuteOpenEnergyUsageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters parameters = new NavigationParameters
                    {
                        {"title", SelectedHub.FriendlyName},
                        {"hubId", SelectedHub.HubId },
                        {"openedAtLevel", EnergyUsageReportOpenedAtLevel.Hub },
                        {"loadData", true },
                        {"forceRefreshFromServer", true }
                    };
                    await NavigationService.NavigateAsync("EnergyUsageReportPage", parameters, true, animated: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenEnergyUsageCommand), typeof(HubOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// GetZonesAndAppliances only posts work to the main thread and returns at once. This try
        /// block therefore sees only failures while posting; errors inside the load are handled
        /// there.
        /// </summary>
        public void ExecuteRefreshCommand(object obj)
        {
            try
            {
                if (!IsRefreshing)
                {
                    // IsRefreshing is raised before the work is queued, so repeated triggers from
                    // OnResume or the command are dropped until the queued load's finally clears
                    // it.
                    UpdateDisplayAsRefreshing();
                    GetZonesAndAppliances();
                }
                
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteRefreshCommand), typeof(HubOverviewPageViewModel).ToString());
            }
        }

        private void UpdateDisplayAsRefreshing()
        {
            IsRefreshing = true;
        }

        /// <summary>
        /// Opens the hub verification page with "displayInfo" set to false.
        /// </summary>
        private async void ExecuteOpenAddHub(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters parameters = new NavigationParameters
                    {
                        {"displayInfo", false }
                    };
                    await NavigationService.NavigateAsync("AddHubVerifyPage", parameters, true, animated: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenAddHub), typeof(HubOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        } 

        /// <summary>
        /// Service users get a context dialog instead of the settings page. That dialog's choice
        /// comes back through OnNavigatedTo as "serviceHubContextResult", which then calls
        /// OpenHubSettings, OpenReleaseHub or OpenTestHub.
        /// </summary>
        private async void ExecuteOpenHubSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Reads the live App flag rather than the UserIsService copy taken at
                    // construction.
                    if (App.UserIsService)
                    {
                        NavigationParameters parameters = new NavigationParameters
                        {
                            {"SelectedHub", SelectedHub },
                            {"fromOverview",true }
                        };

                        // Open the Service Hub Context
                        await NavigationService.NavigateAsync("DialogServiceHubContext", parameters, true, animated: true);
                    }
                    else //user is not service, just go to hub settings
                    {
                        await OpenHubSettings();
                    }
                    
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenHubSettingsCommand), typeof(HubOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Shared by the non-service path and the HubSettings result of the service dialog. It does
        /// not touch CanNavigate; the caller decides whether a guard applies.
        /// </summary>
        private async Task OpenHubSettings()
        {
            NavigationParameters parameters = new NavigationParameters
            {
                {"SelectedHub", SelectedHub },
                {"fromOverview",true }
            };

            await NavigationService.NavigateAsync("HubSettingsPage", parameters, true, animated: true);
        }

        /// <summary>
        /// Passes only the hub id, unlike OpenTestHub and OpenHubSettings, which pass the whole Hub
        /// object.
        /// </summary>
        private async Task OpenReleaseHub()
        {
            NavigationParameters parameters = new NavigationParameters
            {
                { "hubId", SelectedHub.HubId },
            };

            await NavigationService.NavigateAsync("ServiceReleaseHub", parameters, true, animated: true);
        }

        private async Task OpenTestHub()
        {
            NavigationParameters parameters = new NavigationParameters
            {
                {"SelectedHub", SelectedHub }
            };
            await NavigationService.NavigateAsync("ServiceTestHub", parameters, true, animated: true);
        }

        /// <summary>
        /// Opens the page for adding a zone or product to this hub, passing only its id.
        /// </summary>
        private async void ExecuteAddProductZoneCommand(object obj)
        {
            if(CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters parameters = new NavigationParameters
                    {
                        {"hubId", SelectedHub.HubId }
                    };
                    await NavigationService.NavigateAsync("AddZoneAppliance", parameters, true, animated: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAddProductZoneCommand), typeof(HubOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The loading overlay is disposed when the using block ends, so it stays up
                    // until navigation finishes or an exception leaves the block.
                    using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black))
                    {                      
                        // If obj is not a Zone, SelectedZone becomes null and the next line
                        // throws. That exception is logged and CanNavigate is restored.
                        SelectedZone = obj as Zone;

                        // Heating zones open the zone page directly with a clone. Any other zone
                        // type is a hot water zone, whose first appliance (the cylinder) decides
                        // the target page.
                        if (SelectedZone.ZoneType == Constants.ZoneType.Heating.ToString())
                        {
                            NavigationParameters parameters = new NavigationParameters
                            {
                                {"selectedZone", SelectedZone.Clone() },
                                {"zoneTemp", SelectedZone.Temperature },
                                {"refreshZone",true }
                            };

                            await NavigationService.NavigateAsync("ZoneOverviewPage", parameters, true, animated: true);                           
                        }
                        else
                        {
                            // Looks the zone up in the cached list rather than in Zones. A missing
                            // cache entry yields an empty list, so First below throws and the
                            // exception is logged.
                            List<Zone> zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedHub.HubId}")
                                                .Catch((Exception ex) =>
                                                {
                                                    return Observable.Return<List<Zone>>(new List<Zone>());
                                                });
                            if (zones != null)
                            {
                                Zone cylinderZone = zones.First(x => x.ZoneId == SelectedZone.ZoneId);
                                if (cylinderZone != null)
                                {
                                    Appliance cylinderAppliance = cylinderZone.Appliances.First();
                                    if(cylinderAppliance != null)
                                    {
                                        NavigationParameters parameters = new NavigationParameters
                                        {
                                            {"selectedAppliance", cylinderAppliance.Clone() },
                                            {"selectedZone", cylinderZone.Clone() },                                        
                                        };
                                        // A heat pump cylinder goes to its own overview page;
                                        // every other cylinder type goes to the generic hot water
                                        // page.
                                        string nextPage = cylinderAppliance.ApplianceType == Constants.ApplianceTypes.HeatPumpHWC.ToString() ? "HeatPumpHwcOverviewPage" : "HotWaterOverviewPage";
                                        await NavigationService.NavigateAsync(nextPage, parameters, true, animated: true);
                                    }
                                }
                            }
                        }                       
                    } 
                    
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteZoneSelectedCommand), typeof(HubOverviewPageViewModel).ToString());
                }                
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteApplianceSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black))
                    {
                        // The appliance is read only after a fixed half-second wait, with the
                        // loading overlay already shown.
                        await Task.Delay(500);
                        SelectedAppliance = obj as Appliance;
                        // Finds the appliance's zone by ZoneId in the flat Zones list. No match
                        // throws, and the exception is logged without navigating.
                        Zone zone = Zones.First(x => x.ZoneId == SelectedAppliance.ZoneId);
                        NavigationParameters parameters = new NavigationParameters
                        {
                            {"selectedAppliance", SelectedAppliance.Clone() },
                            {"selectedZone", zone.Clone() },
                            {"refreshTimerDetails", true },
                            {"loadCarousel", true }
                        };
                        await NavigationService.NavigateAsync("ApplianceOverviewPage", parameters, true, animated: true);
                    }                            
                    
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteApplianceSelectedCommand), typeof(HubOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private void ExecuteTabTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {                   
                    // The tapped tab index arrives as an object, so "0" selects the zones tab and
                    // any other value the products tab. A null obj throws, is logged and leaves
                    // the tab unchanged.
                    FirstTabSelected = obj.ToString() == "0";
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteTabTappedCommand), typeof(HubOverviewPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }        

        /// <summary>
        /// Runs before OnNavigatedTo, so the hub and tab chosen here are in place when the data
        /// load starts.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            try
            {
                if (parameters.ContainsKey("showApplianceList"))
                {
                    // A false value leaves the current tab unchanged; only true switches to the
                    // products tab.
                    if (parameters.GetValue<bool>("showApplianceList") == true)
                    {
                        FirstTabSelected = false;
                    }
                }
                if (parameters.ContainsKey("selectedHub"))
                {
                    SelectedHub = parameters.GetValue<Hub>("selectedHub");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(HubOverviewPageViewModel).ToString());
            }
        }

        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            
            try
            {
                // Cleared on every arrival, so a zone or appliance picked before navigating away
                // is not still selected on return.
                SelectedZone = null;
                SelectedAppliance = null;

                // The load is skipped when the service context dialog returns a result, because
                // that branch navigates on to another page below. It is also skipped while a load
                // is already running.
                if (SelectedHub != null && !parameters.ContainsKey("serviceHubContextResult") && !IsRefreshing)
                {
                    UpdateDisplayAsRefreshing();
                    GetZonesAndAppliances(true);
                }


                // Swaps SelectedHub for the cached Hub with the same HubId, so values such as
                // NumberOfZones written by RefreshZonesFromServer show up. The queued load keys on
                // the same HubId, so the swap does not change which cache entries it reads.
                if (parameters.ContainsKey("loadHubFromCache"))
                {
                    if (parameters.GetValue<bool>("loadHubFromCache") && SelectedHub != null)
                    {
                        List<Hub> hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                                .Catch((Exception ex) =>
                                {
                                    return Observable.Return<List<Hub>>(new List<Hub>());
                                });
                        if (hubs == null)
                        {
                            hubs = new List<Hub>();
                        }
                        Hub hubToSelectFromCache = hubs.FirstOrDefault(x => x.HubId == SelectedHub.HubId);
                        if (hubToSelectFromCache != null)
                        {
                            SelectedHub = hubToSelectFromCache;
                        }
                    }
                }

                if (parameters.ContainsKey("serviceHubContextResult"))
                {
                    // Result codes other than the three handled cases do nothing here.
                    ServiceHubContextResultCodes result = parameters.GetValue<ServiceHubContextResultCodes>("serviceHubContextResult");
                    switch (result)
                    {
                        case ServiceHubContextResultCodes.HubSettings:
                            await OpenHubSettings();
                            break;
                        case ServiceHubContextResultCodes.ReleaseHub:
                            await OpenReleaseHub();
                            break;
                        case ServiceHubContextResultCodes.TestHub:
                            await OpenTestHub();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(HubOverviewPageViewModel).ToString());
            }
        }

        /// <summary>
        /// The load runs inside BeginInvokeOnMainThread so the bound collections are replaced on
        /// the UI thread. The caller returns before any data arrives.
        /// </summary>
        private void GetZonesAndAppliances(bool force = false)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A missing cache key or a read failure becomes an empty list. A first visit
                    // therefore shows nothing until the server replies.
                    List<Zone> zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedHub.HubId}")
                                .Catch((Exception ex) =>
                                {
                                    return Observable.Return<List<Zone>>(new List<Zone>());
                                });
                    // Cached zones are shown before the API call, so the page fills without
                    // waiting on the network.
                    if (zones != null && zones.Count > 0)
                    {
                        // Update the display list items from any existing cached zones
                        await UpdateListItems(zones);
                    }

                    // Attempt to get zones from the API
                    await RefreshZonesFromServer(zones == null || zones.Count < 1);
                }
                catch (Exception ex)
                {
                    // Whatever happens, IsRefreshing is cleared in the finally block below so
                    // later refreshes are not blocked.
                    HandleError(ex, nameof(GetZonesAndAppliances), typeof(HubOverviewPageViewModel).ToString());
                }
                finally
                {
                    IsRefreshing = false;
                }
            });
        }

        /// <summary>
        /// Fetches zones and then telemetry, writing each to the cache before UpdateListItems reads
        /// it back. firstTimeLoaded is true only when the cache held no zones. In that case the
        /// server zones are shown at once with zone errors suppressed, because no telemetry has
        /// been fetched yet.
        /// </summary>
        private async Task RefreshZonesFromServer(bool firstTimeLoaded = false)
        {
            try
            {
                Logger.LogEvent($"Calling API to refresh zones from server", nameof(RefreshZonesFromServer), typeof(HubOverviewPageViewModel).ToString());
                // Without internet access nothing is fetched, and the display keeps whatever
                // cached zones were rendered.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    List<Zone> zonesAndAppliances = await _apiService.GetZonesForHub(SelectedHub.HubId);
                    
                        // A null zone list from the API leaves both the cache and the display as
                        // they were.
                        if (zonesAndAppliances != null)
                        {
                        Logger.LogEvent($"Zones returned from server", nameof(RefreshZonesFromServer), typeof(HubOverviewPageViewModel).ToString());
                        // Insert/OVerwrite the cached zones and appliances list
                        await BlobCache.LocalMachine.InsertObject<List<Zone>>($"Zones{SelectedHub.HubId}", zonesAndAppliances);
                            // Keeps the cached hub list's zone count in step with the server. For
                            // example, 3 zones returned sets NumberOfZones to 3 on the matching
                            // hub. A hub missing from the cache is left out and nothing is
                            // written.
                            List<Hub> hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                                                .Catch((Exception ex) =>
                                                {
                                                    return Observable.Return<List<Hub>>(new List<Hub>());
                                                });

                        if (hubs == null)
                        {
                            hubs = new List<Hub>();
                        }
                        Hub hubToUpdate = hubs.FirstOrDefault(x => x.HubId == SelectedHub.HubId);
                            if (hubToUpdate != null)
                            {
                                hubToUpdate.NumberOfZones = zonesAndAppliances.Count;
                                await BlobCache.LocalMachine.InsertObject<List<Hub>>("Hubs", hubs);
                            }

                            // Update the display list items from what has just been returned from the server
                            if (firstTimeLoaded)
                            {
                                await UpdateListItems(zonesAndAppliances, firstTimeLoaded: firstTimeLoaded);
                            }
                                
                            // Flattens appliances from every zone, hot water cylinders included,
                            // so one telemetry request covers the whole hub.
                            List<Appliance> allAppliances = zonesAndAppliances.SelectMany(x => x.Appliances).ToList();

                            if (allAppliances.Count > 0) // Get the telemetry for appliances
                            {                               
                                try
                                {
                                    try
                                    {
                                        Logger.LogEvent($"Hub has {allAppliances.Count} appliances.  Calling API to get telem", nameof(RefreshZonesFromServer), typeof(HubOverviewPageViewModel).ToString());
                                        // Requests telemetry for every appliance id of the hub. If
                                        // this call, the cache write or the count log fails, the
                                        // catch below drops the cached telemetry.
                                        List<ApplianceOverview> applianceTelem = await _apiService.GetApplianceOverview(SelectedHub.HubId, allAppliances.Select(x => x.ApplianceId).ToList());
                                        
                                            // Insert/Overwrite the cached telem data
                                            await BlobCache.LocalMachine.InsertObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedHub.HubId}", applianceTelem);
                                        Logger.LogEvent($"Telem count returned: {applianceTelem.Count}", nameof(RefreshZonesFromServer), typeof(HubOverviewPageViewModel).ToString());
                                    }
                                    catch (Exception e)
                                    {
                                        // Removing the entry makes UpdateListItems find no
                                        // telemetry, so heating zones with appliances show
                                        // ZoneError.All and cylinders show an error, instead of
                                        // stale readings.
                                        await BlobCache.LocalMachine.Invalidate($"ApplianceTelemetry{SelectedHub.HubId}");
                                        Logger.LogException(e, nameof(GetZonesAndAppliances), typeof(HubOverviewPageViewModel).ToString());
                                    }
                                }
                                finally
                                {
                                    // Update the display with the returned telemetry data
                                    await UpdateListItems(zonesAndAppliances, firstTimeLoaded: false);
                                }
                            }
                            else
                            {
                                // With no appliances, the cached telemetry is dropped. On this
                                // branch the display is not rebuilt from the server zones.
                                await BlobCache.LocalMachine.Invalidate($"ApplianceTelemetry{SelectedHub.HubId}");
                            }
                        }
                    }
            }
            catch (Exception ex)
            {
                // Any failure drops cached telemetry and rebuilds the lists from cached zones.
                // Passing null makes UpdateListItems reload them from the cache. The empty catch
                // keeps a second failure from escaping the handler.
                HandleError(ex, nameof(RefreshZonesFromServer), typeof(HubOverviewPageViewModel).ToString());

                // Invalidate the cached appliance telemetry
                try
                {
                    await BlobCache.LocalMachine.Invalidate($"ApplianceTelemetry{SelectedHub.HubId}");

                    // Empty the list and update the display
                    await UpdateListItems(null, false);
                }
                catch { }
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fills display fields on each Zone and Appliance in place from the cached telemetry, then
        /// replaces all four bound collections. A null zone list means reload from the cache, and
        /// an empty or missing cache gives empty lists. firstTimeLoaded suppresses zone errors, for
        /// when telemetry has not been requested yet.
        /// </summary>
        private async Task UpdateListItems(List<Zone> zonesAndAppliances, bool firstTimeLoaded = false)
        {
            try
            {
                if (zonesAndAppliances == null)
                {
                    zonesAndAppliances = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedHub.HubId}")
                                .Catch((Exception ex) =>
                                {
                                    return Observable.Return<List<Zone>>(new List<Zone>());
                                });
                    if(zonesAndAppliances == null)
                    {
                        zonesAndAppliances = new List<Zone>();
                    }
                }

                // Telemetry always comes from the cache, never from a parameter. Callers must
                // therefore insert or invalidate it before calling. A missing key becomes an empty
                // list.
                List<ApplianceOverview> applianceTelem = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedHub.HubId}")
                                .Catch((Exception ex) =>
                                {
                                    return Observable.Return<List<ApplianceOverview>>(new List<ApplianceOverview>());
                                });
                Console.WriteLine("_______APPLIANCE TELEM COUNT UPDATING DISPLAY " + applianceTelem?.Count);
                if (applianceTelem == null)
                {
                    applianceTelem = new List<ApplianceOverview>();
                }

                foreach (Zone zone in zonesAndAppliances)
                {
                    // Update zone appliances telemetry (if we have any)                  
                    if (zone.ZoneType == Constants.ZoneType.Heating.ToString())
                    {
                        // Builds the count line with a singular or plural word. For example, 1
                        // appliance gives "1 " plus ProductLowercase, and 3 gives "3 " plus
                        // ProductsLowercase.
                        zone.ZoneSubText = $"{zone.Appliances.Count} {(zone.Appliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";

                        // Telemetry is matched to the zone by its ZoneId, not by the zone's
                        // appliance list.
                        List<ApplianceOverview> zoneAppliances = applianceTelem.Where(x=>x.ZoneId == zone.ZoneId).ToList();
                        zone.HasTelemetry = zoneAppliances.Count > 0;

                        // If we have not got telemetry for all the appliances in this zone set an error indicator
                        if (!firstTimeLoaded && zoneAppliances.Count != zone.Appliances.Count)
                        {
                            // Compares telemetry and appliance counts. With 3 appliances, 0
                            // telemetry entries gives All, 2 gives Partial and 3 gives None.
                            // During a first load the error is always None.
                            zone.ZoneError = zoneAppliances.Count == 0 ? ZoneError.All : ZoneError.Partial;
                        }
                        else
                        {
                            zone.ZoneError = ZoneError.None;
                        }


                        if (zoneAppliances.Count > 0)
                        {
                            ApplianceOverview compareValue = zoneAppliances.First();
                            // Differing modes show Mixed unless every appliance has the TimerMode
                            // flag. For example, Boost and Normal without the flag give Mixed,
                            // while HomeAllDay and UserTimer both flagged fall through to the next
                            // branch.
                            bool notAllModesTheSame = zoneAppliances.Count(x => x.ModeToDisplay == compareValue.ModeToDisplay) != zoneAppliances.Count;
                            bool allTimerMode = zoneAppliances.Count(x => x.ApplianceModes.HasFlag(EApplianceModes.TimerMode)) == zoneAppliances.Count;

                            if(notAllModesTheSame && !allTimerMode)
                            {
                                zone.ModeToDisplay = Constants.Mode.Mixed;
                            }
                            else
                            {
                                // The zone takes the first appliance's mode, with HomeAllDay,
                                // OutAllDay and UserTimer all shown as Timer.
                                zone.ModeToDisplay = compareValue.ModeToDisplay == Constants.Mode.HomeAllDay || compareValue.ModeToDisplay == Constants.Mode.OutAllDay || compareValue.ModeToDisplay == Constants.Mode.UserTimer ? Constants.Mode.Timer : compareValue.ModeToDisplay;
                            }                
                            // Zone temperature is the integer mean of the room temperatures of
                            // appliances that reported one, each value truncated before summing,
                            // or 7 when none did. For example, readings 20.6, 21.4 and none give
                            // (20 + 21) / 2 = 20.
                            var roomTemperatureReadings = zoneAppliances.Where(x => x.RoomTemperature.HasValue).ToList();
                            zone.Temperature = roomTemperatureReadings.Count > 0 ? roomTemperatureReadings.Sum(x => (int)x.RoomTemperature.Value) / roomTemperatureReadings.Count : 7;
                            zone.TemperatureString = $"{zone.Temperature}˚";

                            // Appliances with matching telemetry get its mode, extra mode text and
                            // setpoint; the rest are flagged as having none.
                            foreach (Appliance appliance in zone.Appliances)
                            {
                                ApplianceOverview applianceTelemetry = zoneAppliances.Where(x => x.ApplianceId == appliance.ApplianceId).FirstOrDefault();
                                if (applianceTelemetry != null)
                                {
                                    appliance.HasTelemetry = true;
                                    appliance.ModeToDisplay = applianceTelemetry.ModeToDisplay;
                                    appliance.ExtraModeDetailsToDisplay = applianceTelemetry.ModeExtraInfo;
                                    // The setpoint is truncated to an int, so 21.7 becomes 21, and
                                    // a missing setpoint becomes 7.
                                    appliance.CurrentSetpointTemperature = (int)(applianceTelemetry.ActiveSetPointTemperature ?? 7);
                                }
                                else
                                {
                                    appliance.HasTelemetry = false;
                                }
                            }
                        }
                        else
                        {
                            // A heating zone with no telemetry at all marks each of its appliances
                            // as having none.
                            foreach (Appliance appliance in zone.Appliances)
                            {
                                appliance.HasTelemetry = false;
                            }
                        }
                    }

                    //-- Hot water Zone ----------------
                    else
                    {
                        // A hot water zone takes its name and subtext from its first appliance. A
                        // zone with no appliances is left unchanged.
                        Appliance cylinderAppliance = zone.Appliances.FirstOrDefault();

                        if(cylinderAppliance != null)
                        {
                            zone.ZoneName = cylinderAppliance.FriendlyName;
                            zone.ZoneSubText = cylinderAppliance.ApplianceId;

                            ApplianceOverview applianceTelemetry = applianceTelem.Where(x => x.ApplianceId == cylinderAppliance.ApplianceId).FirstOrDefault();
                            zone.HasTelemetry = applianceTelemetry != null;

                            // A cylinder with no telemetry is shown as fully in error unless this
                            // is the first load.
                            if (firstTimeLoaded || zone.HasTelemetry)
                            {
                                zone.ZoneError = ZoneError.None;
                            }
                            else
                            {
                                zone.ZoneError = ZoneError.All;
                            }

                            if(applianceTelemetry != null)
                            {                                
                                // The displayed cylinder temperature follows the active mode's
                                // temperature field, and a missing value becomes 0. For example,
                                // Normal with NormalTemperature 55 gives 55. Holiday is fixed at 7
                                // and any other mode at 0.
                                switch (applianceTelemetry.ModeToDisplay)
                                {
                                    case Mode.Normal:
                                        zone.Temperature = applianceTelemetry.NormalTemperature ?? 0;
                                        break;
                                    case Mode.Hygiene:
                                        zone.Temperature = applianceTelemetry.HygieneTemperature ?? 0;
                                        break;
                                    case Mode.Boost:
                                        zone.Temperature = applianceTelemetry.BoostTemperature ?? 0;
                                        break;
                                    case Mode.Holiday:
                                        zone.Temperature = 7;
                                        break;
                                    default:
                                        zone.Temperature = 0;
                                        break;
                                }
                                // Zero is shown as "--˚" rather than "0˚". For example, a Normal
                                // cylinder with no NormalTemperature displays "--˚".
                                zone.TemperatureString = $"{(zone.Temperature > 0 ? zone.Temperature.ToString() : "--")}˚";
                                zone.ModeToDisplay = applianceTelemetry.ModeToDisplay; 
                            }                            
                        }
                    }
                }

                // Zones are sorted by name and then split under a heating or hot water header.
                // GroupBy keeps the sorted order inside each group. The groups are ordered by
                // descending header text, so which comes first depends on the localized strings.
                var groupedZonesByName = zonesAndAppliances.OrderBy(zone => zone.ZoneName).GroupBy(zone => (zone.ZoneType == Constants.ZoneType.Heating.ToString() ? LanguageResources.ZonesUppercase : LanguageResources.HotWaterUppercase)).OrderByDescending(zoneGroup => zoneGroup.Key).Select(zoneGroup => new Grouping<string, Zone>(zoneGroup.Key, zoneGroup));

                Zones = new ObservableCollection<Zone>(zonesAndAppliances);
                ZonesGrouped = new ObservableCollection<Grouping<string, Zone>>(groupedZonesByName);

                var appliances = zonesAndAppliances.Where(z => z.ZoneType == Constants.ZoneType.Heating.ToString()).SelectMany(z => z.Appliances).ToList();
                // Heating appliances are sorted by friendly name and grouped under their
                // upper-cased zone name. Groups appear in the order their first appliance occurs
                // in that sorted list.
                var groupedApplianceByName = appliances.OrderBy(appliance => appliance.FriendlyName).GroupBy(appliance => appliance.ZoneName.ToUpper()).Select(applianceGroup => new Grouping<string, Appliance>(applianceGroup.Key, applianceGroup));
                
                Appliances = new ObservableCollection<Appliance>(appliances);
                AppliancesGrouped = new ObservableCollection<Grouping<string, Appliance>>(groupedApplianceByName);
                // The tab label gains a count only when there are appliances. For example, 4
                // appliances gives ProductsUppercase followed by " (4)".
                AppliancesTabText = appliances.Count > 0 ? $"{LanguageResources.ProductsUppercase} ({appliances.Count})" : LanguageResources.ProductsUppercase;



            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(UpdateListItems), typeof(HubOverviewPageViewModel).ToString());
            }
            finally
            {
                // Runs even after an error, so the empty-state flags reflect whatever collections
                // were last assigned.
                HasNoAppliances = Appliances.Count < 1;
                HasNoZones = Zones.Count < 1;
            }
        }

        /// <summary>
        /// Reuses the refresh command on app resume. Its IsRefreshing check prevents a second load
        /// while one is running.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            try
            {
                ExecuteRefreshCommand(null);
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(OnResume), typeof(HubOverviewPageViewModel).ToString());
            }
        }
    }
}
