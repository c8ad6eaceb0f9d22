/*
 * Lists the heating appliances of a hub, read from the local cache, and lets the user act on them.
 * In copy-schedule mode it sends the ticked appliances to the API, which copies one timer-mode
 * schedule from the current appliance onto them. It then rewrites each target's cached schedules
 * and opens a success page. Navigation parameters supply the mode, hub, current appliance and
 * schedule type, and the list loads only once both hub and mode have arrived. A separate profiles
 * command saves the current appliance's schedule as a new named profile. Every command checks and
 * resets the same CanNavigate flag, so a second tap is ignored while one is still running.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using static FenvoVex.Common.Util.DictionaryExtensions;
using Logger = FenvoVex.Common.Util.Logger;

namespace FenvoVex.ViewModels;

/// <summary>
/// The mode and identifiers this view model acts on arrive only through ApplyQueryAttributes, so
/// until it runs the commands work with default field values.
/// </summary>
public class SelectApplianceViewModel : BaseViewModel
{
    /// <summary>
    /// Used for copying schedules, fetching profiles and timer-mode details, and saving profile
    /// periods.
    /// </summary>
    private readonly IAPIService _apiService;

    /// <summary>
    /// Supplies the dialog texts shown when copying or profile creation fails and when a profile
    /// name is already taken.
    /// </summary>
    private readonly DialogMessages _dialogMessages;
    /// <summary>
    /// Counts failed profile saves for the life of this instance; each later AddEditProfileRequest
    /// sends the current count as RetryCount, and nothing here resets it.
    /// </summary>
    private int _retryCount;
    /// <summary>
    /// Only SelectApplianceMode.CopyScheduleTo has behaviour in the switches below; any other value
    /// leaves the title, the selection and saving untouched.
    /// </summary>
    private SelectApplianceMode _selectApplianceMode;

    #region Properties

    private ICommand closeCommand;

    private ICommand saveCommand;

    private ICommand applianceSelectedCommand;

    private ICommand profilesCommand;

    /// <summary>
    /// Save reads IsSelected from this flat list, so the selection toggles must land on the
    /// instances held here.
    /// </summary>
    private ObservableCollection<Appliance>? appliances;

    /// <summary>
    /// The same filtered appliances, sorted by friendly name and grouped by zone name for display.
    /// </summary>
    private ObservableCollection<Grouping<string, Appliance>>? appliancesGrouped;

    /// <summary>
    /// The appliance most recently tapped; it is set before the mode switch runs.
    /// </summary>
    private Appliance selectedAppliance;

    /// <summary>
    /// The profile being built by ExecuteProfilesCommand and filled in by SaveProfilePeriods.
    /// </summary>
    private UserHeatingProfile profileDetails;

    private string title;

    private string subtitle;

    private bool isRefreshing;

    private bool hasNoAppliances;

    private bool showTitle;

    /// <summary>
    /// Starts as an empty list and, in copy mode, is replaced by the "selectedAppliances"
    /// navigation parameter.
    /// </summary>
    private List<string>? selectedAppliances = new();

    private string hubId;

    private string currentApplianceId;

    /// <summary>
    /// The timer mode that is copied or saved as a profile; it also decides which cached schedule
    /// entry is replaced after a copy.
    /// </summary>
    private EStatusTwo scheduleType;
    #endregion

    public SelectApplianceViewModel(INavigationService navigationService,
        IPopupService popupService,
        IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;

        ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
        CloseCommand = new Command(ExecuteCloseCommand);
        SaveCommand = new Command(ExecuteSaveCommand);
        ProfilesCommand = new Command(ExecuteProfilesCommand);
    }

    #region Properties
    /// <summary>
    /// Each property below raises a change notification only when the value really differs.
    /// Reference values compare with Equals and strings compare ordinally, so assigning a new
    /// collection with the same contents still notifies.
    /// </summary>
    public ICommand CloseCommand
    {
        get => closeCommand;
        set
        {
            if (Equals(closeCommand, value))
                return;
            closeCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand SaveCommand
    {
        get => saveCommand;
        set
        {
            if (Equals(saveCommand, value))
                return;
            saveCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand ApplianceSelectedCommand
    {
        get => applianceSelectedCommand;
        set
        {
            if (Equals(applianceSelectedCommand, value))
                return;
            applianceSelectedCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand ProfilesCommand
    {
        get => profilesCommand;
        set
        {
            if (Equals(profilesCommand, value))
                return;
            profilesCommand = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<Appliance>? Appliances
    {
        get => appliances;
        set
        {
            if (Equals(appliances, value))
                return;
            appliances = value;
            OnPropertyChanged();
        }
    }

    public ObservableCollection<Grouping<string, Appliance>>? AppliancesGrouped
    {
        get => appliancesGrouped;
        set
        {
            if (Equals(appliancesGrouped, value))
                return;
            appliancesGrouped = value;
            OnPropertyChanged();
        }
    }

    public Appliance? SelectedAppliance
    {
        get => selectedAppliance;
        set
        {
            if (Equals(selectedAppliance, value))
                return;
            selectedAppliance = value;
            OnPropertyChanged();
        }
    }

    public UserHeatingProfile ProfileDetails
    {
        get => profileDetails;
        set
        {
            if (Equals(profileDetails, value))
                return;
            profileDetails = value;
            OnPropertyChanged();
        }
    }

    public string Title
    {
        get => title;
        set
        {
            if (string.Equals(title, value, StringComparison.Ordinal))
                return;
            title = value;
            OnPropertyChanged();
        }
    }

    public string Subtitle
    {
        get => subtitle;
        set
        {
            if (string.Equals(subtitle, value, StringComparison.Ordinal))
                return;
            subtitle = value;
            OnPropertyChanged();
        }
    }

    public bool IsRefreshing
    {
        get => isRefreshing;
        set
        {
            if (isRefreshing == value)
                return;
            isRefreshing = value;
            OnPropertyChanged();
        }
    }

    public bool HasNoAppliances
    {
        get => hasNoAppliances;
        set
        {
            if (hasNoAppliances == value)
                return;
            hasNoAppliances = value;
            OnPropertyChanged();
        }
    }

    public bool ShowTitle
    {
        get => showTitle;
        set
        {
            if (showTitle == value)
                return;
            showTitle = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Builds the cache key "Zones{hubId}" and is sent as HubId in every API request made here.
    /// </summary>
    private string _HubId
    {
        get => hubId;
        set
        {
            if (string.Equals(hubId, value, StringComparison.Ordinal))
                return;
            hubId = value;
            OnPropertyChanged();
        }
    }
    /// <summary>
    /// The source appliance of a copy; it is left out of the list and sent as FromApplianceId or
    /// ApplianceId.
    /// </summary>
    private string _CurrentApplianceId
    {
        get => currentApplianceId;
        set
        {
            if (string.Equals(currentApplianceId, value, StringComparison.Ordinal))
                return;
            currentApplianceId = value;
            OnPropertyChanged();
        }
    }

    private List<string>? _SelectedAppliances
    {
        get => selectedAppliances;
        set
        {
            if (Equals(selectedAppliances, value))
                return;
            selectedAppliances = value;
            OnPropertyChanged();
        }
    }

    private EStatusTwo _ScheduleType
    {
        get => scheduleType;
        set
        {
            if (scheduleType == value)
                return;
            scheduleType = value;
            OnPropertyChanged();
        }
    }

    #endregion

    /// <summary>
    /// Because this is async void, callers cannot await it and it must catch its own exceptions.
    /// The mode is read first so the title is set, then the shared values, and loading starts only
    /// after every field is assigned. The finally clears the caller's dictionary after every call,
    /// whether or not it failed.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("selectApplianceMode"))
            {
                _selectApplianceMode = parameters.GetValue<SelectApplianceMode>("selectApplianceMode");

                switch (_selectApplianceMode)
                {
                    case SelectApplianceMode.CopyScheduleTo:
                        Title = LanguageResources.CopyScheduleTo;
                        Subtitle = LanguageResources.SelectTheAppliancesYouWantToApplyTheScheduleTo;
                        // Copy mode also reads a "selectedAppliances" list from the same
                        // parameters.
                        _SelectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                        break;
                }
            }

            //Shared Params across modes
            if (parameters.ContainsKey("currentApplianceId"))
            {
                _CurrentApplianceId = parameters.GetValue<string>("currentApplianceId");
            }

            if (parameters.ContainsKey("scheduleType"))
            {
                _ScheduleType = parameters.GetValue<EStatusTwo>("scheduleType");
            }

            if (parameters.ContainsKey("hubId"))
            {
                _HubId = parameters.GetValue<string>("hubId");
            }

            // Loading needs both keys in the same call. For example, parameters holding only
            // "hubId" update the hub but leave both appliance lists as they were.
            if (parameters.ContainsKey("hubId") &&
                parameters.ContainsKey("selectApplianceMode"))
            {
                // The load is awaited only after every field is set, so its filter sees the
                // current appliance id whatever order the keys arrived in.
                await GetZonesAndAppliances();
            }
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
        finally
        {
            parameters.Clear();
        }
    }

    /// <summary>
    /// Reads the hub's cached zones and keeps the heating zones. It flattens their appliances,
    /// drops the current appliance, sorts by FriendlyName and groups by ZoneName. Any exception is
    /// logged and not rethrown, so the previous lists and flags stay as they were.
    /// </summary>
    private async Task GetZonesAndAppliances()
    {
        try
        {
            Logger.LogEvent($"Executing GetZonesAndAppliances. Hub Id: {_HubId}", this);

            try
            {
                // In Akavache, GetObject signals an error when the key is missing, and Catch turns
                // any such error into an empty list. A hub with no cache entry therefore takes the
                // non-null branch with zero appliances.
                var zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{_HubId}")
                    .Catch(Observable.Return(new List<Zone>()));

                if (zones != null)
                    //Filter out non heating appliances
                {
                    // ZoneType is compared as a string with the enum member's name using ordinal
                    // ==, so a cached "heating" would not match "Heating".
                    zones = zones.Where(z => z.ZoneType == ZoneType.Heating.ToString()).ToList();
                    var appliances = zones.Where(z => z.ZoneType == ZoneType.Heating.ToString())
                        .SelectMany(z => z.Appliances).ToList();

                    // Leaves out the appliance the schedule comes from, so it cannot be picked as
                    // a target; a null or empty id filters nothing.
                    if (!string.IsNullOrEmpty(_CurrentApplianceId))
                    {
                        appliances = appliances
                            .Where(x => x.ApplianceId != _CurrentApplianceId)
                            .ToList();
                    }

                    // GroupBy keeps the order in which keys first appear, so sorting first orders
                    // both the zones and the appliances within them. Example: Bath (Upstairs),
                    // Alpha (Kitchen) and Cat (Kitchen) sort to Alpha, Bath, Cat, which gives
                    // Kitchen [Alpha, Cat] then Upstairs [Bath].
                    var appliancesGrouped = appliances.OrderBy(appliance => appliance.FriendlyName)
                        .GroupBy(appliance => appliance.ZoneName)
                        .Select(applianceGroup => new Grouping<string, Appliance>(applianceGroup.Key, applianceGroup));

                    // The header shows only when at least one appliance is left after the current
                    // one is removed.
                    ShowTitle = appliances.Count > 0;

                    Appliances = new ObservableCollection<Appliance>(appliances);
                    AppliancesGrouped = new ObservableCollection<Grouping<string, Appliance>>(appliancesGrouped);
                    Logger.LogEvent(
                        $"Successfully got appliances from local storage. Hub Id: {_HubId} No of Appliances: {appliances.Count}",
                        this);
                }
                else
                {
                    // Reached only when the cache yields null itself, since a missing key has
                    // already become an empty list.
                    ShowTitle = false;
                    Appliances = new ObservableCollection<Appliance>();
                    AppliancesGrouped = new ObservableCollection<Grouping<string, Appliance>>();
                    Logger.LogEvent(
                        $"No appliances in local storage, creating new list. Hub Id: {_HubId}",
                        this);
                }


                //if user has no appliances, user = 0
                if (Appliances.Count < 1)
                {
                    // This is counted after filtering, so a hub whose only heating appliance is
                    // the current one is reported as having none.
                    Logger.LogEvent(
                        $"User has no appliances. Hub Id: {_HubId}",
                        this);
                    HasNoAppliances = true;
                }
                else
                {
                    HasNoAppliances = false;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
    }

    /// <summary>
    /// Toggles the tapped appliance's IsSelected in copy mode. The work is synchronous, so
    /// CanNavigate is released as soon as the toggle is done.
    /// </summary>
    private void ExecuteApplianceSelectedCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The command parameter must be an Appliance. Any other type throws on the cast,
                // which is logged and changes nothing. A null parameter fails on IsSelected in
                // copy mode and is logged the same way.
                SelectedAppliance = (Appliance) obj;
                Logger.LogEvent(
                    $"User has selected an appliance. Hub Id: {_HubId} Appliance Id: {SelectedAppliance?.ApplianceId} Mode: {_selectApplianceMode}",
                    this);

                switch (_selectApplianceMode)
                {
                    case SelectApplianceMode.CopyScheduleTo:
                        // Flips the flag, so tapping the same appliance twice leaves it
                        // unselected; Save reads this flag later.
                        if (!SelectedAppliance!.IsSelected)
                            SelectedAppliance.IsSelected = true;
                        else
                            SelectedAppliance.IsSelected = false;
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

    /// <summary>
    /// The press is logged even when CanNavigate is false and the tap is ignored.
    /// </summary>
    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the close button. Hub Id: {_HubId} Mode: {_selectApplianceMode}",
            this);

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                Logger.LogEvent("Navigating back from SelectApplianceViewModel", this);
                // The flag is restored in the finally, so a failed back navigation still lets the
                // button work again.
                await NavigationService.GoBackAsync();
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
    /// In copy mode this collects the ticked appliance ids and asks the API to copy the schedule to
    /// them. It then updates each target's cached schedules and navigates to the success page.
    /// Every failure, including a result other than success from the API, ends in HandleError with
    /// the CouldNotCopySchedule message.
    /// </summary>
    private async void ExecuteSaveCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the save button. Hub Id: {_HubId} Mode: {_selectApplianceMode}",
            this);

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                switch (_selectApplianceMode)
                {
                    case SelectApplianceMode.CopyScheduleTo:
                        //handle the copying of the schedule to a collection of multiple appliances.
                        var ids = Appliances.Where(x => x.IsSelected).Select(x => x.ApplianceId).ToList();
                        // With nothing ticked, pressing save only logs and re-enables the button,
                        // with no dialog or request.
                        if (ids.Count >= 1)
                        {
                            // This loading dialog is disposed in the inner finally, so it closes
                            // before the outer catch shows any error.
                            IProgressDialog progress = _dialogs.Loading(LanguageResources.Saving);

                            try
                            {
                                Logger.LogEvent(
                                    $"Calling API to copy {_ScheduleType} schedule periods from appliance {_CurrentApplianceId} to appliances {string.Join(",", ids)}. Hub Id: {_HubId}.",
                                    this);

                                // TimerMode names the schedule to copy, and FromApplianceId and
                                // ApplianceIds give the source and the targets within the hub.
                                var response = await _apiService.ApiCopyScheduleToAppliances(
                                    new CopyScheduleToAppliancesRequest
                                    {
                                        TimerMode = _ScheduleType,
                                        HubId = _HubId,
                                        ApplianceIds = ids,
                                        FromApplianceId = _CurrentApplianceId
                                    });

                                // Any result other than Successful becomes an exception, so the
                                // cache is not written and no navigation happens.
                                if (response.ResultCode != ECopyScheduleResultCode.Successful)
                                {
                                    throw new Exception(
                                        $"Couldn't copy schedule to Appliances. TimerMode:{_ScheduleType} from appliance {_CurrentApplianceId}. Result: {response?.ResultCode} Hub Id: {_HubId}. Timer Mode: {response.ApplianceTimerModeDetails?.TimerMode}");
                                }

                                Logger.LogEvent(
                                    $"{response.ApplianceTimerModeDetails?.TimerMode} schedule periods copied successfully from appliance {_CurrentApplianceId} to appliances {string.Join(",", ids)}. Hub Id: {_HubId}",
                                    this);

                                //Add new schedule to local storage
                                foreach (var applianceId in ids)
                                {
                                    // Each target's cached schedules sit under
                                    // "ApplianceSchedules{id}", and a missing entry starts as an
                                    // empty list.
                                    var timerModeDetailsList = await BlobCache.LocalMachine
                                        .GetObject<List<ApplianceTimerModeDetails>>(
                                            $"ApplianceSchedules{applianceId}")
                                        .Catch(Observable.Return(new List<ApplianceTimerModeDetails>()));

                                    // The mode filter then keeps one entry per timer mode.
                                    // Example: cached [HomeAllDay, UserTimer] with UserTimer being
                                    // copied becomes [HomeAllDay] and then [HomeAllDay, new
                                    // UserTimer].
                                    if (timerModeDetailsList == null)
                                        timerModeDetailsList = new List<ApplianceTimerModeDetails>();

                                    //Collate a list of the respective timer mode details where the timer mode isn't the new schedule type
                                    timerModeDetailsList = timerModeDetailsList
                                        .Where(x => x.TimerMode != _ScheduleType)
                                        .ToList();

                                    //Then add the appliance timer mode details that was just created
                                    response.ApplianceTimerModeDetails.ApplianceId = applianceId;
                                    // The one response object is stamped with each target id in
                                    // turn and added to that target's list. Each write is awaited
                                    // before the next pass changes ApplianceId, and afterwards the
                                    // object holds the last id, for example B for targets [A, B].
                                    timerModeDetailsList.Add(response.ApplianceTimerModeDetails);

                                    await BlobCache.LocalMachine.InsertObject(
                                        $"ApplianceSchedules{applianceId}",
                                        timerModeDetailsList);
                                }

                                Logger.LogEvent(
                                    "Local storage updated successfully.", this);

                                //Navigate back to the schedule page and pass the selected timer mode
                                var scheduleName = string.Empty;
                                // Any timer mode other than these three leaves scheduleName as an
                                // empty string.
                                switch (response.ApplianceTimerModeDetails.TimerMode)
                                {
                                    case EStatusTwo.HomeAllDay:
                                        scheduleName = LanguageResources.HomeAllDayLowercase;
                                        break;
                                    case EStatusTwo.OutAllDay:
                                        scheduleName = LanguageResources.OutAllDayLowercase;
                                        break;
                                    case EStatusTwo.UserTimer:
                                        scheduleName = LanguageResources.UserTimerLowercase;
                                        break;
                                }

                                // The success page receives the mode label and how many appliances
                                // were targeted, for example 2 when two were ticked.
                                var navigationArgs = new Dictionary<string, object>
                                {
                                    { "scheduleName", scheduleName },
                                    { "numberOfAppliances", ids.Count }
                                };
                                await NavigationService.NavigateAsync("../CopyScheduleSuccess",
                                    navigationArgs,
                                    true);
                            }
                            finally
                            {
                                progress?.Dispose();
                            }
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                // This also runs when the API call succeeded but a later cache write or navigation
                // failed, so the same message can follow a copy the server has made.
                HandleError(
                    e,
                    nameof(ExecuteSaveCommand),
                    nameof(SelectApplianceViewModel),
                    _dialogMessages.CouldNotCopySchedule);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Fetches the server's profiles into the "Profiles" cache and asks the user for a profile
    /// name. The name is checked against that cache, and if it is new the command goes back and
    /// calls SaveProfilePeriods. The loading dialog opened here stays open while SaveProfilePeriods
    /// opens its own saving dialog.
    /// </summary>
    private async void ExecuteProfilesCommand(object obj)
    {
        Logger.LogEvent(
                $"User has pressed the profiles button. Hub Id: {_HubId} Mode: {_selectApplianceMode}",
                this);

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                using (IProgressDialog progress = _dialogs.Loading(LanguageResources.Loading))
                {
                    var entryText = string.Empty;

                    Logger.LogEvent(
                        $"Loading profiles from server and storing in cache. Hub Id: {_HubId}",
                        this);

                    IBlobCache localMachine = BlobCache.LocalMachine;

                    // Refreshing the cache before the prompt means the duplicate check below uses
                    // the server's current list.
                    var profilesFromApi = await _apiService.GetProfiles();

                    // This overwrites whatever the "Profiles" key held before.
                    await localMachine.InsertObject("Profiles", profilesFromApi);

                    //Show text entry dialog
                    entryText = (string) await _popupService.ShowPopupAsync(
                        new EntryDialog(LanguageResources.SaveProfile,
                            LanguageResources.ProfileName,
                            LanguageResources.Cancel, LanguageResources.SaveProfile,
                            LanguageResources.ProfileName,
                            false, true, false, 100));

                    //If user has entered something and clicked save
                    if (!string.IsNullOrEmpty(entryText))
                    {
                        // A null or empty entry from the popup counts as cancel, and nothing
                        // further happens.
                        var existingProfiles = await BlobCache.LocalMachine.GetObject<List<UserHeatingProfile>>("Profiles")
                                .Catch(Observable.Return(new List<UserHeatingProfile>()));

                        if (existingProfiles == null)
                        {
                            existingProfiles = new List<UserHeatingProfile>();
                        }

                        // The match is exact and case-sensitive against the trimmed entry: "Winter
                        // " matches an existing "Winter" and "winter" does not. The new profile
                        // keeps the untrimmed text.
                        existingProfiles =
                            existingProfiles.Where(x => x.ProfileName == entryText.Trim()).ToList();

                        //If their is already a profile with the name they created, show an error dialog
                        if (existingProfiles.Count > 0)
                        {
                            Logger.LogEvent(
                                $"Profile name already exists. Profile Name: {entryText}",
                                this);
                            // On a duplicate name the page stays open and no profile is created.
                            await ShowSimpleDialogMessage(_dialogMessages.ProfileNameAlreadyExists);
                        }
                        else
                        {
                            //Otherwise save the profile
                            await NavigationService.GoBackAsync();
                            // A fresh profile is made for each attempt, so the period list filled
                            // by SaveProfilePeriods starts empty.
                            ProfileDetails = new UserHeatingProfile();
                            // The id starts as Guid.Empty. SaveProfilePeriods stamps it onto every
                            // copied period and then replaces it with the id the API returns.
                            ProfileDetails.Id = Guid.Empty;
                            ProfileDetails.ProfileName = entryText;
                            await SaveProfilePeriods();
                        }
                    }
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

    /// <summary>
    /// When the device reports internet access, this fetches the current appliance's timer-mode
    /// details for _ScheduleType and copies each period into ProfileDetails. It saves the profile
    /// through the API and updates the cached "Profiles" list. It then opens the profile success
    /// page.
    /// </summary>
    private async Task SaveProfilePeriods()
    {
        try
        {
            Logger.LogEvent(
                $"Executing {nameof(SaveProfilePeriods)}. Hub Id: {_HubId} Appliance Id: {_CurrentApplianceId} Timer Mode: {_ScheduleType}",
                this);

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                }
                else
                {
                    using (IProgressDialog progress = _dialogs.Loading(LanguageResources.Saving))
                    {
                        // The request names the hub, the current appliance and the timer mode set
                        // by ApplyQueryAttributes.
                        var request = new GetTimerModeDetailsRequest()
                        {
                            HubId = _HubId,
                            ApplianceId = _CurrentApplianceId,
                            TimerMode = _ScheduleType
                        };

                        Logger.LogEvent(
                            $"Calling API to get timer mode details for appliance. Hub Id: {_HubId} Appliance Id: {_CurrentApplianceId} Timer Mode: {_ScheduleType}",
                            this);

                        var timerModeDetailsFromAPI =
                            await _apiService.ApiGetTimerModeDetailsForAppliance(request);

                        Logger.LogEvent(
                            $"Successfully returned from API. Hub Id: {_HubId} Appliance Id: {_CurrentApplianceId} Timer Mode: {_ScheduleType}",
                            this);

                        //Copy the schedule mode profiles to the profile details
                        foreach (var period in timerModeDetailsFromAPI.TimerPeriods)
                        {
                            // UserHeatingProfileId takes ProfileDetails.Id, which is still
                            // Guid.Empty here for a profile built by ExecuteProfilesCommand.
                            UserHeatingProfilePeriod profilePeriod = new()
                            {
                                DayOfWeek = (short) period.DayOfWeek,
                                EndTime = period.EndTime,
                                StartTime = period.StartTime,
                                Temperature = period.Temperature,
                                UserHeatingProfileId = ProfileDetails.Id
                            };

                            // Periods are appended to whatever the profile already holds.
                            ProfileDetails.UserHeatingProfilePeriods.Add(profilePeriod);
                        }

                        // The save request carries _retryCount, which is 0 on a first attempt and
                        // 2 after two failed ones. The id the API returns replaces
                        // ProfileDetails.Id.
                        Logger.LogEvent(
                            $"Calling API to save {_ScheduleType} periods to profile. Hub Id: {_HubId}. Appliance Id: {_CurrentApplianceId}. Profile Id: {ProfileDetails?.Id}",
                            this);

                        //Save the profile via the api
                        ProfileDetails.Id = await _apiService.AddOrUpdateProfilePeriodsWithAddEditProfileRequest(
                            new AddEditProfileRequest()
                            {
                                UserHeatingProfile = ProfileDetails,
                                RetryCount = _retryCount
                            });

                        Logger.LogEvent(
                            $"Successfully returned from API. Profile Id: {ProfileDetails?.Id} Hub Id: {_HubId} Appliance Id: {_CurrentApplianceId} Timer Mode profiles copied: {_ScheduleType}",
                            this);

                        //Store them in the the local machine
                        var profilesFromLocalMachine = await BlobCache.LocalMachine
                            .GetObject<List<UserHeatingProfile>>("Profiles")
                            .Catch(Observable.Return(new List<UserHeatingProfile>()));

                        // The cached list keeps one entry per id: any entry with the returned id
                        // is removed, then the new profile is added. Example: [P1, P2] with
                        // returned id P2 becomes [P1, new profile].
                        if (profilesFromLocalMachine == null)
                            profilesFromLocalMachine = new List<UserHeatingProfile>();


                        //Remove the original profile id if it exists
                        profilesFromLocalMachine =
                            profilesFromLocalMachine.Where(x => x.Id != ProfileDetails.Id).ToList();

                        //Convert back to list
                        profilesFromLocalMachine = profilesFromLocalMachine.ToList();

                        //Add the updated profile to the local machine
                        profilesFromLocalMachine.Add(ProfileDetails);

                        // Written under the same "Profiles" key that ExecuteProfilesCommand reads
                        // for its duplicate-name check.
                        await BlobCache.LocalMachine.InsertObject("Profiles", profilesFromLocalMachine);
                        Logger.LogEvent(
                            "Local storage updated successfully.", this);

                        //Navigate to ProfileDetails page
                        Dictionary<string, object> navigationArgs = new()
                        {
                            {
                                "profileName", ProfileDetails.ProfileName
                            },
                            {
                                "profileDetailsPageMode", ProfileDetailsPageMode.AddProfile
                            }
                        };
                        // The success page receives the profile name and the AddProfile page mode.
                        await NavigationService.NavigateAsync("../EditProfileSuccess",
                            navigationArgs,
                            true);
                    }
                }
            }
            catch (Exception e)
            {
                // Counted before the error is shown, so the next attempt's request carries the
                // higher count.
                _retryCount++;
                HandleError(
                    e,
                    nameof(ExecuteSaveCommand),
                    nameof(SelectApplianceViewModel).ToString(),
                    _dialogMessages.CouldNotCreateProfile);
            }
        }
        catch (Exception e)
        {
            // Catches anything thrown by the logging before the inner try or by the error handling
            // itself.
            Logger.LogException(e, this);
        }
    }
}
