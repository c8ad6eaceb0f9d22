/*
 * Handles the navigation arguments and zone loading for the main page. ApplyQueryAttributes reads
 * keys from the navigation dictionary to reset or select a hub and pick a tab. It can also swap
 * the hub for its cached copy, then calls SetupDisplay and empties the dictionary.
 * GetZonesAndAppliances first shows the cached zones for the selected hub, then calls
 * RefreshZonesFromServer and tells it whether the cache was empty. LaunchAddUserToHubPage uses the
 * CanNavigate flag to ignore repeat presses while a navigation is under way.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Timers;
using Acr.UserDialogs;
using Akavache;
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using Newtonsoft.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Dispatching;

namespace FenvoVex.ViewModels;

public partial class MainPageViewModel : BaseViewModel
{
    private async void LaunchAddUserToHubPage(object obj)
    {
        Logger.LogEvent("User has pressed the add user button.", this);

        // CanNavigate is cleared before the await and restored in finally, so a second press
        // during navigation is ignored and a failed navigation does not leave the button disabled.
        if (!CanNavigate)
            return;

        CanNavigate = false;

        try
        {
            var param = new Dictionary<string, object> { { "loadFromCache", true } };
            await NavigationService.NavigateAsync("AddUserToHub", param, true);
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

    private async Task GetZonesAndAppliances()
    {
        try
        {
            // The token is copied into a local, so every check below uses the token that was
            // current when this load started, even if _token is replaced during the awaits.
            var token = _token;

            // A cache miss or read error is caught and replaced with an empty list, so a hub with
            // no cached zones yields nothing instead of throwing.
            var zonesAndAppliances =
                await Observable
                    .Catch(
                        BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedHub.HubId}"),
                        Observable.Return(new List<Zone>()));

            // This check runs after each await, so a cancelled load stops before it updates the
            // list or calls the server.
            token.ThrowIfCancellationRequested();

            if (zonesAndAppliances.Any())
            {
                await UpdateListItems(zonesAndAppliances);
            }

            token.ThrowIfCancellationRequested();

            // The flag is true when nothing was cached; for example, an empty cache gives Count 0,
            // which gives true.
            await RefreshZonesFromServer(token, zonesAndAppliances == null || zonesAndAppliances.Count < 1);
        }
        catch (Exception ex)
        {
            // Cancellation is swallowed without a report, and only other exceptions reach
            // HandleError.
            if (ex is not OperationCanceledException)
            {
                HandleError(ex, "GetZonesAndAppliances", "MainPageViewModel", null, "");
            }
        }
        finally
        {
            // The refreshing flag is reset on the UI thread whether the load finished, failed or
            // was cancelled.
            MainThread.BeginInvokeOnMainThread(() => { IsZonesAndAppliancesRefreshing = false; });
        }
    }

    #region Methods
     

    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("goBackToHubs"))
            {
                SelectedHub = null;
                SelectedTab = 0;
                ShowHubOverview = false;
            }

            if (parameters.ContainsKey("selectedHub"))
            {
                bool showApplianceList = false;

                SelectedHub = parameters.GetValue<Hub>("selectedHub");
                // The overview opens only for a non-null hub with a non-empty id, and
                // showApplianceList stays false when its key is absent.
                if (SelectedHub is { HubId: { } } && !string.IsNullOrEmpty(SelectedHub.HubId))
                {
                    if (parameters.ContainsKey("showApplianceList"))
                    {
                        showApplianceList = parameters.GetValue<bool>("showApplianceList");
                    }
                    
                    NavigateToOverviewPage(showApplianceList, false);
                }
            }
            
            // If user gets sent to main page but needs to view the settings for whatever reason they can load the settings page from here
            if (parameters.ContainsKey("switchToSettings") && parameters.GetValue<bool>("switchToSettings"))
            {
                SelectedTab = 3;
            }

            // Zone and appliance selections are cleared on every call, whatever keys were passed.
            SelectedZone = null;
            SelectedAppliance = null;

            if (parameters.ContainsKey("selectedHub"))
            {
                SelectedHub = parameters.GetValue<Hub>("selectedHub");
            }

            if (parameters.ContainsKey("showApplianceList"))
            {
                FirstTabSelected = !parameters.GetValue<bool>("showApplianceList");
            }

            // When asked, the passed hub is replaced by the cached hub with the same HubId; if the
            // cache is missing or has no match, the passed hub is kept.
            if (parameters.ContainsKey("loadHubFromCache") && SelectedHub != null &&
                parameters.GetValue<bool>("loadHubFromCache"))
            {
                var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                    .Catch(Observable.Return(new List<Hub>()));
                
                if (hubs == null)
                {
                    hubs = new();
                }

                var currentHub = hubs.FirstOrDefault(x => x.HubId == SelectedHub.HubId);

                if (currentHub != null)
                {
                    SelectedHub = currentHub;
                }
            }

            // SetupDisplay runs only when at least one parameter was supplied.
            if (parameters.Any()) //Wait until parameters are finished getting set properly
            {
                SetupDisplay(-1);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Emptying the dictionary in finally stops the same arguments from being applied again
            // if this dictionary is passed in a second time.
            parameters.Clear();
        }
    }

    #endregion
}
