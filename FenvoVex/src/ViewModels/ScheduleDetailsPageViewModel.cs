/*
 * Backs a page that edits one timer schedule of an appliance, held as a list of periods that each
 * carry a day of week, start time, end time and temperature. Navigation query parameters bring in
 * the schedule, the day to show, the hub and appliance ids, and the results of the add/edit,
 * delete and copy popups. ApplyQueryAttributes routes each of these to a method that changes
 * ScheduleDetails.TimerPeriods in place, sets the unsaved flag and calls
 * LoadPeriodsForSelectedDay, which rebuilds the visible Periods for SelectedDay only.
 * OriginalSchedulePeriods is the loaded copy that the per-day reset restores from. Saving sends
 * the whole schedule to the API, rewrites the appliance's cached schedule list and moves on to a
 * success page. Most handlers check and clear CanNavigate, so a second tap is ignored while one is
 * still running.
 */
#region

using System.Collections.ObjectModel;
using System.Windows.Input;
using Acr.UserDialogs;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Akavache;
using Microsoft.Maui.Networking;
using System.Reactive.Linq;
using FenvoVex.Resx;

#endregion



namespace FenvoVex.ViewModels
{
    /// <summary>
    /// _popupService, _dialogs, NavigationService, CanNavigate and HandleError are not declared
    /// here and come through BaseViewModel.
    /// </summary>
    public class ScheduleDetailsPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set only from the "applianceId" query parameter; save uses it in the API request and in
        /// the cache key "ApplianceSchedules" + id.
        /// </summary>
        private string _applianceId;
        /// <summary>
        /// Set only from the "hubId" query parameter; save sends it in the request and passes it on
        /// to the success page.
        /// </summary>
        private string _hubId;
        /// <summary>
        /// Baseline for the per-day reset. It is taken when a schedule is loaded and again after a
        /// successful save, and edits never touch it.
        /// </summary>
        private List<Period> originalSchedulePeriods = new();
        public ICommand DaySelectedCommand { get; set; }
        public ICommand ChangeTimeCommand { get; set; }
        public ICommand ResetCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand CopyDayCommand { get; set; }
        public ICommand AddSchedulePeriodCommand { get; set; }
        public ICommand SelectProfileCommand { get; set; }
        /// <summary>
        /// Working copy of the schedule. Every edit changes its TimerPeriods list for all days at
        /// once, and Periods is only a filtered, sorted view of it.
        /// </summary>
        public ApplianceTimerModeDetails ScheduleDetails { get; set; }

        public List<Period> OriginalSchedulePeriods
        {
            get => originalSchedulePeriods;
            set
            {
                // List<Period> does not override Equals, so this compares references and any newly
                // assigned list raises the change notification.
                if (Equals(originalSchedulePeriods, value)) return;
                originalSchedulePeriods = value;
                OnPropertyChanged(nameof(OriginalSchedulePeriods));
            }
        }

        /// <summary>
        /// Set by the change-time command and cleared on a day switch, on add, and by a reload with
        /// clearFirst. An Edit result from the popup is applied only while this is not null.
        /// </summary>
        public Period SelectedSchedulePeriod { get; set; }
        /// <summary>
        /// Replaced with a new collection on each load instead of being changed item by item.
        /// </summary>
        public ObservableCollection<Period> Periods { get => field; set => SetProperty(ref field, value); }

        /// <summary>
        /// Day number as in System.DayOfWeek, 0 for Sunday to 6 for Saturday. It is compared
        /// against each period's DayOfWeek when filtering.
        /// </summary>
        public short SelectedDay
        {
            get => _selectedDay;
            set
            {
                if (_selectedDay == value) return;
                SetProperty(ref _selectedDay, value);
            }
        }

        /// <summary>
        /// True while the selected day has fewer than four periods.
        /// </summary>
        public bool AllowAddPeriod { get => field; set => SetProperty(ref field, value); }

        public string Title { get => field; set => SetProperty(ref field, value); }
        public string PeriodCountText { get => field; set => SetProperty(ref field, value); }

        private EStatusTwo _selectedScheduleType;
        /// <summary>
        /// Set to true by every edit and read by the back command to decide whether to ask about
        /// discarding or saving.
        /// </summary>
        private bool _hasUnsavedChanges = false;

        private bool _TimerDetailsLoadError;
        /// <summary>
        /// True when the schedule passed in is null, false once a schedule has loaded.
        /// </summary>
        public bool TimerDetailsLoadError
        {
            get => _TimerDetailsLoadError;
            set
            {
                if (_TimerDetailsLoadError == value) return;
                _TimerDetailsLoadError = value;
                OnPropertyChanged(nameof(TimerDetailsLoadError));
            }
        }
        private short _selectedDay;



        /// <summary>
        /// Runs with the parameters of each navigation to this page, both on first open and when a
        /// popup page returns a result. Each known key triggers its step in the order written
        /// below, and keys that are absent are skipped. A failure in one step is logged and stops
        /// the remaining steps, and the parameters are cleared in every case.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {

                // Read first so that both the schedule load and any later reload filter on the
                // requested day instead of the constructor's default of today.
                if (parameters.ContainsKey("currentDay"))
                {
                    SelectedDay = parameters.GetValue<short>("currentDay");
                }

                // The currentDay value is set above, so it is already in place when the periods
                // are filtered, even if the schedule load runs at once on the main thread.
                if (parameters.ContainsKey("scheduleDetails"))
                {
                    UpdateTimerDisplay(parameters.GetValue<ApplianceTimerModeDetails>("scheduleDetails"));
                }

                if (parameters.ContainsKey("hubId"))
                {
                    // The hub and appliance ids are only stored here; nothing reads them until a
                    // save.
                    _hubId = parameters.GetValue<string>("hubId");
                }

                if (parameters.ContainsKey("applianceId"))
                {
                    _applianceId = parameters.GetValue<string>("applianceId");
                }

                if (parameters.ContainsKey("selectedScheduleType"))
                {
                    // Only the three listed schedule types set a Title, so any other value leaves
                    // the previous Title unchanged.
                    _selectedScheduleType = parameters.GetValue<EStatusTwo>("selectedScheduleType");

                    switch (_selectedScheduleType)
                    {
                        case EStatusTwo.HomeAllDay:

                            Title = LanguageResources.HomeAllDay;
                            break;
                        case EStatusTwo.OutAllDay:
                            Title = LanguageResources.OutAllDay;
                            break;
                        case EStatusTwo.UserTimer:
                            Title = LanguageResources.UserTimer;
                            break;
                    }
                }

                //Period to delete
                if (parameters.ContainsKey("periodToDelete"))
                {
                    var schedulePeriod = parameters.GetValue<Period>("periodToDelete");
                    // DeletePeriod does nothing while CanNavigate is false.
                    DeletePeriod(schedulePeriod);
                }


                //Copy to day popups
                if (parameters.ContainsKey("copyToDaysPopupResult"))
                {
                    var result = parameters.GetValue<CopyToDaysPopupResult>("copyToDaysPopupResult");
                    // FromDay is the source day and ToDays lists every target day whose periods
                    // are replaced.
                    CopyPeriodsToSelectedDays(result.FromDay, result.ToDays);
                }


                //Copy profile to day popups
                if (parameters.ContainsKey("copyProfileToDaysPopupResult"))
                {
                    var result = parameters.GetValue<CopyToDaysPopupResult>("copyProfileToDaysPopupResult");
                    // The profile result needs a "selectedProfile" entry in the same parameters;
                    // its periods are copied by day number into each target day.
                    var selectedProfile = parameters.GetValue<UserHeatingProfile>("selectedProfile");
                    CopyCurrentDayProfilePeriodsToSelectedDays(selectedProfile, result.ToDays);
                }

                //Insert a period to selectedDay.
                if (parameters.ContainsKey("addEditSchedulePeriodPopupResult"))
                {
                    var data = parameters.GetValue<AddEditSchedulePeriodPopupResult>("addEditSchedulePeriodPopupResult");

                    // Add creates a new period on the popup's day, and Edit overwrites the period
                    // the popup returns.
                    switch (data.SchedulePeriodTimePopupMode)
                    {
                        case SchedulePeriodTimePopupMode.Add:
                            InsertPeriodForSelectedDay(data.SelectedDay, data.SelectedStartTime, data.SelectedEndTime, data.SelectedTemperature);
                            break;

                        case SchedulePeriodTimePopupMode.Edit:
                            // The check is on this page's own SelectedSchedulePeriod, which only
                            // the change-time command sets, while the period that gets updated is
                            // data.SelectedSchedulePeriod, matched against TimerPeriods.
                            if (SelectedSchedulePeriod != null)
                            {
                                UpdateTimeForSelectedPeriod(data.SelectedSchedulePeriod, data.SelectedStartTime, data.SelectedEndTime, data.SelectedTemperature);
                            }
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
                //Clear these query parameters so if we navigate back to the page again, the popup is not displayed again.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Commands wrap the private handlers, and every handler takes an object argument from the
        /// view.
        /// </summary>
        public ScheduleDetailsPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {

            _dialogMessages = dialogMessages;
            _apiService = apiService;

            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
            AddSchedulePeriodCommand = new Command(ExecuteAddSchedulePeriodCommand);
            ChangeTimeCommand = new Command(ExecuteChangeTimeCommand);
            ResetCommand = new Command(ExecuteResetCommand);
            CopyDayCommand = new Command(ExecuteCopyDayCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            SelectProfileCommand = new Command(ExecuteSelectProfileCommand);
            // Defaults the view to today, so a Wednesday gives 3. A "currentDay" query parameter
            // replaces it.
            SelectedDay = (short)DateTime.Now.DayOfWeek;


        }



        /// <summary>
        /// Leaves the page, or first shows a dialog when edits are pending. CanNavigate stays false
        /// until the dialog closes or navigation finishes, which blocks repeated presses.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {

            Logger.LogEvent($"User has pressed the back button. Has unsaved changes: {_hasUnsavedChanges}", this);

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    if (_hasUnsavedChanges)
                    {
                        var changesDialog = new DialogConfig(
                            LanguageResources.UnsavedChanges,
                        LanguageResources.UnsavedChangesDetail);

                        var changesButtons = new List<ButtonConfig>();

                        changesButtons.Add(new ButtonConfig()
                        {
                            Text = LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                            {
                                // Leaves without calling the API. The in-memory edits stay in
                                // ScheduleDetails but are not sent or cached.
                                await GoBack();
                            }
                        });

                        changesButtons.Add(new ButtonConfig()
                        {
                            Text = LanguageResources.SaveChanges,
                            ButtonStyle = EButtonStyleType.Primary,
                            ButtonAction = async () =>
                            {
                                // There is no GoBack here. On success SaveSchedulePeriods
                                // navigates to the success page itself, and offline or on error
                                // the user stays on this page.
                                await SaveSchedulePeriods();
                            }
                        });
                        changesDialog.Buttons = changesButtons;

                        // Awaiting the popup keeps this handler inside its try block until a
                        // button is chosen.
                        await _popupService.ShowPopupAsync(new MessageDialog(changesDialog));
                    }
                    else
                    {
                        await GoBack();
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
        /// Posts the work to the main thread because it sets properties bound to the view. Any
        /// exception thrown inside the posted action is not caught by the surrounding try.
        /// </summary>
        private void UpdateTimerDisplay(ApplianceTimerModeDetails timerModeDetails)
        {
            Logger.LogEvent("Executing UpdateTimerDisplay", this);

            try
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {

                    if (timerModeDetails != null)
                    {
                        TimerDetailsLoadError = false;

                        ScheduleDetails = timerModeDetails;
                        // The Clone() result becomes the baseline that reset reads from and that a
                        // later save replaces.
                        OriginalSchedulePeriods = ScheduleDetails.TimerPeriods.Clone();
                        // SelectedDay has already been set from the parameters at this point, so
                        // the first view shows the requested day.
                        LoadPeriodsForSelectedDay();
                    }
                    else
                    {
                        Logger.LogEvent($"Timer details load error. Timer Details: null", this);
                        // ScheduleDetails keeps whatever it held before, and the view is left as
                        // it was.
                        TimerDetailsLoadError = true;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }

        }



        /// <summary>
        /// Removes one period from the full schedule and refreshes the day view.
        /// </summary>
        private void DeletePeriod(Period schedulePeriod)
        {

            Logger.LogEvent($"Executing {nameof(DeletePeriod)}. Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {

                    // List.Remove drops the first element equal to the argument. If none matches,
                    // the list is unchanged but the unsaved flag is still set.
                    ScheduleDetails.TimerPeriods.Remove(schedulePeriod);
                    _hasUnsavedChanges = true;
                    // Called without clearFirst, so Periods is replaced only after the query
                    // succeeds.
                    LoadPeriodsForSelectedDay();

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
        /// Switches the visible day. The command parameter is a day number.
        /// </summary>
        private void ExecuteDaySelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    SelectedSchedulePeriod = null;
                    // Convert.ToInt16 accepts either a number or a numeric string, so "2" and 2
                    // both give Tuesday. A non-numeric value throws and is logged.
                    var selectedDay = Convert.ToInt16(obj);

                    Logger.LogEvent($"User has selected a day. Selected Day: {(DayOfWeek)selectedDay}", this);

                    // The change is worked out before SelectedDay is assigned, so tapping the day
                    // already shown only clears the selection and does not reload.
                    var daySelectionChanged = selectedDay != SelectedDay;

                    SelectedDay = selectedDay;

                    if (daySelectionChanged)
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
        /// Opens the profile selection page and does not wait for any result here.
        /// </summary>
        private async void ExecuteSelectProfileCommand(object obj)
        {

            Logger.LogEvent($"User has pressed the select profile button. Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);


            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await NavigationService.NavigateAsync("SelectProfilePage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(exception: ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Errors from navigation are logged and not rethrown, so the button actions that call this
        /// never fail.
        /// </summary>
        private async Task GoBack()
        {
            try
            {
                Logger.LogEvent($"Navigating back from ScheduleDetailsPageViewModel", this);
                await NavigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Opens the add/edit page in Add mode for the shown day.
        /// </summary>
        private async void ExecuteAddSchedulePeriodCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the add schedule period button. Selected day:{(DayOfWeek)SelectedDay} Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    SelectedSchedulePeriod = null;

                    // The day's current periods are passed along with the mode. Periods already
                    // holds only that day, so the filter keeps all of them.
                    var existingTimesInSchedule = Periods.Where(x => (byte)x.DayOfWeek == _selectedDay).ToList();

                    var navParams = new Dictionary<string, object>
                    {
                        {"selectedDay", SelectedDay},
                        {"schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Add },
                        {"existingTimesInSchedule", existingTimesInSchedule}
                    };

                    // The outcome is not read here. This view model handles an
                    // "addEditSchedulePeriodPopupResult" query parameter when one arrives in
                    // ApplyQueryAttributes.
                    await NavigationService.NavigateAsync("AddEditSchedulePeriod", navParams);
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
        /// Shows the copy-to-days dialog over this page and applies its result directly, without
        /// going through query parameters.
        /// </summary>
        private async void ExecuteCopyDayCommand(object obj)
        {

            Logger.LogEvent($"User has pressed the copy day button. Selected day:{(DayOfWeek)SelectedDay} Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);

            if (CanNavigate)
            {
                CanNavigate = false;


                try
                {
                    var result = (CopyToDaysPopupResult)await _popupService.ShowPopupAsync(new DialogCopyToDay(SelectedDay, false));


                    // A null result means the dialog closed without a selection, and nothing
                    // changes.
                    if (result != null) //When the dialog closes, check for selected values.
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
        /// Rebuilds Periods, AllowAddPeriod and PeriodCountText from ScheduleDetails for
        /// SelectedDay. With clearFirst the list and selection are emptied before the query, so
        /// they stay empty if the query fails or there is no schedule.
        /// </summary>
        private void LoadPeriodsForSelectedDay(bool clearFirst = false)
        {
            Logger.LogEvent($"Executing {nameof(LoadPeriodsForSelectedDay)}. Selected day:{(DayOfWeek)SelectedDay} Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);


            if (clearFirst)
            {
                Periods = new ObservableCollection<Period>();
                SelectedSchedulePeriod = null;
            }

            try
            {
                // Converting the enum gives its day number, so Monday periods match SelectedDay 1.
                // The result is sorted by start time for display.
                var itemList = ScheduleDetails?.TimerPeriods.Where(x => Convert.ToInt16(x.DayOfWeek) == SelectedDay).OrderBy(x => x.StartTime).ToList();

                // Null only when ScheduleDetails is null. In that case the count text and add flag
                // keep their previous values.
                if (itemList == null) return;
                // Four is the per-day limit. With 3 periods the text reads 3 of 4 and adding stays
                // allowed, while 4 periods turn adding off.
                AllowAddPeriod = itemList.Count < 4;
                PeriodCountText = string.Format(LanguageResources.XofYPeriodsSet, itemList.Count, 4);

                Periods = new ObservableCollection<Period>(itemList);

            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }


        /// <summary>
        /// Opens the add/edit page in Edit mode for the period passed as the command parameter, and
        /// records it as SelectedSchedulePeriod.
        /// </summary>
        private async void ExecuteChangeTimeCommand(object obj)
        {

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    //Initialize existingTimesInSchedule, otherwise it's null if the user goes "forward" to AddEditSchedulePeriod.
                    //e.g change period time, change day. Press back. This method won't  run so existingTimesInSchedule removal not done.

                    var schedulePeriod = (Period)obj;

                    Logger.LogEvent($"User has pressed the change time button. Selected Day: {(DayOfWeek)SelectedDay} Profile Period Start Time:{schedulePeriod?.StartTime}", this);

                    SelectedSchedulePeriod = schedulePeriod;

                    // The edited period is left out, so the page receives only the other periods
                    // of the day.
                    var existingTimesInSchedule = Periods.Where(x => (byte)x.DayOfWeek == _selectedDay && x != schedulePeriod).ToList();

                    var navParams = new Dictionary<string, object>
                    {
                        {"selectedSchedulePeriod", schedulePeriod },
                        {"selectedDay", SelectedDay},
                        {"schedulePeriodTimePopupMode",SchedulePeriodTimePopupMode.Edit },
                        {"existingTimesInSchedule", existingTimesInSchedule}
                    };



                    await NavigationService.NavigateAsync("AddEditSchedulePeriod", navParams);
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
        /// Overwrites the times and temperature of one period in place, then redraws the day.
        /// </summary>
        private void UpdateTimeForSelectedPeriod(Period selectedPeriod, TimeSpan selectedStartTime, TimeSpan selectedEndTime, int selectedTemperature)
        {
            Logger.LogEvent($"Executing {nameof(UpdateTimeForSelectedPeriod)}. Selected Day: {(DayOfWeek)SelectedDay} Start Time: {selectedStartTime} End Time: {selectedEndTime} Temperature: {selectedTemperature}", this);

            // The lookup matches with ==. When nothing matches, nothing changes and the unsaved
            // flag stays as it was.
            var schedulePeriod = ScheduleDetails.TimerPeriods.FirstOrDefault(x => x == selectedPeriod);

            if (schedulePeriod != null)
            {
                schedulePeriod.StartTime = selectedStartTime;
                schedulePeriod.EndTime = selectedEndTime;
                // In C#'s default unchecked context, a temperature above 255 wraps when cast to
                // byte, so 300 becomes 44.
                schedulePeriod.Temperature = (byte)selectedTemperature;

                _hasUnsavedChanges = true;

                // The day is reloaded from its own periods, so if the edited period belongs to
                // another day it drops out of the view.
                LoadPeriodsForSelectedDay(true);
            }
        }


        /// <summary>
        /// Replaces the given day's periods with copies of that day's periods from
        /// OriginalSchedulePeriods and leaves other days untouched.
        /// </summary>
        private void ResetScheduleForSelectedDay(short selectedDay)
        {

            Logger.LogEvent($"Executing {nameof(ResetScheduleForSelectedDay)}. Selected Day: {(DayOfWeek)SelectedDay}  Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);

            // Both lists are built before anything is removed, so the loops below do not change a
            // list that is being enumerated.
            var periodsForSelectedDay = ScheduleDetails.TimerPeriods.Where(x => (int)x.DayOfWeek == selectedDay).ToList();
            var periodsFromLoadedData = OriginalSchedulePeriods.Where(x => (int)x.DayOfWeek == selectedDay).ToList();

            foreach (var schedulePeriodForSelectedDay in periodsForSelectedDay)
            {
                ScheduleDetails.TimerPeriods.Remove(schedulePeriodForSelectedDay);
            }


            foreach (var period in periodsFromLoadedData)
            {
                // Clones are added so that later edits to the restored periods leave the baseline
                // unchanged and a second reset gives the same result.
                ScheduleDetails.TimerPeriods.Add(period.Clone());
            }

            // Set even when the day already matched the baseline.
            _hasUnsavedChanges = true;

            LoadPeriodsForSelectedDay(true);
        }


        /// <summary>
        /// For each target day, removes that day's periods and adds copies of the source day's
        /// current periods.
        /// </summary>
        private void CopyPeriodsToSelectedDays(short fromDay, List<short> toDays)
        {

            // Used only to write day names into the log.
            var ToShortDayNames = new List<DayOfWeek>();

            foreach (var day in toDays)
            {
                ToShortDayNames.Add((DayOfWeek)day);
            }

            Logger.LogEvent($"Executing {nameof(CopyPeriodsToSelectedDays)}. From Day: {(DayOfWeek)fromDay} To Days: {string.Join(", ", ToShortDayNames)}", this);

            foreach (var day in toDays)
            {
                // The target day is emptied first, so copying Monday onto a Friday with three
                // periods leaves Friday with exactly Monday's periods.
                ScheduleDetails.TimerPeriods.RemoveAll(x => (int)x.DayOfWeek == day); //Remove all records

                // The source periods are read again for each target day, from the list as it
                // stands after the removal.
                var periodsForSelectedDay = ScheduleDetails.TimerPeriods.Where(x => (int)x.DayOfWeek == fromDay).ToList();

                foreach (var period in periodsForSelectedDay)
                {
                    // New Period objects are created with the target day, so later edits on one
                    // day do not affect another day.
                    ScheduleDetails.TimerPeriods.Add(new Period()
                    {
                        DayOfWeek = (DayOfWeek)day,
                        StartTime = period.StartTime,
                        EndTime = period.EndTime,
                        Temperature = period.Temperature
                    });
                }
            }


            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay(true);
        }


        /// <summary>
        /// Like CopyPeriodsToSelectedDays, but the source is the chosen profile, and each target
        /// day takes the profile's periods for that same day number.
        /// </summary>
        private void CopyCurrentDayProfilePeriodsToSelectedDays(UserHeatingProfile selectedProfile, List<short> toDays)
        {
            var toShortDayNames = new List<DayOfWeek>();

            foreach (var day in toDays)
            {
                toShortDayNames.Add((DayOfWeek)day);
            }

            Logger.LogEvent($"Executing {nameof(CopyCurrentDayProfilePeriodsToSelectedDays)}. Profile Id: {selectedProfile?.Id} To Days: {string.Join(", ", toShortDayNames)}", this);


            foreach (var day in toDays)
            {
                ScheduleDetails.TimerPeriods.RemoveAll(x => (int)x.DayOfWeek == day); //Remove all records

                // The profile period's DayOfWeek is compared with the day number directly.
                var periodsForSelectedDay = selectedProfile.UserHeatingProfilePeriods.Where(x => x.DayOfWeek == day).ToList();


                foreach (var period in periodsForSelectedDay)
                {
                    // The profile temperature is cast to byte, with the same wrap above 255 as for
                    // edits.
                    ScheduleDetails.TimerPeriods.Add(new Period()
                    {
                        DayOfWeek = (DayOfWeek)day,
                        StartTime = period.StartTime,
                        EndTime = period.EndTime,
                        Temperature = (byte)period.Temperature
                    });
                }
            }

            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay(true);
        }

        /// <summary>
        /// Adds one period built from the popup's values. There is no count check here; the
        /// four-period limit is only exposed through AllowAddPeriod.
        /// </summary>
        private void InsertPeriodForSelectedDay(short selectedDay, TimeSpan selectedStartTime, TimeSpan selectedEndTime, int selectedTemperature)
        {
            Logger.LogEvent($"Executing {nameof(InsertPeriodForSelectedDay)}. Day Of Week: {(DayOfWeek)selectedDay} Start Time: {selectedStartTime} End Time: {selectedEndTime} Temperature: {selectedTemperature}", this);

            var period = new Period()
            {
                DayOfWeek = (DayOfWeek)selectedDay,
                StartTime = selectedStartTime,
                EndTime = selectedEndTime,
                Temperature = (byte)selectedTemperature
            };

            _hasUnsavedChanges = true;
            ScheduleDetails.TimerPeriods.Add(period);

            // Reloads with clearFirst, and the new period takes its place in start-time order.
            LoadPeriodsForSelectedDay(true);

        }


        /// <summary>
        /// Asks for confirmation before resetting the shown day to its loaded periods.
        /// </summary>
        private async void ExecuteResetCommand(object obj)
        {

            Logger.LogEvent($"User has pressed the reset button. Day Of Week: {(DayOfWeek)SelectedDay} Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);


            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Constants.WeekDays is indexed by the day number to name the day in the
                    // message.
                    var message = string.Format(LanguageResources.AreYourSureYouWantToResetTheDaySchedule, FenvoVex.Common.Constants.Constants.WeekDays[SelectedDay]);
                    var DialogConfig = new DialogConfig(LanguageResources.ResetDailyPlan, message);


                    var buttons = new List<ButtonConfig>();

                    // The Cancel button has no action, so closing through it changes nothing.
                    buttons.Add(new ButtonConfig()
                    {
                        Text = LanguageResources.Cancel
                    });
                    buttons.Add(new ButtonConfig()
                    {
                        Text = LanguageResources.ResetDailyPlan,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = () =>
                        {
                            // ResetScheduleForSelectedDay is synchronous, so the action returns a
                            // finished task.
                            ResetScheduleForSelectedDay(SelectedDay);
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
        /// There is no catch here because SaveSchedulePeriods handles its own errors. The finally
        /// block releases CanNavigate after the save and any navigation it starts.
        /// </summary>
        private async void ExecuteSaveCommand(object obj)
        {

            Logger.LogEvent($"User has pressed the save button. Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);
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
        /// Sends the schedule to the API, updates the local cache and opens the success page, in
        /// that order, so the cache and baseline change only after the API call returns.
        /// </summary>
        private async Task SaveSchedulePeriods()
        {

            Logger.LogEvent($"Executing {nameof(SaveSchedulePeriods)}. Hub Id: {ScheduleDetails?.HubId} Mode: {ScheduleDetails?.TimerMode}", this);



            try
            {

                // Without internet access nothing happens: no request, no message and no
                // navigation.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    //Show a progress dialog when the user has saved the data.
                    using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black))
                    {
                        // The loading overlay is disposed when the using block exits, including
                        // when an exception propagates out.
                        Logger.LogEvent($"Calling API to update schedule periods. Hub Id: {this.ScheduleDetails?.HubId}. Appliance Id: {this.ScheduleDetails?.ApplianceId}. Mode: {this.ScheduleDetails?.TimerMode}", this);

                        // The whole schedule is sent for all days, not just the day being shown,
                        // addressed to one hub and a single appliance.
                        await _apiService.ApiUpdateSchedulePeriods(new ApplianceTimerModeRequest()
                        {
                            TimerModeSettings = ScheduleDetails,
                            HubId = _hubId,
                            ApplianceIds = new List<string>() { _applianceId }
                        });

                        Logger.LogEvent($"Successfully returned from API. Hub Id: {this.ScheduleDetails?.HubId}.  Appliance Id: {this.ScheduleDetails?.ApplianceId}. Mode: {this.ScheduleDetails?.TimerMode}", this);


                        //Update timer mode details in akavache appliance list
                        var applianceTimerModeDetails = await BlobCache.LocalMachine.GetObject<List<ApplianceTimerModeDetails>>($"ApplianceSchedules{_applianceId}").Catch(Observable.Return(new List<ApplianceTimerModeDetails>()));

                        // A failed cache read has already been turned into an empty list by Catch;
                        // this also covers a stored null.
                        applianceTimerModeDetails ??= new List<ApplianceTimerModeDetails>();
                        // Entries of the edited schedule type are dropped before the current
                        // schedule is appended, so the cache keeps one entry for that type
                        // alongside any other types.
                        applianceTimerModeDetails = applianceTimerModeDetails.Where(x => x.TimerMode != _selectedScheduleType).ToList();
                        applianceTimerModeDetails.Add(this.ScheduleDetails);
                        await BlobCache.LocalMachine.InsertObject($"ApplianceSchedules{_applianceId}", applianceTimerModeDetails);

                        Logger.LogEvent($"Local storage updated successfully. Hub Id: {this.ScheduleDetails?.HubId}. Appliance Id: {this.ScheduleDetails?.ApplianceId}. Mode: {this.ScheduleDetails?.TimerMode}", this);

                        // The saved state becomes the new reset baseline.
                        OriginalSchedulePeriods = this.ScheduleDetails.TimerPeriods.Clone();

                        var navParams = new Dictionary<string, object>
                        {
                            { "scheduleName", this.Title.ToLower() },
                            {"hubId", _hubId},
                        };

                        // The relative route moves to the success page, passing the lowercased
                        // title as the schedule name.
                        await NavigationService.NavigateAsync("../EditScheduleSuccess", navParams);
                    }
                }

            }

            catch (Exception ex)
            {
                // Errors from the API, the cache or navigation all end here and are reported with
                // the could-not-update message.
                this.HandleError(ex, nameof(ExecuteSaveCommand), nameof(ScheduleDetailsPageViewModel), _dialogMessages.CouldNotUpdateSchedule, "");
            }
        }
    }
}
