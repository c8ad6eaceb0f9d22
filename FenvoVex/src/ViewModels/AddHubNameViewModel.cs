/*
 * Runs a two-step "add hub" screen. Step 1 checks that the entered hub name is not already used by
 * a hub cached under "Hubs". Step 2 checks the postcode and country, gathers coordinates where
 * possible and registers the hub through the API service. Next and Back flip IsStep1Visible,
 * IsStep2Visible, IsBackVisible and Title to switch steps. The AddHubRequest object is the shared
 * state: it can be restored from the in-memory cache, pickers and timezone lookup write into its
 * HubDetails, and ProceedHubRegistration sends it and then updates the cached hub list before
 * navigating to a success page. Each command handler runs only when CanNavigate is true, clears it
 * while working and restores it in finally, so repeated taps during an await are ignored.
 */
using Akavache;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Devices.Sensors;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using FenvoVex.Services.Interfaces;
using System.Text.RegularExpressions;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Microsoft.Maui.ApplicationModel;
using Timezone = FenvoVex.PartialMethods.Timezone;
using TimeZoneConverter;
using FenvoVex.PartialMethods;
using static FenvoVex.Common.Constants.RegisterNewHubResultCodes;
using FenvoVex.Common;
using FenvoVex.Resx;
using FenvoVex.Views.Dialogs;

namespace FenvoVex.ViewModels;

/// <summary>
/// The class uses CanNavigate, NavigationService, _popupService, _dialogs, HandleError and
/// ShowSimpleDialogMessage, none of which are declared here, so they come from BaseViewModel.
/// </summary>
public class AddHubNameViewModel : BaseViewModel
{
    #region Fields

    /// <summary>
    /// Used only to fetch timezones and to register the hub.
    /// </summary>
    private readonly IAPIService _apiService;
    /// <summary>
    /// Supplies the prepared messages for a duplicate name, an invalid postcode and add or replace
    /// failures.
    /// </summary>
    private readonly DialogMessages _dialogMessages;
    private ICommand _closeCommand;
    private ICommand _nextCommand;
    private ICommand _infoCommand;
    private ICommand _openPickerCommand;
    private ICommand _moreFieldsCommand;
    private Action _moreFieldsAction;
    private bool _isBackVisible;
    /// <summary>
    /// The screen opens on step 1, so this starts true while the step 2 and back flags start false.
    /// </summary>
    private bool _isStep1Visible = true;
    private bool _isStep2Visible;
    private bool _moreFieldsVisible;
    /// <summary>
    /// Starts as an empty request so bindings have an object before LoadFromCache can replace it.
    /// </summary>
    private AddHubRequest _addHubRequest = new AddHubRequest();
    private bool _isCountrySelected;
    private bool _isTimezoneSelected;
    /// <summary>
    /// Step 1's title. ExecuteBackCommandAsync sets it back to this value and ExecuteNextCommand
    /// switches it to the address title.
    /// </summary>
    private string _title = LanguageResources.HubName;
    private string _saveAddressButtonText = LanguageResources.SaveAddress;
    #endregion

    #region Constructor

    /// <summary>
    /// All five commands are created once here. Their setters still raise PropertyChanged, so a
    /// binding picks up a command that is replaced later.
    /// </summary>
    public AddHubNameViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;

        CloseCommand = new Command(ExecuteCloseCommand);
        NextCommand = new Command(ExecuteNextCommand);
        MoreFieldsCommand = new Command(ExecuteMoreFieldsCommand);
        OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
        InfoCommand = new Command(ExecuteInfoCommand);
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the configuration for the close button command.
    /// </summary>
    public ICommand CloseCommand
    {
        get => _closeCommand;
        set
        {
            // Equals on two ICommand references compares identity for Command instances, so
            // assigning the same command again raises no notification.
            if (Equals(_closeCommand, value)) return;
            _closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    /// <summary>
    /// Gets or sets command that should be executed when user clicks Next button
    /// </summary>
    public ICommand NextCommand
    {
        get => _nextCommand;
        set
        {
            if (Equals(_nextCommand, value)) return;
            _nextCommand = value;
            OnPropertyChanged(nameof(NextCommand));
        }
    }

    /// <summary>
    /// Gets or sets command that should be executed when the user clicks on the information icon
    /// </summary>
    public ICommand InfoCommand
    {
        get => _infoCommand;
        set
        {
            if (Equals(_infoCommand, value)) return;
            _infoCommand = value;
            OnPropertyChanged(nameof(InfoCommand));
        }
    }

    /// <summary>
    /// Gets or sets command that should be executed when user clicks on one of the pickers
    /// </summary>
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

    /// <summary>
    /// Gets or sets command that should be executed when user wants to see MoreField
    /// </summary>
    public ICommand MoreFieldsCommand
    {
        get => _moreFieldsCommand;
        set
        {
            if (Equals(_moreFieldsCommand, value)) return;
            _moreFieldsCommand = value;
            OnPropertyChanged(nameof(MoreFieldsCommand));
        }
    }
    /// <summary>
    /// MoreFieldsCommand calls this action, and while it is null the command does nothing. Its
    /// setter notifies like the other properties.
    /// </summary>
    public Action MoreFieldsAction
    {
        get => _moreFieldsAction;
        set
        {
            if (Equals(_moreFieldsAction, value)) return;
            _moreFieldsAction = value;
            OnPropertyChanged(nameof(MoreFieldsAction));
        }
    }

    /// <summary>
    /// Gets or sets is back visible
    /// </summary>
    public bool IsBackVisible
    {
        get => _isBackVisible;
        set
        {
            if (_isBackVisible == value) return;
            _isBackVisible = value;
            OnPropertyChanged(nameof(IsBackVisible));
        }
    }

    /// <summary>
    /// Gets or sets if the Step1 Visible or not
    /// </summary> 
    public bool IsStep1Visible
    {
        get => _isStep1Visible;
        set
        {
            if (_isStep1Visible == value) return;
            _isStep1Visible = value;
            OnPropertyChanged(nameof(IsStep1Visible));
        }
    }

    /// <summary>
    /// Gets or sets if the Step2 Visible or not
    /// </summary>
    public bool IsStep2Visible
    {
        get => _isStep2Visible;

        set
        {
            if (_isStep2Visible == value) return;
            _isStep2Visible = value;
            OnPropertyChanged(nameof(IsStep2Visible));
        }
    }

    /// <summary>
    /// Gets or sets is MoreFields Visible or not
    /// </summary>
    public bool MoreFieldsVisible
    {
        get => _moreFieldsVisible;

        set
        {
            if (_moreFieldsVisible == value) return;
            _moreFieldsVisible = value;
            OnPropertyChanged(nameof(MoreFieldsVisible));
        }
    }

    /// <summary>
    /// Gets or sets the add hub request
    /// </summary>
    public AddHubRequest AddHubRequest
    {
        get => _addHubRequest;

        set
        {
            if (Equals(_addHubRequest, value)) return;
            _addHubRequest = value;
            OnPropertyChanged(nameof(AddHubRequest));
        }
    }

    /// <summary>
    /// Gets or sets if the hub's country is selected or not
    /// </summary>
    public bool IsCountrySelected
    {
        get => _isCountrySelected;

        set
        {
            if (_isCountrySelected == value) return;
            _isCountrySelected = value;
            OnPropertyChanged(nameof(IsCountrySelected));
        }
    }

    /// <summary>
    /// Gets or sets if the hub's timezone is selected or not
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

    /// <summary>
    /// Gets or sets the title of the screen
    /// </summary>
    public string Title
    {
        get => _title;

        set
        {
            // Ordinal comparison means only an exact character change raises the notification. A
            // case-only change such as "Hub" to "hub" still counts as a change.
            if (string.Equals(_title, value, StringComparison.Ordinal)) return;
            _title = value;

            OnPropertyChanged(nameof(Title));
        }
    }

    /// <summary>
    /// Gets or sets the text of the Save Button
    /// </summary>
    public string SaveAddressButtonText
    {
        get => _saveAddressButtonText;

        set
        {
            if (string.Equals(_saveAddressButtonText, value, StringComparison.Ordinal)) return;
            _saveAddressButtonText = value;

            OnPropertyChanged(nameof(SaveAddressButtonText));
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Applies the query attributes.
    /// </summary>
    /// <param name="parameters">The parameters</param> 
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        // This is async void, so nothing awaits it. For that reason every failure from
        // LoadFromCache must be caught below and logged rather than thrown.
        base.ApplyQueryAttributes(parameters);

        try
        {
            // The cache is loaded only when the key is present and its value is true. A missing
            // key or false leaves the fresh empty request in place.
            if (parameters.ContainsKey("loadFromCache") && parameters.GetValue<bool>("loadFromCache"))
            {
                await LoadFromCache();
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // The dictionary is cleared whether loading succeeded or not, so the same query values
            // are not processed on a later call.
            parameters.Clear();
        }
    }

    /// <summary>
    /// Gets the timezones from the timezone service on the server.  
    /// </summary> 
    /// <returns>The timezone data from the server</returns>
    public async Task<List<HubTimezone>> GetTimezonesFromServer()
    {
        // The null-conditional chain lets the log line be written even when the request or its
        // details are missing.
        Logger.LogEvent("Calling API to get timezones from server. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

        // Without full internet access this throws NoInternetException instead of calling the API.
        // GetTimezones catches it and falls back to the default timezone.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            throw new NoInternetException("No internet connection");
        }

        return await _apiService.GetTimezones();
    }

    /// <summary>
    /// Goes back a Layer if CanNavigate is True
    /// </summary>
    /// <param name="obj">The object</param> 
    public override void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent("User pressed the back button. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

        // Back only has work to do on step 2. On step 1 it hides the keyboard, changes nothing and
        // re-enables navigation.
        if (CanNavigate)
        {
            CanNavigate = false;
            KeyboardHelper.HideKeyboard();

            try
            {
                if (IsStep2Visible)
                {
                    Logger.LogEvent("Displaying step 1 to the user. Hub Id: " + AddHubRequest?.HubDetails?.HubId);
                    IsStep2Visible = false;
                    IsStep1Visible = true;
                    // The back button is hidden again because step 1 has nothing to go back to.
                    IsBackVisible = false;
                    Title = LanguageResources.HubName;
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException(Ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Executes the info command
    /// </summary> 
    private async void ExecuteInfoCommand(object obj)
    {
        Logger.LogEvent("User pressed info button. Hub Id " + AddHubRequest?.HubDetails?.HubId);

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                // The info page receives the help-for-hub-address card list under the "cardsList"
                // key.
                var param = new Dictionary<string, object> { { "cardsList", InfoCardLists.HelpHubAddress } };

                Logger.LogEvent("Navigating to InfoCardPageViewModel. Info card type: HelpHubAddress. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

                await NavigationService.NavigateAsync("InfoCardPage", param, true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Loads the add hub request from the cache.
    /// </summary>
    private async Task LoadFromCache()
    {
        Logger.LogEvent("Executing LoadFromCache.");

        try
        {
            // Akavache's GetObject throws KeyNotFoundException when "AddHubRequest" is not in the
            // in-memory cache. The catch below then logs it and the current request is kept.
            var addHubRequest = await BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");
            // Replacing the errors with an empty dictionary clears any validation messages stored
            // with the cached request before it is shown again.
            addHubRequest.SetAllErrors(new Dictionary<string, System.Collections.ObjectModel.ReadOnlyCollection<string>>());
            // Assigning through the property raises PropertyChanged, so the bound fields show the
            // restored values.
            AddHubRequest = addHubRequest;
            // A null TimeZoneId becomes 0. GetTimezones treats 0 as "nothing chosen" and tries the
            // phone's timezone instead.
            await GetTimezones(AddHubRequest.HubDetails.TimeZoneId.GetValueOrDefault());
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Gets timezones from the cache and the server.   
    /// </summary> 
    /// <param name="timeZoneToSelect">The timezone to select</param>
    /// <param name="force">If set to <c>true</c> force</param>
    private async Task GetTimezones(int timeZoneToSelect, bool force = false)
    {
        // The force parameter is not read anywhere in this method's body.
        Logger.LogEvent("Executing GetTimezones. Hub Id: " + AddHubRequest?.HubDetails?.HubId, this);

        try
        {
            // Catch turns a missing or unreadable "Timezones" entry into an empty list, so a first
            // run goes to the server instead of failing.
            var hubTimeZonesResult = await BlobCache.LocalMachine.GetObject<List<HubTimezone>>("Timezones")
                .Catch(Observable.Return(new List<HubTimezone>()))
                .GetAwaiter();

            var hubTimeZones = hubTimeZonesResult;
            // Only an empty local list triggers the server call. A non-empty cached list is used
            // as is and never refreshed here.
            if (!hubTimeZones.Any())
            {
                // The using block disposes the loading dialog even when the server call throws.
                // The exception then reaches the outer catch, which applies the GMT default.
                var progressDialog = _dialogs.Loading(LanguageResources.Loading);

                using (progressDialog)
                {
                    hubTimeZones = await GetTimezonesFromServer();
                    // The server list is stored under "Timezones" so that later calls can skip the
                    // network.
                    await BlobCache.LocalMachine.InsertObject("Timezones", hubTimeZones).GetAwaiter();
                }
            }

            // A positive id means a timezone was already chosen, for example one restored from the
            // cache. Zero or a negative id falls through to the phone-timezone branch.
            if (timeZoneToSelect > 0)
            {
                // Ids are held as strings in the list, so the number is compared in text form:
                // timeZoneToSelect 12 matches an entry whose Id is "12".
                HubTimezone hubTimezone = hubTimeZones.FirstOrDefault(x => x.Id == timeZoneToSelect.ToString());
                if (hubTimezone != null)
                {
                    if (AddHubRequest?.HubDetails != null)
                    {
                        Logger.LogEvent("Using Timezone " + hubTimezone.TimeZone + ". Hub Id: " + AddHubRequest.HubDetails.HubId);
                        // The display name, the Windows zone name and the numeric id are written
                        // together so all three stay consistent.
                        AddHubRequest.HubDetails.Timezone = hubTimezone.DisplayName;
                        AddHubRequest.HubDetails.TimeZoneName = hubTimezone.TimeZone;
                        AddHubRequest.HubDetails.TimeZoneId = Convert.ToInt32(hubTimezone.Id);
                    }

                    // The flag is set even when HubDetails is null, because the timezone was found
                    // in the list.
                    IsTimezoneSelected = true;
                }
                else
                {
                    // When the stored id is no longer in the list, the GMT Standard Time values
                    // are written but IsTimezoneSelected is left unchanged.
                    if (AddHubRequest?.HubDetails != null)
                    {
                        Logger.LogEvent("Using default timezone GMT Standard Time. Hub Id: " + AddHubRequest.HubDetails.HubId);
                        AddHubRequest.HubDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                        AddHubRequest.HubDetails.TimeZoneName = "GMT Standard Time";
                        AddHubRequest.HubDetails.TimeZoneId = 48;
                    }
                }
            }
            else
            {
                //attempt to use phone timezone (note default was duplicated above as a fall back 
                try
                {
                    // The device reports an IANA zone id, while the list holds Windows names, so
                    // it is converted first. For example, "Europe/London" becomes "GMT Standard
                    // Time".
                    var timeZoneInfo = TimeZoneConverter.TZConvert.IanaToWindows(Timezone.GetTimeZone());
                    var hubTimezone = hubTimeZones.FirstOrDefault(x => x.TimeZone == timeZoneInfo);
                    if (hubTimezone != null)
                    {
                        if (AddHubRequest?.HubDetails != null)
                        {
                            Logger.LogEvent("Using phone timezone " + hubTimezone.TimeZone + ". Hub Id: " + AddHubRequest.HubDetails.HubId);
                            AddHubRequest.HubDetails.Timezone = hubTimezone.DisplayName;
                            AddHubRequest.HubDetails.TimeZoneName = hubTimezone.TimeZone;
                            AddHubRequest.HubDetails.TimeZoneId = Convert.ToInt32(hubTimezone.Id);
                        }

                        IsTimezoneSelected = true;
                    }
                    else
                    {
                        // This exception and any conversion failure are caught just below and
                        // rethrown with a wrapped message. The outer catch then applies the GMT
                        // default.
                        throw new Exception("Could not find timezone name: " + timeZoneInfo + ". Hub Id: " + AddHubRequest?.HubDetails?.HubId);
                    }
                }
                catch (Exception Ex)
                {
                    throw new Exception("Could not find timezone: " + Ex.Message + ". Hub Id: " + AddHubRequest?.HubDetails?.HubId);
                }
            }
        }
        catch (Exception ex)
        {
            //default to GMT standard time if we could not load system timezone
            if (AddHubRequest?.HubDetails != null)
            {
                AddHubRequest.HubDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                AddHubRequest.HubDetails.TimeZoneName = "GMT Standard Time";
                AddHubRequest.HubDetails.TimeZoneId = 48;

                // A fallback to GMT is logged as an event, while a failure with no HubDetails to
                // fill is logged as an exception.
                Logger.LogEvent("Could not load system timezone. - USING DEFAULT GMT " + ex.Message + ". Hub Id: " + AddHubRequest.HubDetails.HubId);
            }
            else
            {
                Logger.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Executes the open picker command
    /// </summary>
    /// <param name="obj">The object</param> 
    private async void ExecuteOpenPickerCommand(object obj)
    {
        Logger.LogEvent($"User pressed to open the {obj} picker. Hub Id: {AddHubRequest?.HubDetails?.HubId}");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                // The command parameter must be "Country" or "Timezone". Any other value matches
                // no case and only re-enables navigation.
                var name = obj.ToString();

                switch (name)
                {
                    case "Country":
                        Logger.LogEvent("Navigating to DialogCountryPicker. Hub Id: " + AddHubRequest?.HubDetails?.HubId);
                        // The current country, wrapped in a CountryListItem that has only Name
                        // set, is passed so the picker can show it. Null is passed when no country
                        // is set.
                        var countryListItem = await _popupService.ShowPopupAsync(new DialogCountryPicker(eSelectCountryMode.ManualPopup, null,
                            AddHubRequest?.HubDetails?.Country != null ? new CountryListItem { Name = AddHubRequest.HubDetails.Country } : null));

                        var currentCountry = (CountryListItem)countryListItem;
                        // A dismissed picker or an item without DisplayName leaves the country
                        // unchanged. The stored value is Name, not DisplayName.
                        if (currentCountry?.DisplayName != null)
                        {
                            if (AddHubRequest?.HubDetails != null)
                            {
                                Logger.LogEvent("User selected country. Hub Id: " + AddHubRequest.HubDetails.HubId);
                                AddHubRequest.HubDetails.Country = currentCountry.Name;
                            }

                            IsCountrySelected = true;
                        }

                        break;
                    case "Timezone":
                        // The picker receives the current timezone display name, which may be null
                        // on a fresh request.
                        var listItem = await _popupService.ShowPopupAsync(
                            new DialogSfPicker(PickerType.Timezone, AddHubRequest?.HubDetails?.Timezone));

                        var currentTimezone = (ListItem)listItem;
                        if (currentTimezone != null)
                        {
                            if (AddHubRequest?.HubDetails != null)
                            {
                                Logger.LogEvent("User selected timezone. Hub Id: " + AddHubRequest.HubDetails.HubId);
                                AddHubRequest.HubDetails.Timezone = currentTimezone.DisplayName;
                                // ExtraInfo holds the zone name here. Convert.ToInt32 throws
                                // FormatException for a non-numeric Id, which is caught below and
                                // logged, and leaves the flag unchanged.
                                AddHubRequest.HubDetails.TimeZoneName = currentTimezone.ExtraInfo;
                                AddHubRequest.HubDetails.TimeZoneId = Convert.ToInt32(currentTimezone.Id);
                            }

                            IsTimezoneSelected = true;
                        }

                        break;
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException(Ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Executes the cancel command
    /// </summary>
    /// <param name="obj">The object</param> 
    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent("User pressed the close button. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                // Closing always asks for confirmation first. The dialog itself makes no changes.
                var confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle,
                    LanguageResources.AreYouSureCancelAddHubDetail);

                var confirmCancelButtons = new List<ButtonConfig>();
                // The No button has no action, so choosing it only closes the dialog.
                confirmCancelButtons.Add(new ButtonConfig { Text = LanguageResources.No });
                confirmCancelButtons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Yes, ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                    {
                        // The Yes action runs after this handler's finally may have already
                        // re-enabled navigation, so it blocks navigation again for its own
                        // duration.
                        CanNavigate = false;

                        try
                        {
                            Logger.LogEvent("User has canceled adding hub. Hub Id: " + AddHubRequest?.HubDetails?.HubId, this);

                            // Every cached AddHubRequest is dropped, so a later visit with
                            // loadFromCache finds nothing to restore.
                            await BlobCache.InMemory.InvalidateAllObjects<AddHubRequest>();

                            Logger.LogEvent("Going back to root", this);

                            // The app returns to the root page with tab 0 selected.
                            await NavigationService.GoBackToRootAsync(
                                new Dictionary<string, object> { { "selectedTab", 0 }, });
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    }
                });

                confirmCancelDialog.Buttons = confirmCancelButtons;
                // CanNavigate stays false until this popup call completes, which blocks other
                // commands while the dialog is open.
                await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Executes the next command
    /// </summary>
    /// <param name="obj">The object</param> 
    private async void ExecuteNextCommand(object obj)
    {
        Logger.LogEvent("User pressed the next button. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The command parameter selects the step being confirmed: "Step1" checks the name
                // and "Step2" checks the address and registers. Other values do nothing.
                var name = obj.ToString();

                switch (name)
                {
                    case "Step1":
                        //check hub name not already used 
                        if (AddHubRequest?.HubDetails != null && AddHubRequest != null && AddHubRequest.HubDetails.ValidateProperty(nameof(Hub.FriendlyName)))
                        {
                            var hubsResult = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                                .Catch(Observable.Return(new List<Hub>()))
                                .GetAwaiter();

                            var hubs = hubsResult ?? new List<Hub>();
                            // Names are compared trimmed and case-insensitively, so " Kitchen "
                            // clashes with "kitchen". When HubToReplace is set the check is
                            // skipped and step 2 opens whatever the name.
                            if (hubs.Any(x => x.FriendlyName != null && x.FriendlyName.Trim().Equals(AddHubRequest.HubDetails.FriendlyName.Trim(), StringComparison.OrdinalIgnoreCase)) && AddHubRequest.HubToReplace == null)
                            {
                                Logger.LogEvent("Hub Name already exists. Hub Name: " + AddHubRequest?.HubDetails?.FriendlyName + ". Hub Id: " + AddHubRequest?.HubDetails?.HubId);
                                // A duplicate name shows the prepared message and keeps step 1
                                // visible.
                                await ShowSimpleDialogMessage(_dialogMessages.HubNameAlreadyExists);
                            }
                            else
                            {
                                Logger.LogEvent("Hub name used is valid. Hub Name: " + AddHubRequest.HubDetails.FriendlyName + ". Hub Id: " + AddHubRequest.HubDetails.HubId);
                                IsStep1Visible = false;
                                IsStep2Visible = true;
                                IsBackVisible = true;
                                // Back reverses exactly these four assignments.
                                Title = LanguageResources.HubAddress;
                            }
                        }

                        break;
                    case "Step2":
                        // Postcode and Country must both pass validation before any location or
                        // network work begins.
                        if (AddHubRequest?.HubDetails != null && AddHubRequest != null && AddHubRequest.HubDetails.ValidateProperty(nameof(Hub.Postcode))
                            && AddHubRequest.HubDetails.ValidateProperty(nameof(Hub.Country)))
                        {
                            // The pattern allows only letters, digits and spaces, and because of *
                            // it also allows an empty string. For example, "SW1A 1AA" passes while
                            // "SW1A-1AA" does not.
                            var regex = new Regex("^[a-zA-Z0-9 ]*$");
                            if (regex.IsMatch(AddHubRequest.HubDetails.Postcode))
                            {
                                // The saving dialog covers the whole step and is disposed when the
                                // using block ends, including after the dialogs below return.
                                var progressDialog = _dialogs.Loading(LanguageResources.Saving);
                                using (progressDialog)
                                {
                                    // Coordinates already on the request skip the permission
                                    // request and the location lookup entirely.
                                    if (AddHubRequest.HubDetails.Latitude.HasValue && AddHubRequest.HubDetails.Longitude.HasValue)
                                    {
                                        Logger.LogEvent("Location details OK. Registering hub. Hub Id: " + AddHubRequest.HubDetails.HubId);
                                        await ProceedHubRegistration();

                                    }
                                    else
                                    {
                                        Logger.LogEvent("Checking location permission. Hub Id: " + AddHubRequest.HubDetails.HubId);
                                        // The location permission is checked and, where needed,
                                        // requested before any location is read.
                                        var permissionStatus = await PermissionsExtension.CheckAndRequestLocationPermission(true);
                                        var status = permissionStatus;

                                        if (status == PermissionStatus.Granted)
                                        {
                                            // This makes up to four location attempts, each with a
                                            // timeout, so it can take a while before returning.
                                            await SetLatitudeAndLongitudeValues();

                                            // Only Latitude is checked, because
                                            // SetLatitudeAndLongitudeValues sets both coordinates
                                            // from the same location or clears both together.
                                            if (AddHubRequest.HubDetails.Latitude == null)
                                            {
                                                // The loading dialog is hidden before the popup so
                                                // it does not cover the question.
                                                progressDialog.Hide();
                                                Logger.LogEvent("Unable to get location of hub. Hub Id: " + AddHubRequest.HubDetails.HubId);

                                                var unableToGetLocationDialog =
                                                    new DialogConfig(LanguageResources.UnableToGetLocationTitle,
                                                        LanguageResources.UnableToGetLocationDetail)
                                                    {
                                                        CloseOnBackgroundClick = false
                                                    };

                                                var unableToGetLocationButtons = new List<ButtonConfig>();

                                                // "No, try again" has no action: the dialog closes
                                                // and the user can press Next again to repeat the
                                                // lookup.
                                                unableToGetLocationButtons.Add(new ButtonConfig
                                                {
                                                    Text = LanguageResources.NoTryAgainUppercase
                                                });

                                                // Continuing registers the hub without coordinates,
                                                // under a new loading dialog.
                                                unableToGetLocationButtons.Add(new ButtonConfig
                                                {
                                                    Text = LanguageResources.YesContinueUppercase,
                                                    ButtonStyle = EButtonStyleType.Primary,
                                                    ButtonAction = async () =>
                                                    {
                                                        using (_dialogs.Loading(LanguageResources.Saving))
                                                        {
                                                            Logger.LogEvent(
                                                                "User wants to continue without location services enabled. Hub Id: " +
                                                                AddHubRequest?.HubDetails?.HubId);

                                                            await ProceedHubRegistration();
                                                        }
                                                    }
                                                });

                                                unableToGetLocationDialog.Buttons = unableToGetLocationButtons;
                                                // This call occupies step 2 until the dialog
                                                // completes, and the enclosing finally only then
                                                // re-enables navigation.
                                                await _popupService.ShowPopupAsync(new MessageDialog(unableToGetLocationDialog));
                                            }
                                            else
                                            {
                                                Logger.LogEvent("User is sharing location info. Register hub. Hub Id: " + AddHubRequest.HubDetails.HubId);
                                                await ProceedHubRegistration();
                                            }
                                        }
                                        else if (status == PermissionStatus.Disabled)
                                        {
                                            Logger.LogEvent("Location services is disabled. Hub Id: " + AddHubRequest.HubDetails.HubId);

                                            // The loading dialog is hidden before the popup so it
                                            // does not cover the question.
                                            progressDialog.Hide();
                                            var locationServiceDisabledDialog = new DialogConfig(
                                                LanguageResources.EnableLocationServicesTitle,
                                                LanguageResources.EnableLocationServicesDetail) { CloseOnBackgroundClick = false };

                                            var locationServiceDisabledButtons = new List<ButtonConfig>();
                                            locationServiceDisabledButtons.Add(new ButtonConfig
                                            {
                                                Text = LanguageResources.NotNow,
                                                ButtonAction = async () =>
                                                {
                                                    // "Not now" still registers the hub, just without
                                                    // coordinates.
                                                    Logger.LogEvent("User does not want to enable location services. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

                                                    await ProceedHubRegistration();
                                                }
                                            });

                                            locationServiceDisabledButtons.Add(new ButtonConfig
                                            {
                                                Text = LanguageResources.Settings,
                                                ButtonStyle = EButtonStyleType.Primary,
                                                ButtonAction = () =>
                                                {
                                                    // On Android the device-wide location switch is
                                                    // checked first. If it is off, the user is sent to
                                                    // turn it on; otherwise the app's own settings page
                                                    // is opened. Other platforms always open the app
                                                    // settings.
                                                    if (DeviceInfo.Platform == DevicePlatform.Android)
                                                    {
                                                        bool isEnabled = LocationService.IsGlobalLocationServiceEnabled();
                                                        if (!isEnabled)
                                                        {
                                                            Logger.LogEvent("Prompting user to enable location service. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

                                                            //global location settings are disabled.  Prompt user to turn on in Settings
                                                            LocationService.EnableLocationService();
                                                        }
                                                        else
                                                        {
                                                            Logger.LogEvent("Opening app settings for user to enable location services. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

                                                            //app location permission is disabled.  Prompt user to open app location permission screen
                                                            AppInfo.Current.ShowSettingsUI();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        Logger.LogEvent("Opening app settings for user to enable location services. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

                                                        AppInfo.Current.ShowSettingsUI();
                                                    }

                                                    // The action has nothing to await, so it returns a
                                                    // completed task to fit the button's asynchronous
                                                    // action.
                                                    return Task.CompletedTask;
                                                }
                                            });

                                            locationServiceDisabledDialog.Buttons = locationServiceDisabledButtons;
                                            await _popupService.ShowPopupAsync(new MessageDialog(locationServiceDisabledDialog));
                                        }
                                        else
                                        {
                                            // Here the permission was neither granted nor
                                            // disabled, and registration goes ahead without
                                            // coordinates.
                                            await ProceedHubRegistration();
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The invalid postcode is logged along with the hub id before the
                                // message is shown.
                                Logger.LogEvent($"Error occured adding hub, invalid postcode. Hub Id: {AddHubRequest.HubDetails.HubId} PostCode: {AddHubRequest.HubDetails.Postcode}");
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredInvalidPostCode);
                            }
                        }
                        break;
                }
            }
            catch (Exception Ex)
            {
                // HandleError receives the method and class names plus the add-hub error message
                // for any exception thrown in either step.
                HandleError(Ex, nameof(ExecuteNextCommand), nameof(AddHubNameViewModel),
                    _dialogMessages.AddHub_ErrorOccurredAddingHub);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Executes the more fields command
    /// </summary>
    /// <param name="obj">The object</param> 
    private void ExecuteMoreFieldsCommand(object obj)
    {
        Logger.LogEvent("User pressed the more fields button. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The action runs inside the same CanNavigate guard as the other commands, and any
                // exception it throws is logged.
                MoreFieldsAction?.Invoke();
            }
            catch (Exception Ex)
            {
                Logger.LogException(Ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Sets the latitude and longitude values.
    /// </summary> 
    private async Task SetLatitudeAndLongitudeValues()
    {
        // i counts attempts. It is incremented at the top of each pass, so the passes run with i
        // from 1 to 4, giving at most four tries.
        var i = 0;

        Logger.LogEvent($"Trying to get location info (Attempt {i}). Hub Id: {AddHubRequest?.HubDetails?.HubId}");

        //Keep trying to check for location data until value acquired or the max attempt made
        do
        {
            i++;

            try
            {
                // Each request asks for medium accuracy and waits at most 10 seconds, so a run can
                // take about 40 seconds.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                var location = await Geolocation.GetLocationAsync(request);

                if (AddHubRequest?.HubDetails != null)
                {
                    // A null location writes null coordinates, which keeps the loop going for
                    // another try.
                    AddHubRequest.HubDetails.Latitude = location?.Latitude;
                    AddHubRequest.HubDetails.Longitude = location?.Longitude;
                    Logger.LogEvent("Got Location coordinates OK. Hub Id: " + AddHubRequest.HubDetails.HubId);
                }
            }
            catch (Exception ex)
            {
                if (AddHubRequest?.HubDetails != null)
                {
                    Logger.LogEvent("getting location failed. Retrying. Hub Id: " + AddHubRequest.HubDetails.HubId + " Msg: " + ex.Message);
                    Logger.LogException(ex);
                    // A failure clears both coordinates, so a value from an earlier try cannot be
                    // left half set.
                    AddHubRequest.HubDetails.Latitude = null;
                    AddHubRequest.HubDetails.Longitude = null;
                }
            }
        } while (AddHubRequest?.HubDetails != null
            && AddHubRequest != null
            && AddHubRequest.HubDetails.Latitude == null
            && i < 4);
    }

    /// <summary>
    /// Proceeds the hub registration.
    /// </summary> 
    private async Task ProceedHubRegistration()
    {
        // With no internet this returns without registering and without any message, so callers
        // see it complete normally.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            return;
        }

        try
        {
            Logger.LogEvent("Calling API to register hub. Hub Id: " + AddHubRequest?.HubDetails?.HubId);

            // The result code decides which branch below runs. Only codes 1 and 4 update the cache
            // and navigate.
            var addHubResult = await _apiService.RegisterNewHub(AddHubRequest);

            switch (addHubResult.ResultCode)
            {
                // Code 0 is logged as Error and shows a failure message. The message depends on
                // whether an existing hub was being replaced.
                case 0:
                    if (AddHubRequest?.HubToReplace != null)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredReplacingHub);
                        Logger.LogEvent($"Error replacing hub: ResultCode {Error} returned from API. OldHubId: {AddHubRequest.HubToReplace.HubId}. NewHubId: {AddHubRequest.HubDetails?.HubId}");
                    }
                    else
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                        Logger.LogEvent($"Error adding hub: ResultCode {Error} returned from API. HubId: {AddHubRequest?.HubDetails?.HubId}");
                    }
                    break;

                // Code 5 is logged as HubReplaceFailedButNewHubCreated. It shows the replace
                // failure message and leaves the cached hub list untouched.
                case 5:
                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredReplacingHub);
                    Logger.LogEvent($"Error replacing hub: ResultCode {HubReplaceFailedButNewHubCreated} returned from API. OldHubId: {AddHubRequest?.HubToReplace?.HubId}. NewHubId: {AddHubRequest?.HubDetails?.HubId}");
                    break;

                case 1: //REPLACED
                case 4: //ADDED
                    // The cached user supplies the primary email. A missing user leaves
                    // PrimaryUserEmail null.
                    var user = await Authentication.GetUserFromCache();

                    var hubsResult = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                        .Catch(Observable.Return(new List<Hub>()))
                        .GetAwaiter();

                    var hubs = hubsResult ?? new List<Hub>();

                    // The returned details get these fields copied from the request before being
                    // cached: Bluetooth name, timezone name and the primary email. ConnectionState
                    // is also set to 1.
                    addHubResult.HubDetails.BluetoothName = AddHubRequest?.HubDetails?.BluetoothName;

                    addHubResult.HubDetails.ConnectionState = 1;
                    addHubResult.HubDetails.PrimaryUserEmail = user?.EmailAddress;
                    addHubResult.HubDetails.TimeZoneName = AddHubRequest?.HubDetails?.TimeZoneName;

                    // The new hub is added except when it replaces a hub the user can reach only
                    // through service mode.
                    if (AddHubRequest?.HubToReplace == null || (AddHubRequest?.HubToReplace != null && !AddHubRequest.HubToReplace.UserHasAccessThroughServiceMode))
                    {
                        hubs.Add(addHubResult.HubDetails);
                    }

                    // The old hub is removed, and its zones invalidated, only when replacing with
                    // a code other than 4. For example, code 1 with HubToReplace set removes it,
                    // while code 4 keeps it in the list.
                    if (addHubResult.ResultCode != 4 && AddHubRequest?.HubToReplace != null)
                    {
                        //invalidate old zones from cache
                        await BlobCache.LocalMachine.InvalidateObject<List<Zone>>(
                            string.Format("Zones{0}", AddHubRequest.HubToReplace.HubId));

                        // The old hub is found by HubId. If it is not in the list, nothing is
                        // removed.
                        var hubToRemove = hubs.FirstOrDefault(x => x.HubId == AddHubRequest.HubToReplace.HubId);

                        if (hubToRemove != null)
                        {
                            hubs.Remove(hubToRemove);
                        }
                    }

                    //1=HubReplaced
                    if (addHubResult.ResultCode == 1)
                    {
                        // For code 1 the new hub id is also passed to
                        // TsiCacheHelper.RemoveHubFromReport, and its zone list is invalidated.
                        await TsiCacheHelper.RemoveHubFromReport(AddHubRequest.HubDetails.HubId);

                        //invalidate new hub's zones from cache
                        await BlobCache.LocalMachine.InvalidateObject<List<Zone>>(
                            string.Format("Zones{0}", AddHubRequest.HubDetails.HubId));
                    }

                    // The list is written back under "Hubs", the same key that step 1 reads to
                    // find duplicate names.
                    await BlobCache.LocalMachine.InsertObject("Hubs", hubs).GetAwaiter();

                    // Uses the same condition as above, so a replacement opens the replace success
                    // page with the old and new ids, and everything else opens the add success
                    // page.
                    if (addHubResult.ResultCode != 4 && AddHubRequest?.HubToReplace != null)
                    {
                        Logger.LogEvent("Hub replaced successfully. Old HubID: " + AddHubRequest?.HubToReplace?.HubId + ". New HubID: " + addHubResult.HubDetails?.HubId, this);

                        var parameters = new Dictionary<string, object>
                        {
                            { "oldHubId", AddHubRequest.HubToReplace.HubId },
                            { "newHubId", addHubResult.HubDetails.HubId }
                        };

                        await NavigationService.NavigateAsync(
                            "ReplaceHubSuccess", parameters, true);
                    }
                    else
                    {
                        Logger.LogEvent("Hub added successfully. HubId: " + addHubResult.HubDetails?.HubId, this);

                        var parameters = new Dictionary<string, object>
                        {
                            { "hubId", addHubResult.HubDetails.HubId }
                        };

                        await NavigationService.NavigateAsync(
                            "AddHubSuccess", parameters, true);
                    }

                    break;

                // Code 2 shows the general add error. The log line records that the current
                // primary user could not be removed.
                case 2:
                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                    Logger.LogEvent($"Error adding hub: ResultCode 2 returned from API. Could not remove current primary user.  HubId: {AddHubRequest?.HubDetails?.HubId}");
                    break;

                // Code 3 shows the general add error. The log line records that the hub is not
                // registered in IoT Hub.
                case 3:
                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                    Logger.LogEvent($"Error adding hub: ResultCode 3 returned from API.  Hub not registered in IoT hub.  HubId: {AddHubRequest?.HubDetails?.HubId}");
                    break;

                // Any code not listed above shows the general add error.
                default:
                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                    Logger.LogEvent("Error adding hub: invalid ResultCode returned from API.  HubId: " + AddHubRequest?.HubDetails?.HubId);
                    break;
            }
        }
        catch (Exception ex)
        {
            // RetryCount goes up on each exception before the error is handled, so the request
            // carries a count of failed attempts.
            if (AddHubRequest != null)
            {
                AddHubRequest.RetryCount++;
            }

            HandleError(ex, nameof(ProceedHubRegistration), nameof(AddHubNameViewModel),
                _dialogMessages.AddHub_ErrorOccurredAddingHub);
        }
    }
    #endregion
}
