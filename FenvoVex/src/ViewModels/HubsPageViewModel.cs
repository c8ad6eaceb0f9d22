/*
 * Backs the hub list tab: it loads the user's hubs through Akavache's local cache and the API
 * service, filters and sorts them for display, and routes taps and navigation results to other
 * pages. Each time the tab becomes active, the cached list sets HasNoHubs at once, and GetHubs
 * then forces a server fetch whose result replaces Hubs. Incoming navigation parameters can send
 * the user straight to a hub's overview. After the service context dialog, they can instead lead
 * on to the settings, release or test page for SelectedHub. The navigation commands share the
 * CanNavigate flag, so a second tap is ignored while a navigation started here is pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using Prism.Navigation;
using Xamarin.Essentials;
using Command = Xamarin.Forms.Command;

namespace FenvoVex.ViewModels
{
    internal class HubsPageViewModel
        : TabBaseViewModel
    {
        private IAPIService _apiService;
        /// <summary>
        /// Snapshot of App.UserIsService taken when the view model is built; later changes to
        /// App.UserIsService do not reach it, and ExecuteOpenHubSettingsCommand reads
        /// App.UserIsService directly instead.
        /// </summary>
        private bool _UserIsService = App.UserIsService;

        /// <summary>
        /// Filtered, sorted list shown on the page; each GetHubs result replaces it with a new
        /// collection rather than editing it in place.
        /// </summary>
        private ObservableCollection<Hub> _Hubs;
        private Hub _SelectedHub;
        private bool _IsRefreshing;
        /// <summary>
        /// True when the displayed list is null or empty; set first from the cache when the tab
        /// activates and again after each GetHubs result.
        /// </summary>
        private bool _HasNoHubs;

        public ICommand OpenHubSettingsCommand { get; set; }
        public ICommand OpenAddHubCommand { get; set; }
        public ICommand OpenControlHubCommand { get; set; }
        public ICommand OpenZonesPageCommand { get; set; }
        public ICommand HubSelectedCommand { get; set; }
        public ICommand RefreshHubsCommand { get; set; }

        public ObservableCollection<Hub> Hubs
        {
            get => _Hubs;
            set => SetProperty(ref _Hubs, value);
        }

        public Hub SelectedHub
        {
            get => _SelectedHub;
            set => SetProperty(ref _SelectedHub, value);
        }

        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => SetProperty(ref _IsRefreshing, value);
        }

        public bool HasNoHubs
        {
            get => _HasNoHubs;
            set => SetProperty(ref _HasNoHubs, value);
        }

        public bool UserIsService
        {
            get => _UserIsService;
            set => SetProperty(ref _UserIsService, value);
        }

        /// <summary>
        /// Wires each command to its handler and subscribes both activation handlers; Destroy
        /// removes the same two subscriptions.
        /// </summary>
        public HubsPageViewModel(INavigationService navigationService,IAPIService apiService)
            : base(navigationService)
        {
            _apiService = apiService;

            OpenHubSettingsCommand = new Command(ExecuteOpenHubSettingsCommand);
            OpenAddHubCommand = new Command(ExecuteOpenAddHub);
            OpenZonesPageCommand = new Command(ExecuteOpenZonesPageCommand);
            RefreshHubsCommand = new Command(ExecuteRefreshHubsCommand);
            HubSelectedCommand = new Command(ExecuteHubSelectedCommand);
            OpenControlHubCommand = new Command(ExecuteOpenControlHubCommand);

            this.IsActiveChanged += HandleIsActiveTrue;
            this.IsActiveChanged += HandleIsActiveFalse;
        }

        /// <summary>
        /// IsActiveChanged fires on activation and deactivation alike, so this returns early unless
        /// the tab is now active.
        /// </summary>
        async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            try
            {
                if(!IsActive)
                {
                    return;
                }

                // Clears any hub left selected from a previous visit before the list reloads.
                SelectedHub = null;
                // A missing or unreadable "Hubs" entry makes GetObject fail; Catch turns that into
                // an empty list, so HasNoHubs becomes true instead of the handler throwing.
                var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>()));
                HasNoHubs = hubs == null || hubs.Count < 1;

                // Not awaited: GetHubs subscribes and returns, so the finally below runs before
                // any server result arrives.
                GetHubs(true);
            }
            catch (Exception e)
            {
                Logger.LogException(e, "HandleIsActiveTrue", GetType().ToString(), "");
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        void HandleIsActiveFalse(object sender, EventArgs args)
        {
            var active = IsActive;
        }

        /// <summary>
        /// A "selectedHub" parameter with a non-empty HubId sends the user straight on to that
        /// hub's overview, passing showApplianceList only if it was given; without the key, the
        /// service-mode flag for the current hub is cleared.
        /// </summary>
        public async override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("selectedHub"))
                {
                    var showApplianceList = false;
                    SelectedHub = parameters.GetValue<Hub>("selectedHub");
                    if (SelectedHub != null && !string.IsNullOrEmpty(SelectedHub.HubId))
                    {
                        if (parameters.ContainsKey("showApplianceList"))
                        {
                            showApplianceList = parameters.GetValue<bool>("showApplianceList");
                        }
                        await NavigateToOverviewPage(SelectedHub, showApplianceList);
                    }
                }
                else
                {
                    App.CurrentHubInServiceMode = false;
                }
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", GetType().ToString());
            }
        }

        /// <summary>
        /// Acts on the "serviceHubContextResult" key; each case uses SelectedHub as last set by
        /// ExecuteOpenHubSettingsCommand, and unknown codes do nothing.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("serviceHubContextResult"))
                {
                    var result = parameters.GetValue<ServiceHubContextResultCodes>("serviceHubContextResult");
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
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", GetType().ToString());
            }
        }

        /// <summary>
        /// Detaches both handlers added in the constructor, so a destroyed view model no longer
        /// reacts to activation changes.
        /// </summary>
        public override void Destroy()
        {
            this.IsActiveChanged -= HandleIsActiveTrue;
            this.IsActiveChanged -= HandleIsActiveFalse;
        }

        /// <summary>
        /// CanNavigate is cleared for the duration and restored in finally, so repeated taps while
        /// a navigation is pending are ignored and a failure never leaves it stuck at false.
        /// </summary>
        private async void ExecuteOpenHubSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A command parameter that is not a Hub leaves SelectedHub null.
                    SelectedHub = obj as Hub;
                    // Service users first get the context dialog with the same parameters; its
                    // result comes back through OnNavigatedTo, which then opens the settings,
                    // release or test page.
                    if(App.UserIsService)
                    {
                        var navigationParams = new NavigationParameters
                        {
                            { "SelectedHub", SelectedHub },
                            { "fromOverview", true },
                        };

                        await NavigationService.NavigateAsync("DialogServiceHubContext", navigationParams, true, true);
                    }
                    else
                    {
                        await OpenHubSettings();
                    }
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, "ExecuteOpenHubSettingsCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }

            }
        }

        private async Task OpenHubSettings()
        {
            var navigationParams = new NavigationParameters
            {
                { "SelectedHub", SelectedHub },
                { "fromOverview", true },
            };

            await NavigationService.NavigateAsync("HubSettingsPage", navigationParams, true, true);
        }

        /// <summary>
        /// Passes only the id; if SelectedHub is null the dereference throws, and the exception
        /// lands in OnNavigatedTo's catch.
        /// </summary>
        private async Task OpenReleaseHub()
        {
            var navigationParams = new NavigationParameters
            {
                { "hubId", SelectedHub.HubId  },
            };

            await NavigationService.NavigateAsync("ServiceReleaseHub", navigationParams, true, true);
        }

        private async Task OpenTestHub()
        {
            var navigationParams = new NavigationParameters
            {
                { "SelectedHub", SelectedHub },
            };

            await NavigationService.NavigateAsync("ServiceTestHub", navigationParams, true, true);
        }

        /// <summary>
        /// Uses the same CanNavigate guard as the other commands; the tapped item becomes
        /// SelectedHub before navigating.
        /// </summary>
        private async void ExecuteHubSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedHub = obj as Hub;
                    await NavigateToOverviewPage(SelectedHub, false);
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, "ExecuteHubSelectedCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The showApplianceList key is added only when it is true, so otherwise the overview page
        /// sees it absent rather than false.
        /// </summary>
        private async Task NavigateToOverviewPage(Hub selectedHub, bool showApplianceList)
        {
            try
            {
                var navigationParams = new NavigationParameters
                {
                    { "selectedHub", selectedHub },
                };
                if (showApplianceList)
                {
                    navigationParams.Add("showApplianceList", showApplianceList);
                }

                // Stores the hub's time zone app-wide before navigating; a null hub throws here,
                // the exception is logged below, and no navigation happens.
                App.TimeZoneForSelectedHub = selectedHub.TimeZoneName;

                await NavigationService.NavigateAsync("HubOverviewPage", navigationParams, false, true);
            }
            catch (Exception exc)
            {
                Logger.LogException(exc, "NavigateToOverviewPage", GetType().ToString());
            }
        }

        private async void ExecuteOpenAddHub(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // displayInfo is true when Hubs is null or empty, for example before the first
                    // load or for a user with no hubs yet.
                    var navigationParams = new NavigationParameters
                    {
                        {"displayInfo", Hubs == null || Hubs.Count < 1 },
                    };

                    await NavigationService.NavigateAsync("AddHubVerifyPage", navigationParams, true, true);
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, "ExecuteOpenAddHub", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteOpenControlHubCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // No parameters are passed to the verify page.
                    await NavigationService.NavigateAsync("ServiceControlHubVerifyPage", null, true, true);
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, "ExecuteOpenControlHubCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }

            }
        }

        private async void ExecuteOpenZonesPageCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Opens the overview without a selectedHub parameter.
                    await NavigationService.NavigateAsync("HubOverviewPage", null, false, true);
                }
                catch (Exception exc)
                {
                    Logger.LogException(exc, "ExecuteOpenZonesPageCommand", GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Akavache's GetAndFetchLatest emits the cached "Hubs" list first. When the predicate
        /// allows, it then calls GetHubsFromServer and emits and caches the fresh list, so the
        /// subscriber below can run twice.
        /// </summary>
        void GetHubs(bool force = false)
        {
            try
            {
                BlobCache.LocalMachine.GetAndFetchLatest("Hubs", GetHubsFromServer,
                    offset =>
                    {
                        // Example: with force false, a cache entry written 25 hours ago gives
                        // elapsed above 24 hours and triggers a fetch, while one from 2 hours ago
                        // does not; force true always fetches.
                        var elapsed = DateTimeOffset.Now - offset;
                        return force || elapsed > new TimeSpan(24, 0, 0);
                    }).Subscribe(hubs =>
                    {
                        if (hubs != null)
                        {
                            // Hubs the user reaches only through service mode are dropped, and the
                            // rest are ordered by FriendlyName; hubs B, A and a service-mode C
                            // become A, B.
                            Hubs = new ObservableCollection<Hub>(hubs.Where(x => !x.UserHasAccessThroughServiceMode).OrderBy(h => h.FriendlyName));
                        }
                        else
                        {
                            Hubs = new ObservableCollection<Hub>();
                        }

                        HasNoHubs = Hubs == null || Hubs.Count < 1;

                    }, err =>
                    {
                        // Fetch failures, including NoInternetException from GetHubsFromServer,
                        // arrive here rather than in the catch below, which only sees errors
                        // raised while subscribing.
                        HandleError(err, "GetHubs", GetType().ToString());
                    });
            }
            catch (Exception e)
            {
                Logger.LogException(e, "GetHubs", GetType().ToString());
            }
        }

        public async Task<List<Hub>> GetHubsFromServer()
        {
            Logger.LogEvent(string.Format($"Calling API to get hubs from server"), "GetHubsFromServer", GetType().ToString());

            // Any access level other than full internet counts as offline; the throw reaches
            // GetHubs' error callback, and any list already emitted from the cache stays
            // displayed.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new NoInternetException("No internet connection - cant get hubs from server");
            }
            return await _apiService.GetHubs();
        }

        /// <summary>
        /// Forces a server fetch; GetHubs returns without waiting for it, so finally resets
        /// IsRefreshing as soon as the subscription starts.
        /// </summary>
        public void ExecuteRefreshHubsCommand(object obj)
        {
            try
            {
                IsRefreshing = true;
                GetHubs(true);
            }
            catch (Exception e)
            {
                Logger.LogException(e, "ExecuteRefreshHubsCommand", GetType().ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            try
            {
                // Only on iOS does resuming the app force a fresh fetch.
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    GetHubs(true);
                }
            }
            catch(Exception exc)
            {
                HandleError(exc, "OnResume", GetType().ToString());
            }
        }
    }
}
