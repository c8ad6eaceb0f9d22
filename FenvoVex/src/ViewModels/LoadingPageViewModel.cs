/*
 * Picks the first screen after startup and navigates there when a NavigateToMessage arrives. The
 * constructor subscribes to that message, and DoNavigation reads the cached user and the minimum
 * app version. It then routes to the update page, the login page or a main page, setting login and
 * role state on the App instance. For logged-in users it passes a cached default hub as a
 * navigation parameter and starts several App-level follow-ups. The subscription is removed after
 * one navigation attempt and again on Destroy.
 */
using Akavache;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using System.Reactive.Linq;

namespace FenvoVex.ViewModels
{
    public class LoadingPageViewModel : BaseViewModel
    {
        private readonly IFeatureTogglesService _featureTogglesService;

        public LoadingPageViewModel(INavigationService navigationService, IPopupService popupService, IFeatureTogglesService featureTogglesService)
            : base(navigationService, popupService)
        {
            _featureTogglesService = featureTogglesService;
            Logger.LogEvent("Starting LoadingPageViewModel");

            // Each message runs DoNavigation, but its finally block unregisters this handler, so
            // only the first message leads to navigation.
            WeakReferenceMessenger.Default.Register<MessengerTypes.NavigateToMessage>(this, async (r, m) =>
            {
                await DoNavigation();
            });
        }

        public override void Destroy()
        {
            base.Destroy();

            try
            {
                // Any exception from unregistering is swallowed, so Destroy completes after the
                // base cleanup even though DoNavigation may already have unregistered.
                WeakReferenceMessenger.Default.Unregister<MessengerTypes.NavigateToMessage>(this);
            }
            catch { }
        }

        public async Task DoNavigation()
        {
            Logger.LogEvent("Executing DoNavigation.");

            try
            {
                try
                {
                    var isLoggedInUser = await Authentication.GetUserFromCache();
                    var minimumMobileAppVersion = await((Application.Current as App)).GetMinimumMobileAppVersion();

                    // The version check runs before the login check, so an outdated app goes to
                    // the update page even for a cached user. For example, 1.2 < 1.3 routes to
                    // UpdateAppPage, and an empty minimum skips the check. A string that Version
                    // cannot parse throws and reaches the outer catch.
                    if (!string.IsNullOrEmpty(minimumMobileAppVersion) && new Version(AppInfo.VersionString) < new Version(minimumMobileAppVersion))
                    {
                        Logger.LogEvent($"InitialiseNavigationAsync - App is out of date");
                        await NavigationService.NavigateAsync("//UpdateAppPage");
                    }
                    else if (string.IsNullOrEmpty(isLoggedInUser.Id))
                    {
                        (Application.Current as App).IsLoggedIn = false;
                        (Application.Current as App).CurrentUserId = string.Empty;

                        await NavigationService.NavigateAsync("//LoginSignup");
                    }
                    else
                    {
                        (Application.Current as App).CurrentUserId = isLoggedInUser.Id;
                        (Application.Current as App).IsLoggedIn = true;
                        // selectedTab 0 is always passed, while selectedHub is added only for
                        // non-service users with a usable default hub.
                        var navParams = new Dictionary<string, object>
                        {
                            { "selectedTab", 0 }
                        };

                        // Failures while reading the role or hubs are ignored, so navigation still
                        // happens, just without selectedHub.
                        try
                        {
                            if (isLoggedInUser.UserRole == "Service")
                            {
                                Logger.LogEvent("User is service");
                                (Application.Current as App).UserIsService = true;
                            }
                            else
                            {
                                (Application.Current as App).UserIsService = false;

                                Logger.LogEvent("Getting hubs from cache");
                                // Catch turns a failed cache read, such as a missing key, into an
                                // empty list, which leaves defaultHub null.
                                var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>()));

                                if (hubs != null)
                                {
                                    // If several hubs are flagged default, the first in cached
                                    // order wins.
                                    var defaultHub = hubs.FirstOrDefault(x => x.IsDefault == true);

                                    if (defaultHub != null && !string.IsNullOrEmpty(defaultHub.HubId))
                                    {
                                        navParams.Add("selectedHub", defaultHub);
                                    }
                                }
                            }
                        }
                        catch { }

                        if ((Application.Current as App).UserIsService)
                        {
                            // UserIsService was set in the block above, so the role decides which
                            // main page opens.
                            await NavigationService.NavigateAsync("//MainPageService", navParams);
                        }
                        else
                        {
                            await NavigationService.NavigateAsync("//MainPage", navParams);
                        }

                        // IsLoggedIn was set true earlier in this branch, so these follow-ups run
                        // for every cached user who reaches this point.
                        if ((Application.Current as App).IsLoggedIn)
                        {
                            (Application.Current as App).SubscribeToMessageCenterMessages();
                            (Application.Current as App).CheckForNotificiations();
                            (Application.Current as App).UpdateAppUser();
                            CheckUserStatus();
                            RefreshFeatureToggles();

                            try
                            {
                                // Set the first time with partners
                                if (Preferences.Get($"FirstUsedAppWithPartners{(Application.Current as App).CurrentUserId}", DateTime.MinValue) == DateTime.MinValue)
                                {
                                    Preferences.Set($"FirstUsedAppWithPartners{(Application.Current as App).CurrentUserId}", DateTime.Now);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogEvent($"Could not get first used app with partners date from cache.  Error: {ex.Message}");
                            }
                        }

                        (Application.Current as App).ConnectivityChanged(this, null);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the version check, the cache reads or navigation falls back
                    // to the login page.
                    Logger.LogException(ex);
                    await NavigationService.NavigateAsync("//LoginSignup");
                }
            }
            finally
            {
                // Unregistering in finally means a failed attempt also stops later
                // NavigateToMessage messages from retrying.
                WeakReferenceMessenger.Default.Unregister<MessengerTypes.NavigateToMessage>(this);
            }
        }
    }
}
