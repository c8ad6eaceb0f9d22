/*
 * Backs a dialog page where the user picks the start time and mode of a heat pump hot-water
 * schedule period, either adding a new period or editing an existing one. Navigation parameters
 * arrive through ApplyQueryAttributes, which sets the title, time, mode, day, the start times
 * already used and whether the period is the first one. The commands then change the time through
 * a time-picker popup and the mode through a command parameter. Confirm checks the chosen minute
 * against the used times and returns a result object through GoBackAsync, while cancel goes back
 * with no parameters. Every command handler returns at once while CanNavigate is false, clears it
 * while it runs, and restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels;

public class AddEditSchedulePeriodHpHwcViewModel : BaseViewModel
{
    private readonly DialogMessages _dialogMessages;
    /// <summary>
    /// When true, the select-time command shows a message instead of opening the picker, so the
    /// time of this period cannot be changed here.
    /// </summary>
    private bool _isFirstPeriod;
    /// <summary>
    /// Start times in minutes from midnight, compared with the selected time on confirm. It starts
    /// as an empty list so the Contains check still works when no list is passed in.
    /// </summary>
    private List<short> _existingTimesInSchedule = new();
    /// <summary>
    /// Read from the navigation parameters to choose the title, and handed back unchanged in the
    /// result.
    /// </summary>
    private SchedulePeriodTimePopupMode _schedulePeriodTimePopupMode;
    private short _selectedDay;
    /// <summary>
    /// Stays null unless a "selectedSchedulePeriod" parameter arrives; in that case null is what
    /// goes back in the result.
    /// </summary>
    private HeatPumpHwcPeriod _selectedSchedulePeriod;
    private TimeSpan _selectedTime;

    public AddEditSchedulePeriodHpHwcViewModel(INavigationService navigationService,
        DialogMessages dialogMessages,
        IPopupService popupService) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;

        SelectModeCommand = new Command(ExecuteSelectModeCommand);
        CancelCommand = new Command(ExecuteCancelCommand);
        ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
        SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
    }

    public ICommand SelectModeCommand
    {
        get => _selectModeCommand;
        set
        {
            if (Equals(_selectModeCommand, value)) return;
            _selectModeCommand = value;
            OnPropertyChanged(nameof(SelectModeCommand));
        }
    }

    public ICommand CancelCommand
    {
        get => _cancelCommand;
        set
        {
            if (Equals(_cancelCommand, value)) return;
            _cancelCommand = value;
            OnPropertyChanged(nameof(CancelCommand));
        }
    }

    public ICommand ConfirmPeriodCommand
    {
        get => _confirmPeriodCommand;
        set
        {
            if (Equals(_confirmPeriodCommand, value)) return;
            _confirmPeriodCommand = value;
            OnPropertyChanged(nameof(ConfirmPeriodCommand));
        }
    }

    public ICommand SelectTimeCommand
    {
        get => _selectTimeCommand;
        set
        {
            if (Equals(_selectTimeCommand, value)) return;
            _selectTimeCommand = value;
            OnPropertyChanged(nameof(SelectTimeCommand));
        }
    }

    /// <summary>
    /// The setter also refreshes the display string. For example, 390 minutes becomes "06:30"
    /// through the "hh\:mm" format.
    /// </summary>
    public TimeSpan SelectedTime
    {
        get => _selectedTime;
        set
        {
            if (Equals(_selectedTime, value)) return;
            SetProperty(ref _selectedTime, value);
            SelectedTimeString = value.ToString("hh\\:mm");
            OnPropertyChanged(nameof(SelectedTimeString));
        }
    }

    public string SelectedTimeString
    {
        get => _selectedTimeString;
        set
        {
            if (string.Equals(_selectedTimeString, value, StringComparison.Ordinal)) return;
            _selectedTimeString = value;
            OnPropertyChanged(nameof(SelectedTimeString));
        }
    }

    /// <summary>
    /// Holds the raw short value that confirm casts to HeatPumpHwcScheduleMode. Its backing field
    /// starts at 1.
    /// </summary>
    public short SelectedMode
    {
        get => _selectedMode;
        set
        {
            if (_selectedMode == value) return;
            _selectedMode = value;
            OnPropertyChanged(nameof(SelectedMode));
        }
    }

    public string Title
    {
        get => _title;
        set
        {
            if (string.Equals(_title, value, StringComparison.Ordinal)) return;
            _title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    private ICommand _selectModeCommand = default!;
    private ICommand _cancelCommand = default!;
    private ICommand _confirmPeriodCommand = default!;
    private ICommand _selectTimeCommand = default!;
    private string _selectedTimeString = "00:00";
    private short _selectedMode = 1;
    private string _title = default!;

    /// <summary>
    /// The key checks run in a fixed order, and later ones override earlier ones. Add mode first
    /// resets the time to zero, then a selected period replaces the time and mode, and then any
    /// "selectedTime" entry replaces the time again.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
            {
                _schedulePeriodTimePopupMode =
                    parameters.GetValue<SchedulePeriodTimePopupMode>("schedulePeriodTimePopupMode");

                // Any mode other than Add, including edit, only changes the title here. The time
                // is then left to the later parameters.
                if (_schedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Add)
                {
                    Title = LanguageResources.AddTime;
                    SelectedTime = TimeSpan.FromMinutes(0);
                }
                else
                {
                    Title = LanguageResources.EditTime;
                }
            }

            if (parameters.ContainsKey("selectedSchedulePeriod"))
            {
                _selectedSchedulePeriod = parameters.GetValue<HeatPumpHwcPeriod>("selectedSchedulePeriod");
                // StartTime is taken as minutes from midnight. For example, 1020 gives 17:00.
                SelectedTime = TimeSpan.FromMinutes(_selectedSchedulePeriod.StartTime);
                SelectedMode = _selectedSchedulePeriod.Mode;
            }

            if (parameters.ContainsKey("selectedDay")) _selectedDay = parameters.GetValue<short>("selectedDay");

            if (parameters.ContainsKey("existingTimesInSchedule"))
                _existingTimesInSchedule = parameters.GetValue<List<short>>("existingTimesInSchedule");

            if (parameters.ContainsKey("isFirstPeriod")) _isFirstPeriod = parameters.GetValue<bool>("isFirstPeriod");

            // This block reads the "selectedTime" key, not "timePickerType". When both keys are
            // present, the next block sets the same value again.
            if (parameters.ContainsKey("timePickerType"))
            {
                var selectedTime = parameters.GetValue<TimeSpan>("selectedTime");
                SelectedTime = selectedTime;
            }

            if (parameters.ContainsKey("selectedTime"))
            {
                var selectedTime = parameters.GetValue<TimeSpan>("selectedTime");
                SelectedTime = selectedTime;
            }
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
        finally
        {
            // Emptying the dictionary in finally happens even when a read throws. As a result, any
            // later call given the same dictionary sees none of these keys.
            parameters.Clear();
        }
    }

    /// <summary>
    /// The popup returns a nullable TimeSpan. A null result, for example when the picker is
    /// dismissed, leaves SelectedTime as it was.
    /// </summary>
    private async void ExecuteSelectTimeCommand(object obj)
    {
        Logger.LogEvent("User has pressed the select time button.", this);

        if (!CanNavigate) return;
        CanNavigate = false;

        try
        {
            if (_isFirstPeriod)
            {
                await ShowSimpleDialogMessage(
                    _dialogMessages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod);
            }
            else
            {
                var result = (TimeSpan?)await _popupService.ShowPopupAsync(new DialogTimePicker(true, false, SelectedTime));
                if (result.HasValue) SelectedTime = result.Value;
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

    /// <summary>
    /// There is no catch block here, so an exception from GoBackAsync is not logged. The finally
    /// block still restores CanNavigate.
    /// </summary>
    private async void ExecuteCancelCommand(object obj)
    {
        Logger.LogEvent("User has pressed the cancel button.", this);

        if (!CanNavigate) return;
        CanNavigate = false;

        try
        {
            Logger.LogEvent("Navigating back from AddEditSchedulePeriodHpHwcViewModel",
                this);
            await NavigationService.GoBackAsync(null);
        }
        finally
        {
            CanNavigate = true;
        }
    }

    /// <summary>
    /// When the time is already used, a message is shown and the page stays open. Otherwise the
    /// choices are packed into a result and handed back to the previous page.
    /// </summary>
    private async void ExecuteConfirmPeriodCommand(object obj)
    {
        Logger.LogEvent("User has pressed the confirm button.", this);

        if (!CanNavigate) return;
        CanNavigate = false;

        try
        {
            // check that the time doesn't already exists in the schedule
            if (_existingTimesInSchedule.Contains((short)_selectedTime.TotalMinutes))
            {
                await ShowSimpleDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists);
            }
            else
            {
                // The day and period are copied as they were received. The time is recomputed from
                // _selectedTime, and the mode is cast from its short value.
                var popupResult = new HeatPumpHwcSchedulePeriodPopupResult
                {
                    TimeSelectedInMinutes = (short)_selectedTime.TotalMinutes,
                    SchedulePeriodTimePopupMode = _schedulePeriodTimePopupMode,
                    SelectedSchedulePeriod = _selectedSchedulePeriod,
                    SelectedMode = (HeatPumpHwcScheduleMode)SelectedMode,
                    SelectedDay = _selectedDay
                };

                var param = new Dictionary<string, object>
                {
                    {
                        "heatPumpHWCSchedulePeriodPopupResult",
                        popupResult
                    }
                };

                Logger.LogEvent(
                    $"Navigating back from {nameof(AddEditSchedulePeriodHpHwcViewModel)}. " +
                    $"Time Selected In Minutes: {_selectedTime.TotalMinutes} " +
                    $"Selected Mode: {(HeatPumpHwcScheduleMode)SelectedMode} " +
                    $"Selected Day: {(DayOfWeek)_selectedDay}", this);
                // The result travels under the "heatPumpHWCSchedulePeriodPopupResult" key, which
                // is the name the receiving page has to read.
                await NavigationService.GoBackAsync(param);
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

    /// <summary>
    /// The command parameter goes through Convert.ToInt32, so a string such as "2" and a boxed
    /// number both work. A value that cannot be converted throws, and the exception is caught and
    /// logged below.
    /// </summary>
    private void ExecuteSelectModeCommand(object obj)
    {
        if (!CanNavigate) return;
        CanNavigate = false;

        try
        {
            var selectedMode = Convert.ToInt32(obj);

            switch (selectedMode)
            {
                case (int)HeatPumpHwcScheduleMode.Eco:
                    SelectedMode = (short)HeatPumpHwcScheduleMode.Eco;
                    Logger.LogEvent("User has pressed the eco button.", this);
                    break;
                case (int)HeatPumpHwcScheduleMode.Comfort:
                    SelectedMode = (short)HeatPumpHwcScheduleMode.Comfort;
                    Logger.LogEvent("User has pressed the comfort button.", this);
                    break;
                // The literal 3 is matched here, but the mode that gets stored is
                // HeatPumpHwcScheduleMode.Standby.
                case 3:
                    SelectedMode = (short)HeatPumpHwcScheduleMode.Standby;
                    Logger.LogEvent("User has pressed the standby button.", this);
                    break;
                default:
                    // An unmatched value throws before SelectedMode is assigned. The catch block
                    // logs it, so the earlier mode stays selected.
                    throw new Exception($"Invalid override mode: {selectedMode}");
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
