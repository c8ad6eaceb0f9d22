/*
 * A view model for a page where the user picks which schedule is in force for one appliance or a
 * whole zone: user timer, home all day or out all day. From there the user can also open schedule
 * editing, schedule copying or profiles. ApplyQueryAttributes reads the navigation keys to choose
 * appliance or zone mode, the hub id and the overview data, and UpdateDisplay turns these into
 * three flags that mark the active schedule. The set-timer command stores pending settings in
 * newModeToApply and asks for confirmation; on Switch, ApplyNewMode rewrites the cached telemetry
 * for unlocked appliances and ApplyNewModeToDatabase refreshes the flags and sends the request in
 * the background. The context command stores the chosen schedule type, which OpenEditSchedule and
 * the copy action read later. Every command handler shares the inherited CanNavigate flag to
 * ignore presses while another handler is running.
 */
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
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics;
using System.Reactive.Linq;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// Behaviour depends on the private mode field, which ApplyQueryAttributes sets. Most handlers
    /// branch on it to use either SelectedAppliance or SelectedZone.
    /// </summary>
    public class ScheduleSettingsPageViewModel : BaseViewModel
    {
        #region Fields

        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Overview for appliance mode. It comes in from navigation, ApplyNewMode replaces it with
        /// the updated cached entry after a switch, and the back command passes it back to the
        /// previous page.
        /// </summary>
        private ApplianceOverview _applianceOverview;
        /// <summary>
        /// Overviews for a zone. ApplyNewMode clears this list and refills it with the zone's
        /// cached entries, so UpdateDisplay can compare their modes afterwards.
        /// </summary>
        private List<ApplianceOverview> _applianceOverviews;
        /// <summary>
        /// Used in cache keys and API requests. In zone mode it is replaced by the zone's own
        /// HubId, even if a "hubId" parameter was read earlier.
        /// </summary>
        private string _hubId;
        /// <summary>
        /// Schedule type picked in the context dialog, defaulting to UserTimer. OpenEditSchedule
        /// and the copy action read it when their buttons are pressed.
        /// </summary>
        private EStatusTwo _selectedScheduleType = EStatusTwo.UserTimer;
        /// <summary>
        /// Pending settings built by the set-timer command. ApplyNewMode and the background request
        /// both read this field, so it must be assigned before the Switch button runs.
        /// </summary>
        private ApplianceModeSettings newModeToApply = new ApplianceModeSettings();
        /// <summary>
        /// Holds the enum default until a "selectedAppliance" or "selectedZone" parameter sets it.
        /// </summary>
        private ProfilePageMode mode;

        #endregion

        /// <summary>
        /// Stores the services and binds each command to its private handler. No data is loaded
        /// here; everything arrives through ApplyQueryAttributes.
        /// </summary>
        public ScheduleSettingsPageViewModel(INavigationService navigationService, IPopupService popupService,
            IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            SetTimerModeCommand = new Command(ExecuteSetTimerModeCommand);
            OpenDialogScheduleContextCommand = new Command(ExecuteOpenDialogScheduleContextCommand);
            OpenProfilesPageCommand = new Command(ExecuteOpenProfilesPageCommand);
        }

        #region Commands

        public ICommand SetTimerModeCommand { get; set; }
        public ICommand OpenDialogScheduleContextCommand { get; set; }
        public ICommand OpenProfilesPageCommand { get; set; }

        #endregion

        #region Properties

        public Appliance SelectedAppliance { get; set; }
        /// <summary>
        /// The Equals check skips reassigning the same instance. It compares by reference unless
        /// ApplianceOverview overrides Equals.
        /// </summary>
        public ApplianceOverview ApplianceOverview
        {
            get => _applianceOverview;
            set
            {
                if (Equals(_applianceOverview, value))
                {
                    return;
                }

                SetProperty(ref _applianceOverview, value);
            }
        }

        public List<ApplianceOverview> ApplianceOverviews
        {
            get => _applianceOverviews;
            set
            {
                if (Equals(_applianceOverviews, value))
                {
                    return;
                }

                SetProperty(ref _applianceOverviews, value);
            }
        }

        public string Title { get => field; set => SetProperty(ref field, value); }

        /// <summary>
        /// These three flags are always assigned together from one mode value, in UpdateDisplay or
        /// when ApplyNewModeToDatabase clears them.
        /// </summary>
        public bool UserTimerActive { get => field; set => SetProperty(ref field, value); }

        public bool HomeAllDayActive { get => field; set => SetProperty(ref field, value); }

        public bool OutAllDayActive { get => field; set => SetProperty(ref field, value); }

        public Zone SelectedZone { get; set; }

        private bool _isDotsVisible = true;
        /// <summary>
        /// True in appliance mode and false in zone mode. The check before raising the change event
        /// avoids a notification when the value is unchanged.
        /// </summary>
        public bool IsDotsVisible
        {
            get => _isDotsVisible;
            set
            {
                if (_isDotsVisible == value)
                {
                    return;
                }

                _isDotsVisible = value;
                OnPropertyChanged();
            }
        }

        public string ScheduleSettingsPageDetail { get => field; set => SetProperty(ref field, value); }

        #endregion

        #region ApplyQueryAtrributes Method

        /// <summary>
        /// The keys are read in a fixed order. If both "selectedAppliance" and "selectedZone"
        /// arrive, the zone block runs last and its mode, title, detail text, dots flag and hub id
        /// win. UpdateDisplay runs after each overview key, so the flags reflect whatever has been
        /// set so far. The finally empties the dictionary even after an exception, so a later call
        /// with the same dictionary finds none of these keys.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("selectedAppliance"))
                {
                    IsDotsVisible = true;
                    mode = ProfilePageMode.Appliance;
                    SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");
                    ScheduleSettingsPageDetail = LanguageResources.ScheduleSettingsPageDetailAppliance;
                    // Reads FriendlyName directly. A null appliance value throws here, the catch
                    // logs it, and the keys after this one are not processed.
                    Title = $"{SelectedAppliance.FriendlyName} {LanguageResources.SettingsLowercase}";
                }

                if (parameters.ContainsKey("hubId"))
                {
                    _hubId = parameters.GetValue<string>("hubId");
                }

                if (parameters.ContainsKey("applianceOverview"))
                {
                    ApplianceOverview = parameters.GetValue<ApplianceOverview>("applianceOverview");
                    // A single overview sets the three schedule flags straight away.
                    UpdateDisplay();
                }

                if (parameters.ContainsKey("applianceOverviews"))
                {
                    ApplianceOverviews = parameters.GetValue<List<ApplianceOverview>>("applianceOverviews");
                    UpdateDisplay();
                }

                if (parameters.ContainsKey("selectedZone"))
                {
                    IsDotsVisible = false;
                    mode = ProfilePageMode.Zone;
                    SelectedZone = parameters.GetValue<Zone>("selectedZone");
                    ScheduleSettingsPageDetail =
                        $"{LanguageResources.ScheduleSettingsPageDetailZone} {SelectedZone.ZoneName}";
                    // The zone's hub id takes over, so later cache keys and requests use it.
                    _hubId = SelectedZone.HubId;
                    Title = $"{SelectedZone.ZoneName} {LanguageResources.SettingsLowercase}";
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

        #endregion

        #region Open Edit Schedule Item Method

        /// <summary>
        /// Needs internet access. When offline, the thrown exception is caught below and the
        /// CouldNotLoadSchedule dialog is shown instead of navigating. The method fetches details
        /// for _selectedScheduleType, merges them into the appliance's cached schedules, then opens
        /// ScheduleDetailsPage with the fresh data. Any failure in the API call, the cache or the
        /// navigation ends in the same dialog.
        /// </summary>
        public async Task OpenEditSchedule()
        {
            Logger.LogEvent($"Executing {nameof(OpenEditSchedule)}. Mode: {_selectedScheduleType}. Appliance Id: {SelectedAppliance?.ApplianceId}. Hub Id: {_hubId}. Zone Id: {SelectedAppliance?.ZoneId} ", this);

            try
            {
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new Exception("No internet, so we cannot load the schedule");
                }

                // The loading dialog stays up until navigation finishes, because the navigation
                // call sits inside the using block. Disposing it also closes it when an exception
                // leaves the block.
                using (var loader = _dialogs.Loading(LanguageResources.Loading))
                {
                    var request = new GetTimerModeDetailsRequest
                    {
                        HubId = _hubId,
                        ApplianceId = SelectedAppliance.ApplianceId,
                        TimerMode = _selectedScheduleType
                    };

                    Logger.LogEvent($"Calling API to get timer mode details from appliance. Appliance Id: {SelectedAppliance?.ApplianceId}. Mode requested {_selectedScheduleType}. Hub Id: {_hubId}. Zone Id: {SelectedAppliance?.ZoneId}", this);

                    var applianceSchedule = await _apiService.ApiGetTimerModeDetailsForAppliance(request);

                    Logger.LogEvent($"Successfully returned from API. Appliance Id: {SelectedAppliance?.ApplianceId}. Mode requested {_selectedScheduleType}. Hub Id: {_hubId}. Zone Id: {SelectedAppliance?.ZoneId}", this);

                    //check to see if the detail is in the database from a previous collection. if it is update it.
                    var localSchedes = await BlobCache.LocalMachine
                        .GetObject<List<ApplianceTimerModeDetails>>($"ApplianceSchedules{SelectedAppliance.ApplianceId}")
                        .Catch(Observable.Return(new List<ApplianceTimerModeDetails>()));

                    // A missing cache key gives an empty list through the Catch above. This check
                    // also covers a key whose stored value is null.
                    if (localSchedes == null)
                    {
                        localSchedes = new List<ApplianceTimerModeDetails>();
                    }

                    // Keeps one entry per timer mode. For example, a cache of [UserTimer,
                    // HomeAllDay] with HomeAllDay just fetched becomes [UserTimer, new
                    // HomeAllDay].
                    localSchedes = localSchedes.Where(x => x.TimerMode != _selectedScheduleType).ToList();
                    localSchedes.Add(applianceSchedule);

                    await BlobCache.LocalMachine.InsertObject($"ApplianceSchedules{SelectedAppliance.ApplianceId}",
                        localSchedes);

                    Logger.LogEvent($"Local storage updated successfully. Appliance Id: {SelectedAppliance?.ApplianceId}. Mode requested {_selectedScheduleType}. Hub Id: {_hubId}. Zone Id: {SelectedAppliance?.ZoneId}", this);

                    // currentDay is the DayOfWeek cast to int, where Sunday is 0 and Saturday is
                    // 6; a Wednesday gives 3.
                    var navigationParameters = new Dictionary<string, object>
                    {
                        {"scheduleDetails", applianceSchedule},
                        {"hubId", _hubId},
                        {"applianceId", SelectedAppliance.ApplianceId},
                        {"currentDay", (int) DateTime.Now.DayOfWeek},
                        {"selectedScheduleType", _selectedScheduleType}
                    };

                    await NavigationService.NavigateAsync("ScheduleDetailsPage", navigationParameters, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
                await ShowSimpleDialogMessage(_dialogMessages.CouldNotLoadSchedule);
            }
        }

        #endregion

        #region Update Display Method

        /// <summary>
        /// The single overview is applied first. If the list is also present, it overwrites the
        /// flags only when every entry has the same ModeToDisplay, and mixed modes leave the flags
        /// as they were. For example, [UserTimer, UserTimer] sets UserTimerActive, while
        /// [UserTimer, OutAllDay] changes nothing. With an empty list, reading the first mode
        /// throws and the catch logs it, so the flags stay unchanged.
        /// </summary>
        public void UpdateDisplay()
        {
            Logger.LogEvent($"Executing {nameof(UpdateDisplay)}", this);

            try
            {
                if (_applianceOverview != null) //single applianceOverview
                {
                    OutAllDayActive = _applianceOverview.ModeToDisplay == Mode.OutAllDay;
                    HomeAllDayActive = _applianceOverview.ModeToDisplay == Mode.HomeAllDay;
                    UserTimerActive = _applianceOverview.ModeToDisplay == Mode.UserTimer;
                }

                if (_applianceOverviews != null) //when there a mutiple applianceOverview's
                {
                    var modesToDisplay = new List<Mode>();
                    modesToDisplay.AddRange(_applianceOverviews.Select(x => x.ModeToDisplay).ToList());

                    // If appliances have the same mode, check the status and set the screen display
                    if (!modesToDisplay.Any(o => o != modesToDisplay[0]))
                    {
                        OutAllDayActive = modesToDisplay[0] == Mode.OutAllDay;
                        HomeAllDayActive = modesToDisplay[0] == Mode.HomeAllDay;
                        UserTimerActive = modesToDisplay[0] == Mode.UserTimer;
                    }
                }
                Logger.LogEvent("Successfully updated display", this);

            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
        }

        #endregion

        #region ExecutebackCommandAsync

        /// <summary>
        /// CanNavigate blocks repeated presses while the back navigation runs. The current
        /// overview, which ApplyNewMode may have replaced, goes back under "applianceOverview".
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            Logger.LogEvent("User has pressed the back button. Hub Id: " + _hubId, this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var navigationParameters = new Dictionary<string, object>
                                               {
                                                   { "applianceOverview", ApplianceOverview }
                                               };
                    Logger.LogEvent("Navigating back from ScheduleSettingsPageViewModel", this);

                    await NavigationService.GoBackAsync(navigationParameters);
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

        #endregion

        #region Execute Set Timer Mode Command

        /// <summary>
        /// The command parameter must convert to 0, 1 or 2. Any other value throws, and the catch
        /// only logs it, with no dialog shown. The pending settings are built before the
        /// confirmation appears. Cancel has no action, so they stay stored but unused until Switch
        /// is pressed.
        /// </summary>
        private async void ExecuteSetTimerModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var result = Convert.ToInt32(obj);
                    Logger.LogEvent(mode == ProfilePageMode.Appliance ? $"User has pressed the set timer mode button. Timer Mode: {(EStatusTwo)result} Mode: {mode} Appliance Name: {SelectedAppliance?.FriendlyName} Appliance Id: {SelectedAppliance?.ApplianceId}" : $"User has pressed the set timer mode button. Timer Mode: {(EStatusTwo)result} Mode: {mode} Zone Name: {SelectedZone?.ZoneName} Zone Id: {SelectedZone?.ZoneId}", this);
                    // This is a direct cast of the number. The message below is chosen by a switch
                    // on the same raw number, while the context command maps these numbers to
                    // named EStatusTwo members.
                    var selectedTimerMode = (EStatusTwo)result;
                    var message = LanguageResources.SwitchScheduleDetail;
                    var zoneOrApplianceName = mode == ProfilePageMode.Appliance ? SelectedAppliance.FriendlyName : SelectedZone.ZoneName;
                    switch (result)
                    {
                        case 1:
                            // For example, parameter 1 formats SwitchScheduleDetail with the
                            // lowercase home-all-day text and the appliance or zone name.
                            message = string.Format(LanguageResources.SwitchScheduleDetail, LanguageResources.HomeAllDayLowercase, zoneOrApplianceName);
                            break;
                        case 2:
                            message = string.Format(LanguageResources.SwitchScheduleDetail, LanguageResources.OutAllDayLowercase, zoneOrApplianceName);
                            break;
                        case 0:
                            message = string.Format(LanguageResources.SwitchScheduleDetail, LanguageResources.UserTimerLowercase, zoneOrApplianceName);
                            break;
                        default:
                            throw new Exception("Invalid timer mode");
                    }

                    // Only StatusTwo varies between choices; the mode is always TimerMode with
                    // Active status.
                    newModeToApply = new ApplianceModeSettings
                    {
                        ApplianceModes = EApplianceModes.TimerMode,
                        Status = ApplianceModeStatus.Active,
                        StatusTwo = selectedTimerMode
                    };

                    var setScheduleDialog = new DialogConfig(LanguageResources.SwitchSchedule, message);
                    setScheduleDialog.CloseOnBackgroundClick = true;

                    var setscheduleButtons = new List<ButtonConfig>();
                    setscheduleButtons.Add(new ButtonConfig { Text = LanguageResources.Cancel });
                    setscheduleButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.Switch,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = async () =>
                        {
                            CanNavigate = false;
                            try
                            {
                                await ApplyNewMode();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    });

                    setScheduleDialog.Buttons = setscheduleButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(setScheduleDialog));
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

        #endregion

        #region Open Profiles Page Command

        /// <summary>
        /// The log line is written before the CanNavigate check, so presses that are ignored are
        /// still logged. Both branches pass loadProfiles as true.
        /// </summary>
        private async void ExecuteOpenProfilesPageCommand(object obj)
        {
            Logger.LogEvent(mode == ProfilePageMode.Appliance ? $"User has pressed the open profiles page button. Hub Id: {_hubId}. Mode: {mode}. Appliance Name: {SelectedAppliance?.FriendlyName}. Appliance Id: {SelectedAppliance?.ApplianceId}" : $"User has pressed the open profiles page button. Hub Id: {_hubId}. Mode: {mode}. Zone Name: {SelectedZone?.ZoneName}. Zone Id: {SelectedZone?.ZoneId}", this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (mode == ProfilePageMode.Appliance)
                    {
                        // Appliance mode passes the stored hub id and the appliance object under
                        // "appliance".
                        var navigationParameters = new Dictionary<string, object>
                        {
                            {"hubId", _hubId},
                            {"appliance", SelectedAppliance},
                            {"mode", mode},
                            {"loadProfiles", true},
                        };

                        await NavigationService.NavigateAsync("ProfilesPage", navigationParameters, true);
                    }
                    else
                    {
                        // Zone mode takes the hub id from the zone itself and passes the zone
                        // under "zone".
                        var navigationParameters = new Dictionary<string, object>
                        {
                            {"hubId", SelectedZone?.HubId},
                            {"zone", SelectedZone},
                            {"mode", mode},
                            {"loadProfiles", true},
                        };

                        await NavigationService.NavigateAsync("ProfilesPage", navigationParameters, true);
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

        #endregion

        #region Dialog Schedule Context Command

        /// <summary>
        /// The numbers 0, 1 and 2 map to UserTimer, HomeAllDay and OutAllDay. The choice is stored
        /// before the dialog opens, so the Edit and Copy actions read it when pressed.
        /// </summary>
        private async void ExecuteOpenDialogScheduleContextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                var result = Convert.ToInt32(obj);
                Logger.LogEvent($"User has pressed the open dialog schedule context button. Result: {(EStatusTwo)result}. Hub Id: {_hubId}", this);

                switch (result)
                {
                    case 1:
                        _selectedScheduleType = EStatusTwo.HomeAllDay;
                        break;
                    case 2:
                        _selectedScheduleType = EStatusTwo.OutAllDay;
                        break;
                    case 0:
                        _selectedScheduleType = EStatusTwo.UserTimer;
                        break;
                    default:
                        throw new Exception($"Invalid timer mode. Result: {(EStatusTwo)result}");
                }

                try
                {
                    var contextDialogConfig = new DialogConfig();
                    var dialogItems = new List<ButtonConfig>();
                    // OpenEditSchedule handles its own errors and shows its own dialog.
                    dialogItems.Add(new ButtonConfig
                    {
                        Text = LanguageResources.EditSchedule,
                        ButtonAction = async () => { await OpenEditSchedule(); }
                    });

                    // Copy opens SelectAppliance in CopyScheduleTo mode. It passes the schedule
                    // type and the current appliance id as the source, so it reads
                    // SelectedAppliance.
                    dialogItems.Add(new ButtonConfig
                    {
                        Text = LanguageResources.CopyScheduleTo,
                        ButtonAction = async () =>
                        {
                            var navigationParameters = new Dictionary<string, object>
                            {
                                { "scheduleType", _selectedScheduleType},
                                { "selectApplianceMode", SelectApplianceMode.CopyScheduleTo},
                                { "currentApplianceId", SelectedAppliance.ApplianceId },
                                { "hubId", _hubId }
                            };

                            await NavigationService.NavigateAsync("SelectAppliance", navigationParameters, true);
                        }
                    });

                    contextDialogConfig.Buttons = dialogItems;
                    await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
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

        #endregion

        #region Apply New Mode Method

        /// <summary>
        /// Loads the hub's cached telemetry list and changes only the entries for unlocked
        /// appliances. In appliance mode, a locked appliance gets the ApplianceIsLocked dialog, and
        /// an appliance missing from the cache is left alone without any message. In zone mode,
        /// every cached entry of the zone is walked and locked ones are counted for the dialogs
        /// that follow. Any exception is only logged.
        /// </summary>
        private async Task ApplyNewMode()
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(ApplyNewMode)} Mode: {newModeToApply?.StatusTwo}", this);

                if (newModeToApply != null)
                {
                    // The cache key is per hub. A missing key gives an empty list, so no entry
                    // matches and no change is made.
                    var applianceOverviews = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}").Catch(Observable.Return(new List<ApplianceOverview>()));
                    if (applianceOverviews == null)
                    {
                        applianceOverviews = new List<ApplianceOverview>();
                    }

                    if (mode == ProfilePageMode.Appliance)
                    {
                        var applianceOverview = applianceOverviews.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);

                        if (applianceOverview != null)
                        {
                            // HasLock entries keep their stored mode and get no request from this
                            // branch.
                            if (!applianceOverview.HasLock)
                            {
                                //Update the appliance mode and status two in local storage
                                applianceOverview.ApplianceModes = EApplianceModes.TimerMode;
                                applianceOverview.StatusTwo = newModeToApply.StatusTwo;

                                // The whole list is written back, so the other appliances under
                                // this hub keep their cached values.
                                await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", applianceOverviews);

                                // UpdateDisplay, which ApplyNewModeToDatabase calls, reads
                                // _applianceOverview. Assigning it first lets the flags pick up
                                // the switched entry.
                                ApplianceOverview = applianceOverview;

                                //important must call this after the above line
                                ApplyNewModeToDatabase();

                                Logger.LogEvent($"Successfully applied {newModeToApply?.StatusTwo} mode. Hub Id: {_hubId}. Zone Id: {SelectedAppliance?.ZoneId}. Appliance Id: {SelectedAppliance?.ApplianceId}", this);

                            }
                            else
                            {
                                Logger.LogEvent($"Could not apply {newModeToApply.StatusTwo} mode, appliance is locked. Hub Id: {_hubId}. Zone Id: {SelectedAppliance?.ZoneId}. Appliance Id: {SelectedAppliance?.ApplianceId}", this);

                                await ShowSimpleDialogMessage(_dialogMessages.ApplianceIsLocked);
                            }
                        }

                        applianceOverview = null;
                    }
                    else
                    {
                        // The list is rebuilt from the cached entries of this zone, locked ones
                        // included. UpdateDisplay then compares ModeToDisplay across all of them.
                        _applianceOverviews.Clear();
                        var applianceOverview =
                           applianceOverviews.Where(x => x.ZoneId == SelectedZone.ZoneId);

                        if (applianceOverview != null)
                        {
                            var lockedAppliances = 0;

                            foreach (var appliance in applianceOverview)
                            {
                                if (!appliance.HasLock)
                                {
                                    //Update the appliance mode and status two in local storage
                                    appliance.ApplianceModes = EApplianceModes.TimerMode;
                                    appliance.StatusTwo = newModeToApply.StatusTwo;

                                    // The whole hub list is rewritten after each unlocked
                                    // appliance. Each write includes every change made so far in
                                    // the loop.
                                    await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", applianceOverviews);

                                    _applianceOverviews.Add(appliance);

                                    // Each call clears the flags, runs UpdateDisplay on the list
                                    // as filled so far, and queues a request with every id in
                                    // SelectedZone.Appliances.
                                    ApplyNewModeToDatabase(); //important must call this after the above line
                                }
                                else
                                {
                                    _applianceOverviews.Add(appliance);
                                    lockedAppliances++;
                                }
                            }

                            Logger.LogEvent($"Successfully applied {newModeToApply.StatusTwo} mode. Appliances in Zone: {SelectedZone?.NumberOfAppliances}. Number of locked Appliances: {lockedAppliances}. Hub Id: {_hubId}. Zone Id: {SelectedZone?.ZoneId}.", this);


                            // The count is compared with the zone's NumberOfAppliances, not with
                            // the number of cached entries. For example, 3 locked out of 3 shows
                            // AllAppliancesLocked, 1 out of 3 shows the partial-lock popup, and 0
                            // shows nothing.
                            if (SelectedZone.NumberOfAppliances == lockedAppliances)
                            {
                                await ShowSimpleDialogMessage(_dialogMessages.AllAppliancesLocked);
                            }
                            else if (lockedAppliances > 0)
                            {
                                var popupConfig = new DialogConfig(LanguageResources.SomeAppliancesLockedTitle,
                                    LanguageResources.OneOrMoreAppliancesAreLocked);

                                popupConfig.Buttons = new List<ButtonConfig>()
                                {
                                    new ButtonConfig()
                                    {
                                        Text = LanguageResources.OKUppercase,
                                        ButtonStyle = EButtonStyleType.Primary,
                                        ButtonAction = () =>
                                        {
                                            // Pressing OK runs ApplyNewModeToDatabase once more
                                            // with the same pending settings.
                                            ApplyNewModeToDatabase();
                                            return Task.CompletedTask;
                                        }
                                    }
                                };

                                await _popupService.ShowPopupAsync(new MessageDialog(popupConfig));
                            }

                            applianceOverview = null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }


        #endregion

        #region Apply New Mode To Database

        /// <summary>
        /// The flags are cleared before UpdateDisplay so that mixed zone modes end with no schedule
        /// marked, rather than keeping the old one. The request then runs on a task nobody awaits,
        /// so this method returns before the API call finishes. The outer catch only covers the
        /// synchronous part; API failures are handled inside the task.
        /// </summary>
        private void ApplyNewModeToDatabase()
        {
            try
            {
                OutAllDayActive = false;
                HomeAllDayActive = false;
                UserTimerActive = false;
                UpdateDisplay();

                // StartNew with an async lambda returns a task that completes at the first await,
                // and neither it nor the inner task is observed.
                Task.Factory.StartNew(async () =>
                {
                    var applianceIds = new List<string>()
                    {
                    };

                    if (mode == ProfilePageMode.Appliance)
                    {
                        applianceIds.Add(SelectedAppliance.ApplianceId);
                    }
                    else
                    {
                        // Zone ids come from SelectedZone.Appliances, not from the cached entries,
                        // so the ids of locked appliances are included in the request too.
                        applianceIds.AddRange(SelectedZone.Appliances.Select(x => x.ApplianceId).ToList());
                    }

                    #region Api Call

                    // The same newModeToApply instance is sent for both modes.
                    var setApplianceModeRequest = new SetApplianceModeRequest
                    {
                        ApplianceIds = applianceIds,
                        HubId = _hubId,
                        Settings = newModeToApply
                    };

                    try
                    {
                        if (mode == ProfilePageMode.Appliance)
                        {
                            Logger.LogEvent($"Calling API to switch to timer mode {newModeToApply.StatusTwo} for appliance ID {SelectedAppliance?.ApplianceId}", this);
                        }
                        else
                        {
                            Logger.LogEvent($"Calling API to switch to timer mode {newModeToApply.StatusTwo} for zone ID {SelectedZone?.ZoneId}", this);
                        }

                        await _apiService.SetModeForAppliances(setApplianceModeRequest);

                        Logger.LogEvent($"Successfully returned from API", this);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, this);

                        // A failed call only logs and shows the HubDidNotRespond toast with a
                        // duration argument of 5000. The cached telemetry and flags already
                        // changed are not rolled back.
                        ShowToastMessage(LanguageResources.HubDidNotRespond, 5000);
                    }

                    #endregion
                });
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
        }

        #endregion
    }
}
