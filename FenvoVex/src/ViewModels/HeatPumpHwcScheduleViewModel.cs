/*
 * Backs a screen that edits a weekly hot-water heat pump schedule. The schedule is held as one
 * flat list of periods, each with a day, a start time in minutes from midnight and a mode, and the
 * screen validates it and sends it to the API and the local cache. Schedule data, popup results
 * and reset requests arrive through ApplyQueryAttributes. Every edit (add, change, delete, reset,
 * copy) changes ScheduleDetails.TimerPeriods directly, sets the unsaved flag and rebuilds the
 * displayed Periods for SelectedDay through LoadPeriodsForSelectedDay. OriginalSchedulePeriods
 * keeps the last loaded or saved state for per-day resets. Every command clears the base
 * CanNavigate flag while it runs and does nothing when the flag is already false.
 */
#region

using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Networking;
using FenvoVex.Services;

#endregion

namespace FenvoVex.ViewModels;

/// <summary>
/// View Model for the "Heat Pump HWC Schedule Screen"
/// </summary>
public class HeatPumpHwcScheduleViewModel : BaseViewModel
{
    private readonly IAPIService _apiService;
    private readonly DialogMessages _dialogMessages;

    /// <summary>
    /// Both ids are set only from query parameters; they go into the save request, the cache key
    /// and every log entry.
    /// </summary>
    private string _applianceId;
    private string _hubId;

    /// <summary>
    /// Backing fields for all reactive properties
    /// </summary>
    private ICommand _deletePeriodCommand;

    private ICommand _daySelectedCommand;
    private ICommand _changePeriodCommand;
    private ICommand _resetCommand;
    private ICommand _copyDayCommand;
    private ICommand _saveCommand;
    private ICommand _addSchedulePeriodCommand;
    /// <summary>
    /// The working schedule; every edit changes its TimerPeriods list in place, and
    /// SaveSchedulePeriods sends this object as it stands.
    /// </summary>
    private HeatPumpHwcTimerModeDetails _scheduleDetails;
    /// <summary>
    /// Baseline taken with Clone() when a schedule is loaded and again after a successful save;
    /// ResetScheduleForSelectedDay restores a day from it.
    /// </summary>
    private List<HeatPumpHwcPeriod> _originalSchedulePeriods = new List<HeatPumpHwcPeriod>();
    /// <summary>
    /// The period handed to the edit popup; ApplyQueryAttributes applies an Edit result only while
    /// this is non-null, and choosing a day or starting an add clears it.
    /// </summary>
    private HeatPumpHwcPeriod _selectedSchedulePeriod;
    /// <summary>
    /// Only the selected day's periods, sorted by start time; the items are the same objects held
    /// in ScheduleDetails.TimerPeriods, which is why delete and edit can match them by reference.
    /// </summary>
    private ObservableCollection<HeatPumpHwcPeriod> _periods;
    /// <summary>
    /// Day index 0–6 matching System.DayOfWeek, so 0 is Sunday and 6 is Saturday.
    /// </summary>
    private short _selectedDay = 0;
    private bool _allowAddPeriod;
    private string _title;
    private string _periodCountText;
    private bool _timerDetailsLoadError;
    /// <summary>
    /// Set by every edit path and read only by the back command to decide whether to ask about
    /// unsaved changes.
    /// </summary>
    private bool _hasUnsavedChanges = false;

    /// <summary>
    /// View Model for the "HeatPumpHwcScheduleViewModel" Screen
    /// </summary>
    public HeatPumpHwcScheduleViewModel(INavigationService navigationService, IPopupService popupService,
        IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;

        DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
        DeletePeriodCommand = new Command(ExecuteDeletePeriodCommand);
        AddSchedulePeriodCommand = new Command(ExecuteAddSchedulePeriodCommand);
        ChangePeriodCommand = new Command(ExecuteChangePeriodCommand);
        ResetCommand = new Command(ExecuteResetCommand);
        CopyDayCommand = new Command(ExecuteCopyDayCommand);
        SaveCommand = new Command(ExecuteSaveCommand);

        // Casting DayOfWeek gives 0–6 with Sunday as 0, so the screen opens on today, e.g. a
        // Wednesday gives 3; a currentDay query parameter can replace this later.
        SelectedDay = (short)(int)DateTime.Now.DayOfWeek;
    }

    /// <summary>
    /// Command triggered to perform deletingt schedule period    
    /// </summary>
    public ICommand DeletePeriodCommand
    {
        get => _deletePeriodCommand;
        set
        {
            // Each setter here returns early when the value is unchanged, so bindings are notified
            // only on real changes.
            if (Equals(_deletePeriodCommand, value)) return;
            _deletePeriodCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Command triggered to perform selection of day   
    /// </summary>
    public ICommand DaySelectedCommand
    {
        get => _daySelectedCommand;
        set
        {
            if (Equals(_daySelectedCommand, value)) return;
            _daySelectedCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the command for clicking on the change button for editing time and/or mode of the Plan
    /// </summary>  
    public ICommand ChangePeriodCommand
    {
        get => _changePeriodCommand;
        set
        {
            if (Equals(_changePeriodCommand, value)) return;
            _changePeriodCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Command triggered to perform reset scehdule period  
    /// </summary>
    public ICommand ResetCommand
    {
        get => _resetCommand;
        set
        {
            if (Equals(_resetCommand, value)) return;
            _resetCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Command triggered to perform to save schedule  
    /// </summary>
    public ICommand SaveCommand
    {
        get => _saveCommand;
        set
        {
            if (Equals(_saveCommand, value)) return;
            _saveCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Command triggered to perform copy days    
    /// </summary>
    public ICommand CopyDayCommand
    {
        get => _copyDayCommand;
        set
        {
            if (Equals(_copyDayCommand, value)) return;
            _copyDayCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Command to add a schedule period  
    /// </summary>
    public ICommand AddSchedulePeriodCommand
    {
        get => _addSchedulePeriodCommand;
        set
        {
            if (Equals(_addSchedulePeriodCommand, value)) return;
            _addSchedulePeriodCommand = value;
            OnPropertyChanged();
        }
    }
    
    
    /// <summary>
    /// Gets or sets the timer mode details
    /// </summary>
    public HeatPumpHwcTimerModeDetails ScheduleDetails
    {
        get => _scheduleDetails;
        set
        {
            if (Equals(_scheduleDetails, value)) return;
            _scheduleDetails = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the list of the original saved schedule periods
    /// </summary>
    public List<HeatPumpHwcPeriod> OriginalSchedulePeriods
    {
        get => _originalSchedulePeriods;
        set
        {
            if (Equals(_originalSchedulePeriods, value)) return;
            _originalSchedulePeriods = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the selected schedule period
    /// </summary>
    public HeatPumpHwcPeriod SelectedSchedulePeriod
    {
        get => _selectedSchedulePeriod;
        set
        {
            if (Equals(_selectedSchedulePeriod, value)) return;
            _selectedSchedulePeriod = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the list of schedule periods
    /// </summary>
    public ObservableCollection<HeatPumpHwcPeriod> Periods
    {
        get => _periods;
        set
        {
            if (Equals(_periods, value)) return;
            _periods = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the selected day
    /// </summary>
    public short SelectedDay
    {
        get => _selectedDay;
        set
        {
            if (_selectedDay == value) return;
            _selectedDay = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether another period can be added
    /// </summary>
    public bool AllowAddPeriod
    {
        get => _allowAddPeriod;
        set
        {
            if (_allowAddPeriod == value) return;
            _allowAddPeriod = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Screen title
    /// </summary>
    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal)) return;
            _title = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets the period count text.
    /// </summary>
    public string PeriodCountText
    {
        get => _periodCountText;
        set
        {
            if (string.Equals(_periodCountText, value, StringComparison.Ordinal)) return;
            _periodCountText = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets or sets whether loading the timer details failed
    /// </summary>
    public bool TimerDetailsLoadError
    {
        get => _timerDetailsLoadError;
        set
        {
            if (_timerDetailsLoadError == value) return;
            _timerDetailsLoadError = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Called when query parameters are passed to view model
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        // The base class handles the parameters first, before they are read here and then cleared.
        base.ApplyQueryAttributes(parameters);
        try
        {
            // Keys are processed in this fixed order: the schedule, the ids, the day, a popup
            // result and finally a reset request.
            if (parameters.ContainsKey("scheduleDetails"))
                UpdateTimerDisplay(parameters.GetValue<HeatPumpHwcTimerModeDetails>("scheduleDetails"));
            if (parameters.ContainsKey("hubId")) _hubId = parameters.GetValue<string>("hubId");
            if (parameters.ContainsKey("applianceId"))
                _applianceId = parameters.GetValue<string>("applianceId");
            if (parameters.ContainsKey("currentDay"))
                SelectedDay = parameters.GetValue<short>("currentDay");
            if (parameters.ContainsKey("heatPumpHWCSchedulePeriodPopupResult"))
            {
                HeatPumpHwcSchedulePeriodPopupResult popupResult =
                    parameters.GetValue<HeatPumpHwcSchedulePeriodPopupResult>("heatPumpHWCSchedulePeriodPopupResult");
                // Add builds a new period from the popup's day, time and mode; Edit changes an
                // existing period, but only when one was chosen with the change command first; any
                // other mode is ignored.
                switch (popupResult.SchedulePeriodTimePopupMode)
                {
                    case SchedulePeriodTimePopupMode.Add:
                        Logger.LogEvent($"Loaded HeatPumpHwcScheduleViewModel Mode: Add");
                        InsertPeriodForSelectedDay(popupResult.SelectedDay, popupResult.TimeSelectedInMinutes, popupResult.SelectedMode);
                        break;
                    case SchedulePeriodTimePopupMode.Edit:
                        Logger.LogEvent($"Loaded HeatPumpHwcScheduleViewModel Mode: Edit");
                        if (SelectedSchedulePeriod != null) UpdateSelectedPeriod(popupResult.SelectedSchedulePeriod, popupResult.TimeSelectedInMinutes, popupResult.SelectedMode);
                        break;
                }
            }
            // A reset request uses the selectedDay parameter rather than SelectedDay, so it
            // restores whichever day the caller named.
            if (parameters.ContainsKey("resetDaySchedule") &&
                parameters.GetValue<bool>("resetDaySchedule"))
                ResetScheduleForSelectedDay(parameters.GetValue<short>("selectedDay"));
        }
        catch (Exception ex)
        {
            // A failure is only logged, and any keys after the failing one are not processed.
            Logger.LogException(ex);
        }
        finally
        {
            //ensure parameters are cleared after use 
            parameters.Clear();
        }
    }

    /// <summary>
    /// With unsaved edits this shows a two-button dialog instead of leaving. Discard navigates
    /// back; Save runs SaveSchedulePeriods, which navigates to the success screen on success and
    /// stays here when validation fails.
    /// </summary>
    public override async void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent($"User has pressed the back button. Hub Id: {_hubId} Appliance Id: {_applianceId}");
        if (CanNavigate)
        {
            // CanNavigate stays false until the dialog or GoBack completes, so repeated back
            // presses in the meantime do nothing.
            CanNavigate = false;
            try
            {
                if (_hasUnsavedChanges)
                {
                    DialogConfig changesDialog = new(LanguageResources.UnsavedChanges,
                        LanguageResources.UnsavedChangesDetail);
                    List<ButtonConfig> changesButtons = [];
                    changesButtons.Add(new ButtonConfig()
                    {
                        Text = LanguageResources.DiscardChanges,
                        ButtonAction = (Func<Task>)(async () =>
                        {
                            // GoBack logs its own navigation errors, so this action does not
                            // throw.
                            await GoBack();
                        })
                    });
                    changesButtons.Add(new ButtonConfig()
                    {
                        Text = LanguageResources.SaveChanges,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = (Func<Task>)(async () =>
                        {
                            // This shares the save path with the save button, including its
                            // validation of every day.
                            await SaveSchedulePeriods();
                        })
                    });
                    changesDialog.Buttons = changesButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(changesDialog));
                }
                else
                {
                    await GoBack();
                }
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
    /// Updates the timer mode details
    /// </summary>
    /// <param name="timerModeDetails"></param>
    private void UpdateTimerDisplay(HeatPumpHwcTimerModeDetails timerModeDetails)
    {
        Logger.LogEvent($"Executing {nameof(UpdateTimerDisplay)}. Hub Id: {_hubId} Appliance Id: {_applianceId}");
        // Runs on the main thread, where the bound properties and Periods are changed.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            if (timerModeDetails != null)
            {
                TimerDetailsLoadError = false;
                ScheduleDetails = timerModeDetails;
                // The cloned list becomes the reset baseline, separate from the TimerPeriods list
                // that edits change.
                OriginalSchedulePeriods = timerModeDetails.TimerPeriods.Clone();
                LoadPeriodsForSelectedDay();
            }
            else
            {
                Logger.LogEvent(
                    $"Error loading timer details. Timer Details: null Hub Id: {_hubId} Appliance Id: {_applianceId}");
                // A null schedule leaves ScheduleDetails as it was and only raises the error flag
                // for the view.
                TimerDetailsLoadError = true;
            }
        });
    }

    private void ExecuteDeletePeriodCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                HeatPumpHwcPeriod period = (HeatPumpHwcPeriod)obj;
                Logger.LogEvent(
                    $"User has pressed the delete period button. Day of Week: {period?.DayOfWeek} Mode: {period?.Mode} Start Time: {period?.StartTime} Hub Id: {_hubId} Appliance Id: {_applianceId}");
                // The day's earliest period can never be removed, matching AllowDelete being false
                // at index 0, so deleting always leaves each day at least one period. The early
                // return still runs finally, so CanNavigate is restored.
                if (ReferenceEquals(period, Periods[0])) return;
                // Because Periods shares its objects with the master list, removing the tapped
                // instance removes it from the schedule; the reload then recalculates durations
                // and counts.
                ScheduleDetails.TimerPeriods.Remove(period);
                _hasUnsavedChanges = true;
                LoadPeriodsForSelectedDay();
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

    private void ExecuteDaySelectedCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The selection is dropped even when the same day is tapped again.
                SelectedSchedulePeriod = null;
                // Convert.ToInt16 accepts the command parameter as a number or a numeric string,
                // e.g. "2" becomes Tuesday.
                short day = Convert.ToInt16(obj);
                bool isDifferentDay = day != SelectedDay;
                Logger.LogEvent(
                    $"User has pressed the day button. Day of Week: {(DayOfWeek)day} Is Different Day: {isDifferentDay} Hub Id: {_hubId} Appliance Id: {_applianceId}");
                SelectedDay = day;
                // Tapping the day already shown skips the reload.
                if (isDifferentDay) LoadPeriodsForSelectedDay();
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

    private async Task GoBack()
    {
        try
        {
            Logger.LogEvent($"Navigating back from HeatPumpHwcScheduleViewModel");
            await NavigationService.GoBackAsync();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    private async void ExecuteAddSchedulePeriodCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the add schedule period button. Selected Day: {(DayOfWeek)SelectedDay} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                SelectedSchedulePeriod = null;
                // The day's current start times, in minutes from midnight, are passed with the day
                // and Add mode; an Add result that later arrives in ApplyQueryAttributes is
                // inserted by InsertPeriodForSelectedDay.
                List<short> existingTimesInSchedule =
                    [.. Periods.Select(x => x.StartTime)];
                Dictionary<string, object> param = new()
                {
                    { "selectedDay", SelectedDay },
                    {
                        "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Add
                    },
                    { "existingTimesInSchedule", existingTimesInSchedule }
                };
                await NavigationService.NavigateAsync("AddEditSchedulePeriodHpHwc", param, true);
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

    private async void ExecuteCopyDayCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the copy day button. Selected Day: {(DayOfWeek)SelectedDay} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // A null result means no selection was made and nothing is copied; otherwise the
                // result's FromDay and ToDays drive the copy.
                CopyToDaysPopupResult result = (CopyToDaysPopupResult)await _popupService.ShowPopupAsync(
                    new DialogCopyToDay(SelectedDay, false));
                if (result != null) CopyCurrentDayPeriodsToSelectedDays(result.FromDay, result.ToDays);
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
    /// Loads the periods for the currently selected day.
    /// </summary>
    /// <param name="clearFirst"></param>
    private void LoadPeriodsForSelectedDay(bool clearFirst = false)
    {
        Logger.LogEvent(
            $"Executing {nameof(LoadPeriodsForSelectedDay)}. Selected Day: {(DayOfWeek)SelectedDay} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        if (clearFirst)
        {
            Periods = new ObservableCollection<HeatPumpHwcPeriod>();
            SelectedSchedulePeriod = null;
        }

        try
        {
            // StartTime is minutes from midnight, e.g. 390 is 06:30; the filtered list holds
            // references to the master list's objects, not copies.
            List<HeatPumpHwcPeriod> filteredPeriods = ScheduleDetails.TimerPeriods
                .Where(x => Convert.ToInt16(x.DayOfWeek) == SelectedDay).OrderBy(x => x.StartTime).ToList();
            for (int i = 0; i < filteredPeriods.Count; i++)
            {
                TimeSpan start = TimeSpan.FromMinutes(filteredPeriods[i].StartTime);
                TimeSpan end = TimeSpan.FromMinutes(1440);
                bool isLastPeriod = i == filteredPeriods.Count - 1;
                int hours = 0;
                int minutes = 0;
                if (isLastPeriod)
                {
                    TimeSpan time = end - start;
                    // TimeSpan.Hours only runs 0–23, so a full day is detected through Days: a
                    // lone period starting at 0 gives 1440 − 0 = 1440 minutes, Days = 1, and the
                    // label shows 24h.
                    if (time.Days == 1) hours = 24;
                    else
                    {
                        time.Add(TimeSpan.FromMinutes(1));
                        // Otherwise hours and minutes come from the difference, e.g. a last period
                        // starting at 1050 (17:30) gives 390 minutes, shown as 6h 30m.
                        hours = time.Hours;
                        minutes = time.Minutes;
                    }
                }
                else
                {
                    // For every period but the last, the length runs to the next start in the
                    // sorted list, e.g. starts of 360 and 1080 give 720 minutes, shown as 12h.
                    TimeSpan start2 = TimeSpan.FromMinutes(filteredPeriods[i + 1].StartTime);
                    TimeSpan time2 = start2 - start;
                    if (time2.Days == 1) hours = 24;
                    else
                    {
                        time2.Add(TimeSpan.FromMinutes(1));
                        hours = time2.Hours;
                        minutes = time2.Minutes;
                    }
                }

                // A zero part is left out but the separating space stays, so 12 hours gives "12h "
                // and 45 minutes gives " 45m".
                string timeLabel =
                    $"{(hours > 0 ? $"{hours}{"h"}" : string.Empty)}" +
                    $" {(minutes > 0 ? $"{minutes}{"m"}" : string.Empty)}";

                filteredPeriods[i].FormattedTimeUntilNextPeriod = timeLabel;
                // Every period except the earliest can be deleted, the same rule the delete
                // command enforces.
                filteredPeriods[i].AllowDelete = i > 0;
            }

            // A day may hold at most seven periods; the count text uses the same limit, e.g. "3 of
            // 7".
            AllowAddPeriod = filteredPeriods == null || filteredPeriods.Count < 7;
            PeriodCountText = string.Format(LanguageResources.XofYPeriodsSet, filteredPeriods.Count, 7);
            // Assigning a new collection makes the Periods setter raise one change notification
            // for the whole list.
            Periods = new ObservableCollection<HeatPumpHwcPeriod>(filteredPeriods);
            Logger.LogEvent(
                $"Successfully loaded periods for selected day. Selected Day: {(DayOfWeek)SelectedDay} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    private async void ExecuteChangePeriodCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                HeatPumpHwcPeriod schedulePeriod = (HeatPumpHwcPeriod)obj;
                // Setting the selection is what later lets ApplyQueryAttributes accept the popup's
                // Edit result.
                SelectedSchedulePeriod = schedulePeriod;
                Logger.LogEvent(
                    $"User pressed the change period button. Selected Day: {(DayOfWeek)SelectedDay} Selected Schedule Period Mode: {SelectedSchedulePeriod?.Mode} Selected Schedule Period Start Time: {SelectedSchedulePeriod?.StartTime} Is First Period: {ReferenceEquals(schedulePeriod, Periods[0])} Hub Id: {_hubId} Appliance Id: {_applianceId}");

                // The edited period's own start time is left out of the taken times. isFirstPeriod
                // tells the popup whether this is the day's earliest, undeletable period.
                List<short> existingTimesInSchedule =
                    [.. Periods.Where(x => !ReferenceEquals(x, schedulePeriod)).Select(x => x.StartTime)];
                Dictionary<string, object> param = new()
                {
                    { "selectedSchedulePeriod", schedulePeriod },
                    { "selectedDay", SelectedDay },
                    {
                        "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Edit
                    },
                    { "existingTimesInSchedule", existingTimesInSchedule },
                    { "isFirstPeriod", ReferenceEquals(schedulePeriod, Periods[0]) }
                };
                await NavigationService.NavigateAsync("AddEditSchedulePeriodHpHwc", param, true);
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
    /// Looks up the popup's period in the master list by reference. If the popup returns an object
    /// that is not in the list, Find returns null and nothing changes. After the time and mode
    /// change, the rebuild with clearFirst re-sorts the day and clears the selection.
    /// </summary>
    private void UpdateSelectedPeriod(HeatPumpHwcPeriod selectedPeriod, short selectedTime, HeatPumpHwcScheduleMode selectedMode)
    {
        Logger.LogEvent(
            $"Executing {nameof(UpdateSelectedPeriod)}. Hub Id: {_hubId} Appliance Id: {_applianceId}");
        HeatPumpHwcPeriod mainPeriod =
            ScheduleDetails.TimerPeriods.Find(x => ReferenceEquals(x, selectedPeriod));
        if (mainPeriod != null)
        {
            mainPeriod.StartTime = selectedTime;
            // The mode enum is stored as its short value.
            mainPeriod.Mode = (short)selectedMode;
            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay(true);
        }
    }

    /// <summary>
    /// Replaces the day's current periods with the baseline's periods for the same day. The periods
    /// to remove are collected into a list first, because removing from TimerPeriods while
    /// enumerating a Where query over it would throw. The unsaved flag is set even if the restored
    /// day matches what was there.
    /// </summary>
    private void ResetScheduleForSelectedDay(short selectedDay)
    {
        Logger.LogEvent(
            $"Executing {nameof(ResetScheduleForSelectedDay)}. Selected Day: {(DayOfWeek)selectedDay} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        List<HeatPumpHwcPeriod> periodsToRemove =
            ScheduleDetails.TimerPeriods.Where(x => (short)x.DayOfWeek == selectedDay).ToList();
        List<HeatPumpHwcPeriod> periodsToAdd = OriginalSchedulePeriods
            .Where(x => (short)x.DayOfWeek == selectedDay).ToList();

        foreach (HeatPumpHwcPeriod periodToRemove in periodsToRemove)
        {
            ScheduleDetails.TimerPeriods.Remove(periodToRemove);
        }

        foreach (HeatPumpHwcPeriod cleanPeriodForDay in periodsToAdd)
        {
            // The result of Clone() is added rather than the baseline object itself, so later
            // edits act on the added period and not on the baseline entry.
            ScheduleDetails.TimerPeriods.Add(cleanPeriodForDay.Clone());
        }

        _hasUnsavedChanges = true;
        LoadPeriodsForSelectedDay(true);
    }

    /// <summary>
    /// For each target day, first drops all of that day's periods, then appends new periods that
    /// copy only StartTime and Mode from the source day. E.g. copying Monday (1), which has two
    /// periods, to [3, 5] leaves Wednesday and Friday with those two times and modes each, whatever
    /// they held before.
    /// </summary>
    private void CopyCurrentDayPeriodsToSelectedDays(short fromDay, List<short> toDays)
    {
        // toDays2 holds the target days as DayOfWeek values only for the log entry after the loop.
        List<DayOfWeek> toDays2 = [];
        foreach (short day in toDays)
        {
            toDays2.Add((DayOfWeek)day);
            ScheduleDetails.TimerPeriods.RemoveAll(x => (short)x.DayOfWeek == day);
            List<HeatPumpHwcPeriod> previousDayPeriods = ScheduleDetails.TimerPeriods
                .Where(x => (short)x.DayOfWeek == fromDay).ToList();
            foreach (HeatPumpHwcPeriod item in previousDayPeriods)
            {
                ScheduleDetails.TimerPeriods.Add(new HeatPumpHwcPeriod()
                {
                    DayOfWeek = (DayOfWeek)day,
                    StartTime = item.StartTime,
                    Mode = item.Mode
                });
            }
        }

        Logger.LogEvent(
            $"Executing {nameof(CopyCurrentDayPeriodsToSelectedDays)}. From Day: {(DayOfWeek)fromDay} To Days: {string.Join(", ", toDays2)} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        _hasUnsavedChanges = true;
        LoadPeriodsForSelectedDay(true);
    }

    /// <summary>
    /// Appends the new period to the end of the master list; LoadPeriodsForSelectedDay then sorts
    /// it into place by start time for display.
    /// </summary>
    private void InsertPeriodForSelectedDay(short selectedDay, short selectedTime,
        HeatPumpHwcScheduleMode selectedMode)
    {
        Logger.LogEvent(
            $"Executing {nameof(InsertPeriodForSelectedDay)}. Day Of Week: {(DayOfWeek)selectedDay} Start Time: {selectedTime} Mode: {selectedMode} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        HeatPumpHwcPeriod selectedPeriod = new HeatPumpHwcPeriod
        {
            DayOfWeek = (DayOfWeek)selectedDay,
            StartTime = selectedTime,
            Mode = (short)selectedMode
        };

        _hasUnsavedChanges = true;
        ScheduleDetails.TimerPeriods.Add(selectedPeriod);
        LoadPeriodsForSelectedDay(true);
    }

    /// <summary>
    /// Asks for confirmation before resetting: Cancel has no action, while the reset button calls
    /// ResetScheduleForSelectedDay with the value SelectedDay has when it is pressed.
    /// </summary>
    private async void ExecuteResetCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the reset button. Day Of Week: {(DayOfWeek)SelectedDay} Hub Id: {_hubId} Appliance Id: {_applianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Constants.WeekDays is indexed by SelectedDay, so it must have entries for 0–6.
                string message =
                    string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule,
                        Constants.WeekDays[SelectedDay]);
                DialogConfig DialogConfig =
                    new(LanguageResources.ResetDailyPlan, message);
                List<ButtonConfig> buttons =
                [
                    new ButtonConfig()
                    {
                        Text = LanguageResources.Cancel,
                    },
                    new ButtonConfig() { Text = LanguageResources.ResetDailyPlan, ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = () =>
                        {
                            ResetScheduleForSelectedDay(SelectedDay);
                            return Task.CompletedTask;
                        }},
                ];
                DialogConfig.Buttons = buttons;
                await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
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
    /// There is no catch here because SaveSchedulePeriods handles its own exceptions; finally only
    /// restores CanNavigate.
    /// </summary>
    private async void ExecuteSaveCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the save button. Hub Id: {_hubId} Appliance Id: {_applianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                await SaveSchedulePeriods();
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Validates the whole week, then sends it to the API, writes the local cache, refreshes the
    /// baseline and moves to the success screen. It runs from both the save button and the back
    /// dialog's Save button.
    /// </summary>
    private async Task SaveSchedulePeriods()
    {
        Logger.LogEvent($"Executing {nameof(SaveSchedulePeriods)}. Hub Id: {_hubId} Appliance Id: {_applianceId}");
        try
        {
            IProgressDialog progressDialog = null;
            // The loading indicator is shown only with internet access; otherwise progressDialog
            // stays null and each null-conditional Dispose skips it.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                progressDialog = _dialogs.Loading(LanguageResources.Saving);
            try
            {
                List<DayOfWeek> daysWithNoPeriods = [];
                // Every day 0–6 needs at least one period, e.g. with no Sunday or Wednesday
                // periods the list is [Sunday, Wednesday] and the message names "Sunday,
                // Wednesday".
                for (int i = 0; i < 7; i++) if (ScheduleDetails.TimerPeriods.All(x => (int)x.DayOfWeek != i)) daysWithNoPeriods.Add((DayOfWeek)i);
                if (daysWithNoPeriods.Any())
                {
                    DialogConfig DialogConfig =
                        new(LanguageResources.CouldNotUpdateSchedule, string.Format(LanguageResources.AllDaysMustHaveOneScheduleDetail, string.Join(", ", [.. daysWithNoPeriods.Select(s => s.ToString())])).ToString());
                    List<ButtonConfig> buttons =
                    [
                        new ButtonConfig() { Text = LanguageResources.OKUppercase }
                    ];
                    DialogConfig.Buttons = buttons;
                    //close the loading indicator
                    progressDialog?.Dispose();
                    // Nulled after disposing so the finally block below does not dispose it a
                    // second time.
                    progressDialog = null;
                    await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
                }
                else
                {
                    Logger.LogEvent(
                        $"Calling API to update schedule periods. Hub Id: {_hubId} Appliance Id: {_applianceId}");
                    // The cache write and later steps run only if this call returns without
                    // throwing; otherwise control goes straight to HandleError.
                    await _apiService.ApiUpdateHeatPumpHwcSchedulePeriods(new HeatPumpHwcTimerModeRequest()
                    {
                        TimerModeSettings = ScheduleDetails, HubId = _hubId,
                        ApplianceIds = [_applianceId]
                    });
                    Logger.LogEvent(
                        $"Schedule periods updated in cloud - updating cache. Hub Id: {_hubId} Appliance Id: {_applianceId}");
                    // The cache key is HPHWCSchedule followed by the appliance id.
                    await BlobCache.LocalMachine.InsertObject(string.Format("HPHWCSchedule{0}", _applianceId), ScheduleDetails);
                    Logger.LogEvent($"Saving schedule to local storage. Hub Id: {_hubId} Appliance Id: {_applianceId}");
                    // The saved state becomes the new baseline, so later day resets restore to it
                    // rather than to the schedule first loaded.
                    OriginalSchedulePeriods = ScheduleDetails.TimerPeriods.Clone();
                    Dictionary<string, object> param = new()
                        { { "scheduleName", LanguageResources.HotWater.ToLower() }, { "hubId", _hubId } };
                    // The relative route and parameters pass the lower-cased hot water label and
                    // hub id to the success screen.
                    await NavigationService.NavigateAsync("../EditScheduleSuccess", param, true);
                }
            }
            finally
            {
                progressDialog?.Dispose();
            }
        }
        catch (Exception ex)
        {
            // Errors are reported through HandleError with the could-not-update message, tagged as
            // ExecuteSaveCommand even when the save started from the back dialog.
            HandleError(ex, nameof(ExecuteSaveCommand), "HeatPumpHwcScheduleViewModel",
                _dialogMessages.CouldNotUpdateSchedule);
        }
    }
}
