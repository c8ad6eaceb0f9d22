/*
 * Shows one zone's appliances with a combined mode and temperature, and lets the user change the
 * mode for that zone or for every heating zone on the hub. ApplyQueryAttributes takes the zone and
 * any picker-page results from navigation parameters, stores a requested mode in newModeToApply,
 * and hands it to ConfirmModeChange, which may ask about locks or other zones before ApplyNewMode
 * sends it. UpdateDisplay derives the zone temperature, mode flags and per-appliance state from
 * telemetry in the Akavache LocalMachine cache, keyed by hub id. RefreshZoneFromServer fetches the
 * zone and its telemetry on a background task, writes them back to the cache, then calls
 * UpdateDisplay. One CancellationTokenSource is replaced before every refresh or mode change, so
 * older background work that checks its token stops, and _settingMode keeps a refresh from
 * clearing the spinner while a mode change is running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.ApplicationModel;
using Application = Microsoft.Maui.Controls.Application;
using Command = Microsoft.Maui.Controls.Command;
using static Microsoft.Maui.ApplicationModel.MainThread;
using System.Windows;
using static FenvoVex.Common.Constants.MessengerTypes;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// Every command that navigates or applies a mode first checks CanNavigate, clears it on entry
    /// and restores it in finally, so a second tap while one is running is ignored.
    /// </summary>
    public class ZoneOverviewPageViewModel : BaseViewModelApplianceCommunication
    {
        private readonly DialogMessages _dialogMessages;
        private readonly IFeatureTogglesService _featureToggleService;
        private ObservableCollection<Appliance> _appliances;
        /// <summary>
        /// Always the token of the current tokenSource. CancelRunningTaskAndCreateNewToken replaces
        /// both together, and the refresh task and ApplyNewMode read it when they start.
        /// </summary>
        private CancellationToken token;
        /// <summary>
        /// Cancelled and replaced before each refresh or mode change, and cancelled again in
        /// Destroy; work that captured its token sees the cancellation at its next check.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private ICommand _applianceselectedCommand;
        private ICommand _zonesettingsCommand;
        private ICommand _setappliancemodeCommand;
        private ICommand _refreshCommand;
        private Zone _selectedZone;
        private bool _isrefreshing;
        private int _applianceListHeight;
        private Appliance _selectedappliance;
        private bool _hasNoAppliances;
        private bool _zoneAppliancesHaveMixedModes;
        private bool _allAppliancesInScheduleMode;
        private bool _allAppliancesInEcoMode;
        private bool _allAppliancesInAwayMode;
        private bool _allAppliancesInFrostMode;
        private bool _allAppliancesInBoostMode;
        private bool _allAppliancesInManualMode;
        private string _zoneTemperature;
        /// <summary>
        /// Written only inside UpdateDisplay's main-thread block. When true,
        /// ExecuteSetApplianceModeCommand and ConfirmModeChange refuse to apply any mode and show
        /// the all-locked message instead.
        /// </summary>
        private bool _allAppliancesLocked = false;
        /// <summary>
        /// True only while ApplyNewMode sends a mode with the display-and-cache-first option. It
        /// stops a refresh's finally block from clearing IsRefreshing, leaving that to
        /// ApplyNewMode.
        /// </summary>
        private bool _settingMode = false;
        /// <summary>
        /// Decides whether ConfirmModeChange adds a lock warning. It reflects the lock state from
        /// the last completed UpdateDisplay, not a fresh server reading.
        /// </summary>
        private bool _atLeast1ApplianceLocked = false;

        /// <summary>
        /// Holds the mode request waiting to be sent. Picker results, the mode command cases and
        /// the timer dialog buttons each replace it, ConfirmModeChange reads it for the dialog
        /// title, and ApplyNewMode sends it.
        /// </summary>
        private ApplianceModeSettings newModeToApply = new ApplianceModeSettings();
        /// <summary>
        /// True for zones whose appliance type is Mixed or QuantumOnly. Both ApplyQueryAttributes
        /// and UpdateDisplay recompute it from the selected zone.
        /// </summary>
        private bool _showLimitedOptions = false;
        /// <summary>
        /// Creates all four commands and the first token source, so the commands and token are
        /// usable before any navigation parameters arrive.
        /// </summary>
        public ZoneOverviewPageViewModel(INavigationService navigationService, IPopupService popupService,
            IAPIService apiService, DialogMessages dialogMessages, IFeatureTogglesService featureToggleService) :
            base(navigationService, popupService, apiService)
        {
            _featureToggleService = featureToggleService;
            _dialogMessages = dialogMessages;
            ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
            ZoneSettingsCommand = new Command(ExecuteOpenZoneSettingsCommand);
            SetApplianceModeCommand = new Command(ExecuteSetApplianceModeCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
            // Creating a source here means the first RefreshZoneFromServer or ApplyNewMode has a
            // real source to cancel before it replaces it.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
        }

        public ICommand ApplianceSelectedCommand
        {
            get => _applianceselectedCommand;
            set
            {
                if (Equals(_applianceselectedCommand, value)) return;
                _applianceselectedCommand = value;
                OnPropertyChanged(nameof(ApplianceSelectedCommand));
            }
        }

        public ICommand ZoneSettingsCommand
        {
            get => _zonesettingsCommand;
            set
            {
                if (Equals(_zonesettingsCommand, value)) return;
                _zonesettingsCommand = value;
                OnPropertyChanged(nameof(ZoneSettingsCommand));
            }
        }

        public ICommand SetApplianceModeCommand
        {
            get => _setappliancemodeCommand;
            set
            {
                if (Equals(_setappliancemodeCommand, value)) return;
                _setappliancemodeCommand = value;
                OnPropertyChanged(nameof(SetApplianceModeCommand));
            }
        }

        public ICommand RefreshCommand
        {
            get => _refreshCommand;
            set
            {
                if (Equals(_refreshCommand, value)) return;
                _refreshCommand = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        public Zone SelectedZone
        {
            get => _selectedZone;
            set
            {
                if (Equals(_selectedZone, value)) return;
                _selectedZone = value;
                OnPropertyChanged(nameof(SelectedZone));
            }
        }

        public bool IsRefreshing
        {
            get => _isrefreshing;
            set
            {
                if (_isrefreshing == value) return;
                _isrefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public ObservableCollection<Appliance> Appliances
        {
            get => _appliances;
            set
            {
                if (Equals(_appliances, value)) return;
                // SetProperty raises the change notification. Equals on an ObservableCollection
                // compares references, so assigning a newly built collection always passes the
                // check.
                SetProperty(ref _appliances, value);
                // Each row is given 68 units of height. For example, 3 appliances give 3 * 68 =
                // 204, and a null collection gives 0.
                ApplianceListHeight = value != null ? value.Count * 68 : 0;
            }
        }

        public int ApplianceListHeight
        {
            get => _applianceListHeight;
            set
            {
                if (_applianceListHeight == value) return;
                _applianceListHeight = value;
                OnPropertyChanged(nameof(ApplianceListHeight));
            }
        }

        public Appliance SelectedAppliance
        {
            get => _selectedappliance;
            set
            {
                if (Equals(_selectedappliance, value)) return;
                _selectedappliance = value;
                OnPropertyChanged(nameof(SelectedAppliance));
            }
        }

        public bool HasNoAppliances
        {
            get => _hasNoAppliances;
            set
            {
                if (_hasNoAppliances == value) return;
                _hasNoAppliances = value;
                OnPropertyChanged(nameof(HasNoAppliances));
            }
        }

        public bool ShowLimitedOptions
        {
            get => _showLimitedOptions;
            set
            {
                if (_showLimitedOptions == value) return;
                _showLimitedOptions = value;
                OnPropertyChanged(nameof(ShowLimitedOptions));
            }
        }

        public bool ZoneAppliancesHaveMixedModes
        {
            get => _zoneAppliancesHaveMixedModes;
            set
            {
                if (_zoneAppliancesHaveMixedModes == value) return;
                _zoneAppliancesHaveMixedModes = value;
                OnPropertyChanged(nameof(ZoneAppliancesHaveMixedModes));
            }
        }

        public bool AllAppliancesInScheduleMode
        {
            get => _allAppliancesInScheduleMode;
            set
            {
                if (_allAppliancesInScheduleMode == value) return;
                _allAppliancesInScheduleMode = value;
                OnPropertyChanged(nameof(AllAppliancesInScheduleMode));
            }
        }

        public bool AllAppliancesInEcoMode
        {
            get => _allAppliancesInEcoMode;
            set
            {
                if (_allAppliancesInEcoMode == value) return;
                _allAppliancesInEcoMode = value;
                OnPropertyChanged(nameof(AllAppliancesInEcoMode));
            }
        }

        public bool AllAppliancesInAwayMode
        {
            get => _allAppliancesInAwayMode;
            set
            {
                if (_allAppliancesInAwayMode == value) return;
                _allAppliancesInAwayMode = value;
                OnPropertyChanged(nameof(AllAppliancesInAwayMode));
            }
        }

        public bool AllAppliancesInFrostMode
        {
            get => _allAppliancesInFrostMode;
            set
            {
                if (_allAppliancesInFrostMode == value) return;
                _allAppliancesInFrostMode = value;
                OnPropertyChanged(nameof(AllAppliancesInFrostMode));
            }
        }

        public bool AllAppliancesInBoostMode
        {
            get => _allAppliancesInBoostMode;
            set
            {
                if (_allAppliancesInBoostMode == value) return;
                _allAppliancesInBoostMode = value;
                OnPropertyChanged(nameof(AllAppliancesInBoostMode));
            }
        }

        public bool AllAppliancesInManualMode
        {
            get => _allAppliancesInManualMode;
            set
            {
                if (_allAppliancesInManualMode == value) return;
                _allAppliancesInManualMode = value;
                OnPropertyChanged(nameof(AllAppliancesInManualMode));
            }
        }

        /// <summary>
        /// Callers show "--" instead of a number when the zone temperature they computed or
        /// received is 0.
        /// </summary>
        public string ZoneTemperature
        {
            get => _zoneTemperature;
            set
            {
                // Ordinal comparison means only an exact character match counts as unchanged; any
                // other value raises the change notification.
                if (string.Equals(_zoneTemperature, value, StringComparison.Ordinal)) return;
                _zoneTemperature = value;
                OnPropertyChanged(nameof(ZoneTemperature));
            }
        }

        /// <summary>
        /// Presses while IsRefreshing is already true are ignored. The flag is cleared later by the
        /// refresh task's finally block or by ApplyNewMode.
        /// </summary>
        public void ExecuteRefreshCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this, "");

            try
            {
                if (!IsRefreshing)
                {
                    // The spinner flag is set through the main thread before the background fetch
                    // starts.
                    UpdateDisplayAsRefreshing();
                    // Returns as soon as the background task is queued and handles that task's own
                    // errors inside it, so this catch only sees failures while it starts.
                    RefreshZoneFromServer();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
        }

        /// <summary>
        /// Uses the same CanNavigate guard as the other navigation commands, so a repeated back
        /// press during the await is ignored.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The page being returned to receives a reload flag set to true.
                    var param = new Dictionary<string, object>()
                    {
                        { "reload", true }
                    };

                    await NavigationService.GoBackAsync(param);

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
        /// Runs both when the page is first opened and when a picker page returns to it. Each known
        /// key is checked in a fixed order, so a dictionary with several mode results runs
        /// ConfirmModeChange once per key, and each run replaces newModeToApply. Because the method
        /// is async void, exceptions are only logged here.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("selectedZone"))
                {
                    // The zone passed in replaces the current one. The checks below dereference
                    // it, so a null value would be caught and logged.
                    SelectedZone = parameters.GetValue<Model.Zone>("selectedZone");

                    ShowLimitedOptions = SelectedZone.ZoneApplianceType == ZoneApplianceType.Mixed ||
                        SelectedZone.ZoneApplianceType == ZoneApplianceType.QuantumOnly;
                    // Any count below 1 counts as no appliances; in that case the telemetry lookup
                    // below is skipped entirely.
                    HasNoAppliances = SelectedZone.NumberOfAppliances < 1;

                    if (!HasNoAppliances)
                    {
                        var applianceIds = SelectedZone.Appliances.Select(x => x.ApplianceId).ToList();
                        // Reads the hub-wide telemetry list. A missing key or a failed read
                        // becomes an empty list through Catch.
                        var applianceTelemInCache = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone?.HubId}").Catch(Observable.Return(new List<ApplianceOverview>()));

                        if (applianceTelemInCache == null)
                        {
                            applianceTelemInCache = new List<ApplianceOverview>();
                        }

                        // UpdateDisplay is called here only when the cache has a row for at least
                        // one of this zone's appliances. With no such row, the list stays as it is
                        // until a refresh loads it.
                        var applianceTelemetry = applianceTelemInCache.Any(x => applianceIds.Contains(x.ApplianceId)) ? applianceTelemInCache : null;

                        if (applianceTelemetry != null)
                        {
                            await UpdateDisplay();
                        }
                    }
                }

                if (parameters.ContainsKey("zoneTemp"))
                {
                    // zoneTemp is read as a short; 0 is shown as "--" and any other value as its
                    // digits, for example 19 becomes "19".
                    var tmp = parameters.GetValue<short>("zoneTemp");
                    ZoneTemperature = tmp == 0 ? "--" : tmp.ToString();
                }

                // Clears the selection on every call, so returning from an appliance page leaves
                // no row selected.
                SelectedAppliance = null;

                if (parameters.ContainsKey("boostDurationPopupResult"))
                {
                    var duration = parameters.GetValue<short>("boostDurationPopupResult");
                    // A result that carries only a duration sends Boost at a fixed temperature of
                    // 21, with the chosen duration as Time.
                    newModeToApply = new ApplianceModeSettings()
                    {
                        ApplianceModes = EApplianceModes.Boost,
                        Status = ApplianceModeStatus.Active,
                        Time = duration,
                        Temperature = 21,
                    };

                    await ConfirmModeChange();
                }

                if (parameters.ContainsKey("selectBoostModeSettingsResult"))
                {
                    // This result carries both duration and temperature, so both are sent as
                    // chosen.
                    var selectBoostModeSettingsResult = parameters.GetValue<SelectBoostModeSettingsResult>("selectBoostModeSettingsResult");
                    newModeToApply = new ApplianceModeSettings()
                    {
                        ApplianceModes = EApplianceModes.Boost,
                        Status = ApplianceModeStatus.Active,
                        Time = selectBoostModeSettingsResult.Duration,
                        Temperature = selectBoostModeSettingsResult.Temperature,
                    };

                    await ConfirmModeChange();
                }

                if (parameters.ContainsKey("selectedManualTemperature"))
                {
                    // Manual and eco results arrive under separate keys and differ only in the
                    // mode they request.
                    var selectedManualTemperature = parameters.GetValue<short>("selectedManualTemperature");
                    newModeToApply = new ApplianceModeSettings()
                    {
                        ApplianceModes = EApplianceModes.Manual,
                        Status = ApplianceModeStatus.Active,
                        Temperature = selectedManualTemperature
                    };

                    await ConfirmModeChange();
                }

                if (parameters.ContainsKey("selectedEcoTemperature"))
                {
                    var selectedEcoTemperature = parameters.GetValue<short>("selectedEcoTemperature");
                    newModeToApply = new ApplianceModeSettings()
                    {
                        ApplianceModes = EApplianceModes.Eco,
                        Status = ApplianceModeStatus.Active,
                        Temperature = selectedEcoTemperature
                    };

                    await ConfirmModeChange();
                }

                if (parameters.ContainsKey("selectedFrostTemperature"))
                {
                    // A frost temperature chosen on a picker page; the frost button in
                    // ExecuteSetApplianceModeCommand instead applies 7 directly.
                    var selectedFrostTemperature = parameters.GetValue<short>("selectedFrostTemperature");
                    newModeToApply = new ApplianceModeSettings()
                    {
                        ApplianceModes = EApplianceModes.FrostProtect,
                        Status = ApplianceModeStatus.Active,
                        Temperature = selectedFrostTemperature
                    };

                    await ConfirmModeChange();
                }

                if (parameters.ContainsKey("selectAwayModeSettingsResult"))
                {
                    var selectAwayModeSettingsResult = parameters.GetValue<SelectAwayModeSettingsResult>("selectAwayModeSettingsResult");
                    // Away needs both a temperature and an end date, taken from AwayUntil.
                    newModeToApply = new ApplianceModeSettings()
                    {
                        ApplianceModes = EApplianceModes.Away,
                        Status = ApplianceModeStatus.Active,
                        Temperature = selectAwayModeSettingsResult.Temperature,
                        Date = selectAwayModeSettingsResult.AwayUntil,
                    };

                    await ConfirmModeChange();
                }

                // Runs after any mode results. It swaps SelectedZone for the cached copy with the
                // same ZoneId from the "Zones" list of that hub, and keeps the current zone when
                // no match is cached.
                if (parameters.ContainsKey("loadZoneFromCache") && SelectedZone != null &&
                    parameters.GetValue<bool>("loadZoneFromCache"))
                {
                    var zonesFromCache = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedZone.HubId}")
                        .Catch(Observable.Return(new List<Zone>()));

                    if (zonesFromCache == null)
                    {
                        zonesFromCache = new List<Zone>();
                    }

                    var zone = zonesFromCache.FirstOrDefault(x => x.ZoneId == SelectedZone.ZoneId);

                    if (zone != null)
                    {
                        SelectedZone = zone;
                    }
                }

                // Shows the spinner and draws from cache first, awaiting that draw, then starts
                // the server fetch, so cached values appear while the fetch is running.
                if (parameters.ContainsKey("refreshZone") && parameters.GetValue<bool>("refreshZone") && SelectedZone != null)
                {
                    UpdateDisplayAsRefreshing();
                    await UpdateDisplay();
                    RefreshZoneFromServer();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
            finally
            {
                // Clearing the dictionary in finally means the same results are not applied again
                // if this method runs again with the same dictionary.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Cancelling the token makes a running refresh skip its remaining cache write and display
        /// update at its next cancellation check.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                base.Destroy();
                tokenSource?.Cancel();
            }
            catch (Exception e)
            {
                Logger.LogEvent($"Could not cancel token source. {e.Message}", this);
            }

            base.Destroy();
        }

        /// <summary>
        /// Needs SelectedZone to be set; if it is null, the first cache read throws and the outer
        /// catch calls HandleError. The values are computed on the calling thread, and only the
        /// final assignments to bound properties go through the main thread.
        /// </summary>
        public override async Task UpdateDisplay()
        {
            Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

            try
            {
                var applianceTelemInCache = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone.HubId}").Catch(Observable.Return(new List<ApplianceOverview>()));

                if (applianceTelemInCache == null)
                {
                    applianceTelemInCache = new List<ApplianceOverview>();
                }
                // Keeps only rows for this zone; telemetry for other zones on the same hub is
                // ignored.
                var applianceTelemetry = (from x in applianceTelemInCache where x.ZoneId == SelectedZone.ZoneId select x).ToList();
                Console.WriteLine("____________COUNT TELEM_________" + applianceTelemetry.Count);

                // Stays 0 when there is no telemetry, which the display shows as "--".
                int zoneRoomTemperature = 0;
                var appliancesInMixedMode = false;
                var zoneInScheduleMode = false;
                var zoneInEcoMode = false;
                var zoneInAwayMode = false;
                var zoneInFrostMode = false;
                var zoneManualMode = false;
                var zoneInBoostMode = false;
                var allAppliancesLocked = false;
                var atLeast1ApplianceLocked = false;

                if (applianceTelemetry.Count > 0)
                {
                    // Only appliances with a room temperature count in the average, and it is 7
                    // when none has one. Integer division truncates: readings 20, 21 and 22 give
                    // 63 / 3 = 21, and 20 and 21 give 41 / 2 = 20.
                    var roomTemperatureReadings = applianceTelemetry.Where(x => x.RoomTemperature.HasValue).ToList();
                    zoneRoomTemperature = roomTemperatureReadings.Count > 0 ? roomTemperatureReadings.Sum(x => x.RoomTemperature.Value) / roomTemperatureReadings.Count : 7;
                    // Each telemetry row with HasLock set counts once toward the locked total.
                    var lockedAppliances = applianceTelemetry.Count(x => x.HasLock);

                    // Compares against the zone's appliance count, not the number of telemetry
                    // rows. For example, 3 appliances with 2 rows, both locked, give 2 != 3, so
                    // the zone is not treated as all locked.
                    allAppliancesLocked = lockedAppliances == SelectedZone.Appliances.Count;
                    atLeast1ApplianceLocked = lockedAppliances > 0;

                    // The first row is the reference. Mixed detection and the single-mode flags
                    // are all measured against its ModeToDisplay.
                    var compareValue = applianceTelemetry.First();

                    // Mixed means at least one row differs from the first. For example, Eco, Eco
                    // and Away give a count of 2 against 3 rows, so the modes are mixed.
                    appliancesInMixedMode = applianceTelemetry.Count(x => x.ModeToDisplay == compareValue.ModeToDisplay) != applianceTelemetry.Count;

                    // True only when every row is HomeAllDay, OutAllDay or UserTimer, even if
                    // those rows differ from one another.
                    zoneInScheduleMode = applianceTelemetry.Count(x => x.ModeToDisplay == Mode.HomeAllDay
                        || x.ModeToDisplay == Mode.OutAllDay || x.ModeToDisplay == Mode.UserTimer) == applianceTelemetry.Count;//Home all day, Out all day, User Timer

                    if (appliancesInMixedMode)
                    {
                        // Timer variants that differ are shown as schedule mode, not mixed. For
                        // example, HomeAllDay and UserTimer first set mixed to true, then schedule
                        // to true, so mixed ends false.
                        appliancesInMixedMode = !zoneInScheduleMode;//if not in scheduled mode, then just present mixed mode
                    }
                    else
                    {
                        // Reached only when every row has the same mode. When that shared mode is
                        // a timer variant, none of these flags matches, and only the schedule flag
                        // is set.
                        zoneInEcoMode = compareValue.ModeToDisplay == Mode.Eco;
                        zoneInAwayMode = compareValue.ModeToDisplay == Mode.Away;
                        zoneInFrostMode = compareValue.ModeToDisplay == Mode.Frost;
                        zoneManualMode = compareValue.ModeToDisplay == Mode.Manual;
                        zoneInBoostMode = compareValue.ModeToDisplay == Mode.Boost;
                    }

                    // Updates the zone's own Appliance objects in place; UpdateDisplay then binds
                    // them through a new collection. Any appliance with no telemetry row is marked
                    // as an error.
                    foreach (var appliance in SelectedZone.Appliances)
                    {
                        var applianceTelem = applianceTelemetry.FirstOrDefault(x => x.ApplianceId == appliance.ApplianceId);

                        if (applianceTelem != null)
                        {
                            appliance.HasTelemetry = true;
                            appliance.HasError = false;
                            appliance.HasLock = applianceTelem.HasLock;
                            appliance.ModeToDisplay = applianceTelem.ModeToDisplay;
                            appliance.ExtraModeDetailsToDisplay = applianceTelem.ModeExtraInfo;
                            // A missing active setpoint falls back to 7.
                            appliance.CurrentSetpointTemperature = applianceTelem.ActiveSetPointTemperature.GetValueOrDefault(7);
                            appliance.SetpointToDisplay = applianceTelem.SetpointToDisplay;
                        }
                        else
                        {
                            appliance.HasLock = false;
                            appliance.HasTelemetry = false;
                            appliance.HasError = true;
                        }
                    }
                }
                else
                {
                    // With no telemetry for the zone at all, every appliance is shown as an error
                    // without a lock.
                    foreach (var appliance in SelectedZone.Appliances)
                    {
                        appliance.HasLock = false;
                        appliance.HasTelemetry = false;
                        appliance.HasError = true;
                    }
                }

                try
                {
                    // MAUI runs the action at once when already on the main thread and queues it
                    // otherwise. From a background thread, this method can therefore return before
                    // the properties below are assigned.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        HasNoAppliances = SelectedZone.NumberOfAppliances < 1;
                        // A new collection sorted by FriendlyName is always built, so the
                        // Appliances setter always fires and recomputes ApplianceListHeight.
                        Appliances = new ObservableCollection<Appliance>(SelectedZone.Appliances.OrderBy(x => x.FriendlyName).ToList());
                        ZoneTemperature = zoneRoomTemperature == 0 ? "--" : zoneRoomTemperature.ToString();
                        ZoneAppliancesHaveMixedModes = appliancesInMixedMode;
                        ShowLimitedOptions = SelectedZone.ZoneApplianceType == ZoneApplianceType.Mixed ||
                                SelectedZone.ZoneApplianceType == ZoneApplianceType.QuantumOnly;
                        AllAppliancesInScheduleMode = zoneInScheduleMode;
                        AllAppliancesInEcoMode = zoneInEcoMode;
                        AllAppliancesInAwayMode = zoneInAwayMode;
                        AllAppliancesInFrostMode = zoneInFrostMode;
                        AllAppliancesInManualMode = zoneManualMode;
                        AllAppliancesInBoostMode = zoneInBoostMode;
                        // The lock fields change only here, alongside the visible state, so the
                        // mode commands act on the same lock state the user sees.
                        _atLeast1ApplianceLocked = atLeast1ApplianceLocked;
                        _allAppliancesLocked = allAppliancesLocked;
                        Logger.LogEvent($"Successfully updated display. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                    });
                }
                catch (Exception e)
                {
                    HandleError(e);
                }
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// Every resume runs a full refresh through the same path as the refresh button, including
        /// its guard against a refresh already in progress.
        /// </summary>
        public override void OnResume(object recipient, OnResumeMessage sender)
        {
            base.OnResume(recipient, sender);

            try
            {
                ExecuteRefreshCommand(null);
            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }

        /// <summary>
        /// IsRefreshing is bound to the view, so it is set through the main thread even when this
        /// is called from elsewhere.
        /// </summary>
        private void UpdateDisplayAsRefreshing()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                IsRefreshing = true;
            });
        }

        /// <summary>
        /// Passes a clone of the zone, so changes made on the settings page do not alter the object
        /// this page displays.
        /// </summary>
        private async void ExecuteOpenZoneSettingsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open zone settings button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { "SelectedZone", SelectedZone.Clone() }
                    };

                    await NavigationService.NavigateAsync(nameof(ZoneSettingsPage), param, true);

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
        /// The loading overlay stays up until navigation to the appliance page completes and the
        /// using block disposes it. The 500 ms delay comes before the appliance is read.
        /// </summary>
        private async void ExecuteApplianceSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    using (_dialogs.Loading(LanguageResources.Loading, null, null, true, MaskType.Black))
                    {
                        await Task.Delay(500);//we want to make sure our loading screen is visable before loading the next page
                        // A parameter that is not an Appliance leaves SelectedAppliance null. The
                        // Clone call below then throws, which is caught and logged without
                        // navigating.
                        SelectedAppliance = obj as Appliance;
                        Logger.CurrentSelectedApplianceId = SelectedAppliance?.ApplianceId;
                        Logger.LogEvent($"User has selected an appliance. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this);

                        // The appliance and zone are cloned, so the appliance page works on copies
                        // and does not change this list's objects.
                        var param = new Dictionary<string, object>()
                        {
                            { "selectedAppliance", SelectedAppliance.Clone() },
                            { "selectedZone", SelectedZone.Clone() },
                            { "refreshTimerDetails", true},
                            { "loadCarousel", true },
                            { "refreshAppliance", true }
                        };

                        await NavigationService.NavigateAsync(nameof(ApplianceOverviewPage), param, true);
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
        /// The parameter goes through Convert.ToInt32, so numeric strings work as well as ints. A
        /// value matching no case does nothing, and a non-numeric value throws, which is logged.
        /// </summary>
        private async void ExecuteSetApplianceModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    int modeSelected = Convert.ToInt32(obj);

                    // When every appliance is locked, no mode path runs, including the boost
                    // deactivation.
                    if (_allAppliancesLocked)
                    {
                        Logger.LogEvent($"All appliances are locked.  Cannot apply new mode. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                        await ShowSimpleDialogMessage(_dialogMessages.AllAppliancesLocked);
                    }
                    else
                    {
                        switch (modeSelected)
                        {
                            case 2://Boost
                                // Pressing boost while all appliances are already in boost sends
                                // an inactive Boost at once, with no confirmation dialog and
                                // without updating display and cache first.
                                if (AllAppliancesInBoostMode)
                                {
                                    Logger.LogEvent($"Deactivating boost mode. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                                    newModeToApply = new ApplianceModeSettings()
                                    {
                                        ApplianceModes = EApplianceModes.Boost,
                                        Status = ApplianceModeStatus.Inactive,
                                        Temperature = (short)21,
                                    };

                                    // Applies to this zone only; the second false stops
                                    // ApplyNewMode from setting _settingMode or showing the
                                    // spinner first.
                                    await ApplyNewMode(false, false);
                                }
                                else
                                {
                                    Logger.LogEvent($"User has pressed the boost button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                                    // The boost settings page opens at 21. Its choice comes back
                                    // through the selectBoostModeSettingsResult key handled in
                                    // ApplyQueryAttributes.
                                    var selectedBoostTemp = (short)21;
                                    var boostparam = new Dictionary<string, object>()
                                    {
                                        { "zoneName", SelectedZone.ZoneName },
                                        { "selectedTemp", selectedBoostTemp }
                                    };

                                    await NavigationService.NavigateAsync(nameof(SelectBoostModeSettings), boostparam, true);
                                }


                                break;
                            case 1://Schedule
                                Logger.LogEvent($"User has pressed the timer mode button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                                // Offers three timer choices. Each button builds a TimerMode
                                // request with a different StatusTwo and sends it through
                                // ConfirmModeChange, so the lock and all-zones checks still apply.
                                var contextDialogConfig = new DialogConfig(LanguageResources.WhichTimerModeDoYouWantToApply, string.Empty);
                                var dialogItems = new List<ButtonConfig>();

                                dialogItems.Add(new ButtonConfig()
                                {
                                    Text = LanguageResources.HomeAllDay,
                                    ButtonAction = async () =>
                                    {
                                        newModeToApply = new ApplianceModeSettings()
                                        {
                                            ApplianceModes = EApplianceModes.TimerMode,
                                            Status = ApplianceModeStatus.Active,
                                            StatusTwo = EStatusTwo.HomeAllDay,
                                        };

                                        await ConfirmModeChange();
                                    }
                                });

                                dialogItems.Add(new ButtonConfig()
                                {
                                    Text = LanguageResources.OutAllDay,
                                    ButtonAction = async () =>
                                    {
                                        newModeToApply = new ApplianceModeSettings()
                                        {
                                            ApplianceModes = EApplianceModes.TimerMode,
                                            Status = ApplianceModeStatus.Active,
                                            StatusTwo = EStatusTwo.OutAllDay,
                                        };

                                        await ConfirmModeChange();
                                    }
                                });

                                dialogItems.Add(new ButtonConfig()
                                {
                                    Text = LanguageResources.UserTimer,
                                    ButtonAction = async () =>
                                    {
                                        newModeToApply = new ApplianceModeSettings()
                                        {
                                            ApplianceModes = EApplianceModes.TimerMode,
                                            Status = ApplianceModeStatus.Active,
                                            StatusTwo = EStatusTwo.UserTimer,
                                        };

                                        await ConfirmModeChange();
                                    }
                                });


                                contextDialogConfig.Buttons = dialogItems;
                                await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
                                break;
                            case 32://Frost Protect
                                // Frost is applied at a fixed 7 without a picker, but still goes
                                // through ConfirmModeChange.
                                var frostTemp = (short)7;
                                Logger.LogEvent($"Activating frost mode. Temperature: {frostTemp} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                                newModeToApply = new ApplianceModeSettings()
                                {
                                    ApplianceModes = EApplianceModes.FrostProtect,
                                    Status = ApplianceModeStatus.Active,
                                    Temperature = frostTemp,
                                };

                                await ConfirmModeChange();
                                break;
                            case 128://Manual
                                Logger.LogEvent($"User has selected the manual button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                                // The manual picker opens at 21. The chosen value comes back
                                // through ApplyQueryAttributes.
                                var selectedManualTemp = (short)21;
                                var manualparam = new Dictionary<string, object>()
                                {
                                    { "zoneName", SelectedZone.ZoneName },
                                    { "selectedTemp", selectedManualTemp }
                                };

                                await NavigationService.NavigateAsync(nameof(SelectManualTemperature), manualparam, true);
                                break;
                            case 64://Eco
                                Logger.LogEvent($"User has selected the eco button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                                // Eco reuses the SelectManualTemperature page, opening at 18
                                // instead of 21.
                                var selectedEcoTemp = (short)18;
                                var ecoparam = new Dictionary<string, object>()
                                {
                                    { "zoneName", SelectedZone.ZoneName },
                                    { "selectedTemp", selectedEcoTemp }
                                };

                                await NavigationService.NavigateAsync(nameof(SelectManualTemperature), ecoparam, true);
                                break;
                            case 4://Away
                                Logger.LogEvent($"User has selected the away button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                                var selectedAwayTemp = (short)7;
                                // The away page is given a range of 7 to 18 and opens at 7.
                                var awayparam = new Dictionary<string, object>()
                                {
                                    { "loadCarousel", true },
                                    { "zoneName", SelectedZone.ZoneName },
                                    { "minValue", (short)7 },
                                    { "maxValue", (short)18 },
                                    { "selectedTemp", selectedAwayTemp },
                                };

                                await NavigationService.NavigateAsync(nameof(SelectAwayModeSettings), awayparam, true);
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, this);
                }
                finally
                {
                    // Restored after every case, including after a popup or navigation throws.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Reads the hub's cached zone list to decide how to ask. When every heating-zone appliance
        /// is in this zone, it applies here, with a lock warning if needed. Otherwise it asks
        /// whether to apply to all heating zones. Nothing is sent when all appliances are locked.
        /// </summary>
        private async Task ConfirmModeChange()
        {
            Logger.LogEvent($"Executing {nameof(ConfirmModeChange)}. At Least 1 Appliance Locked: {_atLeast1ApplianceLocked} All Appliances Lock: {_allAppliancesLocked} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

            if (_allAppliancesLocked)
            {
                await ShowSimpleDialogMessage(_dialogMessages.AllAppliancesLocked);
                return;
            }

            // A failed or missing cache read becomes an empty list; with no heating appliances,
            // the All check below is true.
            var zonesFromCache = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedZone.HubId}")
                    .Catch(Observable.Return(new List<Zone>()));

            if (zonesFromCache == null)
            {
                zonesFromCache = new List<Zone>();
            }

            // ZoneType is stored as text, so it is compared with the enum value's name.
            var heatingAppliances = from x in zonesFromCache where x.ZoneType == ZoneType.Heating.ToString() from appliance in x.Appliances select appliance;

            // True when there are no heating appliances, or when all of them belong to this zone.
            // For example, two heating zones on the hub, each with one appliance, give false, so
            // the apply-to-all dialog is shown.
            if (heatingAppliances.All(x => x.ZoneId == SelectedZone.ZoneId))
            {
                // With no locked appliance, the mode is sent at once without any dialog.
                if (!_atLeast1ApplianceLocked)
                {
                    await ApplyNewMode(false);
                }
                else
                {
                    var dialogConfig = new DialogConfig(LanguageResources.SomeAppliancesLockedTitle,
                        LanguageResources.OneOrMoreAppliancesAreLocked);

                    var buttonConfigs = new List<ButtonConfig>();
                    buttonConfigs.Add(new ButtonConfig()
                    {
                        Text = LanguageResources.OKUppercase,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = () => ApplyNewMode(false)
                    });

                    dialogConfig.Buttons = buttonConfigs;
                    await _popupService.ShowPopupAsync(new MessageDialog(dialogConfig));
                }
            }
            else
            {
                // When any appliance is locked, a lock note is added after two line breaks.
                var message = LanguageResources.ApplyToAllZonesConfirmation;

                if (_atLeast1ApplianceLocked)
                {
                    message += System.Environment.NewLine;
                    message += System.Environment.NewLine;
                    message += LanguageResources.OneOrMoreAppliancesAreLockedNote;
                }

                var title = string.Empty;

                // The title names the requested mode; any mode not listed falls back to a generic
                // switch-mode title.
                switch (newModeToApply.ApplianceModes)
                {
                    case EApplianceModes.Boost:
                        title = LanguageResources.BoostMode;
                        break;
                    case EApplianceModes.FrostProtect:
                        title = LanguageResources.FrostProtectMode;
                        break;
                    case EApplianceModes.Manual:
                        title = LanguageResources.ManualMode;
                        break;
                    case EApplianceModes.Away:
                        title = LanguageResources.AwayMode;
                        break;
                    case EApplianceModes.TimerMode:
                        title = LanguageResources.ScheduleMode;
                        break;
                    case EApplianceModes.Eco:
                        title = LanguageResources.EcoMode;
                        break;
                    default:
                        title = LanguageResources.SwitchMode;
                        break;
                }

                var dialogConfig = new DialogConfig(title, message);

                var buttonConfigs = new List<ButtonConfig>();
                // Yes sends to every heating zone's appliances in the cached list; No sends to
                // this zone only and is styled as the primary button.
                buttonConfigs.Add(new ButtonConfig()
                {
                    Text = LanguageResources.YesApplyToAll,
                    ButtonAction = () => ApplyNewMode(true)
                });
                buttonConfigs.Add(new ButtonConfig()
                {
                    Text = LanguageResources.NoJustThisOne,
                    ButtonAction = () => ApplyNewMode(false),
                    ButtonStyle = EButtonStyleType.Primary
                });

                dialogConfig.Buttons = buttonConfigs;
                await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(dialogConfig));
            }
        }

        /// <summary>
        /// Cancels earlier work, then starts the fetch without awaiting it, so the method returns
        /// at once. Every outcome ends in the finally block, which clears the spinner unless a mode
        /// change is being applied.
        /// </summary>
        private void RefreshZoneFromServer()
        {
            CancelRunningTaskAndCreateNewToken();

            // StartNew with an async lambda returns an outer task that completes at the lambda's
            // first await. Nothing waits on it, and errors are handled inside the lambda.
            var unused = Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Captures the token of the source just created. If a later call replaces that
                    // source, it is cancelled first, so this run's checks still see the
                    // cancellation.
                    var cancellationToken = token;
                    Zone zoneReturned;

                    Logger.LogEvent($"Calling API to get zone information. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                    // Uses the hub and zone ids of SelectedZone as they are when the request is
                    // made.
                    zoneReturned = await _apiService.GetZone(SelectedZone.HubId, SelectedZone.ZoneId);

                    if (zoneReturned != null)
                    {

                        Logger.LogEvent($"Successfully returned from API. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                        //SAVE IN CACHE
                        var zonesFromCache = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{zoneReturned.HubId}")
                            .Catch(Observable.Return(new List<Zone>()));

                        if (zonesFromCache == null)
                        {
                            zonesFromCache = new List<Zone>();
                        }

                        // The cached zone list is only rewritten when it already holds this zone;
                        // otherwise the fresh zone is still shown without touching the cache.
                        var zone = zonesFromCache.FirstOrDefault(x => x.ZoneId == zoneReturned.ZoneId);
                        if (zone != null)
                        {
                            // Replaces the cached zone at its existing position, so the list order
                            // is kept.
                            zonesFromCache[zonesFromCache.IndexOf(zone)] = zoneReturned;

                            await BlobCache.LocalMachine.InsertObject($"Zones{zoneReturned.HubId}", zonesFromCache);

                            Logger.LogEvent($"Local storage updated successfully.", this);
                        }

                        // Telemetry is fetched only when the returned zone has appliances;
                        // otherwise the cached telemetry is left as it was.
                        if (zoneReturned.Appliances.Count > 0)
                        {
                            var applianceIds = zoneReturned.Appliances.Select(x => x.ApplianceId).ToList();

                            try
                            {
                                Logger.LogEvent($"Calling API to get telem for {applianceIds.Count} appliances. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                                var applianceTelemetry = await _apiService.GetApplianceOverview(zoneReturned.HubId, applianceIds);

                                Logger.LogEvent($"Successfully returned from API. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                                // Checked after the API replies, so a cancelled run does not write
                                // telemetry to the cache.
                                cancellationToken.ThrowIfCancellationRequested();
                                await UpdateTelemetryInCacheForAppliances(zoneReturned.HubId, applianceIds, applianceTelemetry);
                            }
                            catch (Exception e)
                            {
                                // On a real failure, RemoveTelemetryInCacheForAppliances is called
                                // for these ids, and UpdateDisplay then marks each appliance with
                                // no cached row as an error. Cancellation skips both calls.
                                if (e is not OperationCanceledException)
                                {
                                    await RemoveTelemetryInCacheForAppliances(zoneReturned.HubId, applianceIds);
                                    Logger.LogException(e, this);
                                }
                            }
                        }

                        // A second check, so a cancelled run does not replace SelectedZone or
                        // redraw.
                        cancellationToken.ThrowIfCancellationRequested();
                        // Assigned from the background task, and UpdateDisplay then moves the
                        // bound updates to the main thread.
                        SelectedZone = zoneReturned;
                        await UpdateDisplay();
                    }
                    else
                    {
                        Logger.LogEvent($"Zone was not returned from API. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                    }
                }
                catch (Exception e)
                {
                    // A cancellation ends the run without clearing cache or showing an error.
                    if (e is not OperationCanceledException)
                    {
                        try
                        {
                            // Any other failure removes the zone's cached telemetry, so the redraw
                            // shows its appliances as errors, not as old readings.
                            if (SelectedZone.Appliances.Count > 0)
                            {
                                await RemoveTelemetryInCacheForAppliances(SelectedZone.HubId, SelectedZone.Appliances.Select(x => x.ApplianceId).ToList());
                            }

                            await UpdateDisplay();
                        }
                        catch
                        {
                            HandleError(e, "RefreshZoneFromServer", "ZoneOverviewPageViewModel", null, SelectedZone.HubId);
                        }

                        HandleError(e, "RefreshZoneFromServer", "ZoneOverviewPageViewModel", null, SelectedZone.HubId);
                    }
                }
                finally
                {
                    // While _settingMode is true, the spinner is left on, and ApplyNewMode clears
                    // it in its own finally block.
                    if (!_settingMode)
                    {
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            IsRefreshing = false;
                        });
                    }
                }
            });
        }

        /// <summary>
        /// Reads the hub's cached telemetry, then, on the main thread, updates only those rows of
        /// the current Appliances list whose ids are given. Ids with no matching row are skipped,
        /// and fromTelem decides whether a missing telemetry row counts as an error.
        /// </summary>
        private async Task UpdateApplianceStatuesInList(List<string> applianceIds, bool fromTelem = false)
        {
            var applianceTelemInCache = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone.HubId}").Catch(Observable.Return(new List<ApplianceOverview>()));

            if (applianceTelemInCache == null)
            {
                applianceTelemInCache = new List<ApplianceOverview>();
            }

            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                ObservableCollection<Appliance> appliances = Appliances;

                foreach (var id in applianceIds)
                {
                    Appliance application = appliances?.FirstOrDefault(x => x.ApplianceId == id);
                    ApplianceOverview applianceTelem = applianceTelemInCache?.FirstOrDefault(x => x.ApplianceId == id);

                    if (application != null)
                    {
                        UpdateApplianceStatus(application, applianceTelem, fromTelem);
                        application.OverviewLoading = false;
                    }
                }
            });
        }

        /// <summary>
        /// Copies one telemetry row onto one appliance. A numeric setpoint is formatted with a
        /// degree mark: "21" becomes "21˚", and "0" or a negative value becomes "--˚". A
        /// non-numeric setpoint is copied unchanged. With no row, the lock is cleared, and
        /// showErrorIfNoTelem decides between error and no error. Any exception leaves the
        /// appliance in the error state and stops its loading state.
        /// </summary>
        private void UpdateApplianceStatus(Appliance appliance, ApplianceOverview applianceTelem, bool showErrorIfNoTelem = false)
        {
            try
            {
                if (appliance != null)
                {
                    if (applianceTelem != null)
                    {
                        int s = 0;

                        appliance.HasError = false;
                        appliance.HasTelemetry = true;
                        appliance.OverviewLoading = false;
                        appliance.ModeToDisplay = applianceTelem.ModeToDisplay;
                        appliance.HasLock = applianceTelem.HasLock;
                        appliance.ExtraModeDetailsToDisplay = applianceTelem.ModeExtraInfo;
                        appliance.CurrentSetpointTemperature = applianceTelem.ActiveSetPointTemperature.GetValueOrDefault(7);

                        if (int.TryParse(applianceTelem.SetpointToDisplay, out s))
                        {
                            appliance.SetpointToDisplay = string.Format("{0}˚", s > 0 ? s.ToString() : "--");
                        }
                        else
                        {
                            appliance.SetpointToDisplay = applianceTelem.SetpointToDisplay;
                        }
                    }
                    else
                    {
                        if (showErrorIfNoTelem)
                        {
                            appliance.HasTelemetry = false;
                            appliance.HasError = true;
                        }
                        else
                        {
                            appliance.HasError = false;
                        }

                        appliance.HasLock = false;
                    }
                }
            }
            catch
            {
                if (appliance != null)
                {
                    appliance.HasTelemetry = false;
                    appliance.HasError = true;
                    appliance.OverviewLoading = false;
                }
            }
        }

        /// <summary>
        /// Cancels any running refresh so its results cannot overwrite the new mode, then collects
        /// the target ids and sends the mode. The ids returned by SetModeForAppliances are marked
        /// as errors; every other row is cleared.
        /// </summary>
        private async Task ApplyNewMode(bool applyToAllZones, bool updateDisplayAndCacheBeforeApplianceReplies = true)
        {
            if (newModeToApply != null)
            {
                Logger.LogEvent($"Executing {nameof(ApplyNewMode)}. Mode: {newModeToApply.ApplianceModes}. Status: {newModeToApply.Status}.  Apply to all zones: {applyToAllZones} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                CancelRunningTaskAndCreateNewToken();
                List<string> applianceIds = new List<string>();

                try
                {
                    if (applyToAllZones)
                    {
                        // A failed cache read gives an empty list, so applying to all zones then
                        // targets no appliances.
                        var zonesFromCache = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedZone.HubId}")
                            .Catch(Observable.Return(new List<Zone>()));

                        if (zonesFromCache != null)
                        {
                            //Only apply to heating zones
                            applianceIds = (from x in zonesFromCache
                                            where x.ZoneType == ZoneType.Heating.ToString()
                                            from appliance in x.Appliances
                                            select appliance.ApplianceId).ToList();
                        }
                    }
                    else
                    {
                        // Without the all-zones option, only the selected zone's appliances are
                        // targeted.
                        applianceIds = (from x in SelectedZone.Appliances select x.ApplianceId).ToList();
                    }

                    if (updateDisplayAndCacheBeforeApplianceReplies)
                    {
                        // Set before the spinner is shown, so a refresh finishing meanwhile does
                        // not clear IsRefreshing.
                        _settingMode = true;
                        UpdateDisplayAsRefreshing();
                    }

                    // Passes the current token, so a later refresh or mode change cancels this
                    // send. That cancellation is swallowed by the empty catch.
                    var referenceids = await SetModeForAppliances(newModeToApply, SelectedZone.HubId, applianceIds, token, updateDisplayAndCacheBeforeApplianceReplies);
                    UpdateHasErrorForAppliances(referenceids);
                }
                catch (OperationCanceledException)
                { }
                finally
                {
                    // Both flags are reset even when another exception propagates to the caller.
                    _settingMode = false;
                    IsRefreshing = false;
                }
            }
        }

        /// <summary>
        /// Sets HasError on every row of Appliances: true when its id is in the given list, false
        /// otherwise. If Appliances is null, the resulting exception is logged.
        /// </summary>
        private void UpdateHasErrorForAppliances(List<string> applianceIds)
        {
            //This does not take into account any previous bad apples
            try
            {
                foreach (var appliance in Appliances)
                {
                    if (applianceIds.Contains(appliance.ApplianceId))
                    {
                        appliance.HasError = true;
                    }
                    else
                    {
                        appliance.HasError = false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }

        }

        /// <summary>
        /// Cancels the current source, then installs a new one and its token. The inner catch means
        /// a failing Cancel call is only logged and the new source is still created.
        /// </summary>
        private void CancelRunningTaskAndCreateNewToken()
        {
            try
            {
                try
                {
                    // tokenSource is null-checked; the new source below replaces it either way.
                    tokenSource?.Cancel();
                }
                catch (Exception e)
                {
                    Logger.LogEvent($"Could not cancel token source. {e.Message}", this);
                }

                tokenSource = new CancellationTokenSource();
                token = tokenSource.Token;

            }
            catch (Exception e)
            {
                HandleError(e);
            }
        }
    }
}
