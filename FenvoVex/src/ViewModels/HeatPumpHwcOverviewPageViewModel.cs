/*
 * Backs a heat pump hot water cylinder overview screen: it reads cached telemetry for the selected
 * appliance, turns it into bindable display values, and sends standby, normal, boost and holiday
 * mode requests. Navigation parameters arrive through ApplyQueryAttributes, which can show cached
 * data, start a server refresh, or apply holiday mode with a day count. RefreshApplianceFromServer
 * fetches telemetry in the background, writes or removes it in the cache, then calls
 * UpdateDisplay, which rebuilds the display properties from the cache and applies them on the main
 * thread. Refreshes, mode changes and holiday navigation share one cancellation token source that
 * each new operation cancels and replaces, so an older refresh stops before it touches the cache
 * or display. CanNavigate and IsRefreshing keep repeated taps from starting overlapping
 * navigations or refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Buttons;
using static FenvoVex.Common.Constants.MessengerTypes;
using Browser = Microsoft.Maui.ApplicationModel.Browser;

namespace FenvoVex.ViewModels;

public class HeatPumpHwcOverviewPageViewModel : BaseViewModelApplianceCommunication
{
    /// <summary>
    /// Token taken from tokenSource; background refreshes and mode changes read this field, and
    /// CancelRunningTaskAndCreateNewToken replaces it together with the source so the pair always
    /// matches.
    /// </summary>
    private CancellationToken token;
    /// <summary>
    /// Cancelled and replaced before each refresh, mode change or holiday navigation, and cancelled
    /// in Destroy; any task still holding an older token sees it as cancelled.
    /// </summary>
    private CancellationTokenSource tokenSource;

    private ICommand _OpenApplianceSettingsCommand;
    private ICommand _BoostSelectedCommand;
    private ICommand _StandbySelectedCommand;
    private ICommand _NormalSelectedCommand;
    private ICommand _HolidaySelectedCommand;
    private ICommand _NeedHelpCommand;
    private ICommand _RefreshCommand;
    private ICommand _InfoCommand;
    private bool _IsRefreshing;
    private Appliance _SelectedAppliance;
    private Zone _SelectedZone;
    private bool _ApplianceInBoostMode;
    private bool _ApplianceInNormalMode;
    private bool _ApplianceInHolidayMode;
    private bool _ApplianceInHygieneMode;
    private bool _ApplianceInStandaloneMode;
    private bool _ApplianceInShutdownMode;
    private bool _ApplianceInStandbyMode;
    private bool _GreenEnergyModeActive;
    private string _TemperatureToDisplay;
    private string _AppliancePercentFull;
    private bool _ApplianceIsHeatingUp;
    private string _HeatingUp;
    private bool _InModeThatCanControl;
    private string _LitresToDisplay;
    private string _HolidayDaysLabel;
    private int _NumberOfShowers;
    private string _NumberOfShowersLabel;
    private int _NumberOfBaths;
    private bool _ShowPercent;
    private string _NumberOfBathsLabel;
    private string _MaxCapacity;
    private ApplianceOverview _ApplianceOverview;
    private bool _ApplianceHasNoTelemetry;
    private ObservableCollection<SfSegmentItem> _ModeOptions = new ObservableCollection<SfSegmentItem>();
    /// <summary>
    /// Index into ModeOptions; the constructor sets it to 1 and UpdateDisplay overwrites it from
    /// the appliance's reported mode.
    /// </summary>
    private int _ModeOptionsSelectedIndex = 0;
    /// <summary>
    /// Optional callback invoked right after UpdateDisplay assigns ModeOptionsSelectedIndex; when
    /// it is null the call is skipped.
    /// </summary>
    private Action _SetSelectedIndexAction;
    /// <summary>
    /// The mode request that ApplyNewMode sends; each command handler and the holidayDaysSelected
    /// query parameter replace it before calling ApplyNewMode.
    /// </summary>
    private ApplianceModeSettings newModeToApply = new ApplianceModeSettings();

    public HeatPumpHwcOverviewPageViewModel(INavigationService navigationService, IPopupService popupService,
        IAPIService apiService) : base(navigationService, popupService, apiService)
    {
        // Commands are created once here; the property setters below only raise change
        // notifications when a different instance is assigned.
        OpenApplianceSettingsCommand = new Command(ExecuteOpenApplianceSettingsCommand);
        RefreshCommand = new Command(ExecuteRefreshCommand);
        BoostSelectedCommand = new Command(ExecuteBoostSelectedCommand);
        StandbySelectedCommand = new Command(ExecuteStandbySelectedCommand);
        NormalSelectedCommand = new Command(ExecuteNormalSelectedCommand);
        HolidaySelectedCommand = new Command(ExecuteHolidaySelectedCommand);
        InfoCommand = new Command(ExecuteInfoCommand);
        NeedHelpCommand = new Command(ExecuteNeedHelpCommand);

        // The order matters: standby, timer and holiday sit at indexes 0, 1 and 2, which are the
        // values UpdateDisplay picks for ModeOptionsSelectedIndex.
        ModeOptions = new ObservableCollection<SfSegmentItem>
        {
            new() { Text = LanguageResources.StandbyUppercase },
            new() { Text = LanguageResources.TimerUppercase },
            new() { Text = LanguageResources.HolidayUppercase }
        };

        // Timer is selected until the first UpdateDisplay replaces the index from telemetry.
        ModeOptionsSelectedIndex = 1;

        // A live token source exists from construction, so the first
        // CancelRunningTaskAndCreateNewToken or Destroy has something to cancel.
        tokenSource = new CancellationTokenSource();
        token = tokenSource.Token;
    }

    /// <summary>
    /// Every property below follows the same pattern: return when the new value is equal, otherwise
    /// store it and raise PropertyChanged, so bindings only update on real changes; string
    /// properties compare ordinally.
    /// </summary>
    public ICommand OpenApplianceSettingsCommand
    {
        get => _OpenApplianceSettingsCommand;
        set
        {
            if (Equals(_OpenApplianceSettingsCommand, value)) return;
            _OpenApplianceSettingsCommand = value;
            OnPropertyChanged(nameof(OpenApplianceSettingsCommand));
        }
    }

    public ICommand BoostSelectedCommand
    {
        get => _BoostSelectedCommand;
        set
        {
            if (Equals(_BoostSelectedCommand, value)) return;
            _BoostSelectedCommand = value;
            OnPropertyChanged(nameof(BoostSelectedCommand));
        }
    }

    public ICommand StandbySelectedCommand
    {
        get => _StandbySelectedCommand;
        set
        {
            if (Equals(_StandbySelectedCommand, value)) return;
            _StandbySelectedCommand = value;
            OnPropertyChanged(nameof(StandbySelectedCommand));
        }
    }

    public ICommand NormalSelectedCommand
    {
        get => _NormalSelectedCommand;
        set
        {
            if (Equals(_NormalSelectedCommand, value)) return;
            _NormalSelectedCommand = value;
            OnPropertyChanged(nameof(NormalSelectedCommand));
        }
    }

    public ICommand HolidaySelectedCommand
    {
        get => _HolidaySelectedCommand;
        set
        {
            if (Equals(_HolidaySelectedCommand, value)) return;
            _HolidaySelectedCommand = value;
            OnPropertyChanged(nameof(HolidaySelectedCommand));
        }
    }

    public ICommand NeedHelpCommand
    {
        get => _NeedHelpCommand;
        set
        {
            if (Equals(_NeedHelpCommand, value)) return;
            _NeedHelpCommand = value;
            OnPropertyChanged(nameof(NeedHelpCommand));
        }
    }

    public ICommand RefreshCommand
    {
        get => _RefreshCommand;
        set
        {
            if (Equals(_RefreshCommand, value)) return;
            _RefreshCommand = value;
            OnPropertyChanged(nameof(RefreshCommand));
        }
    }

    public ICommand InfoCommand
    {
        get => _InfoCommand;
        set
        {
            if (Equals(_InfoCommand, value)) return;
            _InfoCommand = value;
            OnPropertyChanged(nameof(InfoCommand));
        }
    }

    /// <summary>
    /// True while a refresh or mode change is in flight; ExecuteRefreshCommand ignores presses
    /// while it is set, and it is cleared in the finally blocks of RefreshApplianceFromServer and
    /// ApplyNewMode.
    /// </summary>
    public bool IsRefreshing
    {
        get => _IsRefreshing;
        set
        {
            if (_IsRefreshing == value) return;
            _IsRefreshing = value;
            OnPropertyChanged(nameof(IsRefreshing));
        }
    }

    public Appliance SelectedAppliance
    {
        get => _SelectedAppliance;
        set
        {
            if (Equals(_SelectedAppliance, value)) return;
            _SelectedAppliance = value;
            OnPropertyChanged(nameof(SelectedAppliance));
        }
    }

    public Zone SelectedZone
    {
        get => _SelectedZone;
        set
        {
            if (Equals(_SelectedZone, value)) return;
            _SelectedZone = value;
            OnPropertyChanged(nameof(SelectedZone));
        }
    }

    public bool ApplianceInBoostMode
    {
        get => _ApplianceInBoostMode;
        set
        {
            if (_ApplianceInBoostMode == value) return;
            _ApplianceInBoostMode = value;
            OnPropertyChanged(nameof(ApplianceInBoostMode));
        }
    }

    public bool ApplianceInNormalMode
    {
        get => _ApplianceInNormalMode;
        set
        {
            if (_ApplianceInNormalMode == value) return;
            _ApplianceInNormalMode = value;
            OnPropertyChanged(nameof(ApplianceInNormalMode));
        }
    }

    public bool ApplianceInHolidayMode
    {
        get => _ApplianceInHolidayMode;
        set
        {
            if (_ApplianceInHolidayMode == value) return;
            _ApplianceInHolidayMode = value;
            OnPropertyChanged(nameof(ApplianceInHolidayMode));
        }
    }

    public bool ApplianceInHygieneMode
    {
        get => _ApplianceInHygieneMode;
        set
        {
            if (_ApplianceInHygieneMode == value) return;
            _ApplianceInHygieneMode = value;
            OnPropertyChanged(nameof(ApplianceInHygieneMode));
        }
    }

    public bool ApplianceInStandaloneMode
    {
        get => _ApplianceInStandaloneMode;
        set
        {
            if (_ApplianceInStandaloneMode == value) return;
            _ApplianceInStandaloneMode = value;
            OnPropertyChanged(nameof(ApplianceInStandaloneMode));
        }
    }

    public bool ApplianceInShutdownMode
    {
        get => _ApplianceInShutdownMode;
        set
        {
            if (_ApplianceInShutdownMode == value) return;
            _ApplianceInShutdownMode = value;
            OnPropertyChanged(nameof(ApplianceInShutdownMode));
        }
    }

    public bool ApplianceInStandbyMode
    {
        get => _ApplianceInStandbyMode;
        set
        {
            if (_ApplianceInStandbyMode == value) return;
            _ApplianceInStandbyMode = value;
            OnPropertyChanged(nameof(ApplianceInStandbyMode));
        }
    }

    public bool GreenEnergyModeActive
    {
        get => _GreenEnergyModeActive;
        set
        {
            if (_GreenEnergyModeActive == value) return;
            _GreenEnergyModeActive = value;
            OnPropertyChanged(nameof(GreenEnergyModeActive));
        }
    }

    public string TemperatureToDisplay
    {
        get => _TemperatureToDisplay;
        set
        {
            if (string.Equals(_TemperatureToDisplay, value, StringComparison.Ordinal)) return;
            _TemperatureToDisplay = value;
            OnPropertyChanged(nameof(TemperatureToDisplay));
        }
    }


    public string AppliancePercentFull
    {
        get => _AppliancePercentFull;
        set
        {
            if (string.Equals(_AppliancePercentFull, value, StringComparison.Ordinal)) return;
            _AppliancePercentFull = value;
            OnPropertyChanged(nameof(AppliancePercentFull));
        }
    }

    public bool ApplianceIsHeatingUp
    {
        get => _ApplianceIsHeatingUp;
        set
        {
            if (_ApplianceIsHeatingUp == value) return;
            _ApplianceIsHeatingUp = value;
            OnPropertyChanged(nameof(ApplianceIsHeatingUp));
        }
    }

    public string HeatingUp
    {
        get => _HeatingUp;
        set
        {
            if (string.Equals(_HeatingUp, value, StringComparison.Ordinal)) return;
            _HeatingUp = value;
            OnPropertyChanged(nameof(HeatingUp));
        }
    }

    /// <summary>
    /// Left true by UpdateDisplay for normal, boost, holiday and standby; false for hygiene,
    /// shutdown, any other mode, and when there is no telemetry.
    /// </summary>
    public bool InModeThatCanControl
    {
        get => _InModeThatCanControl;
        set
        {
            if (_InModeThatCanControl == value) return;
            _InModeThatCanControl = value;
            OnPropertyChanged(nameof(InModeThatCanControl));
        }
    }

    /// <summary>
    /// Available hot water as text, e.g. "150"; it is "0" when there is no telemetry, because the
    /// value defaults to 0.
    /// </summary>
    public string LitresToDisplay
    {
        get => _LitresToDisplay;
        set
        {
            if (string.Equals(_LitresToDisplay, value, StringComparison.Ordinal)) return;
            _LitresToDisplay = value;
            OnPropertyChanged(nameof(LitresToDisplay));
        }
    }

    public string HolidayDaysLabel
    {
        get => _HolidayDaysLabel;
        set
        {
            if (string.Equals(_HolidayDaysLabel, value, StringComparison.Ordinal)) return;
            _HolidayDaysLabel = value;
            OnPropertyChanged(nameof(HolidayDaysLabel));
        }
    }

    public int NumberOfShowers
    {
        get => _NumberOfShowers;
        set
        {
            if (_NumberOfShowers == value) return;
            _NumberOfShowers = value;
            OnPropertyChanged(nameof(NumberOfShowers));
        }
    }

    public string NumberOfShowersLabel
    {
        get => _NumberOfShowersLabel;
        set
        {
            if (string.Equals(_NumberOfShowersLabel, value, StringComparison.Ordinal)) return;
            _NumberOfShowersLabel = value;
            OnPropertyChanged(nameof(NumberOfShowersLabel));
        }
    }

    public int NumberOfBaths
    {
        get => _NumberOfBaths;
        set
        {
            if (_NumberOfBaths == value) return;
            _NumberOfBaths = value;
            OnPropertyChanged(nameof(NumberOfBaths));
        }
    }

    /// <summary>
    /// Set only when telemetry reports a capacity, since the percentage needs it as the divisor.
    /// </summary>
    public bool ShowPercent
    {
        get => _ShowPercent;
        set
        {
            if (_ShowPercent == value) return;
            _ShowPercent = value;
            OnPropertyChanged(nameof(ShowPercent));
        }
    }


    public string NumberOfBathsLabel
    {
        get => _NumberOfBathsLabel;
        set
        {
            if (string.Equals(_NumberOfBathsLabel, value, StringComparison.Ordinal)) return;
            _NumberOfBathsLabel = value;
            OnPropertyChanged(nameof(NumberOfBathsLabel));
        }
    }

    /// <summary>
    /// Holds label text, either the capacity formatted through OfXLitres or the plain Litres text
    /// when capacity is unknown, not a number.
    /// </summary>
    public string MaxCapacity
    {
        get => _MaxCapacity;
        set
        {
            if (string.Equals(_MaxCapacity, value, StringComparison.Ordinal)) return;
            _MaxCapacity = value;
            OnPropertyChanged(nameof(MaxCapacity));
        }
    }

    public ApplianceOverview ApplianceOverview
    {
        get => _ApplianceOverview;
        set
        {
            if (Equals(_ApplianceOverview, value)) return;
            _ApplianceOverview = value;
            OnPropertyChanged(nameof(ApplianceOverview));
        }
    }

    /// <summary>
    /// True when the cache has no entry for the selected appliance, including after a failed server
    /// refresh removed it.
    /// </summary>
    public bool ApplianceHasNoTelemetry
    {
        get => _ApplianceHasNoTelemetry;
        set
        {
            if (_ApplianceHasNoTelemetry == value) return;
            _ApplianceHasNoTelemetry = value;
            OnPropertyChanged(nameof(ApplianceHasNoTelemetry));
        }
    }


    public ObservableCollection<SfSegmentItem> ModeOptions
    {
        get => _ModeOptions;
        set
        {
            if (Equals(_ModeOptions, value)) return;
            _ModeOptions = value;
            OnPropertyChanged(nameof(ModeOptions));
        }
    }


    public int ModeOptionsSelectedIndex
    {
        get => _ModeOptionsSelectedIndex;
        set
        {
            if (_ModeOptionsSelectedIndex == value) return;
            _ModeOptionsSelectedIndex = value;
            OnPropertyChanged(nameof(ModeOptionsSelectedIndex));
        }
    }

    public Action SetSelectedIndexAction
    {
        get => _SetSelectedIndexAction;
        set
        {
            if (Equals(_SetSelectedIndexAction, value)) return;
            _SetSelectedIndexAction = value;
            OnPropertyChanged(nameof(SetSelectedIndexAction));
        }
    }

    /// <summary>
    /// Public refresh entry point, also used by OnResume. The IsRefreshing check stops repeated
    /// pulls from starting overlapping fetches; the fetch runs on a background task, so this
    /// returns before it finishes and that task clears IsRefreshing later.
    /// </summary>
    public void ExecuteRefreshCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the refresh button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        try
        {
            if (!IsRefreshing)
            {
                UpdateDisplayAsRefreshing();

                RefreshApplianceFromServer();
            }
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
    }

    /// <summary>
    /// Handles navigation parameters in a fixed order: zone first, because the cache key and later
    /// calls use SelectedZone.HubId; then the appliance with an immediate display from cache; then
    /// an optional server refresh; then an optional holiday mode. Being async void, it cannot be
    /// awaited by callers, so errors are caught and logged here.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            if (parameters.ContainsKey("selectedZone")) SelectedZone = parameters.GetValue<Zone>("selectedZone");
            if (parameters.ContainsKey("selectedAppliance"))
            {
                SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");
                // The cache holds one list per hub. Catch turns a missing key or failed read into
                // an empty list, so a first visit falls through to the null and FirstOrDefault
                // checks instead of throwing.
                var telemetryAside = await BlobCache.LocalMachine
                    .GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone?.HubId}")
                    .Catch(Observable.Return(new List<ApplianceOverview>()));
                if (telemetryAside == null) telemetryAside = new List<ApplianceOverview>();
                var applianceOverview = telemetryAside.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
                // UpdateDisplay only runs when the appliance has a cached entry; otherwise the
                // properties keep their current values until a refresh fills the cache.
                if (applianceOverview != null) await UpdateDisplay();
            }

            // Requires SelectedAppliance because RefreshApplianceFromServer dereferences its
            // ApplianceId inside the background task.
            if (parameters.ContainsKey("refreshAppliance") && SelectedAppliance != null)
            {
                UpdateDisplayAsRefreshing();
                RefreshApplianceFromServer();
            }

            if (parameters.ContainsKey("holidayDaysSelected"))
            {
                // The day count arrives as a short and is cast to byte; in the default unchecked
                // context only the low 8 bits remain, e.g. 7 stays 7 while 300 becomes 44.
                var numberOfDays = parameters.GetValue<short>("holidayDaysSelected");
                newModeToApply = new ApplianceModeSettings
                {
                    ApplianceModes = EApplianceModes.Holiday,
                    Status = ApplianceModeStatus.Active,
                    NumberOfDays = (byte)numberOfDays
                };
                // Awaited, so the mode request completes or is cancelled before the appliance
                // block below reads the cache again.
                await ApplyNewMode();
            }

            // Repeats the cached lookup after any refresh start or mode change above, so the
            // display reflects whatever the cache holds for this appliance at this point.
            if (parameters.ContainsKey("selectedAppliance"))
            {
                SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");
                var telemetryAside = await BlobCache.LocalMachine
                    .GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone?.HubId}")
                    .Catch(Observable.Return(new List<ApplianceOverview>()));
                if (telemetryAside == null) telemetryAside = new List<ApplianceOverview>();
                var applianceOverview = telemetryAside.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
                if (applianceOverview != null) await UpdateDisplay();
            }
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
        finally
        {
            // Runs even after an error and leaves the dictionary empty, so a later pass over the
            // same instance finds none of these keys.
            parameters.Clear();
        }
    }


    /// <summary>
    /// Cancels the shared token so an in-flight refresh stops at its next cancellation check
    /// instead of updating a page being torn down; a failed cancel is logged, not rethrown.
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
            Logger.LogEvent("Could not cancel token source. " + e.Message);
        }

        base.Destroy();
    }

    /// <summary>
    /// Rebuilds the display from the cached telemetry list for SelectedZone's hub. Values are
    /// computed into locals first and then assigned together on the main thread, so bindings see
    /// one consistent state. SelectedZone and SelectedAppliance are dereferenced without null
    /// checks here; a null throws and is passed to HandleError.
    /// </summary>
    public override async Task UpdateDisplay()
    {
        try
        {
            HeatingUp = LanguageResources.HeatOn;
            var telemetryAside = await BlobCache.LocalMachine
                .GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone.HubId}")
                .Catch(Observable.Return(new List<ApplianceOverview>()));
            if (telemetryAside == null) telemetryAside = new List<ApplianceOverview>();
            var applianceOverview =
                telemetryAside.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
            Logger.LogEvent($"Mode to display {applianceOverview?.ModeToDisplay}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            // These defaults describe the no-telemetry state; only the branch below overwrites
            // them.
            var temperatureToDisplay = string.Empty;
            var applianceHasNoTelmetry = false;
            var applianceInBoostMode = false;
            var applianceInNormalMode = false;
            var applianceInHolidayMode = false;
            var applianceInHygieneMode = false;
            var applianceInShutdownMode = false;
            var applianceInStandaloneMode = false;
            var applianceInStandbyMode = false;
            var percentFull = string.Empty;
            var maxCapacity = 0;
            var maxCapacityString = string.Empty;
            var applianceHeatingUp = false;
            var numberOfBaths = 0;
            var numberOfShowers = 0;
            var numberOfBathsLabel = string.Empty;
            var numberOfShowersLabel = string.Empty;
            var availableHotWater = 0;
            var holidayDaysLabel = string.Empty;
            var inModeThatCanControl = true;
            var showPercent = false;
            var greenEnergyModeActive = false;
            // Index 0 stays for hygiene, shutdown, unknown modes and missing telemetry, because
            // only the Normal, Boost, Holiday and Standby cases assign it.
            var modeOptionsSelectedIndex = 0;
            if (applianceOverview != null)
            {
                applianceHasNoTelmetry = false;
                // A missing availability value counts as 0.
                availableHotWater = applianceOverview.AvailableHotWater.GetValueOrDefault();
                if (applianceOverview.Capacity.HasValue)
                {
                    maxCapacity = applianceOverview.Capacity.Value;
                    // The label uses the reported capacity before the adjustment below, so it
                    // shows the device's value even when availability exceeds it.
                    maxCapacityString = string.Format(LanguageResources.OfXLitres, maxCapacity);
                    // Raising the divisor when availability exceeds capacity caps the result at
                    // 100%: 250 available of 200 gives 250 / 250 = 100%, while 150 of 200 gives
                    // 75%.
                    if (availableHotWater > maxCapacity) maxCapacity = availableHotWater;
                    var percentageFull = (double)availableHotWater / maxCapacity * 100;
                    // N0 rounds to a whole number, e.g. 66.67 becomes "67%".
                    percentFull = $"{percentageFull:N0}%";
                    showPercent = true;
                }
                else
                {
                    maxCapacityString = LanguageResources.Litres;
                    showPercent = false;
                }

                applianceHeatingUp = applianceOverview.HeatingUp.GetValueOrDefault();

                // Integer division truncates: 130 available gives 5 showers and 2 baths, and
                // anything under 25 gives 0 showers.
                numberOfShowers = availableHotWater / 25;
                // Only exactly 1 takes the singular label, so 0 uses the plural.
                numberOfShowersLabel = numberOfShowers == 1 ? LanguageResources.Shower : LanguageResources.Showers;

                numberOfBaths = availableHotWater / 55;
                numberOfBathsLabel = numberOfBaths == 1 ? LanguageResources.Bath : LanguageResources.Baths;

                // A missing or non-positive set point shows "~" instead of a number, e.g. 55 gives
                // "55˚" and 0 gives "~˚".
                temperatureToDisplay =
                    $"{(applianceOverview.ActiveSetPointTemperature.HasValue && applianceOverview.ActiveSetPointTemperature > 0 ? applianceOverview.ActiveSetPointTemperature.Value.ToString() : "~")}˚";
                greenEnergyModeActive = applianceOverview.IsGreenEnergyActive.GetValueOrDefault();

                // The mode picks the flags and segment index: Normal and Boost select index 1,
                // Holiday 2, Standby 0; Hygiene, Shutdown and any other mode switch control off.
                var mode = applianceOverview.ModeToDisplay;
                switch (mode)
                {
                    case Mode.Normal:
                        applianceInNormalMode = true;
                        modeOptionsSelectedIndex = 1;
                        break;
                    case Mode.Holiday:
                        applianceInHolidayMode = true;

                        // A missing holiday length shows as 0 with the plural label; only 1 uses
                        // the singular.
                        var days = applianceOverview.HolidayNumOfDays.GetValueOrDefault();
                        var dayLabel = days == 1 ? LanguageResources.DayUppercase : LanguageResources.DaysUppercase;
                        holidayDaysLabel = $"{days} {dayLabel}";
                        modeOptionsSelectedIndex = 2;
                        break;
                    // Boost also sets the normal flag, so the timer segment stays selected and
                    // ExecuteNormalSelectedCommand treats the appliance as already in normal mode.
                    case Mode.Boost:
                        applianceInNormalMode = true;
                        modeOptionsSelectedIndex = 1;
                        applianceInBoostMode = true;
                        break;
                    case Mode.Hygiene:
                        applianceInHygieneMode = true;
                        inModeThatCanControl = false;
                        break;
                    case Mode.Shutdown:
                        applianceInShutdownMode = true;
                        inModeThatCanControl = false;
                        break;
                    case Mode.Standby:
                        applianceInStandbyMode = true;
                        modeOptionsSelectedIndex = 0;
                        break;
                    // Any mode not listed above is shown as standalone and disables control.
                    default:
                        applianceInStandaloneMode = true;
                        inModeThatCanControl = false;
                        break;
                }
            }
            else
            {
                // With no cached entry, the page shows the no-telemetry state and blocks mode
                // control.
                applianceHasNoTelmetry = true;
                inModeThatCanControl = false;
            }

            // Read by ExecuteHolidaySelectedCommand: the holiday settings page opens only when the
            // appliance is not already in holiday mode.
            _showHolidaySettings = !applianceInHolidayMode;

            // Property changes drive bindings, so they are posted to the main thread; the post
            // does not wait, so UpdateDisplay can complete before the values are applied.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ModeOptionsSelectedIndex = modeOptionsSelectedIndex;
                // Invoked after the index is assigned, so the callback sees the new value.
                SetSelectedIndexAction?.Invoke();
                GreenEnergyModeActive = greenEnergyModeActive;

                InModeThatCanControl = inModeThatCanControl;
                NumberOfBaths = numberOfBaths;
                ShowPercent = showPercent;

                NumberOfBathsLabel = numberOfBathsLabel;
                NumberOfShowers = numberOfShowers;
                NumberOfShowersLabel = numberOfShowersLabel;
                AppliancePercentFull = percentFull;
                ApplianceIsHeatingUp = applianceHeatingUp;
                MaxCapacity = maxCapacityString;
                LitresToDisplay = availableHotWater.ToString();
                ApplianceOverview = applianceOverview;
                ApplianceHasNoTelemetry = applianceHasNoTelmetry;
                ApplianceInNormalMode = applianceInNormalMode;
                ApplianceInBoostMode = applianceInBoostMode;
                ApplianceInHolidayMode = applianceInHolidayMode;
                ApplianceInShutdownMode = applianceInShutdownMode;
                ApplianceInStandaloneMode = applianceInStandaloneMode;
                ApplianceInHygieneMode = applianceInHygieneMode;
                ApplianceInStandbyMode = applianceInStandbyMode;
                TemperatureToDisplay = temperatureToDisplay;
                HolidayDaysLabel = holidayDaysLabel;
            });
        }
        catch (Exception e)
        {
            HandleError(e, "UpdateDisplay", "ApplianceOverviewPageViewModel");
        }
    }

    /// <summary>
    /// Refreshes from the server whenever the app resumes, through the same IsRefreshing-guarded
    /// path as the refresh button.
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

    public override async void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent($"User has pressed the back button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        // CanNavigate blocks a second back press while the first navigation is awaited, and
        // finally restores it even when navigation fails.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                Logger.LogEvent("Navigating back from HeatPumpHwcOverviewPageViewModel");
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

    private void ExecuteNeedHelpCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the need help button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                try
                {
                    Logger.LogEvent("Launching ApplianceNotRespondingHelp in browser.");
                    // The returned task is discarded, so this catch only sees exceptions thrown
                    // before OpenAsync returns its task.
                    _ = Browser.OpenAsync(
                        new Uri("https://www.heating-vendor.example/iot/ApplianceNotRespondingHelp"));
                }
                catch (Exception e)
                {
                    Logger.LogException(e);
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Only raises IsRefreshing; clearing it is left to the operation that called this.
    /// </summary>
    private void UpdateDisplayAsRefreshing()
    {
        Logger.LogEvent($"Executing {nameof(UpdateDisplayAsRefreshing)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        IsRefreshing = true;
    }

    private async void ExecuteInfoCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the info button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        // CanNavigate stops a double tap from pushing the info page twice while the first
        // navigation is awaited.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Tells the info card page which set of cards to show.
                var param = new Dictionary<string, object>
                {
                    { "cardsList", InfoCardLists.HelpCylinderStats }
                };
                Logger.LogEvent(
                    $"Navigating to InfoCardPageViewModel Info card type: {nameof(InfoCardLists.HelpCylinderStats)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                await NavigationService.NavigateAsync("InfoCardPage", param);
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


    private async void ExecuteOpenApplianceSettingsCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the open appliance settings button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Passes the Clone results of the appliance and overview plus the hub id. With no
                // telemetry, ApplianceOverview is null, so this throws, the catch logs it, and the
                // settings page is not opened.
                var param = new Dictionary<string, object>
                {
                    { "selectedAppliance", SelectedAppliance.Clone() },
                    { "hubId", SelectedZone.HubId },
                    { "applianceOverview", ApplianceOverview.Clone() }
                };
                await NavigationService.NavigateAsync("HeatPumpHwcSettingsPage", param);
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
    /// Cancels any earlier operation, then fetches telemetry for this one appliance on a background
    /// task that is not awaited. The task reads the token field when its body starts, and a newer
    /// operation cancelling that token makes it stop without touching cache or display. On success
    /// the cache is updated; on any other failure this appliance's cached entry is removed, so
    /// UpdateDisplay then shows the no-telemetry state.
    /// </summary>
    private void RefreshApplianceFromServer()
    {
        Logger.LogEvent($"Executing {nameof(RefreshApplianceFromServer)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        CancelRunningTaskAndCreateNewToken();
        Task.Factory.StartNew(async () =>
        {
            try
            {
                var capturedToken = token;
                var applianceIds = new List<string> { SelectedAppliance.ApplianceId };
                try
                {
                    Logger.LogEvent($"Calling API to refresh HPHWC appliance from server. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                    var heatingApplianceTelem = await _apiService
                        .GetApplianceOverview(SelectedZone.HubId, applianceIds);
                    Logger.LogEvent($"API returned {heatingApplianceTelem.Count} telem items. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                    // Checked after the network call, so a cancelled refresh does not write a late
                    // response into the cache.
                    capturedToken.ThrowIfCancellationRequested();
                    await UpdateTelemetryInCacheForAppliances(SelectedZone.HubId, applianceIds,
                        heatingApplianceTelem);
                }
                catch (Exception e)
                {
                    // Cancellation is rethrown so it skips the cache removal and the display
                    // update, and the outer catch then swallows it.
                    if (e is OperationCanceledException) throw;
                    Logger.LogEvent($"Telem not returned for HPHWC appliance. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                    await RemoveTelemetryInCacheForAppliances(SelectedZone.HubId, applianceIds);
                    Logger.LogException(e);
                }

                // A second check covers cancellation during the cache write or removal, before the
                // display is rebuilt.
                capturedToken.ThrowIfCancellationRequested();
                await UpdateDisplay();
                Logger.LogEvent($"Successfully updated the display. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            }
            catch (Exception e)
            {
                // Cancellation is expected when a newer operation takes over, so it is not
                // reported.
                if (e is not OperationCanceledException) HandleError(e);
            }
            finally
            {
                // Cleared on the main thread whether the refresh succeeded, failed or was
                // cancelled.
                MainThread.BeginInvokeOnMainThread(() => { IsRefreshing = false; });
            }
        });
    }


    /// <summary>
    /// Sends newModeToApply for the selected appliance through SetModeForHeatPumpHWAppliances with
    /// a fresh token, cancelling any running refresh first. The flag decides whether the page
    /// enters the refreshing state and is passed on unchanged. Cancellation is swallowed, and
    /// IsRefreshing is cleared in finally even when the flag was false.
    /// </summary>
    private async Task ApplyNewMode(bool updateDisplayAndCacheBeforeApplianceReplies = true)
    {
        if (newModeToApply != null)
        {
            Logger.LogEvent(
                $"Executing {nameof(ApplyNewMode)}. Mode To Display: {newModeToApply?.ApplianceModes}. Hub Id: {SelectedZone?.HubId}. Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            CancelRunningTaskAndCreateNewToken();
            try
            {
                if (updateDisplayAndCacheBeforeApplianceReplies) UpdateDisplayAsRefreshing();
                var applianceIds = new List<string> { SelectedAppliance.ApplianceId };
                await SetModeForHeatPumpHWAppliances(newModeToApply, SelectedZone.HubId, applianceIds, token,
                    updateDisplayAndCacheBeforeApplianceReplies);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                IsRefreshing = false;
            }
        }
    }


    /// <summary>
    /// Toggles boost: when already boosting it requests Normal, otherwise Boost; the log line
    /// records the same choice.
    /// </summary>
    private async void ExecuteBoostSelectedCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the boost button. New Mode: {(ApplianceInBoostMode ? EApplianceModes.Normal : EApplianceModes.Boost)} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        try
        {
            if (ApplianceInBoostMode)
            {
                newModeToApply = new ApplianceModeSettings
                {
                    ApplianceModes = EApplianceModes.Normal,
                    Status = ApplianceModeStatus.Active
                };

                await ApplyNewMode();
            }
            else
            {
                newModeToApply = new ApplianceModeSettings
                {
                    ApplianceModes = EApplianceModes.Boost,
                    Status = ApplianceModeStatus.Active
                };
                await ApplyNewMode();
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    private async void ExecuteNormalSelectedCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the normal button. New Mode: {EApplianceModes.Normal} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        try
        {
            // Skips the request when the last telemetry already showed normal mode, which includes
            // boost because UpdateDisplay sets both flags.
            if (!ApplianceInNormalMode)
            {
                newModeToApply = new ApplianceModeSettings
                {
                    ApplianceModes = EApplianceModes.Normal,
                    Status = ApplianceModeStatus.Active
                };
                await ApplyNewMode();
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    private async void ExecuteStandbySelectedCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the standby button. New Mode: {EApplianceModes.Standby} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        try
        {
            // Skips the request when standby is already shown.
            if (!ApplianceInStandbyMode)
            {
                newModeToApply = new ApplianceModeSettings
                {
                    ApplianceModes = EApplianceModes.Standby,
                    Status = ApplianceModeStatus.Active
                };
                await ApplyNewMode();
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Set by UpdateDisplay to the inverse of holiday mode; it is false until the first display
    /// update, so the holiday page cannot open before telemetry has been shown.
    /// </summary>
    private bool _showHolidaySettings = false;

    /// <summary>
    /// Sends no mode itself: it cancels any running operation and, when holiday mode is not active,
    /// opens the holiday settings page. A day count that later arrives as the holidayDaysSelected
    /// query parameter is applied in ApplyQueryAttributes.
    /// </summary>
    private async void ExecuteHolidaySelectedCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the holiday button. New Mode: {EApplianceModes.Holiday} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        if (CanNavigate)
        {
            try
            {
                CanNavigate = false;
                // Runs even when the settings page is not opened, so pressing holiday while
                // already in holiday mode still stops any in-flight refresh.
                CancelRunningTaskAndCreateNewToken();
                if (_showHolidaySettings)
                {
                    var param = new Dictionary<string, object>
                    {
                        { "holidaySettingsMode", HolidaySettingsMode.HeatPumpHWC }
                    };
                    await NavigationService.NavigateAsync("SelectHolidayModeSettings", param);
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
    /// Cancels whatever holds the current token, then installs a new source and token. A failure to
    /// cancel is logged and the replacement still happens.
    /// </summary>
    private void CancelRunningTaskAndCreateNewToken()
    {
        try
        {
            try
            {
                tokenSource?.Cancel();
            }
            catch (Exception e)
            {
                Logger.LogEvent("Could not cancel token source. " + e.Message);
            }

            // Source and token are replaced together, so code reading the token field afterwards
            // gets the new, uncancelled one.
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
        }
        catch (Exception e)
        {
            HandleError(e);
        }
    }
}
