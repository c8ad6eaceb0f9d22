/*
 * Backs a popup for editing one period of a hot-water schedule: its start time and its mode. Start
 * times are carried as minutes since midnight, with existing periods, existing times and the
 * chosen day all passed in by the opener. The time itself comes from a separate time picker page
 * opened from here. On confirm, the chosen time is checked against the times already in the
 * schedule. The popup then returns a HeatPumpHwcSchedulePeriodPopupResult that bundles the time,
 * mode, day, popup mode and original period. All commands share the base class CanNavigate guard.
 */
namespace FenvoVex.ViewModels
{
    using Common.Constants;
    using Common.Utils;
    using Model;
    using Model.HeatPumpHwcTimerModeDetails;
    using Prism.Navigation;
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogSchedulePeriodModeAndTimeViewModel : BaseViewModel
    {
        #region - Public Properties -

        /// <summary>
        /// Changes the mode being edited
        /// </summary>
        public ICommand SelectModeCommand { get; set; }

        /// <summary>
        /// Closes the time picker without selecting the time
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Saves the changes made.  
        /// </summary>
        public ICommand ConfirmPeriodCommand { get; set; }

        /// <summary>
        /// Opens the time picker to select the start time of the period
        /// </summary>
        public ICommand SelectTimeCommand { get; set; }

        /// <summary>
        /// Holds the start time of the period being edited; its setter also refreshes the displayed
        /// string.
        /// </summary>
        private TimeSpan _SelectedTime;

        public TimeSpan SelectedTime
        {
            get
            {
                return _SelectedTime;
            }
            set
            {
                SetProperty(ref _SelectedTime, value);
                // Formats as two-digit hours and minutes, so 7 hours 5 minutes becomes "07:05";
                // the raise after it keeps the bound label in step.
                SelectedTimeString = value.ToString(@"hh\:mm");
                RaisePropertyChanged("SelectedTimeString");
            }
        }

        /// <summary>
        /// Starts at "00:00" so the label has text before any time is set.
        /// </summary>
        private string _SelectedTimeString = "00:00";

        public string SelectedTimeString
        {
            get
            {
                return _SelectedTimeString;
            }
            set
            {
                SetProperty(ref _SelectedTimeString, value);
            }
        }

        /// <summary>
        /// Holds the raw mode number sent back as HeatPumpHwcScheduleMode. It defaults to 1, and
        /// ExecuteSelectModeCommand keeps it at 0, 1 or 2.
        /// </summary>
        private short _SelectedMode = 1;

        public short SelectedMode
        {
            get
            {
                return _SelectedMode;
            }
            set
            {
                SetProperty(ref _SelectedMode, value);
            }
        }

        #endregion - Public Properties -
        #region - Private Members -

        private DialogMessages _dialogMessages;

        private SchedulePeriodTimePopupMode _SchedulePeriodTimePopupMode;

        /// <summary>
        /// Holds the start times in minutes that the schedule already has. It starts empty, so
        /// Contains in the confirm step works even when the opener passes no list.
        /// </summary>
        private List<short> _ExistingTimesInSchedule = new List<short>();

        private HeatPumpHwcPeriod _SelectedSchedulePeriod;

        /// <summary>
        /// When true, the start time cannot be changed, and the time picker is refused.
        /// </summary>
        private bool _IsFirstPeriod;

        private short _SelectedDay;

        #endregion - Private Members -
        #region - Constructors -

        public DialogSchedulePeriodModeAndTimeViewModel(INavigationService navigationService, DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;

            SelectModeCommand = new Command(ExecuteSelectModeCommand);
            CancelCommand = new Command(ExecuteCancelCommand);
            ConfirmPeriodCommand = new Command(ExecuteConfirmPeriodCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
        }

        /// <summary>
        /// Reads each optional parameter in turn, and later keys overwrite the time set by earlier
        /// ones.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
                {
                    _SchedulePeriodTimePopupMode = parameters.GetValue<SchedulePeriodTimePopupMode>("schedulePeriodTimePopupMode");
                    // When the popup mode is the enum's zero value, the time starts at 00:00. A
                    // selectedSchedulePeriod read next still overrides it.
                    if (_SchedulePeriodTimePopupMode == 0)
                        SelectedTime = TimeSpan.FromMinutes(0);
                }

                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _SelectedSchedulePeriod = parameters.GetValue<HeatPumpHwcPeriod>("selectedSchedulePeriod");
                    // StartTime is in minutes, so 450 becomes 07:30.
                    SelectedTime = TimeSpan.FromMinutes(_SelectedSchedulePeriod.StartTime);
                    SelectedMode = _SelectedSchedulePeriod.Mode;
                }

                if (parameters.ContainsKey("selectedDay"))
                {
                    _SelectedDay = parameters.GetValue<short>("selectedDay");
                }

                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    _ExistingTimesInSchedule = parameters.GetValue<List<short>>("existingTimesInSchedule");
                }

                if (parameters.ContainsKey("isFirstPeriod"))
                {
                    _IsFirstPeriod = parameters.GetValue<bool>("isFirstPeriod");
                }

                // The time picker is opened with timePickerType and selectedTime, and when these
                // keys are present the selectedTime value becomes the current time. selectedTime
                // must also be present, because GetValue is called without a check.
                if (parameters.ContainsKey("timePickerType"))
                {
                    var tp = parameters.GetValue<ETimePickerType>("timePickerType");
                    var t = parameters.GetValue<TimeSpan>("selectedTime");
                    SelectedTime = t;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString());
            }
        }

        #endregion - Constructors -
        #region - Private Helpers -

        /// <summary>
        /// Opens the time picker seeded with the current time, unless this is the first period.
        /// </summary>
        private async void ExecuteSelectTimeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_IsFirstPeriod)
                    {
                        // Shows the refusal message and returns early; finally still restores
                        // CanNavigate.
                        await ShowDialogMessage(_dialogMessages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod, true);
                        return;
                    }

                    // OneTime plus the current time tells the picker what to show; the chosen time
                    // comes back through these same keys.
                    NavigationParameters navParms = new NavigationParameters
                    {
                        {"timePickerType", ETimePickerType.OneTime },
                        {"selectedTime", SelectedTime }
                    };
                    await NavigationService.NavigateAsync("DialogTimePicker", navParms);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectTimeCommand", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Checks the chosen start time against the existing times, then returns the edited period
        /// to the opener.
        /// </summary>
        private async void ExecuteConfirmPeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Whole minutes since midnight are compared, so 07:30 is checked as 450. A
                    // match shows a message and keeps the popup open.
                    if (_ExistingTimesInSchedule.Contains((short)_SelectedTime.TotalMinutes))
                    {
                        await ShowDialogMessage(_dialogMessages.AddSchedulePeriod_StartTimeAlreadyExists, true);
                        return;
                    }

                    // Bundles everything the opener needs to apply the change: the new start in
                    // minutes, the popup mode, the original period, the mode and the day.
                    HeatPumpHwcSchedulePeriodPopupResult periodPopupResult = new HeatPumpHwcSchedulePeriodPopupResult
                    {
                        TimeSelectedInMinutes = (short)_SelectedTime.TotalMinutes,
                        SchedulePeriodTimePopupMode = _SchedulePeriodTimePopupMode,
                        SelectedSchedulePeriod = _SelectedSchedulePeriod,
                        SelectedMode = (HeatPumpHwcScheduleMode)SelectedMode,
                        SelectedDay = _SelectedDay
                    };

                    NavigationParameters navParms = new NavigationParameters
                    {
                        {"heatPumpHWCSchedulePeriodPopupResult", periodPopupResult }
                    };

                    await NavigationService.GoBackAsync(navParms);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteConfirmPeriodCommand", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Maps the tapped mode button to the stored mode number. This method is synchronous, so
        /// the guard is held only for the call itself.
        /// </summary>
        private void ExecuteSelectModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    int modeSelected = Convert.ToInt32(obj);
                    // Buttons 1 and 2 store 1 and 2, and button 3 stores 0. Any other value
                    // throws, which is caught and logged, and SelectedMode stays unchanged.
                    switch (modeSelected)
                    {
                        case 1:
                            SelectedMode = 1;
                            break;
                        case 2:
                            SelectedMode = 2;
                            break;
                        case 3:
                            SelectedMode = 0;
                            break;
                        default:
                            throw new Exception("Invalid override mode: " + modeSelected);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteSelectModeCommand", typeof(DialogSchedulePeriodModeAndTimeViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        #endregion -Private Helpers -
    }
}
