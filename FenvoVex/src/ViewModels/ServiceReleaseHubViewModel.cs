/*
 * Lets the user release a hub from the service screen. ApplyQueryAttributes stores the incoming
 * hub id in _HubId, and every later step reads it. ReleaseHubCommand calls the API under a loading
 * dialog, removes the hub's entries from the local Akavache cache, and then navigates to the
 * ServiceReleaseHubSuccess page with the same hubId. CloseCommand goes through a
 * cancel-confirmation dialog instead. Both commands check CanNavigate, set it false while they
 * run, and restore it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels;

public class ServiceReleaseHubViewModel : BaseViewModel
{
    /// <summary>
    /// Performs the server-side release; the local cache is edited only after this call returns.
    /// </summary>
    readonly IAPIService _apiService;
    /// <summary>
    /// Supplies the error text passed to HandleError when any release step throws.
    /// </summary>
    readonly DialogMessages _dialogMessages;

    ICommand _closeCommand;
    public ICommand CloseCommand
    {
        get => _closeCommand;
        set
        {
            if (Equals(_closeCommand, value))
                return;
            _closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    ICommand _releaseHubCommand;
    public ICommand ReleaseHubCommand
    {
        get => _releaseHubCommand;
        set
        {
            if (Equals(_releaseHubCommand, value))
                return;
            _releaseHubCommand = value;
            OnPropertyChanged(nameof(ReleaseHubCommand));
        }
    }

    string _hubId;

    public string _HubId
    {
        get => _hubId;
        set
        {
            if (string.Equals(_hubId, value, StringComparison.Ordinal))
                return;
            _hubId = value;
            OnPropertyChanged(nameof(_HubId));
        }
    }

    public ServiceReleaseHubViewModel(INavigationService navigationService, IPopupService popupService,
        IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _apiService = apiService;
        _dialogMessages = dialogMessages;
        CloseCommand = new Command(ExecuteCloseCommand);
        ReleaseHubCommand = new Command(ExecuteReleaseHubCommand);
    }

    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("hubId"))
            {
                _HubId = parameters.GetValue<string>("hubId");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Emptied whether or not hubId was present or reading it threw, so the same parameters
            // are not applied again.
            parameters.Clear();
        }
    }

    async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the close button. Hub Id: {_HubId}", this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                await ShowSimpleCancelConfirmationDialogMessage("Navigating back from ServiceReleaseHubViewModel");
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Because this is async void, exceptions inside the try are routed to HandleError rather than
    /// to the caller.
    /// </summary>
    async void ExecuteReleaseHubCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the release hub button. Hub Id: {_HubId}", this);

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                using (_dialogs.Loading(LanguageResources.Saving))
                {
                    Logger.LogEvent($"Calling API to release hub. Hub Id: {_HubId}", this);

                    // If this throws, no cache entry is touched and no navigation happens; the
                    // loading dialog is disposed before the catch block shows the error.
                    await _apiService.ReleaseHub(_HubId);

                    Logger.LogEvent($"Hub released successfully. Hub Id: {_HubId}", this);

                    // A missing or unreadable "Hubs" entry yields an empty list through Catch, and
                    // the ?? guards against a stored null, so filtering never starts from null.
                    // With cached hubs A and B and _HubId B, only A is written back.
                    var hubsInCache = await BlobCache.LocalMachine
                        .GetObject<List<Hub>>("Hubs")
                        .Catch(Observable.Return(new List<Hub>()));

                    var hubs = hubsInCache ?? new List<Hub>();

                    //removing hub from local storage
                    hubs = hubs.Where(x => x.HubId != _HubId).ToList();
                    await BlobCache.LocalMachine.InsertObject("Hubs", hubs);

                    //removing hub user from local storage
                    var hubUsersInCache = await BlobCache.LocalMachine
                        .GetObject<List<HubUser>>("HubUsers")
                        .Catch(Observable.Return(new List<HubUser>()));

                    var hubUsers = hubUsersInCache ?? new List<HubUser>();
                    hubUsers = hubUsers.Where(x => x.HubId != _HubId).ToList();
                    await BlobCache.LocalMachine.InsertObject("HubUsers", hubUsers);

                    //remove hub zones from local storage
                    await BlobCache.LocalMachine.InvalidateObject<List<Zone>>($"Zones{_HubId}");

                    //remove appliance/overview telemetry from local storage
                    var applianceTelemetriesInCache = await BlobCache.LocalMachine
                        .GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_HubId}")
                        .Catch(Observable.Return(new List<ApplianceOverview>()));

                    // Telemetry is cached under a per-hub key. Entries whose HubId differs from
                    // _HubId stay and are written back under that same key, while matching ones
                    // are dropped.
                    var applianceTelemetries = applianceTelemetriesInCache ?? new List<ApplianceOverview>();
                    applianceTelemetries = applianceTelemetries.Where(x => x.HubId != _HubId).ToList();
                    await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_HubId}", applianceTelemetries);

                    Logger.LogEvent($"Local storage updated successfully. Hub Id: {_HubId}", this);

                    // The success page reads this "hubId" key in its own ApplyQueryAttributes to
                    // build its message.
                    var parameters = new Dictionary<string, object> { { "hubId", _HubId } };
                    await NavigationService.NavigateAsync("ServiceReleaseHubSuccess", parameters, true);
                }
            }
            catch (Exception ex)
            {
                // This also catches failures in the cache updates after a successful API call, so
                // the same release error message can appear even though the server call succeeded.
                HandleError(ex, nameof(ExecuteReleaseHubCommand), nameof(ServiceReleaseHubViewModel),
                    _dialogMessages.AddHub_ErrorOccurredTryingToReleaseHub);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
