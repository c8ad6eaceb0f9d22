/*
 * Drives a hot water appliance overview screen: it reads the appliance's telemetry from the
 * Akavache local cache, turns it into display strings and flags, and sends mode changes (boost,
 * normal, holiday) through the base class. Navigation parameters in ApplyQueryAttributes choose
 * the zone and appliance, may start a server refresh and may apply a chosen holiday length.
 * Refreshes run on background tasks and end by calling UpdateDisplay, which computes values off
 * the UI thread and assigns the bound properties on the main thread. The token and tokenSource
 * pair is shared by refreshes, mode changes and the holiday command; each of these cancels the
 * previous token, so an older refresh stops before it redraws the screen.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using static FenvoVex.Common.Constants.MessengerTypes;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Syncfusion.Maui.Buttons;
using ApplianceModeStatus = FenvoVex.Common.Constants.ApplianceModeStatus;

namespace FenvoVex.ViewModels;

public class HotWaterOverviewPageViewModel : BaseViewModelApplianceCommunication
{
    #region Declarations

    /// <summary>
    /// Token of the current refresh or mode change. It is replaced together with tokenSource in
    /// CancelRunningTaskAndCreateNewToken, so code that must keep watching one operation copies it
    /// first.
    /// </summary>
    private CancellationToken token;
    /// <summary>
    /// Owner of the current token. Cancelling it signals whichever background refresh or mode
    /// change took the token last, and Destroy cancels it when the page is torn down.
    /// </summary>
    private CancellationTokenSource tokenSource;
    private ICommand _openApplianceSettingsCommand;
    private ICommand _boostSelectedCommand;
    private ICommand _normalSelectedCommand;
    private ICommand _holidaySelectedCommand;
    private ICommand _needHelpCommand;
    private ICommand _refreshCommand;
    private ICommand _infoCommand;
    /// <summary>
    /// Callback that UpdateDisplay invokes on the main thread just after ModeOptionsSelectedIndex
    /// is assigned, so it always sees the new index.
    /// </summary>
    private Action _setSelectedIndexAction;
    private bool _isRefreshing;
    private Appliance _selectedAppliance;
    private Zone _selectedZone;
    private bool _applianceInBoostMode;
    private bool _applianceInHolidayMode;
    private bool _applianceInHygieneMode;
    private bool _applianceInStandaloneMode;
    private bool _applianceInShutdownMode;
    private string _temperatureToDisplay;
    private string _appliancePercentFull;
    private bool _applianceIsHeatingUp;
    private string _heatingUp;
    private bool _inModeThatCanControl;
    private string _litresToDisplay;
    private string _holidayDaysLabel;
    private int _numberOfShowers;
    private string _numberOfShowersLabel;
    private int _numberOfBaths;
    private bool _showPercent;
    private string _numberOfBathsLabel;
    private string _maxCapacity;
    private ApplianceOverview _applianceOverview;
    private bool _applianceHasNoTelemetry;
    /// <summary>
    /// Set by UpdateDisplay to the opposite of the computed holiday flag and read by
    /// ExecuteHolidaySelectedCommand. While a holiday is running or scheduled, pressing holiday
    /// does not open the settings page.
    /// </summary>
    private bool _showHolidaySettings = false;
    /// <summary>
    /// Mode request that ApplyNewMode sends. Each command, and the holidayDaysSelected parameter,
    /// replaces it before calling ApplyNewMode, so it holds the most recent request.
    /// </summary>
    private ApplianceModeSettings newModeToApply = new ApplianceModeSettings();
    /// <summary>
    /// Segment entries for the mode switch. The constructor fills index 0 for home and index 1 for
    /// holiday, and UpdateDisplay relies on that order.
    /// </summary>
    private ObservableCollection<SfSegmentItem> _modeOptions = new ObservableCollection<SfSegmentItem>();
    private int _modeOptionsSelectedIndex = 0;
    #endregion Declarations

    #region Properties

    public ICommand OpenApplianceSettingsCommand
    {
        get => _openApplianceSettingsCommand;
        set
        {
            if (Equals(_openApplianceSettingsCommand, value)) return;

            _openApplianceSettingsCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand BoostSelectedCommand
    {
        get => _boostSelectedCommand;
        set
        {
            if (Equals(_boostSelectedCommand, value)) return;

            _boostSelectedCommand = value;
            OnPropertyChanged();
        }
    }
    
    public ICommand NormalSelectedCommand
    {
        get => _normalSelectedCommand;
        set
        {
            if (Equals(_normalSelectedCommand, value)) return;

            _normalSelectedCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand HolidaySelectedCommand
    {
        get => _holidaySelectedCommand;
        set
        {
            if (Equals(_holidaySelectedCommand, value)) return;

            _holidaySelectedCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand NeedHelpCommand
    {
        get => _needHelpCommand;
        set
        {
            if (Equals(_needHelpCommand, value)) return;

            _needHelpCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand RefreshCommand
    {
        get => _refreshCommand;
        set
        {
            if (Equals(_refreshCommand, value)) return;

            _refreshCommand = value;
            OnPropertyChanged();
        }
    }

    public ICommand InfoCommand
    {
        get => _infoCommand;
        set
        {
            if (Equals(_infoCommand, value)) return;

            _infoCommand = value;
            OnPropertyChanged();
        }
    }

    public Action SetSelectedIndexAction
    {
        get => _setSelectedIndexAction;
        set
        {
            if (Equals(_setSelectedIndexAction, value)) return;

            _setSelectedIndexAction = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True from UpdateDisplayAsRefreshing until the background refresh or ApplyNewMode finishes.
    /// ExecuteRefreshCommand checks it, so repeated presses of the refresh button during a running
    /// refresh do nothing.
    /// </summary>
    public bool IsRefreshing
    {
        get => _isRefreshing;
        set
        {
            if (_isRefreshing == value) return;

            _isRefreshing = value;
            OnPropertyChanged();
        }
    }

    public Appliance SelectedAppliance
    {
        get => _selectedAppliance;
        set
        {
            if (Equals(_selectedAppliance, value)) return;

            _selectedAppliance = value;
            OnPropertyChanged();
        }
    }

    public Zone SelectedZone
    {
        get => _selectedZone;
        set
        {
            if (Equals(_selectedZone, value)) return;

            _selectedZone = value;
            OnPropertyChanged();
        }
    }

    public bool ApplianceInBoostMode
    {
        get => _applianceInBoostMode;
        set
        {
            if (_applianceInBoostMode == value) return;

            _applianceInBoostMode = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Becomes true either when the reported mode is holiday or when holiday days are scheduled,
    /// even if the reported mode is boost. ExecuteNormalSelectedCommand acts only while this is
    /// true.
    /// </summary>
    public bool ApplianceInHolidayMode
    {
        get => _applianceInHolidayMode;
        set
        {
            if (_applianceInHolidayMode == value) return;

            _applianceInHolidayMode = value;
            OnPropertyChanged();
        }
    }
    
    public bool ApplianceInHygieneMode
    {
        get => _applianceInHygieneMode;
        set
        {
            if (_applianceInHygieneMode == value) return;

            _applianceInHygieneMode = value;
            OnPropertyChanged();
        }
    }
    
    public bool ApplianceInStandaloneMode
    {
        get => _applianceInStandaloneMode;
        set
        {
            if (_applianceInStandaloneMode == value) return;

            _applianceInStandaloneMode = value;
            OnPropertyChanged();
        }
    }
    
    public bool ApplianceInShutdownMode
    {
        get => _applianceInShutdownMode;
        set
        {
            if (_applianceInShutdownMode == value) return;

            _applianceInShutdownMode = value;
            OnPropertyChanged();
        }
    }

    public string TemperatureToDisplay
    {
        get => _temperatureToDisplay;
        set
        {
            if (string.Equals(_temperatureToDisplay, value, StringComparison.Ordinal)) return;

            _temperatureToDisplay = value;
            OnPropertyChanged();
        }
    }

    public string AppliancePercentFull
    {
        get => _appliancePercentFull;
        set
        {
            if (string.Equals(_appliancePercentFull, value, StringComparison.Ordinal)) return;

            _appliancePercentFull = value;
            OnPropertyChanged();
        }
    }

    public bool ApplianceIsHeatingUp
    {
        get => _applianceIsHeatingUp;
        set
        {
            if (_applianceIsHeatingUp == value) return;

            _applianceIsHeatingUp = value;
            OnPropertyChanged();
        }
    }

    public string HeatingUp
    {
        get => _heatingUp;
        set
        {
            if (string.Equals(_heatingUp, value, StringComparison.Ordinal)) return;

            _heatingUp = value;
            OnPropertyChanged();
        }
    }

    public bool InModeThatCanControl
    {
        get => _inModeThatCanControl;
        set
        {
            if (_inModeThatCanControl == value) return;

            _inModeThatCanControl = value;
            OnPropertyChanged();
        }
    }

    public string LitresToDisplay
    {
        get => _litresToDisplay;
        set
        {
            if (string.Equals(_litresToDisplay, value, StringComparison.Ordinal)) return;

            _litresToDisplay = value;
            OnPropertyChanged();
        }
    }

    public string HolidayDaysLabel
    {
        get => _holidayDaysLabel;
        set
        {
            if (string.Equals(_holidayDaysLabel, value, StringComparison.Ordinal)) return;

            _holidayDaysLabel = value;
            OnPropertyChanged();
        }
    }

    public int NumberOfShowers
    {
        get => _numberOfShowers;
        set
        {
            if (_numberOfShowers == value) return;

            _numberOfShowers = value;
            OnPropertyChanged();
        }
    }

    public string NumberOfShowersLabel
    {
        get => _numberOfShowersLabel;
        set
        {
            if (string.Equals(_numberOfShowersLabel, value, StringComparison.Ordinal)) return;

            _numberOfShowersLabel = value;
            OnPropertyChanged();
        }
    }

    public int NumberOfBaths
    {
        get => _numberOfBaths;
        set
        {
            if (_numberOfBaths == value) return;

            _numberOfBaths = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// True only when the cached telemetry reports a capacity above zero. When there is no
    /// capacity, AppliancePercentFull still holds "0%", but this flag is false.
    /// </summary>
    public bool ShowPercent
    {
        get => _showPercent;
        set
        {
            if (_showPercent == value) return;

            _showPercent = value;
            OnPropertyChanged();
        }
    }

    public string NumberOfBathsLabel
    {
        get => _numberOfBathsLabel;
        set
        {
            if (string.Equals(_numberOfBathsLabel, value, StringComparison.Ordinal)) return;

            _numberOfBathsLabel = value;
            OnPropertyChanged();
        }
    }
    
    public string MaxCapacity
    {
        get => _maxCapacity;
        set
        {
            if (string.Equals(_maxCapacity, value, StringComparison.Ordinal)) return;

            _maxCapacity = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Cached telemetry entry from the last UpdateDisplay, or null when none was found. The boost
    /// command reads its boost temperature from it, and the settings command passes a clone of it
    /// to the next page.
    /// </summary>
    public ApplianceOverview ApplianceOverview
    {
        get => _applianceOverview;
        set
        {
            if (Equals(_applianceOverview, value)) return;

            _applianceOverview = value;
            OnPropertyChanged();
        }
    }

    public bool ApplianceHasNoTelemetry
    {
        get => _applianceHasNoTelemetry;
        set
        {
            if (_applianceHasNoTelemetry == value) return;

            _applianceHasNoTelemetry = value;
            OnPropertyChanged();
        }
    }


    public ObservableCollection<SfSegmentItem> ModeOptions
    {
        get => _modeOptions;
        set
        {
            if (Equals(_modeOptions, value)) return;

            _modeOptions = value;
            OnPropertyChanged();
        }
    }

    public int ModeOptionsSelectedIndex
    {
        get => _modeOptionsSelectedIndex;
        set
        {
            if (_modeOptionsSelectedIndex == value) return;

            _modeOptionsSelectedIndex = value;
            OnPropertyChanged();
        }
    }

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Creates each command, fills the two mode segments in the order that UpdateDisplay's index
    /// mapping expects, and creates a first token. That way the first refresh or mode change has a
    /// source it can cancel.
    /// </summary>
    public HotWaterOverviewPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService)
        : base(navigationService, popupService, apiService)
    {
        OpenApplianceSettingsCommand = new Command(ExecuteOpenApplianceSettingsCommand);
        RefreshCommand = new Command(ExecuteRefreshCommand);
        BoostSelectedCommand = new Command(ExecuteBoostSelectedCommand);
        NormalSelectedCommand = new Command(ExecuteNormalSelectedCommand);
        HolidaySelectedCommand = new Command(ExecuteHolidaySelectedCommand);
        InfoCommand = new Command(ExecuteInfoCommand);
        NeedHelpCommand = new Command(ExecuteNeedHelpCommand);

        ModeOptions = new ObservableCollection<SfSegmentItem>
        {
            new SfSegmentItem() { Text = LanguageResources.HomeUppercase },
            new SfSegmentItem() { Text = LanguageResources.HolidayUppercase }
        };
        ModeOptionsSelectedIndex = 0;

        tokenSource = new CancellationTokenSource();
        token = tokenSource.Token;
    }

    #endregion Constructor

    #region Public Methods

    /// <summary>
    /// Starts a server refresh unless one is already shown as running. IsRefreshing is set to true
    /// synchronously before the background task is queued, so a second press that arrives while the
    /// first refresh is still in flight returns at the guard.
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
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Handles values passed in by navigation. The zone is read before the appliance because the
    /// cache key uses SelectedZone.HubId. The appliance is then shown from the cache if an entry
    /// exists, and optionally refreshed from the server. A holiday length, if one arrived, is
    /// applied. Because this is async void, a fault after an await is logged here and does not
    /// reach the caller.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("selectedZone"))
            {
                SelectedZone = parameters.GetValue<Zone>("selectedZone");
            }

            if (parameters.ContainsKey("selectedAppliance"))
            {
                SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");

                // A missing key or a cache read failure yields an empty list through Catch, so
                // with no cached telemetry the display is not redrawn at this point.
                var heatingApplianceTelem = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone?.HubId}").Catch(Observable.Return(new List<ApplianceOverview>()));
                var appTelemForApp = heatingApplianceTelem?.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
                if (appTelemForApp != null)
                {
                    await UpdateDisplay();
                }
            }

            // Draws from the cache first so the screen is not stale while waiting, then marks the
            // screen as refreshing and starts the server fetch. This path does not check
            // IsRefreshing, unlike the refresh button.
            if (parameters.ContainsKey("refreshAppliance") && SelectedAppliance != null)
            {
                await UpdateDisplay();
                UpdateDisplayAsRefreshing();
                RefreshApplianceFromServer();

                parameters.Add("refreshStarted", true);
            }

            if (parameters.ContainsKey("holidayDaysSelected"))
            {
                // NumberOfDays is a byte, so the short is narrowed when the settings object is
                // built. For example, 14 days is sent as 14.
                var numberOfDays = parameters.GetValue<short>("holidayDaysSelected");

                newModeToApply = new ApplianceModeSettings { ApplianceModes = EApplianceModes.Holiday, Status = ApplianceModeStatus.Active, NumberOfDays = (byte)numberOfDays };
                //Always have this value as true so that it doesn't change the display when the value is only applied to the cache and not to the appliance itself
                await ApplyNewMode(true);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // Clearing makes each parameter act only once. A later call to ApplyQueryAttributes
            // with the same dictionary will not switch the appliance again, refresh again or
            // reapply the holiday.
            parameters.Clear();
        }
    }

    /// <summary>
    /// Cancels the shared token on teardown, so a background refresh that has not reached its
    /// cancellation checks stops before redrawing. A failure while cancelling is logged instead of
    /// being thrown.
    /// </summary>
    public override void Destroy()
    {
        try
        {
            base.Destroy();
            tokenSource?.Cancel();
        }
        catch (Exception ex)
        {
            Logger.LogEvent("Could not cancel token source. " + ex.Message);
        }
        base.Destroy();
    }

    /// <summary>
    /// Builds every displayed value on a worker thread from the appliance's cached telemetry, then assigns them
    /// together on the main thread. If building throws, the defaults below are still pushed. A null
    /// overview shows 0 baths, 0 showers, "0%", 0 litres and a temperature of 45.
    /// </summary>
    public override Task UpdateDisplay()
    {
        // Runs on a thread-pool task so that the blocking Wait on the cache does not stall the UI.
        // The returned task completes once the main-thread assignment is queued, not once it has
        // run, so awaiting this method does not guarantee that the properties have already
        // changed.
        return Task.Factory.StartNew(() =>
        {
            var modeOptionsSelectedIndex = 0;
            var inModeThatCanControl = false;
            var numberOfBaths = 0;
            var showPercent = false;
            var numberOfBathsLabel = LanguageResources.Baths;
            var numberOfShowers = 0;
            var numberOfShowersLabel = LanguageResources.Showers;
            var percentFull = "";
            var applianceHeatingUp = false;
            var maxCapacityString = "";
            // Every local starts at its null-overview value. If the try block throws part way
            // through, the values computed so far, plus these defaults, are still pushed to the
            // screen.
            var availableHotWater = 0;
            // This appliance's entry in the telemetry cache (null when there is none).
            var applianceOverview = BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone?.HubId}")
                .Catch(Observable.Return(new List<ApplianceOverview>())).Wait()?.FirstOrDefault(x => x.ApplianceId == SelectedAppliance?.ApplianceId);
            var applianceHasNoTelmetry = false;

            var applianceInBoostMode = false;
            var applianceInHolidayMode = false;
            var applianceInShutdownMode = false;
            var applianceInStandaloneMode = false;
            var applianceInHygieneMode = false;
            var temperatureToDisplay = "";
            var holidayDaysLabel = "";

            try
            {
                modeOptionsSelectedIndex = 0;

                // The selected segment and the control flag come only from the reported mode.
                // Holiday selects index 1, boost and normal keep index 0, and any other mode or a
                // null overview turns control off.
                switch (applianceOverview?.ApplianceModes)
                {
                    case EApplianceModes.Holiday:
                        {
                            inModeThatCanControl = true;
                            modeOptionsSelectedIndex = 1;
                            break;
                        }
                    case EApplianceModes.Boost:
                        {
                            inModeThatCanControl = true;
                            break;
                        }
                    case EApplianceModes.Normal:
                        {
                            inModeThatCanControl = true;
                            break;
                        }
                    default:
                        {
                            inModeThatCanControl = false;
                            break;
                        }
                }

                // Integer division floors the result. For example, 124 litres gives 124/55 = 2
                // baths and 124/25 = 4 showers, while 54 litres gives 0 baths labelled with the
                // plural.
                numberOfBaths = (applianceOverview?.AvailableHotWater ?? 0) / 55;
                // Baths (55 l) and showers (25 l) are counted from the litres available; the
                // percentage is shown only when the cylinder reports its capacity.
                showPercent = applianceOverview?.Capacity > 0;
                numberOfBathsLabel = numberOfBaths == 1 ? LanguageResources.Bath : LanguageResources.Baths;
                numberOfShowers = (applianceOverview?.AvailableHotWater ?? 0) / 25;
                numberOfShowersLabel = numberOfShowers == 1 ? LanguageResources.Shower : LanguageResources.Showers;
                // For example, 124 litres of a 200 litre cylinder gives "62%", and a null overview
                // gives "0%".
                percentFull = $"{(applianceOverview?.Capacity > 0 ? Math.Min(100, applianceOverview.AvailableHotWater.GetValueOrDefault() * 100 / applianceOverview.Capacity.Value) : 0)}%";
                applianceHeatingUp = applianceOverview?.HeatingUp ?? false;
                // When Capacity is null, nothing follows the label apart from the separating
                // space.
                maxCapacityString = $"{LanguageResources.MaxCapacityUppercase} {applianceOverview?.Capacity}";
                availableHotWater = applianceOverview?.AvailableHotWater ?? 0;

                //Edge cases for modes
                applianceInBoostMode = applianceOverview?.ApplianceModes == EApplianceModes.Boost;
                applianceInHolidayMode = applianceOverview?.ApplianceModes == EApplianceModes.Holiday;
                applianceInShutdownMode = applianceOverview?.ApplianceModes == EApplianceModes.Shutdown;
                // Eco is grouped with standalone for display, so both set the same flag.
                applianceInStandaloneMode = applianceOverview?.ApplianceModes == EApplianceModes.Standalone || applianceOverview?.ApplianceModes == EApplianceModes.Eco;
                applianceInHygieneMode = applianceOverview?.ApplianceModes == EApplianceModes.Hygiene;

                //Temperatures are always transmitted in Celcius
                temperatureToDisplay = $"{applianceOverview?.ActiveSetPointTemperature ?? 45}";

                // The label is reset on every update, so it returns to zero days once the
                // telemetry stops reporting scheduled holiday days.
                holidayDaysLabel = "0 " + LanguageResources.DaysSwitchOffUppercase;
                // A null overview or null HolidayNumOfDays compares as false, so this block is
                // skipped.
                if (applianceOverview?.HolidayNumOfDays > 0)
                {
                    //If the display is "in boost" mode when a holiday is scheduled then need to show "mode off" on the display
                    applianceInBoostMode = false;
                    applianceInHolidayMode = true;

                    // For example, a boost report with HolidayNumOfDays 3 shows holiday active
                    // with a 3-day label. ModeOptionsSelectedIndex stays at 0, because it is set
                    // only from the reported mode.
                    holidayDaysLabel = $"{applianceOverview.HolidayNumOfDays} {LanguageResources.DaysSwitchOffUppercase}";
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(UpdateDisplay), nameof(HotWaterOverviewPageViewModel));
            }

            // Read by the holiday command: it opens the holiday settings only while not in holiday.
            _showHolidaySettings = !applianceInHolidayMode;

            // All bound properties are assigned in one main-thread callback, so the view never
            // sees some new values mixed with old ones. Each setter raises a change only when its
            // value actually differs.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // The index is assigned before the callback runs, so the callback sees the new
                    // selection.
                    ModeOptionsSelectedIndex = modeOptionsSelectedIndex;
                    SetSelectedIndexAction?.Invoke();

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
                    ApplianceInBoostMode = applianceInBoostMode;
                    ApplianceInHolidayMode = applianceInHolidayMode;
                    ApplianceInShutdownMode = applianceInShutdownMode;
                    ApplianceInStandaloneMode = applianceInStandaloneMode;
                    ApplianceInHygieneMode = applianceInHygieneMode;
                    TemperatureToDisplay = temperatureToDisplay;
                    HolidayDaysLabel = holidayDaysLabel;
                    // The log reads ApplianceOverview after it has been assigned in this callback,
                    // so it reports the newly drawn mode.
                    Logger.LogEvent($"Successfully updated display. Mode: {ApplianceOverview?.ModeToDisplay} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(UpdateDisplay), nameof(HotWaterOverviewPageViewModel));
                }
            });
        });
    }

    /// <summary>
    /// Returning to the app triggers the same guarded refresh as the button, so it does nothing
    /// while a refresh is already running.
    /// </summary>
    public override void OnResume(object recipient, OnResumeMessage sender)
    {
        base.OnResume(recipient, sender);

        try
        {
            ExecuteRefreshCommand(null);
        }
        catch (Exception ex)
        {
            HandleError(ex, nameof(OnResume), nameof(HotWaterOverviewPageViewModel));
        }
    }

    #endregion Public Methods

    #region Private Methods

    /// <summary>
    /// CanNavigate blocks repeated taps while this runs. The returned browser task is discarded, so
    /// the finally restores CanNavigate right away, and the catch only sees exceptions thrown
    /// before OpenAsync returns its task.
    /// </summary>
    private void ExecuteNeedHelpCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the need help button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        if (!CanNavigate)
            return;

        CanNavigate = false;
        try
        {
            Logger.LogEvent($"Launching ApplianceNotRespondingHelp in browser.");
            _ = Browser.OpenAsync(new Uri("https://www.heatcontrol.example/iot/ApplianceNotRespondingHelp"));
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

    private void UpdateDisplayAsRefreshing()
    {
        Logger.LogEvent($"Executing {nameof(UpdateDisplayAsRefreshing)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        IsRefreshing = true;
    }

    /// <summary>
    /// Opens the information cards for the cylinder statistics. CanNavigate stays false until
    /// navigation completes or fails, so repeated taps cannot push the page twice.
    /// </summary>
    private async void ExecuteInfoCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the info button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        if (!CanNavigate)
            return;

        CanNavigate = false;
        
        try
        {
            var param = new Dictionary<string, object>
            {
                { "cardsList", InfoCardLists.HelpCylinderStats },
            };
            Logger.LogEvent($"Navigating to InfoCardPageViewModel Info card type: {nameof(InfoCardLists.HelpCylinderStats)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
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

    /// <summary>
    /// Passes clones of the appliance and overview so the settings page cannot change this page's
    /// objects. If either object or SelectedZone is null, building the dictionary throws; the
    /// exception is logged and CanNavigate is restored.
    /// </summary>
    private async void ExecuteOpenApplianceSettingsCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the open appliance settings button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        if (!CanNavigate)
            return;

        CanNavigate = false;

        try
        {
            var param = new Dictionary<string, object>
            {
                { "selectedAppliance", SelectedAppliance.Clone() },
                { "hubId", SelectedZone.HubId },
                { "applianceOverview", ApplianceOverview.Clone() },
            };

            await NavigationService.NavigateAsync("HotWaterSettingsPage", param);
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

    /// <summary>
    /// Fetches telemetry for this one appliance on a background task that is not awaited, stores it
    /// in the cache and redraws. Cancelling the previous token first makes any older refresh stop
    /// at its next check. Cancellation ends the task silently, any other failure goes to
    /// HandleError, and in every case IsRefreshing is cleared on the main thread.
    /// </summary>
    private void RefreshApplianceFromServer()
    {
        Logger.LogEvent($"Executing {nameof(RefreshApplianceFromServer)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        CancelRunningTaskAndCreateNewToken();
        var test = Task.Factory.StartNew(async () => 
        {
            try
            {
                // Copy the token in case it gets changed by another operation
                var capturedToken = token;
                // Dereferences SelectedAppliance and SelectedZone without null checks. If either
                // is null, the exception skips the inner try and reaches the outer catch, so the
                // display is not redrawn.
                var applianceIds = new List<string> { SelectedAppliance.ApplianceId };
                try
                {
                    Logger.LogEvent($"Calling API to refresh HW appliance from server. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                    var heatingApplianceTelem = await _apiService.GetApplianceOverview(SelectedZone.HubId, applianceIds);
                    Logger.LogEvent($"API returned {heatingApplianceTelem.Count} telem items. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                    capturedToken.ThrowIfCancellationRequested();
                    await UpdateTelemetryInCacheForAppliances(SelectedZone.HubId, applianceIds, heatingApplianceTelem);
                }
                catch (Exception ex)
                {
                    // If the exception fired is from the cancellation token then throw it and replan the actual refresh
                    if (ex is OperationCanceledException)
                        throw;

                    // Otherwise there is a problem retrieving the telemetry from the cloud so remove the cache for this.
                    // If there is nothing for this type that will cause the heating telem to be removed so that it can be
                    // repopulated.
                    Logger.LogEvent($"Telem not returned for HW appliance. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                    // Removing the cached entry means the UpdateDisplay call below finds nothing
                    // and shows the null-overview defaults instead of outdated values.
                    await RemoveTelemetryInCacheForAppliances(SelectedZone.HubId, applianceIds);
                    Logger.LogException(ex);
                }

                // All operations after this point will not be cancelled because it is bad practise
                capturedToken.ThrowIfCancellationRequested();
                await UpdateDisplay();
            }
            catch (Exception ex)
            {
                if (ex is not OperationCanceledException)
                    HandleError(ex, nameof(RefreshApplianceFromServer), nameof(HotWaterOverviewPageViewModel));
            }
            finally
            {
                // Switch the refreshing to false after all the display updates have been done.
                MainThread.BeginInvokeOnMainThread(() => 
                {
                    IsRefreshing = false;
                });
            }
        });
    }

    /// <summary>
    /// Sends newModeToApply for this appliance through the base class, with the flag deciding
    /// whether the screen shows refreshing and whether the display and cache are updated before the
    /// appliance replies. Calling CancelRunningTaskAndCreateNewToken first stops a running refresh
    /// from redrawing old telemetry over the change. Cancellation is swallowed, other exceptions
    /// reach the calling command, and IsRefreshing is always cleared.
    /// </summary>
    private async Task ApplyNewMode(bool updateDisplayAndCacheBeforeApplianceReplies = true)
    {
        if (newModeToApply == null)
            return;

        Logger.LogEvent($"Executing {nameof(ApplyNewMode)}. Mode: {newModeToApply?.ApplianceModes} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
        CancelRunningTaskAndCreateNewToken();

        try
        {
            if (updateDisplayAndCacheBeforeApplianceReplies)
            {
                UpdateDisplayAsRefreshing();
            }

            var applianceIds = new List<string> { SelectedAppliance.ApplianceId };
            await SetModeForHWAppliances(newModeToApply, SelectedZone.HubId, applianceIds, token, updateDisplayAndCacheBeforeApplianceReplies);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Switch the refreshing to false after all the display updates have been done.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Toggles boost based on the displayed state. In boost it requests normal; otherwise it
    /// requests boost at the overview's boost temperature, or at 45 when that temperature is null.
    /// When ApplianceOverview is null, the boost branch throws and the exception is only logged.
    /// </summary>
    private async void ExecuteBoostSelectedCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the boost button. NewModeToApply: {(ApplianceInBoostMode ? EApplianceModes.Normal : EApplianceModes.Boost)} Boost Temp: {ApplianceOverview?.BoostTemperatureString} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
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
                var selectedBoostTemp = ApplianceOverview.BoostTemperature ?? 45;

                newModeToApply = new ApplianceModeSettings 
                { 
                    ApplianceModes = EApplianceModes.Boost, 
                    Status = ApplianceModeStatus.Active, 
                    Temperature = selectedBoostTemp 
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
    /// Only leaves holiday. When the screen is not showing holiday, pressing normal sends nothing.
    /// </summary>
    private async void ExecuteNormalSelectedCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the normal button. NewModeToApply: {EApplianceModes.Normal} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");

        try
        {
            if (ApplianceInHolidayMode)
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

    /// <summary>
    /// Cancels any running refresh even when it does not navigate. It opens the holiday settings
    /// only while _showHolidaySettings is true. The holiday itself is applied later, when a
    /// holidayDaysSelected value arrives in ApplyQueryAttributes.
    /// </summary>
    private async void ExecuteHolidaySelectedCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the holiday button. NewModeToApply: {EApplianceModes.Holiday} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");

        if (!CanNavigate)
            return;

        try
        {
            CanNavigate = false;

            CancelRunningTaskAndCreateNewToken();
            
            if (_showHolidaySettings)
            {
                var param = new Dictionary<string, object>
                {
                    { "holidaySettingsMode", HolidaySettingsMode.HWC },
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

    /// <summary>
    /// Cancels first and creates the new source second. If the order were reversed, Cancel would
    /// hit the new source, the old operation would keep running, and the next one would start
    /// already cancelled. A failed Cancel is logged and a new token is still created; any later
    /// failure goes to HandleError and leaves the previous pair in place.
    /// </summary>
    private void CancelRunningTaskAndCreateNewToken()
    {
        try
        {
            try
            {
                tokenSource?.Cancel();
            }
            catch (Exception ex)
            {
                Logger.LogEvent("Could not cancel token source. " + ex.Message);
            }
            tokenSource = new CancellationTokenSource();
            token = tokenSource.Token;
        }
        catch (Exception ex)
        {
            HandleError(ex, nameof(CancelRunningTaskAndCreateNewToken), nameof(HotWaterOverviewPageViewModel));
        }
    }

    #endregion Private Methods
}
