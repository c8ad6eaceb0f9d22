/*
 * Drives the page where a user renames a hub and picks its timezone. Navigation parameters supply
 * the hub and may trigger LoadFromCache. That resolves the hub's timezone from an Akavache list
 * cached under "Timezones", downloads the list through the API service when the cache is empty,
 * and falls back to a GMT entry on any failure. The save command rejects a name already used by
 * another cached hub, sends a rename request, updates the matching entry in the "Hubs" cache and
 * navigates back with the hub. All three commands share the CanNavigate flag: it is cleared on
 * entry and restored in a finally block, so a second tap while one runs is ignored.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using TimeZoneConverter;
using Plugin.BLE;
using Syncfusion.Maui.Picker;
using Akavache;
using System.Threading.Tasks;
using System;
using System.Reactive.Linq;
using System.Linq;
using System.Reactive.Disposables;
using System.Net.Sockets;
using FenvoVex.PartialMethods;
using Camera.MAUI.ZXingHelper;
using static Android.Provider.CalendarContract;

namespace FenvoVex.ViewModels;

public class RenameHubPageViewModel : BaseViewModel
{
    /// <summary>
    /// Used both to fetch the timezone list and to send the rename request.
    /// </summary>
    private readonly IAPIService _apiService;
    /// <summary>
    /// Supplies the texts for the duplicate-name dialog and the rename error passed to HandleError.
    /// </summary>
    private readonly DialogMessages _dialogMessages;
    #region Relay Commands

    private ICommand _navigateBackToHubSettingsCommand;
    /// <summary>
    /// Each command property raises a change notification only when a different instance is
    /// assigned; the constructor sets all three once.
    /// </summary>
    public ICommand NavigateBackToHubSettingsCommand
    {
        get => _navigateBackToHubSettingsCommand;
        set
        {
            if (Equals(_navigateBackToHubSettingsCommand, value)) return;
            _navigateBackToHubSettingsCommand = value;
            OnPropertyChanged(nameof(NavigateBackToHubSettingsCommand));
        }
    }

    private ICommand _buttonTappedCommand;
    public ICommand ButtonTappedCommand
    {
        get => _buttonTappedCommand;
        set
        {
            if (Equals(_buttonTappedCommand, value)) return;
            _buttonTappedCommand = value;
            OnPropertyChanged(nameof(ButtonTappedCommand));
        }
    }

	private ICommand _openPickerCommand;
	public ICommand OpenPickerCommand
	{
		get => _openPickerCommand;
		set
		{
			if (Equals(_openPickerCommand, value)) return;
			_openPickerCommand = value;
			OnPropertyChanged(nameof(OpenPickerCommand));
		}
	}

	#endregion

	#region Properties

	private Hub _selectedHub;
    /// <summary>
    /// Timezone selection and the save command write their changes straight onto this object, so
    /// the page sees edits through it.
    /// </summary>
    public Hub SelectedHub
    {
        get => _selectedHub;
        set
        {
            if (Equals(_selectedHub, value)) return;
            _selectedHub = value;
            OnPropertyChanged(nameof(SelectedHub));
        }
    }

    /// <summary>
    /// Starts as the localized save text; nothing in this class changes it afterwards.
    /// </summary>
    private string _saveButtonText = LanguageResources.SaveChanges;
    public string SaveButtonText
    {
        get => _saveButtonText;
        set
        {
            if (string.Equals(_saveButtonText, value, StringComparison.Ordinal)) return;
            _saveButtonText = value;
            OnPropertyChanged(nameof(SaveButtonText));
        }
    }

    private bool _isTimezoneSelected;
    /// <summary>
    /// Set to true once a timezone has been matched from the list or picked by the user; the GMT
    /// fallback paths leave it unchanged.
    /// </summary>
    public bool IsTimezoneSelected
    {
	    get => _isTimezoneSelected;
	    set
	    {
		    if (_isTimezoneSelected == value) return;
		    _isTimezoneSelected = value;
		    OnPropertyChanged(nameof(IsTimezoneSelected));
	    }
    }

	#endregion

	public RenameHubPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;
        NavigateBackToHubSettingsCommand = new Command(BackToHubSettingsPage);
        ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
    }

    /// <summary>
    /// The hub must be assigned before LoadFromCache runs, because the timezone lookup reads and
    /// writes SelectedHub.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
	        if (parameters.ContainsKey("hub"))
	        {
		        SelectedHub = parameters.GetValue<Hub>("hub");
	        }
            
	        if (parameters.ContainsKey("loadFromCache") && parameters.GetValue<bool>("loadFromCache"))
	        {
		        await LoadFromCache();
	        }
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
        finally
        {
            // The dictionary is emptied even after a failure, so the same parameters are not
            // applied a second time.
            parameters.Clear();
        }
    }

    /// <summary>
    /// Throws NoInternetException before any API call when the device lacks internet access.
    /// GetTimezones catches it and falls back to GMT.
    /// </summary>
    public async Task<List<HubTimezone>> GetTimezonesFromServer()
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            throw new NoInternetException("No internet");
        }
        
        Logger.LogEvent($"Calling API to get timezones from server. Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
	
        var timezones = await _apiService.GetTimezones();
        return timezones;
    }

    /// <summary>
    /// This method does no navigation itself. It hides the keyboard and hands a log text and its
    /// own name to the confirmation dialog helper.
    /// </summary>
    private async void BackToHubSettingsPage(object obj)
    {
        Logger.LogEvent($"User has pressed the back to hub settings button. Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
	    if (CanNavigate)
	    {
		    CanNavigate = false;
		    try
		    {
			    KeyboardHelper.HideKeyboard();
			    await ShowSimpleCancelConfirmationDialogMessage("Navigating back from RenameHubPageViewModel", nameof(BackToHubSettingsPage));
		    }
		    catch (Exception e)
		    {
			    Logger.LogException(e, this);
		    }
		    finally
		    {
			    CanNavigate = true;
		    }
	    }
    }

    /// <summary>
    /// Validates and saves the edited name and timezone, then navigates back. Every failure,
    /// including a false API result or no internet, ends in HandleError with the rename error
    /// message.
    /// </summary>
    private async void ExecuteButtonTappedCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the rename hub button button. Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Returning here still runs the finally block, so CanNavigate is restored when
                // validation fails.
                if (!SelectedHub.ValidateProperty(nameof(SelectedHub.FriendlyName)))
                {
                    return;
                }

                // A cache miss or read error yields an empty list, so the duplicate check below
                // passes and the rename proceeds.
                var hubs = await Akavache.BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
	                .Catch((Exception ex) => Observable.Return(new List<Hub>())) // Return empty list if cache miss
	                .GetAwaiter();

                if (hubs == null)
                {
	                hubs = new();
                }

                // Names are compared trimmed and case-insensitively against other hubs only. For
                // example, " Kitchen " clashes with a cached "kitchen" whose HubId differs, but
                // keeping this hub's own name is allowed. Cached hubs with a null name are
                // skipped.
                if (!hubs.Any(x => x.FriendlyName != null && x.FriendlyName.Trim().Equals(SelectedHub.FriendlyName.Trim(), StringComparison.OrdinalIgnoreCase) &&
                                  x.HubId != SelectedHub.HubId))
                {
                    // The inner finally disposes this dialog before the outer catch runs, so the
                    // error dialog never appears beneath it.
                    var progressDialog = _dialogs.Loading(LanguageResources.Saving);

                    try
                    {
                        var request = new RenameHubRequest
                        {
                            HubId = SelectedHub.HubId,
                            NewHubName = SelectedHub.FriendlyName.Trim(),
                            TimeZoneId = SelectedHub.TimeZoneId,
                        };

                        // Send an API request to the cloud to rename the hub
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            throw new NoInternetException("No internet available to rename hub");
                        }

                        Logger.LogEvent($"Calling API to rename hub. Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName} New Hub Name: {request.NewHubName}", this);

                        // A true result means the rename succeeded. False falls to the else
                        // branch, which throws so the shared error handling shows the failure.
                        var response = await _apiService.RenameHub(request);

                        Logger.LogEvent($"Successfully returned from API. Result: {response} Hub Id: {SelectedHub?.HubId}. New Hub Name: {request.NewHubName}", this);

                        if (response)
                        {
                            // Update local cache
                            var hub = hubs.FirstOrDefault(h => h.HubId == SelectedHub.HubId);
                            // When the cache holds no entry for this hub, SelectedHub itself is
                            // returned and the "Hubs" cache is not written.
                            if (hub == null)
                            {
                                hub = SelectedHub;
                            }
                            else
                            {
                                hub.FriendlyName = SelectedHub.FriendlyName;
                                hub.TimeZoneId = SelectedHub.TimeZoneId;
                                hub.TimeZoneName = SelectedHub.TimeZoneName;
                                // The edited object belongs to the cached list, so writing the
                                // whole list back persists the new name and timezone.
                                await Akavache.BlobCache.LocalMachine.InsertObject("Hubs", hubs).GetAwaiter();
                            }

                            Logger.LogEvent($"Local storage updated successfully. Hub Id: {SelectedHub?.HubId}. New Hub Name: {request.NewHubName}", this);

                            // The cached hub object, or SelectedHub when the cache has no entry
                            // for it, is handed back to the previous page under "SelectedHub".
                            var navigationParameters = new Dictionary<string, object>
                            {
                                { "SelectedHub", hub }
                            };
                            
                            Logger.LogEvent("Navigating back from RenameHubPageViewModel", this);
                            await NavigationService.GoBackAsync(navigationParameters);
                        }
                        else
                        {
                            Logger.LogEvent($"Could not update hub in cloud - API returned null Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName} New Hub Name: {request.NewHubName}", this);
                            throw new Exception($"Error renaming hub - API returned null Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName} New Hub Name: {request.NewHubName}");
                        }
                    }
                    finally
                    {
                        progressDialog?.Dispose();
                    }
                }
                else
                {
                    Logger.LogEvent($"Hub name already exists. Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
                    await ShowSimpleDialogMessage(_dialogMessages.HubNameAlreadyExists);
                }
            }
            catch (Exception e)
            {
                HandleError(e, nameof(ExecuteButtonTappedCommand), nameof(RenameHubPageViewModel), _dialogMessages.ErrorOccurredRenamingHub);
            }
            finally
            {
                CanNavigate = true;
            }    
        }
    }

    /// <summary>
    /// A null TimeZoneId becomes 0, which makes GetTimezones pick a timezone from the device
    /// setting instead of a stored id.
    /// </summary>
    private async Task LoadFromCache()
    {
	    Logger.LogEvent($"Executing {nameof(LoadFromCache)}. Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
	    try
	    {
		    // GetTimezones handles its own failures by applying GMT, so this catch only logs
		    // errors raised outside it, such as a null SelectedHub.
		    await GetTimezones(SelectedHub.TimeZoneId.GetValueOrDefault(), false);
	    }
	    catch (Exception e)
	    {
		    Logger.LogException(e, this);
	    }
    }

    /// <summary>
    /// Finds a timezone and copies its display name, Windows name and numeric id onto SelectedHub.
    /// A positive id is looked up in the list; zero or less uses the device's timezone. Every
    /// failure, whether cache, server, conversion or no match, reaches the outer catch and applies
    /// the GMT entry.
    /// </summary>
    private async Task GetTimezones(int timeZoneToSelect, bool force = false)
    {
	    Logger.LogEvent($"Executing GetTimezones. Hub Id: {SelectedHub?.HubId}", this);
	    try
	    {
		    var hubTimezonesResult = await Akavache.BlobCache.LocalMachine.GetObject<List<HubTimezone>>("Timezones")
				.Catch((Exception ex) => Observable.Return(new List<HubTimezone>())) // Return empty list if cache miss
				.GetAwaiter();

		    if (hubTimezonesResult == null)
		    {
			    hubTimezonesResult = new();
		    }

		    var hubTimezones = hubTimezonesResult;
		    // Only an empty cache triggers a server download. The fetched list is then stored, so
		    // later calls read it from the cache.
		    if (!hubTimezones.Any())
		    {
			    var progressDialog = _dialogs.Loading(LanguageResources.Loading);

			    try
			    {
					var hubTimezonesFromServer = await GetTimezonesFromServer();
				    await Akavache.BlobCache.LocalMachine.InsertObject("Timezones", hubTimezonesFromServer).GetAwaiter();
				    hubTimezones = hubTimezonesFromServer;
			    }
			    finally
			    {
				    progressDialog?.Dispose();
			    }
		    }

		    if (timeZoneToSelect > 0)
		    {
			    // Ids are stored as strings, so 12 is matched against "12" and converted back to
			    // an int when assigned.
			    var hubTimezonesResult2 = hubTimezones.FirstOrDefault(x => x.Id == timeZoneToSelect.ToString());

			    if (hubTimezonesResult2 != null)
			    {
				    SelectedHub.Timezone = hubTimezonesResult2.DisplayName;
				    SelectedHub.TimeZoneName = hubTimezonesResult2.TimeZone;
				    SelectedHub.TimeZoneId = Convert.ToInt32(hubTimezonesResult2.Id);
				    IsTimezoneSelected = true;
				    Logger.LogEvent($"Successfully found timezone. TimeZone: {hubTimezonesResult2.DisplayName} TimeZone Id: {timeZoneToSelect} Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
			    }
			    else
			    {
				    // An unknown stored id falls back to GMT here without throwing, and
				    // IsTimezoneSelected stays as it was.
				    SelectedHub.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
				    SelectedHub.TimeZoneName = "GMT Standard Time";
				    SelectedHub.TimeZoneId = 48;
				    Logger.LogEvent($"Could not find timezone with ID: {timeZoneToSelect} - USING DEFAULT GMT Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
			    }
		    }
		    else
		    {
			    try
			    {
				    // Try to detect what timezone the system selected
				    var timeZoneInfo = TZConvert.IanaToWindows(Timezone.GetTimeZone());

				    var hubTimezonesResult2 = hubTimezones.FirstOrDefault(x => x.TimeZone == timeZoneInfo);

				    if (hubTimezonesResult2 != null)
				    {
					    SelectedHub.Timezone = hubTimezonesResult2.DisplayName;
					    SelectedHub.TimeZoneName = hubTimezonesResult2.TimeZone;
					    SelectedHub.TimeZoneId = Convert.ToInt32(hubTimezonesResult2.Id);
					    IsTimezoneSelected = true;
					    Logger.LogEvent($"Successfully found timezone. TimeZone: {hubTimezonesResult2.DisplayName} TimeZone Id: {timeZoneToSelect} Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
				    }
				    else
				    {
					    throw new Exception($"Could not find timezone name: {timeZoneInfo} Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}");
				    }
			    }
			    catch (Exception e)
			    {
				    // The failure is rewrapped and rethrown so the outer catch applies the GMT
				    // default.
				    throw new Exception($"Could not find timezone: {e.Message}. Hub Id: {SelectedHub?.HubId}");
			    }
			}
	    }
	    catch (Exception e)
	    {
		    // If the system timezone cannot be found then set it to GMT
		    SelectedHub.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
		    SelectedHub.TimeZoneName = "GMT Standard Time";
		    SelectedHub.TimeZoneId = 48;
		    Logger.LogEvent($"Could not load system timezone. - USING DEFAULT GMT {e.Message} Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
	    }
    }

    /// <summary>
    /// The command parameter selects the picker. Only "Timezone" is handled, and any other value
    /// does nothing. A null parameter throws at ToString, which is caught and logged.
    /// </summary>
    private async void ExecuteOpenPickerCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the open picker button. Picker Type: {obj} Selected TimeZone: {SelectedHub?.Timezone} Hub Id: {SelectedHub?.HubId} Hub Name: {SelectedHub?.FriendlyName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var commandParam = obj.ToString();
                switch (commandParam)
                {
                    case "Timezone":

						// The popup returns null when dismissed without a choice. In that case the
						// hub's current timezone is kept.
						var pickerResult = (ListItem)await _popupService.ShowPopupAsync(new DialogSfPicker(PickerType.Timezone, SelectedHub.Timezone));

						if (pickerResult != null)
						{
							SelectedHub.Timezone = pickerResult.DisplayName;
							// ExtraInfo carries the Windows timezone name, matching what
							// TimeZoneName holds on the list path.
							SelectedHub.TimeZoneName = pickerResult.ExtraInfo;
							SelectedHub.TimeZoneId = Convert.ToInt32(pickerResult.Id);
							IsTimezoneSelected = true;
						}

						break;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
            finally
            {
                CanNavigate = true;
            }    
        }
    }
}
