/*
 * A view model for a page that applies a chosen heating profile, as one of three timer modes, to
 * either a single appliance or every appliance in a zone. ApplyQueryAttributes reads the profile,
 * the zone or appliance, and the hub from navigation parameters, and sets the page mode and prompt
 * text. A timer-mode command then collects the target appliance ids and checks cached telemetry
 * for locked appliances. Depending on the locks, it either refuses, asks for confirmation, or
 * calls SendProfile. SendProfile posts the request to the API, updates the cached appliance
 * schedule in appliance mode, and navigates to the success page.
 */
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using System.Reactive.Linq;
using FenvoVex.Common.Util;
using DayOfWeek = System.DayOfWeek;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels
{
    public class ApplyProfileToPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;

        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Target ids passed to SendProfile, filled by SetTimerModeForProfile from the single
        /// appliance or from every appliance in the selected zone.
        /// </summary>
        private readonly List<string> _listOfApplianceIds = new List<string>();

        /// <summary>
        /// Set by CheckAppliancesLocked when the locked count in cached telemetry equals the zone's
        /// appliance count; if true, sending is blocked.
        /// </summary>
        private bool _allAppliancesLocked;

        private Appliance _appliance;

        /// <summary>
        /// Set by CheckAppliancesLocked when any zone appliance is locked; if true, the user must
        /// confirm before sending.
        /// </summary>
        private bool _atLeast1ApplianceLocked;

        private string _hubId;

        /// <summary>
        /// Chosen in ApplyQueryAttributes by which key is present. It controls whether locks are
        /// checked, how ids are gathered, and which success parameters are built.
        /// </summary>
        private ProfilePageMode _mode;

        /// <summary>
        /// Subtracted from the zone's appliance count when building the success page's appliance
        /// count.
        /// </summary>
        private int _numberOfLockedAppliances;

        /// <summary>
        /// Kept in a field so the confirm button's callback, which runs later, sends the mode
        /// chosen when the dialog was built.
        /// </summary>
        private EStatusTwo _selectedTimerMode;

        public ApplyProfileToPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, 
            DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            // The command parameter is expected to convert to 0, 1 or 2; see
            // ExecuteTimerModeSelectedCommand for the mapping.
            TimerModeSelectedCommand = new Command(ExecuteTimerModeSelectedCommand);
        }

        /// <summary>
        /// These properties use the field keyword for their backing store, and raise a change
        /// notification only when the value really changes.
        /// </summary>
        public ICommand TimerModeSelectedCommand
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged(nameof(TimerModeSelectedCommand));
            }
        }

        public UserHeatingProfile SelectedProfile
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged(nameof(SelectedProfile));
            }
        }

        public bool IsUserTimerModeSelected
        {
            get;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(IsUserTimerModeSelected));
            }
        }

        public bool IsOutAllDayModeSelected
        {
            get;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(IsOutAllDayModeSelected));
            }
        }

        public bool IsHomeAllDayModeSelected
        {
            get;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(IsHomeAllDayModeSelected));
            }
        }

        public Zone SelectedZone
        {
            get;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged(nameof(SelectedZone));
            }
        }

        public string SelectScheduleToApplyProfile
        {
            get;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal))
                    return;
                field = value;
                OnPropertyChanged(nameof(SelectScheduleToApplyProfile));
            }
        }

        /// <summary>
        /// Backed by an explicit field, which ApplyQueryAttributes writes directly, so no change
        /// notification is raised on that path.
        /// </summary>
        public Appliance Appliance
        {
            get => _appliance;
            set
            {
                if (Equals(_appliance, value)) return;
                SetProperty(ref _appliance, value);
            }
        }

        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            // Keys are handled in order: selectedProfile must be read first, because the zone and
            // appliance branches dereference SelectedProfile to build the prompt. A missing
            // profile throws there and is only logged by the catch.
            try
            {
                if (parameters.ContainsKey("selectedProfile"))
                {
                    SelectedProfile = parameters.GetValue<UserHeatingProfile>("selectedProfile");
                }

                if (parameters.ContainsKey("zone"))
                {
                    _mode = ProfilePageMode.Zone;
                    SelectedZone = parameters.GetValue<Zone>("zone");
                    // The zone's hub id is the default; a separate hubId parameter, handled
                    // further down, overrides it.
                    _hubId = SelectedZone.HubId;

                    // Falls back to a generic prompt if either name is empty; otherwise the
                    // profile and zone names are formatted into the prompt text.
                    if (string.IsNullOrEmpty(SelectedZone.ZoneName) || string.IsNullOrEmpty(SelectedProfile.ProfileName))
                    {
                        SelectScheduleToApplyProfile = LanguageResources.SelectScheduleToApplyProfile;
                    }
                    else
                    {
                        SelectScheduleToApplyProfile = string.Format(LanguageResources.ApplyTimerProfile, SelectedProfile.ProfileName, SelectedZone.ZoneName);
                    }
                }

                // If both zone and appliance are passed, this branch runs last and leaves the page
                // in appliance mode.
                if (parameters.ContainsKey("appliance"))
                {
                    _mode = ProfilePageMode.Appliance;

                    _appliance = parameters.GetValue<Appliance>("appliance");

                    if (string.IsNullOrEmpty(Appliance.FriendlyName) || string.IsNullOrEmpty(SelectedProfile.ProfileName))
                        SelectScheduleToApplyProfile = LanguageResources.SelectScheduleToApplyProfile;
                    else
                    {
                        SelectScheduleToApplyProfile = string.Format(LanguageResources.ApplyTimerProfile, SelectedProfile.ProfileName, Appliance.FriendlyName);
                    }
                }

                if (parameters.ContainsKey("hubId"))
                {
                    _hubId = parameters.GetValue<string>("hubId");
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
            finally
            {
                // Empties the dictionary on every path, whether reading succeeded or threw.
                parameters.Clear();
            }
        }

        private async void ExecuteTimerModeSelectedCommand(object obj)
        {
            // CanNavigate guards against taps arriving while a selection is still being handled;
            // the finally block restores it.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // For example, a parameter of "2" converts to 2 and selects OutAllDay. A value
                    // that cannot be converted throws and is only logged.
                    int result = Convert.ToInt32(obj);

                    Logger.LogEvent($"User has selected a timer mode. Timer Mode: {(EStatusTwo)result} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId}", this);
                    
                    // This is true for any value outside 0, 1 and 2. The switch below has no case
                    // for such a value, so only the message is shown.
                    if (result is not (1 or 2) && result != 0)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.AddProfile_NoTimerModeSelected);
                    }

                    switch (result)
                    {
                        case 1:
                            SetTimerModeForProfile(EStatusTwo.HomeAllDay);

                            break;
                        case 2:
                            SetTimerModeForProfile(EStatusTwo.OutAllDay);

                            break;
                        case 0:
                            SetTimerModeForProfile(EStatusTwo.UserTimer);

                            break;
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

        private async void SetTimerModeForProfile(EStatusTwo timerMode)
        {
            Logger.LogEvent($"Executing {nameof(ExecuteBackCommandAsync)}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {Appliance?.ApplianceId} TimerMode: {timerMode}", this);

            try
            {
                // Stores the mode for the OK-button callback below, which outlives this call.
                _selectedTimerMode = timerMode;

                if (_mode == ProfilePageMode.Appliance)
                {
                    // Appliance mode targets one id; zone mode adds the id of every appliance
                    // listed on the zone.
                    _listOfApplianceIds.Add(Appliance?.ApplianceId);
                }
                else
                {
                    if (SelectedZone is not null)
                    {
                        _listOfApplianceIds.AddRange(SelectedZone.Appliances.Select(x => x.ApplianceId).ToList());
                    }
                }

                // In appliance mode this check does nothing, so both lock flags keep their current
                // values.
                await CheckAppliancesLocked();

                // All locked: the user sees a message and nothing is sent. Some locked: a dialog
                // whose OK button sends. None locked: the request is sent right away.
                if (_allAppliancesLocked)
                {
                    await ShowSimpleDialogMessage(_dialogMessages.AllAppliancesLocked);
                }
                else if (_atLeast1ApplianceLocked)
                {
                    DialogConfig applianceLockedDialog = new DialogConfig(LanguageResources.SomeAppliancesLockedTitle, LanguageResources.OneOrMoreAppliancesAreLocked);
                    applianceLockedDialog.Image = "adv";

                    List<ButtonConfig> applianceLockedButtons = new List<ButtonConfig>();
                    applianceLockedButtons.Add(new ButtonConfig()
                    {
                        Text = LanguageResources.OKUppercase,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = async () =>
                        {
                            Logger.LogEvent($"Apply new mode - user pressed ok", this);
                            // Sends the same id list, locked appliances included, once the user
                            // accepts the warning.
                            await SendProfile(_listOfApplianceIds, _selectedTimerMode);
                        }
                    });

                    applianceLockedDialog.Buttons = applianceLockedButtons;

                    await _popupService.ShowPopupAsync(new MessageDialog(applianceLockedDialog));
                }
                else
                {
                    await SendProfile(_listOfApplianceIds, timerMode);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        private async Task CheckAppliancesLocked()
        {
            try
            {
                // Check if all appliances are locked
                if (_mode == ProfilePageMode.Zone)
                {
                    // Telemetry is cached per hub; Catch turns a missing key or failed read into
                    // an empty list.
                    var x = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}")
                        .Catch(Observable.Return(new List<ApplianceOverview>()));

                    if (x is null)
                    {
                        x = new List<ApplianceOverview>();
                    }

                    // Only telemetry rows for the selected zone count toward the lock totals.
                    var zoneAppliances = x.Where(x => x.ZoneId == SelectedZone.ZoneId).ToList();

                    Console.WriteLine("____________COUNT TELEM_________" + zoneAppliances.Count.ToString());

                    // With no telemetry rows for the zone, the flags are left unchanged and the
                    // caller treats the zone as unlocked.
                    if (zoneAppliances.Count > 0)
                    {
                        _numberOfLockedAppliances = zoneAppliances.Count(x => x.HasLock);

                        // The locked count is compared with the zone's own appliance list, not
                        // with the telemetry rows. For example, 3 listed appliances with 3 locked
                        // sets both flags; 1 of 3 locked sets only the at-least-one flag.
                        _allAppliancesLocked = _numberOfLockedAppliances == SelectedZone?.Appliances.Count;
                        _atLeast1ApplianceLocked = _numberOfLockedAppliances > 0;

                        if (_numberOfLockedAppliances > 0)
                        {
                            Logger.LogEvent($"Number of Locked Appliances: {zoneAppliances?.Count(x => x.HasLock)} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId}", this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        private async Task SendProfile(List<string> listOfApplianceIds, EStatusTwo timerMode)
        {
            try
            {
                // Without internet access the method returns silently, with no dialog, no request
                // and no navigation.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    return;
                }

                // The loading dialog from the base class stays open until the inner finally
                // disposes it, which happens on success, on failure, and when an exception is
                // thrown.
                IProgressDialog loading = _dialogs.Loading(LanguageResources.Saving, null, null, true);

                try
                {
                    var request = new ApplyProfileToTimerRequest()
                    {
                        HubId = _hubId,
                        ListOfApplianceIds = listOfApplianceIds,
                        TimerMode = timerMode,
                        ProfileId = SelectedProfile.Id
                    };

                    Logger.LogEvent(
                        $"Calling API to apply profile to schedule. Profile Id: {SelectedProfile.Id} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Ids: {string.Join(", ", listOfApplianceIds)}",
                        this);

                    var result = await _apiService.ApplyProfileToTimer(request);

                    // Result values other than Successful, ProfileDoesNotExist and Error do
                    // nothing here: no navigation and no error message.
                    if (result == ApplyProfileToTimerResult.Successful)
                    {
                        Logger.LogEvent(
                            $"Profile applied to schedule - updating cache. Profile Id: {SelectedProfile.Id} Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Ids: {string.Join(", ", listOfApplianceIds)}",
                            this);

                        // Update the cache
                        if (_mode == ProfilePageMode.Appliance)
                        {
                            // 1. Get current schedule
                            var existingSchedule =
                                await BlobCache.LocalMachine.GetObject<List<ApplianceTimerModeDetails>>(
                                    $"ApplianceSchedules{Appliance.ApplianceId}")
                                .Catch(Observable.Return(new List<ApplianceTimerModeDetails>()));

                            // The cache read can yield null, so null is treated like an empty
                            // schedule.
                            if (existingSchedule is null)
                            {
                                existingSchedule = new List<ApplianceTimerModeDetails>();
                            }

                            // Drops every cached entry for this timer mode before appending the
                            // new one. Afterwards the schedule holds exactly one entry for the
                            // mode, alongside the other modes' entries.
                            existingSchedule = existingSchedule
                                .Where(x => x.TimerMode != timerMode)
                                .ToList();

                            var toAddToSchedule = new ApplianceTimerModeDetails();
                            var list = new List<Period>();

                            foreach (var p in SelectedProfile.UserHeatingProfilePeriods)
                            {
                                // Each profile period becomes a Period. The day is mapped through
                                // its numeric value into System.DayOfWeek, and the temperature is
                                // cast down to byte.
                                list.Add(new Period()
                                {
                                    DayOfWeek = (DayOfWeek)Enum.ToObject(typeof(DayOfWeek), (int)p.DayOfWeek),
                                    StartTime = p.StartTime,
                                    EndTime = p.EndTime,
                                    Temperature = (byte)p.Temperature
                                });
                            }

                            // 2. Append new profile to existing schedule.
                            toAddToSchedule.TimerPeriods = list;
                            toAddToSchedule.HubId = _hubId;
                            toAddToSchedule.TimerMode = timerMode;
                            toAddToSchedule.ApplianceId = Appliance.ApplianceId;
                            existingSchedule.Add(toAddToSchedule);

                            // 3. Insert the updated schedule into the cache.
                            await BlobCache.LocalMachine.InsertObject($"ApplianceSchedules{Appliance.ApplianceId}",
                                existingSchedule);

                            // Appliance mode passes the appliance name to the success page; zone
                            // mode passes the zone name and a count instead.
                            var queryParameters = new Dictionary<string, object>
                            {
                                { "applianceName", Appliance.FriendlyName },
                                { "profileName", SelectedProfile.ProfileName }
                            };

                            // Go to profile success screen
                            await NavigationService.NavigateAsync("../ApplyProfileSuccess", queryParameters, true);
                        }
                        else
                        {
                            // The zone branch does not update the schedule cache; it only builds
                            // success-page parameters.
                            var queryParameters = new Dictionary<string, object>
                            {
                                { "zoneName", SelectedZone?.ZoneName }, {
                                    "noOfAppliances",
                                    SelectedZone?.NumberOfAppliances - _numberOfLockedAppliances
                                },
                                { "profileName", SelectedProfile.ProfileName }
                            };

                            // Go to profile success screen
                            await NavigationService.NavigateAsync("../ApplyProfileSuccess",
                                queryParameters, true);
                        }
                    }
                    else if (result is ApplyProfileToTimerResult.ProfileDoesNotExist
                             or ApplyProfileToTimerResult.Error)
                    {
                        // Thrown so the outer catch shows the could-not-apply message through
                        // HandleError.
                        throw new Exception(
                            $"Could not apply profile, API response: {result}. Hub Id: {_hubId} Zone Id: {SelectedZone?.ZoneId} Appliance Ids: {string.Join(", ", listOfApplianceIds)}");
                    }
                }
                finally
                {
                    loading?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Catches the exception thrown above, failed API calls and cache errors, and
                // reports them with the CouldNotApplyProfile message.
                HandleError(ex, nameof(SendProfile), nameof(ApplyProfileToPageViewModel), _dialogMessages.CouldNotApplyProfile);
            }
        }
    }
}
