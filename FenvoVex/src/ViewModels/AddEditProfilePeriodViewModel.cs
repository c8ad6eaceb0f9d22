/*
 * Backs a dialog for adding or editing one timed temperature period of a heating profile on a
 * single day. Navigation supplies the mode, the day, the day's other periods and the period being
 * edited through ApplyQueryAttributes, which sets the title, whether delete is offered and the
 * starting values. The two time commands open a picker popup and write the chosen value back into
 * the start or end time, whose setters keep the display strings in step. Save checks that the end
 * is after the start and that the range overlaps no other period, then navigates back with a
 * result object. Delete navigates back with the period to remove, and Cancel navigates back with
 * no parameters. Every command is guarded by CanNavigate, so a tap made while another command is
 * still awaiting does nothing.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// Holds the dialog's editable state and returns the outcome to the previous page through the
    /// parameters given to NavigationService.GoBackAsync.
    /// </summary>
    public class AddEditProfilePeriodViewModel : BaseViewModel
    {
        private ICommand _cancelCommand;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Starts as an empty list so the overlap check in Save still works when navigation passes
        /// no existing periods.
        /// </summary>
        private List<UserHeatingProfilePeriod> _otherPeriodsInDay = new List<UserHeatingProfilePeriod>();
        /// <summary>
        /// Chooses the title and the delete option on arrival and is copied unchanged into the save
        /// result.
        /// </summary>
        private ProfilePeriodTimePopupMode _popupMode;
        /// <summary>
        /// Not used in any check here; it is carried straight into the save result.
        /// </summary>
        private short _selectedDay;
        private TimeSpan _selectedEndTime;

        /// <summary>
        /// Null unless navigation supplies a period. It is passed back as-is by both Delete and
        /// Save.
        /// </summary>
        private UserHeatingProfilePeriod _selectedProfilePeriod;
        private TimeSpan _selectedStartTime;
        /// <summary>
        /// Upper bound used to clamp an incoming period temperature in ApplyQueryAttributes.
        /// </summary>
        private int _maxValue = 30;
        /// <summary>
        /// Lower bound for the incoming temperature; see the clamp in ApplyQueryAttributes.
        /// </summary>
        private int _minValue = 7;
        private ICommand _deleteCommand;
        /// <summary>
        /// Matches TimeSpan.Zero formatted as hh:mm, so the text agrees with the default
        /// SelectedStartTime before any value is set.
        /// </summary>
        private string _startTimeString = "00:00";
        private string _endTimeString = "00:00";
        /// <summary>
        /// Shown when no existing period is passed in, for example when adding.
        /// </summary>
        private int _selectedTemperature = 21;
        private ICommand _saveCommand;
        private ICommand _learnMoreLinkCommand;
        private string _title;
        private bool _allowDelete;

        public AddEditProfilePeriodViewModel(
            INavigationService navigationService,
            IPopupService popupService,
            DialogMessages dialogMessages)
            : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;

            // Each command is created once here. The setters below only raise a change
            // notification when a different instance is assigned.
            CancelCommand = new Command(ExecuteCancelCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            DeleteCommand = new Command(ExecuteDeleteCommand);
            LearnMoreLinkCommand = new Command(ExecuteLearnMoreLinkCommand);
            SelectStartTimeCommand = new Command(ExecuteSelectStartTimeCommand);
            SelectEndTimeCommand = new Command(ExecuteSelectEndTimeCommand);
        }

        public ICommand CancelCommand
        {
            get => _cancelCommand;
            set
            {
                if (Equals(_cancelCommand, value))
                {
                    return;
                }

                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        public ICommand SaveCommand
        {
            get => _saveCommand;
            set
            {
                if (Equals(_saveCommand, value))
                {
                    return;
                }

                _saveCommand = value;
                OnPropertyChanged(nameof(SaveCommand));
            }
        }

        public ICommand DeleteCommand
        {
            get => _deleteCommand;
            set
            {
                if (Equals(_deleteCommand, value))
                {
                    return;
                }

                _deleteCommand = value;
                OnPropertyChanged(nameof(DeleteCommand));
            }
        }

        public ICommand SelectStartTimeCommand
        {
            get => _selectStartTimeCommand;
            set
            {
                if (Equals(_selectStartTimeCommand, value))
                {
                    return;
                }

                _selectStartTimeCommand = value;
                OnPropertyChanged(nameof(SelectStartTimeCommand));
            }
        }

        public ICommand SelectEndTimeCommand
        {
            get => _selectEndTimeCommand;
            set
            {
                if (Equals(_selectEndTimeCommand, value))
                {
                    return;
                }

                _selectEndTimeCommand = value;
                OnPropertyChanged(nameof(SelectEndTimeCommand));
            }
        }

        private ICommand _selectEndTimeCommand;
        private ICommand _selectStartTimeCommand;

        public ICommand LearnMoreLinkCommand
        {
            get => _learnMoreLinkCommand;
            set
            {
                if (Equals(_learnMoreLinkCommand, value))
                {
                    return;
                }

                _learnMoreLinkCommand = value;
                OnPropertyChanged(nameof(LearnMoreLinkCommand));
            }
        }

        public int MinValue
        {
            get => _minValue;
            set
            {
                if (_minValue == value)
                {
                    return;
                }

                _minValue = value;
                OnPropertyChanged(nameof(MinValue));
            }
        }

        public int MaxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue == value)
                {
                    return;
                }

                _maxValue = value;
                OnPropertyChanged(nameof(MaxValue));
            }
        }

        public string StartTimeString
        {
            get => _startTimeString;
            set
            {
                if (string.Equals(_startTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _startTimeString = value;
                OnPropertyChanged(nameof(StartTimeString));
            }
        }

        /// <summary>
        /// Assigning a new value also refreshes StartTimeString. For example, 6 hours 30 minutes
        /// becomes "06:30". The hh specifier shows only the hours component, so 25 hours displays
        /// as "01:00".
        /// </summary>
        public TimeSpan SelectedStartTime
        {
            get => _selectedStartTime;
            set
            {
                if (Equals(_selectedStartTime, value))
                {
                    return;
                }

                SetProperty(ref _selectedStartTime, value);
                // The colon is escaped because custom TimeSpan format strings treat unescaped
                // non-specifier characters as errors.
                StartTimeString = value.ToString("hh\\:mm");
                OnPropertyChanged(nameof(StartTimeString));
            }
        }

        public string EndTimeString
        {
            get => _endTimeString;
            set
            {
                if (string.Equals(_endTimeString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _endTimeString = value;
                OnPropertyChanged(nameof(EndTimeString));
            }
        }

        /// <summary>
        /// Mirrors SelectedStartTime: each new value also rewrites EndTimeString in hh:mm form.
        /// </summary>
        public TimeSpan SelectedEndTime
        {
            get => _selectedEndTime;
            set
            {
                if (Equals(_selectedEndTime, value))
                {
                    return;
                }

                SetProperty(ref _selectedEndTime, value);
                EndTimeString = value.ToString("hh\\:mm");
                OnPropertyChanged(nameof(EndTimeString));
            }
        }

        public int SelectedTemperature
        {
            get => _selectedTemperature;
            set
            {
                if (_selectedTemperature == value)
                {
                    return;
                }

                _selectedTemperature = value;
                OnPropertyChanged(nameof(SelectedTemperature));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public bool AllowDelete
        {
            get => _allowDelete;
            set
            {
                if (_allowDelete == value)
                {
                    return;
                }

                _allowDelete = value;
                OnPropertyChanged(nameof(AllowDelete));
            }
        }

        /// <summary>
        /// Reads the navigation parameters by key. Each key is optional, and fields for absent keys
        /// keep their current values.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("profilePeriodTimePopupMode"))
                {
                    _popupMode = parameters.GetValue<ProfilePeriodTimePopupMode>("profilePeriodTimePopupMode");

                    // Any mode other than Add or Edit leaves Title and AllowDelete as they were.
                    switch (_popupMode)
                    {
                        case ProfilePeriodTimePopupMode.Add:
                            Logger.LogEvent("User is adding time for profile");
                            Title = LanguageResources.AddTime;
                            AllowDelete = false;
                            break;

                        case ProfilePeriodTimePopupMode.Edit:
                            Logger.LogEvent("User is editing time for profile");
                            Title = LanguageResources.EditTime;
                            AllowDelete = true;
                            break;
                    }
                }

                if (parameters.ContainsKey("selectedDay"))
                {
                    _selectedDay = parameters.GetValue<short>("selectedDay");
                }

                if (parameters.ContainsKey("existingTimesInProfile"))
                {
                    _otherPeriodsInDay = parameters.GetValue<List<UserHeatingProfilePeriod>>("existingTimesInProfile");
                }

                // Seeds the editor from the existing period. The times are set through the
                // properties so their display strings update too.
                if (parameters.ContainsKey("selectedProfilePeriod"))
                {
                    _selectedProfilePeriod = parameters.GetValue<UserHeatingProfilePeriod>("selectedProfilePeriod");

                    var temperature = _selectedProfilePeriod.Temperature;

                    // Values outside the range are clamped before display. For example, 5 becomes
                    // 7 and 35 becomes MaxValue, which is 30.
                    if (temperature < MinValue)
                    {
                        temperature = 7;
                    }

                    if (temperature > MaxValue)
                    {
                        temperature = (short)MaxValue;
                    }

                    SelectedTemperature = temperature;
                    // Start is set before end. Nothing in the setters compares the two; ordering
                    // is checked only in Save.
                    SelectedStartTime = _selectedProfilePeriod.StartTime;
                    SelectedEndTime = _selectedProfilePeriod.EndTime;
                }
            }
            catch (Exception ex)
            {
                // A failure, such as a value of the wrong type for a key, is only logged. Fields
                // assigned before the failure keep their new values.
                Logger.LogException(ex);
            }
            finally
            {
                // Runs even after an exception, so the same dictionary carries no entries
                // afterwards.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Opens the time picker seeded with the current start time and applies the chosen value.
        /// CanNavigate blocks re-entry while the popup is open.
        /// </summary>
        private async void ExecuteSelectStartTimeCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteSelectStartTimeCommand.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A null result, such as when the popup closes without a value, leaves the
                    // start time unchanged.
                    var result =
                        (TimeSpan?)await _popupService.ShowPopupAsync(new DialogTimePicker(true, false, SelectedStartTime));

                    if (result is not null)
                    {
                        SelectedStartTime = result.Value;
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
        /// Same flow as the start picker, but reads and writes SelectedEndTime.
        /// </summary>
        private async void ExecuteSelectEndTimeCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteSelectEndTimeCommand.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var result =
                        (TimeSpan?)await _popupService.ShowPopupAsync(new DialogTimePicker(true,false, SelectedEndTime));

                    if (result is not null)
                    {
                        SelectedEndTime = result.Value;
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
        /// Goes back with null parameters, so the calling page receives neither a result nor a
        /// period to delete.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteCancelCommand.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent("Navigating back from AddEditProfilePeriodViewModel");

                    await NavigationService.GoBackAsync(null);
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
        /// Runs synchronously. It logs the launch and opens the help page in the system browser.
        /// </summary>
        private void ExecuteLearnMoreLinkCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteLearnMoreLinkCommand.");

            if (CanNavigate)
            {
                // Both the outer and inner try blocks exist so that CanNavigate is restored even
                // after a logged failure.
                CanNavigate = false;

                try
                {
                    try
                    {
                        Logger.LogEvent("Launching ApplianceHelp in browser.");

                        Browser.OpenAsync(new Uri("https://www.heating-vendor.example/iot/ApplianceHelp"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns the current period under the "periodToDelete" key. Delete is offered only when
        /// AllowDelete is true, which the Edit mode sets.
        /// </summary>
        private async void ExecuteDeleteCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteDeleteCommand.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>();
                    param.Add("periodToDelete", _selectedProfilePeriod);

                    Logger.LogEvent("Navigating back from AddEditProfilePeriodViewModel");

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

        /// <summary>
        /// Validates the chosen range, then returns every edited value to the previous page. A
        /// failed check shows a message and stays on the dialog.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteSaveCommand.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Equal times are rejected as well as reversed ones. For example, 08:00 to
                    // 08:00 fails, and so does 09:00 to 07:00.
                    if (SelectedEndTime <= SelectedStartTime)
                    {
                        Logger.LogEvent($"SelectedEndTime is before or the same as the SelectedStartTime. SelectedStartTime: {SelectedStartTime} " +
                                        $"SelectedEndTime: {SelectedEndTime}");

                       await ShowSimpleDialogMessage(_dialogMessages.EndTimeMustBeLaterThanTheStartTime);

                       // The finally block still restores CanNavigate after this early return.
                       return;
                    }

                    // Treats periods as half-open ranges, so touching ends are allowed. Take an
                    // existing period of 06:00–08:00. A new range of 08:00–10:00 passes, because
                    // 08:00 > 08:00 is false. A new range of 07:30–09:00 conflicts, because 08:00
                    // > 07:30 and 06:00 < 09:00. The list is checked exactly as navigation passed
                    // it.
                    var conflictingProfile = _otherPeriodsInDay.FirstOrDefault(c => c.EndTime > SelectedStartTime && c.StartTime < SelectedEndTime);

                    if (conflictingProfile is not null)
                    {
                        // Only the first overlapping period found is logged.
                        Logger.LogEvent($"Period already exists for selected time range. SelectedStartTime: {SelectedStartTime} " +
                                        $"Conflicting Profile Id: {conflictingProfile.UserHeatingProfileId}");

                        await ShowSimpleDialogMessage(_dialogMessages.PeriodAlreadyExistsForSelectedTimeRange);

                        return;
                    }

                     // Bundles the edited values with the mode, the day and the original period,
                     // so the caller can tell an add from an edit.
                     var result = new AddEditProfilePeriodPopupResult
                    {
                        SelectedStartTime = SelectedStartTime,
                        SelectedEndTime = SelectedEndTime,
                        SelectedTemperature = SelectedTemperature,
                        SelectedDay = _selectedDay,
                        ProfilePeriodTimePopupMode = _popupMode,
                        SelectedProfilePeriod = _selectedProfilePeriod
                    };

                    var param = new Dictionary<string, object>();
                    param.Add("addEditProfilePeriodPopupResult", result);

                    Logger.LogEvent($"Navigating back from {nameof(AddEditProfilePeriodViewModel)}. Start Time: {result.SelectedStartTime} " +
                                    $"End Time: {result.SelectedEndTime} Temp: {result.SelectedTemperature} Day: {result.SelectedDay}");

                    // The result travels under the "addEditProfilePeriodPopupResult" key.
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    // Unlike the other commands, which only log, Save routes its failures through
                    // HandleError with the method and class names.
                    HandleError(ex, nameof(ExecuteSaveCommand), nameof(AddEditProfilePeriodViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
