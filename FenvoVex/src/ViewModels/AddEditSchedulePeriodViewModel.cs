/*
 * Drives a popup page for adding or editing one timed period of a heating schedule: a start time,
 * an end time and a temperature for one day. ApplyQueryAttributes reads navigation parameters to
 * set the mode, the day, the day's other periods and, when editing, the period's current values.
 * The time pickers update the TimeSpan properties, and their setters keep the matching "hh:mm"
 * strings in step. Save checks the range and any overlap before returning an
 * AddEditSchedulePeriodPopupResult through back navigation, while Delete returns the period to
 * remove. All six commands check and clear CanNavigate before acting and restore it afterwards,
 * and ApplyQueryAttributes sets it to true once parameters are read, so only one action runs at a
 * time.
 */
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Command = Microsoft.Maui.Controls.Command;

namespace FenvoVex.ViewModels
{
    public class AddEditSchedulePeriodViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the localized texts shown when Save rejects a period.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Periods already in the day, which Save checks for overlap. It starts as an empty list so
        /// the check still works when no list was passed.
        /// </summary>
        private List<Period> _otherPeriodsInDay = new();
        /// <summary>
        /// Add or Edit, read from navigation; it chooses the title and AllowDelete and is passed
        /// back in the save result.
        /// </summary>
        private SchedulePeriodTimePopupMode _popupMode;
        private short _selectedDay;
        private TimeSpan _selectedEndTime;
        /// <summary>
        /// Period being edited; it stays null unless the caller passed one, and it is sent back
        /// both on Save and as the period to delete.
        /// </summary>
        private Period? _selectedSchedulePeriod;
        private TimeSpan _selectedStartTime;
        private ICommand? _CancelCommand;
        private ICommand? _SaveCommand;
        private ICommand? _DeleteCommand;
        private ICommand? _SelectStartTimeCommand;
        private ICommand? _SelectEndTimeCommand;
        private ICommand? _LearnMoreLinkCommand;
        /// <summary>
        /// Temperature bounds; ApplyQueryAttributes clamps an incoming temperature into this range.
        /// </summary>
        private int _MinValue = 7;
        private int _MaxValue = 30;
        /// <summary>
        /// Display text for the times, rewritten by the TimeSpan setters.
        /// </summary>
        private string _StartTimeString = "00:00";
        private string _EndTimeString = "00:00";
        private int _SelectedTemperature = 21;
        private string? _Title;
        private bool _AllowDelete;

        public AddEditSchedulePeriodViewModel(
            INavigationService navigationService,
            IPopupService popupService,
            DialogMessages dialogMessages) : base(
                navigationService,
                popupService)
        {
            _dialogMessages = dialogMessages;

            //Commands
            CancelCommand = new Command(ExecuteCancelCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            DeleteCommand = new Command(ExecuteDeleteCommand);
            LearnMoreLinkCommand = new Command(ExecuteLearnMoreLinkCommand);
            SelectStartTimeCommand = new Command(ExecuteSelectStartTimeCommand);
            SelectEndTimeCommand = new Command(ExecuteSelectEndTimeCommand);
        }

        public ICommand? CancelCommand
        {
            get => _CancelCommand;
            set => SetProperty(ref _CancelCommand, value);
        }

        public ICommand? SaveCommand
        {
            get => _SaveCommand;
            set => SetProperty(ref _SaveCommand, value);
        }

        public ICommand? DeleteCommand
        {
            get => _DeleteCommand;
            set => SetProperty(ref _DeleteCommand, value);
        }

        public ICommand? SelectStartTimeCommand
        {
            get => _SelectStartTimeCommand;
            set => SetProperty(ref _SelectStartTimeCommand, value);
        }

        public ICommand? SelectEndTimeCommand
        {
            get => _SelectEndTimeCommand;
            set => SetProperty(ref _SelectEndTimeCommand, value);
        }

        public ICommand? LearnMoreLinkCommand
        {
            get => _LearnMoreLinkCommand;
            set => SetProperty(ref _LearnMoreLinkCommand, value);
        }

        public int MinValue
        {
            get => _MinValue;
            set => SetProperty(ref _MinValue, value);
        }

        public int MaxValue
        {
            get => _MaxValue;
            set => SetProperty(ref _MaxValue, value);
        }

        public string StartTimeString
        {
            get => _StartTimeString;
            set => SetProperty(ref _StartTimeString, value);
        }

        /// <summary>
        /// Setting a new time also rewrites StartTimeString as two-digit hours and minutes, so 9 h
        /// 5 min gives "09:05". Setting the same value returns early and raises no change.
        /// </summary>
        public TimeSpan SelectedStartTime
        {
            get => _selectedStartTime;
            set
            {
                if (_selectedStartTime == value)
                {
                    return;
                }

                SetProperty(ref _selectedStartTime, value);
                StartTimeString = value.ToString(@"hh\:mm");
                OnPropertyChanged(nameof(StartTimeString));
            }
        }

        public string EndTimeString
        {
            get => _EndTimeString;
            set => SetProperty(ref _EndTimeString, value);
        }

        /// <summary>
        /// Works like SelectedStartTime, for the end time and EndTimeString.
        /// </summary>
        public TimeSpan SelectedEndTime
        {
            get => _selectedEndTime;
            set
            {
                if (_selectedEndTime == value)
                {
                    return;
                }

                SetProperty(ref _selectedEndTime, value);
                EndTimeString = value.ToString(@"hh\:mm");
                OnPropertyChanged(nameof(EndTimeString));
            }
        }

        public int SelectedTemperature
        {
            get => _SelectedTemperature;
            set => SetProperty(ref _SelectedTemperature, value);
        }

        public string? Title
        {
            get => _Title;
            set => SetProperty(ref _Title, value);
        }

        public bool AllowDelete
        {
            get => _AllowDelete;
            set => SetProperty(ref _AllowDelete, value);
        }

        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            // Each key is read only when present, so a missing key leaves the current value or
            // default in place.
            try
            {
                // Obtain the object sent via navigation
                if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
                {
                    _popupMode = parameters.GetValue<SchedulePeriodTimePopupMode>("schedulePeriodTimePopupMode");

                    // Any mode other than Add or Edit leaves Title and AllowDelete unchanged.
                    switch (_popupMode)
                    {
                        case SchedulePeriodTimePopupMode.Add:
                            Logger.LogEvent("User is adding time for schedule");
                            Title = LanguageResources.AddTime;
                            AllowDelete = false;
                            break;
                        case SchedulePeriodTimePopupMode.Edit:
                            Logger.LogEvent("User is editing time for schedule");
                            Title = LanguageResources.EditTime;
                            AllowDelete = true;
                            break;
                    }
                }

                if (parameters.ContainsKey("selectedDay"))
                {
                    _selectedDay = parameters.GetValue<short>("selectedDay");
                }

                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    _otherPeriodsInDay = parameters.GetValue<List<Period>>("existingTimesInSchedule");
                }

                // An existing period copies its values into the editable properties.
                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _selectedSchedulePeriod = parameters.GetValue<Period>("selectedSchedulePeriod");

                    var temperature = _selectedSchedulePeriod.Temperature;

                    // Clamp example: a stored temperature of 5 becomes 7, 35 becomes MaxValue 30,
                    // and 21 stays 21.
                    if (temperature < MinValue)
                    {
                        temperature = 7;
                    }
                    if (temperature > MaxValue)
                    {
                        temperature = (byte)MaxValue;
                    }

                    SelectedTemperature = temperature;
                    // Going through the setters also fills StartTimeString and EndTimeString.
                    SelectedStartTime = _selectedSchedulePeriod.StartTime;
                    SelectedEndTime = _selectedSchedulePeriod.EndTime;
                }
            }
            catch (Exception ex)
            {
                // A failed read is only logged, and the page keeps whatever values were set before
                // the failure.
                Logger.LogException(ex);
            }
            finally
            {
                // Re-enables the commands even after a failure. Clear then empties the passed
                // dictionary so the same values are not applied again if the page receives it once
                // more.
                CanNavigate = true;
                parameters.Clear();
            }
        }

        /// <summary>
        /// Opens the time picker preset to the current start time. A null result leaves the time
        /// unchanged.
        /// </summary>
        private async void ExecuteSelectStartTimeCommand(object? obj)
        {
            Logger.LogEvent("Executing ExecuteSelectStartTimeCommand.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var result = await _popupService.ShowPopupAsync(new DialogTimePicker(true, false, SelectedStartTime));
                    if (result != null)
                    {
                        // The cast expects the picker to return a TimeSpan; any other type throws,
                        // and the exception is logged.
                        SelectedStartTime = (TimeSpan)result;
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
        /// Same flow as the start time, applied to SelectedEndTime.
        /// </summary>
        private async void ExecuteSelectEndTimeCommand(object? obj)
        {
            Logger.LogEvent("Executing ExecuteSelectEndTimeCommand.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var result = await _popupService.ShowPopupAsync(new DialogTimePicker(true, false, SelectedEndTime));
                    if (result != null)
                    {
                        SelectedEndTime = (TimeSpan)result;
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
        /// Goes back without parameters, so the previous page receives no result.
        /// </summary>
        private async void ExecuteCancelCommand(object? obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"Navigating back from {nameof(AddEditSchedulePeriodViewModel)}");
                    await NavigationService.GoBackAsync();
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
        /// Opens the help page in the system browser.
        /// </summary>
        private void ExecuteLearnMoreLinkCommand(object? obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Launching ApplianceHelp in browser.");
                    Browser.OpenAsync(new Uri("https://www.heating-maker.example/iot/ApplianceHelp"));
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

        private async void ExecuteDeleteCommand(object? obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Returns the edited period under "periodToDelete"; the previous page decides
                    // how to remove it.
                    var param = new Dictionary<string, object?>
                    {
                        { "periodToDelete", _selectedSchedulePeriod }
                    };

                    Logger.LogEvent($"Navigating back from {nameof(AddEditSchedulePeriodViewModel)}");
                    await NavigationService.GoBackAsync(param);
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

        private async void ExecuteSaveCommand(object? obj)
        {
            Logger.LogEvent("Executing ExecuteSaveCommand.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A period must end after it starts on the same day, so 22:00–06:00 and
                    // 08:00–08:00 are both rejected.
                    if (SelectedEndTime <= SelectedStartTime)
                    {
                        Logger.LogEvent($"SelectedEndTime is before or the same as the SelectedStartTime." +
                                        $" SelectedStartTime: {SelectedStartTime} SelectedEndTime: {SelectedEndTime}");
                        await ShowSimpleDialogMessage(_dialogMessages.EndTimeMustBeLaterThanTheStartTime);
                        // Returning inside try still runs finally, which releases the guard so the
                        // user can correct the times.
                        return;
                    }

                    // Treats ranges as half-open. An existing 08:00–10:00 conflicts with
                    // 09:30–11:00, because 10:00 > 09:30 and 08:00 < 11:00. It does not conflict
                    // with 10:00–12:00, because 10:00 > 10:00 is false, so touching periods are
                    // allowed.
                    var conflictingProfile =
                        _otherPeriodsInDay.FirstOrDefault(c => c.EndTime > SelectedStartTime && c.StartTime < SelectedEndTime);
                    if (conflictingProfile != null)
                    {
                        Logger.LogEvent("Period already exists for selected time range.");
                        await ShowSimpleDialogMessage(_dialogMessages.PeriodAlreadyExistsForSelectedTimeRange);
                        return;
                    }

                    // Carries the mode and the original period alongside the new values, letting
                    // the receiver tell an add from an edit.
                    var result = new AddEditSchedulePeriodPopupResult
                    {
                        SelectedStartTime = SelectedStartTime,
                        SelectedEndTime = SelectedEndTime,
                        SelectedTemperature = SelectedTemperature,
                        SelectedDay = _selectedDay,
                        SchedulePeriodTimePopupMode = _popupMode,
                        SelectedSchedulePeriod = _selectedSchedulePeriod
                    };

                    // The result travels back under the "addEditSchedulePeriodPopupResult" key,
                    // which the receiving page must read.
                    var param = new Dictionary<string, object?>
                    {
                        { "addEditSchedulePeriodPopupResult", result }
                    };

                    Logger.LogEvent($"Navigating back from {"AddEditProfilePeriodViewModel"}. Start Time: {result.SelectedStartTime}" +
                                    $" End Time: {result.SelectedEndTime} Temp: {result.SelectedTemperature} Day: {result.SelectedDay}");
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    // Errors here go through HandleError, with the method and class names, rather
                    // than only being logged.
                    HandleError(ex, nameof(ExecuteSaveCommand), nameof(AddEditSchedulePeriodViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
