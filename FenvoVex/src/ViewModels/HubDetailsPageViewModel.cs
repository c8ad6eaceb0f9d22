/*
 * Shows the details of one hub passed in by navigation and keeps its last telemetry date current.
 * ApplyQueryAttributes reads the "hub" query parameter. It fills in the name, a joined address and
 * the stored date text, then awaits GetLastTeleDate. That method asks the API service for a fresh
 * date, shows it, and writes it into the hub list cached by Akavache under "Hubs". One command
 * navigates back, guarded by the CanNavigate flag, and each bindable property notifies only when
 * its value changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;
public class HubDetailsPageViewModel : BaseViewModel
{
    private readonly IAPIService _apiService;

    private ICommand _navigateBackToHubSettingsCommand;
    private Hub _selectedHub;
    private string _hubAddress;
    private string _hubName;
    private string _lastTelemDate;
    private bool _isRefreshing;

    public HubDetailsPageViewModel(INavigationService navigationService,
                                   IPopupService popupService,
                                   IAPIService apiService)
                                   : base(navigationService,
                                          popupService)
    {
        _apiService = apiService;

        NavigateBackToHubSettingsCommand = new Command(BackToHubSettingsPage);
    }

    /// <summary>
    /// Runs when navigation delivers query parameters. Without a "hub" key, or with a null hub,
    /// nothing is set or fetched. Any exception, including one from the awaited refresh, is logged
    /// and not rethrown.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("hub"))
            {
                SelectedHub = parameters.GetValue<Hub>("hub");

                if (SelectedHub != null)
                {
                    this.HubName = this.SelectedHub.FriendlyName;

                    var addressItems = new List<string>();

                    if (!String.IsNullOrEmpty(this.SelectedHub.AddressLine1))
                    {
                        addressItems.Add(this.SelectedHub.AddressLine1);
                    }

                    if (!String.IsNullOrEmpty(this.SelectedHub.AddressLine2))
                    {
                        addressItems.Add(this.SelectedHub.AddressLine2);
                    }

                    if (!String.IsNullOrEmpty(this.SelectedHub.County))
                    {
                        addressItems.Add(this.SelectedHub.County);
                    }

                    if (!String.IsNullOrEmpty(this.SelectedHub.Postcode))
                    {
                        addressItems.Add(this.SelectedHub.Postcode);
                    }

                    if (!String.IsNullOrEmpty(this.SelectedHub.Country))
                    {
                        addressItems.Add(this.SelectedHub.Country);
                    }

                    this.HubAddress = string.Join(", ", addressItems);

                    // The date already held on the hub is shown first, so the page has a value
                    // before the awaited API call returns.
                    this.LastTelemDate = this.SelectedHub.LastTelemDateString;

                    await this.GetLastTeleDate();
                }
            }
        }
        catch (Exception ex)
        {
            ex.LogException(this);
        }
        finally
        {
            // Clearing in finally empties the caller's dictionary even after a failure, so a later
            // pass over the same dictionary finds no "hub" key and sets nothing.
            parameters.Clear();
        }
    }

    /// <summary>
    /// SelectedHub must be set first. If the hub is null, reading HubId for the API call throws,
    /// and that error goes to HandleError like any other. IsRefreshing is reset in finally whatever
    /// the outcome.
    /// </summary>
    public async Task GetLastTeleDate()
    {
        try
        {
            IsRefreshing = true;

            Logger.LogEvent($"Calling api to get the last telemetry date. Hub Id: {this.SelectedHub?.HubId}", this);

            var lastTelemDate = await _apiService.GetLastTelemDate(SelectedHub.HubId);

            Logger.LogEvent($"Successfully received the last telemetry date. Date: {lastTelemDate} Hub Id: {this.SelectedHub?.HubId}", this);

            SelectedHub.LastTelemDate = lastTelemDate;

            this.LastTelemDate = this.SelectedHub.LastTelemDateString;

            // A failed read, such as when there is no "Hubs" entry yet, becomes an empty list. The
            // match below then finds nothing and the cache is left untouched.
            var allHubs = await Akavache.BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                                                                .Catch(Observable.Return(new List<Hub>()));

            if (allHubs != null)
            {
                var updatedHub = allHubs.FirstOrDefault(x => x.HubId == this.SelectedHub.HubId);

                if (updatedHub != null)
                {
                    // Only the matching hub's date changes, but the whole list is written back
                    // under the same key, replacing the earlier entry.
                    updatedHub.LastTelemDate = lastTelemDate;

                    await Akavache.BlobCache.LocalMachine.InsertObject("Hubs", allHubs);

                    Logger.LogEvent($"Cache update successfully with new last telemetry date. Date: {lastTelemDate} Hub Id: {this.SelectedHub?.HubId}", this);
                }
            }
        }
        catch (Exception ex)
        {
            this.HandleError(ex, nameof(GetLastTeleDate), nameof(HubDetailsPageViewModel));
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    private async void BackToHubSettingsPage(object obj)
    {
        Logger.LogEvent($"User has pressed the back to hub settings page. Hub Id: {this.SelectedHub?.HubId}", this);

        // CanNavigate stops repeated presses from starting a second navigation while one is in
        // progress. It is restored in finally, so a failed navigation does not leave later presses
        // ignored.
        if (this.CanNavigate)
        {
            this.CanNavigate = false;
            try
            {
                Logger.LogEvent("Navigating back from HubDetailsPageViewModel", this);

                await NavigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
            finally
            {
                this.CanNavigate = true;
            }
        }
    }

    public ICommand NavigateBackToHubSettingsCommand
    {
        get { return _navigateBackToHubSettingsCommand; }
        set
        {
            if (Equals(_navigateBackToHubSettingsCommand, value))
                return;

            _navigateBackToHubSettingsCommand = value;
            OnPropertyChanged();
        }

    }

    public Hub SelectedHub
    {
        get { return _selectedHub; }
        set
        {
            // The hubs are compared with Equals, so assigning the same hub again raises no
            // notification.
            if (Equals(_selectedHub, value))
                return;

            _selectedHub = value;
            OnPropertyChanged();
        }

    }

    public string HubAddress
    {
        get { return _hubAddress; }
        set
        {
            // Static string.Equals compares ordinally, and a null and an empty string count as
            // different values.
            if (string.Equals(_hubAddress, value))
                return;

            _hubAddress = value;
            OnPropertyChanged();
        }

    }

    public string HubName
    {
        get { return _hubName; }
        set
        {
            if (string.Equals(_hubName, value))
                return;

            _hubName = value;
            OnPropertyChanged();
        }

    }

    public string LastTelemDate
    {
        get { return _lastTelemDate; }
        set
        {
            if (string.Equals(_lastTelemDate, value))
                return;

            _lastTelemDate = value;
            OnPropertyChanged();
        }

    }

    # region Public Property Methods

    /// <summary>
    /// True only while GetLastTeleDate is running.
    /// </summary>
    public bool IsRefreshing
    {
        get => _isRefreshing;
        set
        {
            if (_isRefreshing == value)
                return;

            _isRefreshing = value;
            OnPropertyChanged();
        }
    }

    # endregion
}
