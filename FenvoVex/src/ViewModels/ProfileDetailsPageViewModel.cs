/*
 * Edits one heating profile's weekly timer periods, one day at a time. Navigation parameters and
 * popup results arrive through ApplyQueryAttributes. It loads the profile and applies deletions,
 * added or edited periods and day copies to ProfileDetails.UserHeatingProfilePeriods. The commands
 * open pages and dialogs whose results come back the same way. Each edit sets _hasUnsavedChanges
 * and rebuilds Periods, the sorted list for SelectedDay, through LoadPeriodsForSelectedDay. Most
 * handlers check and hold the inherited CanNavigate flag while they run, so a second tap during
 * one is ignored. Saving sends the whole profile to the API, stores it in the Akavache "Profiles"
 * list and moves to a success page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model.Common;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System.Threading.Tasks;
using Akavache;
using System.Reactive.Linq;
using Microsoft.Maui.Networking;
using Acr.UserDialogs;

namespace FenvoVex.ViewModels;

public class ProfileDetailsPageViewModel : BaseViewModel
{
    private readonly IAPIService _apiService;
    private readonly DialogMessages _dialogMessages;
    /// <summary>
    /// Counts failed attempts to create a new profile. SaveProfilePeriods sends it with each
    /// request and raises it only when a save in AddProfile mode throws, so the first attempt sends
    /// 0, a retry after one failure sends 1, and so on. Nothing in this class sets it back to 0.
    /// </summary>
    private int _retryCount = 0;

    #region Initialise properties and commands
    public ProfileDetailsPageViewModel(INavigationService navigationService,
                                IPopupService popupService,
                                IAPIService apiService,
                                DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;
        // Each handler is wrapped in a plain Command with no CanExecute, so the buttons are never
        // disabled by the command; overlapping taps are held off inside the handlers by the
        // CanNavigate gate instead.
        SelectProfileCommand = new Command(ExecuteSelectProfileCommand);
        DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
        AddProfilePeriodCommand = new Command(ExecuteAddProfilePeriodCommand);
        ChangeTimeCommand = new Command(ExecuteChangeTimeCommand);
        ResetCommand = new Command(ExecuteResetCommand);
        CopyDayCommand = new Command(ExecuteCopyDayCommand);
        SaveCommand = new Command(ExecuteSaveCommand);
        // DayOfWeek counts from Sunday as 0 to Saturday as 6, so the page opens on today, e.g. 3
        // on a Wednesday, unless a currentDay parameter later replaces it.
        SelectedDay = (short)DateTime.Now.DayOfWeek;
    }

    /// <summary>
    /// The command properties raise PropertyChanged only when a different instance is assigned; in
    /// this class they are only assigned in the constructor.
    /// </summary>
    private ICommand _selectProfileCommand;
    public ICommand SelectProfileCommand
    {
        get => _selectProfileCommand;
        set
        {
            if (Equals(_selectProfileCommand, value))
                return;
            _selectProfileCommand = value;
            OnPropertyChanged(nameof(SelectProfileCommand));
        }
    }

    private ICommand _daySelectedCommand;
    public ICommand DaySelectedCommand
    {
        get => _daySelectedCommand;
        set
        {
            if (Equals(_daySelectedCommand, value))
                return;
            _daySelectedCommand = value;
            OnPropertyChanged(nameof(DaySelectedCommand));
        }
    }

    private ICommand _changeTimeCommand;
    public ICommand ChangeTimeCommand
    {
        get => _changeTimeCommand;
        set
        {
            if (Equals(_changeTimeCommand, value))
                return;
            _changeTimeCommand = value;
            OnPropertyChanged(nameof(ChangeTimeCommand));
        }
    }

    private ICommand _resetCommand;
    public ICommand ResetCommand
    {
        get => _resetCommand;
        set
        {
            if (Equals(_resetCommand, value))
                return;
            _resetCommand = value;
            OnPropertyChanged(nameof(ResetCommand));
        }
    }

    private ICommand _saveCommand;
    public ICommand SaveCommand
    {
        get => _saveCommand;
        set
        {
            if (Equals(_saveCommand, value))
                return;
            _saveCommand = value;
            OnPropertyChanged(nameof(SaveCommand));
        }
    }

    private ICommand _copyDayCommand;
    public ICommand CopyDayCommand
    {
        get => _copyDayCommand;
        set
        {
            if (Equals(_copyDayCommand, value))
                return;
            _copyDayCommand = value;
            OnPropertyChanged(nameof(CopyDayCommand));
        }
    }

    private ICommand _addProfilePeriodCommand;
    public ICommand AddProfilePeriodCommand
    {
        get => _addProfilePeriodCommand;
        set
        {
            if (Equals(_addProfilePeriodCommand, value))
                return;
            _addProfilePeriodCommand = value;
            OnPropertyChanged(nameof(AddProfilePeriodCommand));
        }
    }

    /// <summary>
    /// Set in ApplyQueryAttributes: AddProfile when the incoming profile has an empty or null name,
    /// EditProfile otherwise. It decides whether saving asks for a name first and which message a
    /// failed save shows.
    /// </summary>
    private ProfileDetailsPageMode mode;

    /// <summary>
    /// The profile being edited. Every add, edit, delete, copy and reset step changes its
    /// UserHeatingProfilePeriods list directly, and SaveProfilePeriods sends this object to the API
    /// and into the cache.
    /// </summary>
    private UserHeatingProfile _profileDetails;
    public UserHeatingProfile ProfileDetails
    {
        get => _profileDetails;
        set
        {
            if (Equals(_profileDetails, value))
                return;
            _profileDetails = value;
            OnPropertyChanged(nameof(ProfileDetails));
        }
    }

    /// <summary>
    /// Baseline periods taken with Clone() when the profile is loaded. ResetProfileForSelectedDay
    /// rebuilds one day from it, and nothing else in this class assigns it.
    /// </summary>
    private IEnumerable<UserHeatingProfilePeriod> _originalProfilePeriods = new List<UserHeatingProfilePeriod>();

    public IEnumerable<UserHeatingProfilePeriod> OriginalProfilePeriods
    {
        get => _originalProfilePeriods;
        set
        {
            if (Equals(_originalProfilePeriods, value))
                return;
            _originalProfilePeriods = value;
            OnPropertyChanged(nameof(OriginalProfilePeriods));
        }
    }

    /// <summary>
    /// The period chosen for editing. ExecuteChangeTimeCommand sets it before opening the popup,
    /// and an Edit result is applied only while it is non-null. Changing the day, adding a period
    /// and every rebuild with clearFirst set it back to null.
    /// </summary>
    private UserHeatingProfilePeriod _selectedProfilePeriod;

    public UserHeatingProfilePeriod SelectedProfilePeriod
    {
        get => _selectedProfilePeriod;
        set
        {
            if (Equals(_selectedProfilePeriod, value))
                return;
            _selectedProfilePeriod = value;
            OnPropertyChanged(nameof(SelectedProfilePeriod));
        }
    }
    /// <summary>
    /// Set by each edit and read only by the back handler, which uses it to decide whether to ask
    /// before leaving.
    /// </summary>
    private bool _hasUnsavedChanges = false;

    /// <summary>
    /// Holds only the periods of SelectedDay, sorted by start time. Each rebuild assigns a new
    /// collection instead of changing items in place, so bindings refresh through the Periods
    /// change notification.
    /// </summary>
    private ObservableCollection<UserHeatingProfilePeriod> _periods;

    public ObservableCollection<UserHeatingProfilePeriod> Periods
    {
        get => _periods;
        set
        {
            if (Equals(_periods, value))
                return;
            _periods = value;
            OnPropertyChanged(nameof(Periods));
        }
    }
    /// <summary>
    /// Day number in the same scheme as DayOfWeek, from 0 for Sunday to 6 for Saturday, compared
    /// with each period's DayOfWeek when the list is filtered.
    /// </summary>
    private short _selectedDay = default;

    public short SelectedDay
    {
        get => _selectedDay;
        set
        {
            if (_selectedDay == value)
                return;
            SetProperty(ref _selectedDay, value);
        }
    }

    /// <summary>
    /// False once the selected day has 4 or more periods, e.g. 3 periods gives true and 4 gives
    /// false.
    /// </summary>
    private bool _allowAddPeriod;

    public bool AllowAddPeriod
    {
        get => _allowAddPeriod;
        set
        {
            if (_allowAddPeriod == value)
                return;
            _allowAddPeriod = value;
            OnPropertyChanged(nameof(AllowAddPeriod));
        }
    }

    private string _title;

    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal))
                return;
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    /// <summary>
    /// Built in LoadPeriodsForSelectedDay from the day's period count and the fixed limit of 4.
    /// </summary>
    private string _periodCountText;

    public string PeriodCountText
    {
        get => _periodCountText;
        set
        {
            if (string.Equals(_periodCountText, value, StringComparison.Ordinal))
                return;
            _periodCountText = value;
            OnPropertyChanged(nameof(PeriodCountText));
        }
    }

    /// <summary>
    /// True when UpdateTimerDisplay receives a null profile; false again once a profile loads.
    /// </summary>
    private bool _timerDetailsLoadError;

    public bool TimerDetailsLoadError
    {
        get => _timerDetailsLoadError;
        set
        {
            if (_timerDetailsLoadError == value)
                return;
            _timerDetailsLoadError = value;
            OnPropertyChanged(nameof(TimerDetailsLoadError));
        }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Handle route parameters
    /// </summary>
    /// <param name="parameters">The parameters</param>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        // The keys below are checked in a fixed order, and more than one of them may be present in
        // the same dictionary.
        base.ApplyQueryAttributes(parameters);

        // One try covers every key. An exception while handling one key skips the keys after it
        // and is logged, and the dictionary is still cleared.
        try
        {
            if (parameters.ContainsKey("currentDay"))
            {
                SelectedDay = parameters.GetValue<short>("currentDay");
            }

            if (parameters.ContainsKey("profile"))
            {
                var profile = parameters.GetValue<UserHeatingProfile>("profile");
                // The currentDay value is set above, so it is already in place when the periods
                // are filtered, even if the profile load runs at once on the main thread.
                UpdateTimerDisplay(profile);
                // An empty or null ProfileName marks a new profile, so the title shows the generic
                // new-profile text and saving will ask for a name.
                if (!string.IsNullOrEmpty(profile.ProfileName))
                {
                    Title = profile.ProfileName;
                    mode = ProfileDetailsPageMode.EditProfile;
                }
                else
                {
                    Title = LanguageResources.NewProfile;
                    mode = ProfileDetailsPageMode.AddProfile;
                }
            }

            if (parameters.ContainsKey("copyProfileToDaysPopupResult"))
            {
                // The profile under selectedProfile is the source. Each day in ToDays receives
                // that profile's periods for the same day.
                var dialog = parameters.GetValue<CopyToDaysPopupResult>("copyProfileToDaysPopupResult");
                var profileDetails = parameters.GetValue<UserHeatingProfile>("selectedProfile");
                CopyCurrentDayProfilePeriodsToSelectedDays(profileDetails, dialog.ToDays);
            }

            if (parameters.ContainsKey("periodToDelete"))
            {
                var period = parameters.GetValue<UserHeatingProfilePeriod>("periodToDelete");
                DeletePeriod(period);
            }

            if (parameters.ContainsKey("addEditProfilePeriodPopupResult"))
            {
                var popupResult = parameters.GetValue<AddEditProfilePeriodPopupResult>("addEditProfilePeriodPopupResult");
                // Add inserts a new period on the day the popup reports. Edit changes an existing
                // period and runs only while this page still has a SelectedProfilePeriod. Any
                // other mode is ignored.
                switch (popupResult.ProfilePeriodTimePopupMode)
                {
                    case ProfilePeriodTimePopupMode.Add:
                        InsertPeriodForSelectedDay(popupResult.SelectedDay, popupResult.SelectedStartTime, popupResult.SelectedEndTime, popupResult.SelectedTemperature);
                        break;
                    case ProfilePeriodTimePopupMode.Edit:
                        if (SelectedProfilePeriod != null)
                        {
                            UpdateTimeForSelectedPeriod(popupResult.SelectedProfilePeriod, popupResult.SelectedStartTime, popupResult.SelectedEndTime, popupResult.SelectedTemperature);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Always clear parameters after all processing has completed
            parameters.Clear();
        }
    }

    /// <summary>
    /// Click event handler for the back button
    /// </summary>
    /// <param name="obj">Event payload</param>
    public override async void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent($"User has pressed the back button. Has unsaved changes: {_hasUnsavedChanges}", this);
        // The gate stays held while the unsaved-changes dialog is open and is released in finally
        // after the dialog closes.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // With unsaved edits, the user chooses between leaving without saving and saving.
                // With none, the page goes back at once.
                if (_hasUnsavedChanges)
                {
                    var changesDialog = new DialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail);
                    var changesButtons = new List<ButtonConfig>();
                    changesButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.DiscardChanges,
                        ButtonAction = async () =>
                        {
                            // Discarding navigates back without calling the API or writing the
                            // cache.
                            await GoBack();
                        }
                    });

                    changesButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.SaveChanges,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = async () =>
                        {
                            CanNavigate = true;
                            // A successful save ends with SaveProfilePeriods navigating to the
                            // success page, so this path does not call GoBack.
                            await SaveProfile();

                        }
                    });

                    changesDialog.Buttons = changesButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(changesDialog));
                }
                else
                {
                    await GoBack();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, this);
            }
            finally
            {
                CanNavigate = true;
            }

        }

    }
    #endregion

    #region Methods
    /// <summary>
    /// Handles the <see cref="SelectProfileCommand" /> event.
    /// </summary>
    /// <param name="obj">The object.</param>
    private async void ExecuteSelectProfileCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var param = new Dictionary<string, object>()
                {
                    {"selectedProfile", ProfileDetails },
                };
                // The navigation is awaited inside the gate, so no other gated command can start
                // until NavigateAsync completes.
                await NavigationService.NavigateAsync("SelectProfilePage", param);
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
    /// Updates the display with the device's current timer mode details.
    /// </summary>
    /// <param name="timerModeDetails">The timer mode details.</param>
    private void UpdateTimerDisplay(UserHeatingProfile timerModeDetails)
    {
        Logger.LogEvent($"Executing {nameof(UpdateTimerDisplay)}", this);

        // Runs on the main thread because it sets bound properties; on the main thread it runs at
        // once, so ApplyQueryAttributes sets the day before calling it.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                // A null profile leaves ProfileDetails and Periods as they were and only raises
                // the load-error flag.
                if (timerModeDetails != null)
                {
                    TimerDetailsLoadError = false;
                    ProfileDetails = timerModeDetails;
                    // The baseline is taken before any edit, so a later reset returns a day to the
                    // periods the page was opened with.
                    OriginalProfilePeriods = timerModeDetails.UserHeatingProfilePeriods.Clone();
                    // clearFirst is false here, so Periods is replaced in one step without an
                    // empty collection in between.
                    LoadPeriodsForSelectedDay();
                }
                else
                {
                    Logger.LogEvent($"Timer details load error. Timer Details: null", this);
                    TimerDetailsLoadError = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        });
    }

    /// <summary>
    /// Deletes the specified profile period.
    /// </summary>
    /// <param name="profilePeriod">the profilePeriod.</param>
    private void DeletePeriod(UserHeatingProfilePeriod profilePeriod)
    {
        Logger.LogEvent($"Executing {nameof(DeletePeriod)}. Profile Id: {profilePeriod?.UserHeatingProfileId}",this);
        // Runs only when the CanNavigate gate is free. If another command holds it, the request is
        // dropped and the period stays in the profile.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // If nothing in the list matches, the list is unchanged, but the page is still
                // marked as having unsaved changes.
                ProfileDetails.UserHeatingProfilePeriods.Remove(profilePeriod);
                _hasUnsavedChanges = true;
                LoadPeriodsForSelectedDay();
            }
            catch(Exception ex)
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
    /// Handles the <see cref="DaySelectedCommand" /> event.
    /// </summary>
    /// <param name="obj">The object.</param>
    private void ExecuteDaySelectedCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                SelectedProfilePeriod = null;
                // Convert.ToInt16 accepts a boxed number or a numeric string, e.g. "2" becomes 2
                // (Tuesday). Any other value throws and is logged, with the gate still released in
                // finally.
                var selectedDay = Convert.ToInt16(obj);

                Logger.LogEvent($"User has selected a day. Selected Day: {(DayOfWeek)selectedDay}",this);
                // The change check is taken before SelectedDay is overwritten. Tapping the day
                // already shown clears the selection but does not rebuild the list.
                var daySelectionHasChanged = selectedDay != SelectedDay;

                SelectedDay = selectedDay;

                if (daySelectionHasChanged)
                {
                    LoadPeriodsForSelectedDay();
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
    /// Copies the profile periods from the current selected day to other days.
    /// </summary>
    /// <param name="selectedProfile">the selected profile.</param>
    /// <param name="toDays">The days to copy to.</param>
    private void CopyCurrentDayProfilePeriodsToSelectedDays(UserHeatingProfile selectedProfile, List<short> toDays)
    {
        // The day numbers are turned into DayOfWeek values only so the log line shows names, e.g.
        // 1 and 3 are logged as Monday, Wednesday.
        var toDayOfWeeks = new List<DayOfWeek>();
        foreach (var day in toDays)
        {
            toDayOfWeeks.Add((DayOfWeek)day);
        }

        Logger.LogEvent($"Executing {nameof(CopyCurrentDayProfilePeriodsToSelectedDays)}. Profile Id: {selectedProfile?.Id} To Days: {string.Join(", ", toDayOfWeeks)}",this);

        foreach (var day in toDays)
        {
            // Each target day is emptied first, so its periods are replaced rather than merged
            // with the copied ones.
            ProfileDetails.UserHeatingProfilePeriods.RemoveAll(x => x.DayOfWeek == day);

            // Periods come from the same day of selectedProfile, so target day 2 receives
            // selectedProfile's day-2 periods. A day with none there ends up empty.
            var profilesToCopy = selectedProfile.UserHeatingProfilePeriods.Where(x => x.DayOfWeek == day).ToList();

            foreach (var profileToCopy in profilesToCopy)
            {
                // The new objects carry only day, times and temperature; other properties of the
                // source, such as UserHeatingProfileId, are not set.
                ProfileDetails.UserHeatingProfilePeriods.Add(
                    new UserHeatingProfilePeriod
                    {
                        DayOfWeek = day,
                        StartTime = profileToCopy.StartTime,
                        EndTime = profileToCopy.EndTime,
                        Temperature = (byte)profileToCopy.Temperature
                    });
            }
        }
        _hasUnsavedChanges = true;
        // clearFirst also drops SelectedProfilePeriod, because the objects for the shown day may
        // have been replaced.
        LoadPeriodsForSelectedDay(true);
    }

    private async Task GoBack()
    {
        Logger.LogEvent($"Executing {nameof(GoBack)}", this);
        // Navigation errors are logged and not rethrown, so callers such as the discard button
        // never see them.
        try
        {
            var param = new Dictionary<string, object>()
                {
                    {"loadProfiles", true }, 
                };
            Logger.LogEvent("Navigating back from ",this);
            await NavigationService.GoBackAsync(param);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }
    /// <summary>
    /// Handles the <see cref="AddProfilePeriodCommand" /> event.
    /// </summary>
    /// <param name="obj">The object.</param>
    private async void ExecuteAddProfilePeriodCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the add profile period button. Selected day:{(DayOfWeek)SelectedDay} Profile Id: {ProfileDetails?.Id}",this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                SelectedProfilePeriod = null;
                // Periods already holds only SelectedDay, so this filter keeps the same entries.
                // That list goes to the popup with the day and the Add mode.
                var existingTimesInProfile = Periods.Where(x => (byte)x.DayOfWeek == _selectedDay).ToList();
                var param = new Dictionary<string, object>()
                {
                    {"selectedDay", SelectedDay },
                    {"profilePeriodTimePopupMode", ProfilePeriodTimePopupMode.Add},
                    {"existingTimesInProfile", existingTimesInProfile },
                };
                

                // ApplyQueryAttributes handles an addEditProfilePeriodPopupResult, and in Add mode
                // it inserts the period that result describes.
                await NavigationService.NavigateAsync("AddEditProfilePeriod", param);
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

    private async void ExecuteCopyDayCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the copy day button. Selected day:{(DayOfWeek)SelectedDay} Profile Id: {ProfileDetails?.Id}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The dialog opens for SelectedDay. A null result leaves the profile unchanged.
                // Otherwise the result's FromDay, not SelectedDay, is the day copied from.
                var result = (CopyToDaysPopupResult)await _popupService.ShowPopupAsync(new DialogCopyToDay(SelectedDay, false));

                if (result != null)
                {
                    CopyPeriodsToSelectedDays(result.FromDay, result.ToDays);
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
    /// Loads periods for selected day.
    /// </summary>
    private void LoadPeriodsForSelectedDay(bool clearFirst = false)
    {
        Logger.LogEvent($"Executing {nameof(LoadPeriodsForSelectedDay)}. Selected Day: {(DayOfWeek)SelectedDay} Profile Id: {ProfileDetails?.Id}",this);
        // clearFirst empties the list and the selection before the rebuild. If ProfileDetails is
        // null, the method then returns and the page shows no periods.
        if (clearFirst)
        {
            Periods = new ObservableCollection<UserHeatingProfilePeriod>();
            SelectedProfilePeriod = null;
        }
        try
        {
            // Filters by day and orders by StartTime, e.g. Monday periods starting at 18:00 and
            // 06:30 are shown as 06:30, then 18:00.
            var periodsForDay = ProfileDetails?
                                 .UserHeatingProfilePeriods
                                 .Where(x => Convert.ToInt16(x.DayOfWeek) == SelectedDay)
                                 .OrderBy(x => x.StartTime)
                                 .ToList();

            if (periodsForDay == null)
                return;

            // 4 is the per-day limit. With 3 periods, the text is built from 3 and 4 and adding
            // stays allowed. With 4, adding is turned off.
            AllowAddPeriod= periodsForDay.Count < 4;
            PeriodCountText = string.Format(LanguageResources.XofYPeriodsSet, (periodsForDay.Count), 4);
            Periods = new ObservableCollection<UserHeatingProfilePeriod>(periodsForDay);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex,this);
        }
    }

    /// <summary>
    /// Handles the <see cref=" ChangeTimeCommand" /> event.
    /// </summary>
    /// <param name="obj">The object.</param>
    private async void ExecuteChangeTimeCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The command parameter must be a period; any other type throws on this cast and
                // is logged.
                var profilePeriod = (UserHeatingProfilePeriod)obj;
                Logger.LogEvent($"User has pressed the change time button. Selected Day: {(DayOfWeek)SelectedDay} Profile Id: {ProfileDetails?.Id} Profile Period Start Time:{profilePeriod?.StartTime}",this);
                SelectedProfilePeriod = profilePeriod;
                
                // The period being edited is left out, so the popup receives only the other
                // periods of the day.
                var existingTimesInProfile = Periods.Where(x => (byte)x.DayOfWeek == SelectedDay && x != profilePeriod).ToList();
                var param = new Dictionary<string, object>()
                {
                    {"selectedProfilePeriod", profilePeriod},
                    {"selectedDay", SelectedDay },
                    {"profilePeriodTimePopupMode", ProfilePeriodTimePopupMode.Edit },
                    {"existingTimesInProfile", existingTimesInProfile },
                };
                await NavigationService.NavigateAsync("AddEditProfilePeriod", param);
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
    /// Updates the time for the selected period.
    /// </summary>
    /// <param name="selectedPeriod">The selected profile period.</param>
    /// <param name="selectedStartTime"> The selected start time.</param>
    /// <param name="selectedEndTime">the selected end time.</param>
    /// <param name="selectedTemperature"> The selected temperature.</param>
    private void UpdateTimeForSelectedPeriod(UserHeatingProfilePeriod selectedPeriod, TimeSpan selectedStartTime, TimeSpan selectedEndTime, int selectedTemperature)
    {
        Logger.LogEvent($"Executing {nameof(UpdateTimeForSelectedPeriod)}. Selected Day: {(DayOfWeek)SelectedDay} Profile Id: {ProfileDetails?.Id}",this);
        // Looks the period up in the profile's list with ==. If no entry matches, nothing changes
        // and the page is not marked as edited.
        var selectedProfilePeriod = ProfileDetails.UserHeatingProfilePeriods.FirstOrDefault(x => x == selectedPeriod);
        if (selectedProfilePeriod != null)
        {
            selectedProfilePeriod.StartTime = selectedStartTime;
            selectedProfilePeriod.EndTime = selectedEndTime;
            // The cast keeps the low 8 bits, so values from 0 to 255 pass unchanged, e.g. 21 stays
            // 21.
            selectedProfilePeriod.Temperature = (byte)selectedTemperature;
            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay(true);
        }

    }

    /// <summary>
    /// Resets the profile for the selected day.
    /// </summary>
    /// <param name="selectedDay">the selected day.</param>
    private void ResetProfileForSelectedDay(short selectedDay)
    {
        Logger.LogEvent($"Executing {nameof(ResetProfileForSelectedDay)}. Selected Day: {(DayOfWeek)SelectedDay} Profile Id: {ProfileDetails?.Id}", this);
        // Both lists are built with ToList before the profile list changes, so the removals and
        // additions below do not disturb the enumeration.
        var selectedDayPeriods = ProfileDetails.UserHeatingProfilePeriods.Where(x => x.DayOfWeek == selectedDay).ToList();
        var originalDayPeriods = OriginalProfilePeriods.Where(x => x.DayOfWeek == selectedDay).ToList();
        foreach (var selectedDayPeriod in selectedDayPeriods)
        {
            ProfileDetails.UserHeatingProfilePeriods.Remove(selectedDayPeriod);
        }

        foreach (var originalDayPeriod in originalDayPeriods)
        {
            // Each baseline period is added as a Clone() rather than as the baseline object. The
            // page is marked as changed even if the day ends up as it was.
            ProfileDetails.UserHeatingProfilePeriods.Add(originalDayPeriod.Clone());
        }
        _hasUnsavedChanges = true;
        LoadPeriodsForSelectedDay(true);
    }

    /// <summary>
    /// Copies the periods to selected days.
    /// </summary>
    /// <param name="fromDay">The day to copy from.</param>
    /// <param name="toDays">The days to copy to.</param>
    private void CopyPeriodsToSelectedDays(short fromDay, List<short> toDays)
    {
        var toDayOfWeeks = new List<DayOfWeek>();
        foreach (var day in toDays)
        {
            toDayOfWeeks.Add((DayOfWeek)day);
        }
        Logger.LogEvent($"Executing {nameof(CopyPeriodsToSelectedDays)}.Profile Id: {ProfileDetails?.Id} From Day: {(DayOfWeek)fromDay} To Days: {string.Join(", ", toDayOfWeeks)}",this);

        foreach (var day in toDays)
        {
            ProfileDetails.UserHeatingProfilePeriods.RemoveAll(x => x.DayOfWeek == day);

            // The source day's periods are read again for each target day, after that target's own
            // periods have been removed.
            var profilesToCopy = ProfileDetails.UserHeatingProfilePeriods.Where(x => x.DayOfWeek == fromDay).ToList();

            foreach (var profileToCopy in profilesToCopy)
            {
                // Temperature is copied here without a cast, unlike the copy from another profile,
                // and only day, times and temperature are set.
                ProfileDetails.UserHeatingProfilePeriods.Add(
                    new UserHeatingProfilePeriod
                    {
                        DayOfWeek = day,
                        StartTime = profileToCopy.StartTime,
                        EndTime = profileToCopy.EndTime,
                        Temperature = profileToCopy.Temperature
                    });
            }
        }
        _hasUnsavedChanges = true;
        LoadPeriodsForSelectedDay(true);
    }

    /// <summary>
    /// Inserts a period for the selected day.
    /// </summary>
    /// <param name="selectedDay">The selected day.</param>
    /// <param name="selectedStartTime">The selected start time.</param>
    /// <param name="selectedEndTime">The selected end time.</param>
    /// <param name="selectedTemperature">The selected temperature.</param>
    private void InsertPeriodForSelectedDay(short selectedDay, TimeSpan selectedStartTime, TimeSpan selectedEndTime, int selectedTemperature)
    {
        Logger.LogEvent($"Executing {nameof(InsertPeriodForSelectedDay)}.Profile Id: {ProfileDetails?.Id} Day Of Week: {(DayOfWeek)selectedDay} Start Time: {selectedStartTime} End Time: {selectedEndTime} Temperature: {selectedTemperature}",this);
        // Only day, times and temperature are set. The period is appended to the end of the list,
        // and the rebuild puts it in place by start time.
        var profilePeriod = new UserHeatingProfilePeriod
        {
            DayOfWeek = selectedDay,
            StartTime = selectedStartTime,
            EndTime = selectedEndTime,
            Temperature = (byte)selectedTemperature
        };
        _hasUnsavedChanges = true;
        ProfileDetails.UserHeatingProfilePeriods.Add(profilePeriod);
        LoadPeriodsForSelectedDay(true);
    }

    /// <summary>
    /// Handles the <see cref="ResetCommand" /> event.
    /// </summary>
    /// <param name="obj">The object.</param>
    private async void ExecuteResetCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the reset button .Profile Id: {ProfileDetails?.Id} Day Of Week: {(DayOfWeek)SelectedDay}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // WeekDays is indexed by SelectedDay, so it needs an entry for each value from 0
                // to 6.
                var message = string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule,Constants.WeekDays[SelectedDay]);
                DialogConfig DialogConfig = new DialogConfig(LanguageResources.ResetDailyPlan, message);
                var buttons = new List<ButtonConfig>();
                // Cancel has no action, so closing the dialog with it changes nothing.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Cancel
                });
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.ResetDailyPlan,
                    ButtonStyle = EButtonStyleType.Primary,
                    ButtonAction = () =>
                    {
                        // The reset runs only from the confirm button and uses SelectedDay as it
                        // is when that button is pressed.
                        ResetProfileForSelectedDay(SelectedDay);
                        return Task.CompletedTask;
                    }
                });
                DialogConfig.Buttons = buttons;
                await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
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
    /// Saves the profile.
    /// </summary>
    private async Task SaveProfile()
    {
        Logger.LogEvent($"Executing {nameof(SaveProfile)}.Profile Id: {ProfileDetails?.Id}",this);

        // Shares the CanNavigate gate with the other commands; the back dialog's save button
        // releases the gate set by the back handler before running this.
        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                // Only a new profile asks for a name; editing an existing profile saves straight
                // away.
                if (mode == ProfileDetailsPageMode.AddProfile)
                {
                    var entryText = (string)await _popupService.ShowPopupAsync(new EntryDialog(
                        LanguageResources.SaveProfile,
                        LanguageResources.ProfileName,
                        LanguageResources.Cancel,
                        LanguageResources.SaveProfile,
                        LanguageResources.ProfileName
                        , false, true, false, 100));

                    // An empty or null entry ends the save with no message.
                    if (!string.IsNullOrEmpty(entryText))
                    {
                        // Catch turns any failure reading the Profiles key, such as the key not
                        // existing yet, into an empty list.
                        List<UserHeatingProfile> currentDeviceProfiles = await Akavache.BlobCache.LocalMachine
                                                                        .GetObject<List<UserHeatingProfile>>("Profiles")
                                                                        .Catch(Observable.Return(new List<UserHeatingProfile>()));

                        if (currentDeviceProfiles == null)
                        {
                            currentDeviceProfiles = new List<UserHeatingProfile>();
                        }

                        // Get any profiles that aren't this device's profile,
                        // but have the same name as this device's profile.
                        // Needed specifically for retried API calls via the retry loading system
                        var profilesWithSameName = currentDeviceProfiles.Where(x => x.Id != ProfileDetails.Id && x.ProfileName == entryText.Trim()).ToList();
                        
                        // A match means another cached profile already uses the trimmed name,
                        // compared case-sensitively, e.g. " Home " clashes with "Home" but "home"
                        // does not. Nothing is saved, and the duplicate-name message is shown.
                        if (profilesWithSameName.Count > 0)
                        {
                            Logger.LogEvent($"Profile name already exists. Profile Name: {entryText} Profile Id: {ProfileDetails.Id}", this);
                            await ShowSimpleDialogMessage(_dialogMessages.ProfileNameAlreadyExists);
                        }
                        else
                        {
                            // The name is stored as typed, without trimming.
                            ProfileDetails.ProfileName = entryText;
                            await SaveProfilePeriods();
                        }

                    }

                }
                else
                {
                    await SaveProfilePeriods();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Handles the <see cref="SaveCommand" /> event.
    /// </summary>
    /// <param name="obj">The object.</param>
    private async void ExecuteSaveCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the save button. Profile Id: {ProfileDetails?.Id}",this);

        // All gating and error handling for the save happen inside SaveProfile.
        await SaveProfile();
    }

    /// <summary>
    /// Saves the profile periods.
    /// </summary>
    private async Task SaveProfilePeriods()
    {
        try
        {
            // Without internet access, the method returns before the loading dialog opens, so
            // nothing is sent, stored or shown.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return;
            }

            // The loading dialog stays up until the using block ends, covering the API call, the
            // cache write and the navigation.
            using (IProgressDialog loadingPopup = _dialogs.Loading(LanguageResources.Saving))
            {
                Logger.LogEvent($"Calling API to update Profile periods. Profile Id: {ProfileDetails?.Id} Profile Name: {ProfileDetails?.ProfileName} Mode: {mode}", this);
                
                var profile = ProfileDetails;

                // The whole profile, periods included, goes in one request with the current retry
                // count. The returned value becomes the profile's Id before the cache is updated.
                var Guid = await _apiService.AddOrUpdateProfilePeriodsWithAddEditProfileRequest(new AddEditProfileRequest
                {
                    UserHeatingProfile = ProfileDetails,
                    RetryCount = _retryCount,
                });
                profile.Id = Guid;

                Logger.LogEvent($"Successfully returned from API. Profile Id: {ProfileDetails?.Id} Profile Name: {ProfileDetails?.ProfileName} Mode: {mode}", this);

                List<UserHeatingProfile> currentDeviceProfiles = await Akavache.BlobCache.LocalMachine
                                                                            .GetObject<List<UserHeatingProfile>>("Profiles")
                                                                            .Catch(Observable.Return(new List<UserHeatingProfile>()));

                if (currentDeviceProfiles == null)
                {
                    currentDeviceProfiles = new List<UserHeatingProfile>();
                }

                // Get any profiles that aren't this device's profile,
                // but save any changes made to this profile.
                // Needed specifically for retried API calls via the retry loading system
                currentDeviceProfiles = currentDeviceProfiles.Where(x => x.Id != (ProfileDetails.Id)).ToList();
                currentDeviceProfiles = currentDeviceProfiles.ToList();
                // Cached entries with this profile's Id are dropped first, so adding the current
                // object leaves one copy of it. An edit replaces its old entry, and a new profile
                // is added once.
                currentDeviceProfiles.Add(ProfileDetails);

                // The whole list is written back under the same Profiles key that SaveProfile
                // reads for the duplicate-name check.
                await Akavache.BlobCache.LocalMachine.InsertObject<List<UserHeatingProfile>>("Profiles", currentDeviceProfiles);

                Logger.LogEvent($"Local storage updated successfully. Profile Id: {ProfileDetails?.Id} Profile Name: {ProfileDetails?.ProfileName} Mode: {mode}", this);

                var param = new Dictionary<string, object>()
                {
                        {"profileName", ProfileDetails.ProfileName},
                        {"profileDetailsPageMode", mode},
                };
                // The relative route leaves this page for the success page. That page receives the
                // name and whether this was an add or an edit.
                await NavigationService.NavigateAsync("../EditProfileSuccess", param);
            }
        }
        catch (Exception ex)
        {
            // Failures after the API call, such as the cache write, are also handled here. A
            // failed update shows the update message, while a failed create shows the create
            // message and raises _retryCount for the next attempt.
            if (mode == ProfileDetailsPageMode.EditProfile)
            {
                HandleError(ex, nameof(ExecuteSaveCommand), nameof(ProfileDetailsPageViewModel), _dialogMessages.CouldNotUpdateProfile);
            }
            else
            {
                _retryCount++;
                HandleError(ex, nameof(ExecuteSaveCommand), nameof(ProfileDetailsPageViewModel), _dialogMessages.CouldNotCreateProfile);
            }
        }
    }
    #endregion
}
