/*
 * Drives the overview page for one heating appliance in a zone. It reads cached telemetry from the
 * Akavache LocalMachine store and turns the current mode into icons, texts and flags that the page
 * binds to. It sends mode or setpoint changes through helpers of the base class.
 * ApplyQueryAttributes sets SelectedZone and SelectedAppliance from the navigation parameters
 * first, because UpdateDisplay, refreshes and mode changes all read their ids. Server refreshes
 * and schedule lookups run on background tasks that write the cache and then rebuild the display,
 * and the final property assignments are marshalled through MainThread.BeginInvokeOnMainThread. A
 * single CancellationTokenSource is replaced before each refresh or mode change, so an earlier
 * refresh that is still running throws on its captured token instead of redrawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using FenvoVex.Model;
using System.Windows.Input;
using System.Threading;
using FenvoVex.Services.Interfaces;
using FenvoVex.Common.Constants;
using FenvoVex.Views;
using MessengerTypes = FenvoVex.Common.Constants.MessengerTypes;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using Constants = FenvoVex.Common.Constants.Constants;
using FenvoVex.Views.Dialogs;
using FenvoVex.Model.Common;
using System.Collections.Generic;
using Akavache;
using System.Reactive.Linq;
using System.Net;
using System.Reactive.Subjects;
using System.Windows.Input;
using FenvoVex.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Syncfusion.Maui.Carousel;
using TimeZoneConverter;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// Holds the state for one appliance. CanNavigate, Logger, HandleError and the send helpers
    /// (SetModeForAppliances, UpdateSetpointTemperatureForAppliances and the telemetry cache update
    /// and removal) are inherited from BaseViewModelApplianceCommunication, since they are called
    /// here without being declared.
    /// </summary>
    public class ApplianceOverviewPageViewModel : BaseViewModelApplianceCommunication
    {
        /// <summary>
        /// Gate checked by ExecuteEnterEditModeCommand. UpdateDisplay resets it to true on every
        /// pass. The Frost case and the outside-period branches of UpdateTimerDisplay set it false.
        /// UpdateTimerDisplay runs later on a background task, so the value can change after
        /// UpdateDisplay has already returned.
        /// </summary>
        private bool _allowEditTemp = true;
        /// <summary>
        /// When true, GetScheduleInfo still draws the cached schedule but then also fetches it
        /// through GetTimerDetailsFromServer. It is set by a refresh, by the refreshTimerDetails
        /// parameter and by each timer program choice. It is cleared only after server details have
        /// been saved to the cache.
        /// </summary>
        private bool _loadTimerModeDetailsFromApplianceWhenNeededForDisplay;
        /// <summary>
        /// Request that ApplyNewMode sends. Every caller overwrites it immediately before calling,
        /// so it only describes the request in progress.
        /// </summary>
        private ApplianceModeSettings _newModeToApply = new ApplianceModeSettings();
        /// <summary>
        /// Backing field for ApplianceOverview. UpdateDisplay writes it directly on its own thread
        /// and again through the property on the main thread.
        /// </summary>
        private ApplianceOverview _applianceOverview;
        /// <summary>
        /// Next timer period from the last UpdateTimerDisplay. ExecuteAdvanceButtonCommand uses its
        /// temperature when no period is active.
        /// </summary>
        private Period _nextPeriod;
        /// <summary>
        /// Every whole degree from MinValue to MaxValue inclusive, rebuilt by UpdateTempRange.
        /// Carousel positions index into it, e.g. the range 7..30 gives 24 entries and index 14
        /// means 21.
        /// </summary>
        private List<int> _temperatureRangeList = new List<int>();
        /// <summary>
        /// Token given to SetModeForAppliances and captured by RefreshApplianceFromServer. It is
        /// always replaced together with _tokenSource by CancelRunningTaskAndCreateNewToken.
        /// </summary>
        private CancellationToken _token;
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Backing store for UpcomingTimerPeriodsToday. It is replaced whole rather than edited, so
        /// the list height setter runs.
        /// </summary>
        private ObservableCollection<Period> _upcomingTimerPeriodsToday = new ObservableCollection<Period>();
        private ObservableCollection<Period> _upcomingTimerPeriodsTomorrow = new ObservableCollection<Period>();
        /// <summary>
        /// Wires each command to its handler, builds the default 7..30 temperature list and creates
        /// the first cancellation source. The page is usable before any query parameters arrive.
        /// </summary>
        public ApplianceOverviewPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService) :
            base(navigationService, popupService, apiService)
        {
            OpenApplianceSettingsCommand = new Command(ExecuteOpenApplianceSettingsCommand);
            TemperatureChangedCommand = new Command(ExecuteTemperatureChangedCommand);
            RefreshCommand = new Command(ExecuteRefreshCommand);
            EnterEditTempModeCommand = new Command(ExecuteEnterEditModeCommand);
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);
            ModeSummaryButtonCommand = new Command(ExecuteModeSummaryButtonCommand);
            AdvanceButtonCommand = new Command(ExecuteAdvanceButtonCommand);
            SelectModeButtonCommand = new Command(ExecuteSelectModeButtonCommand);
            BoostSelectedCommand = new Command(ExecuteBoostSelectedCommand);
            EditTemperatureButtonCommand = new Command(ExecuteEditTemperatureButtonCommand);

            // These bounds equal the MinValue and MaxValue initializers. ApplyQueryAttributes
            // rebuilds the list if either bound is passed in.
            UpdateTempRange(7, 30);

            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;
        }

        #region Commands
        /// <summary>
        /// Each command property uses the field keyword backing store and raises PropertyChanged
        /// only when the reference changes. The constructor assigns each one once.
        /// </summary>
        public ICommand OpenApplianceSettingsCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(OpenApplianceSettingsCommand));
            }
        }


        public ICommand BoostSelectedCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(BoostSelectedCommand));
            }
        }

        public ICommand RefreshCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(RefreshCommand));
            }
        }

        public ICommand TemperatureChangedCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(TemperatureChangedCommand));
            }
        }

        public ICommand EnterEditTempModeCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(EnterEditTempModeCommand));
            }
        }

        public ICommand EditTemperatureButtonCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(EditTemperatureButtonCommand));
            }
        }


        public ICommand NeedHelpCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(NeedHelpCommand));
            }
        }

        public ICommand ModeSummaryButtonCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(ModeSummaryButtonCommand));
            }
        }

        public ICommand SelectModeButtonCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(SelectModeButtonCommand));
            }
        }

        public ICommand AdvanceButtonCommand
        {
            get => field;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(AdvanceButtonCommand));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Drives the refreshing indicator and also acts as the re-entry guard in
        /// ExecuteRefreshCommand. UpdateDisplayAsRefreshing sets it true. It is reset in the
        /// finally blocks of ApplyNewMode, UpdateSetpointTemperature and the refresh task.
        /// </summary>
        public bool IsRefreshing
        {
            get => field;
            set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Its ApplianceId picks the entry in the hub telemetry list and forms the per-appliance
        /// schedule cache key. Most methods dereference it without a null check, so
        /// ApplyQueryAttributes must set it before commands, refreshes or mode changes run.
        /// </summary>
        public Appliance SelectedAppliance
        {
            get => field;
            set
            {
                if(Equals(field, value)) return;

                field = value; 
                OnPropertyChanged(nameof(SelectedAppliance));
            }
        }

        /// <summary>
        /// Supplies HubId for the ApplianceTelemetry cache key and every API call. It also supplies
        /// ZoneName for the boost and away settings pages.
        /// </summary>
        public Zone SelectedZone
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;
                OnPropertyChanged(nameof(SelectedZone));
            }
        }

        /// <summary>
        /// Icon name derived from the zone's icon by ApplyQueryAttributes, with a fixed fallback
        /// when that fails.
        /// </summary>
        public string ZoneIcon
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ZoneIcon));
            }
        }

        /// <summary>
        /// Room temperature text with a degree sign that UpdateDisplay appends. It shows "--˚" when
        /// the telemetry has no reading.
        /// </summary>
        public string ZoneTemperature
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ZoneTemperature));
            }
        }

        /// <summary>
        /// Mode icon resource name. UpdateDisplay sets it from the telemetry mode, and the edit
        /// paths replace it while the temperature is being chosen.
        /// </summary>
        public string ModeIconToDisplay
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ModeIconToDisplay));
            }
        }

        public string ModeNameToDisplay
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ModeNameToDisplay));
            }
        }

        /// <summary>
        /// Secondary mode line, such as the timer program name or the away end time, uppercased by
        /// UpdateDisplay. The edit paths blank it.
        /// </summary>
        public string ExtraModeDetailsToDisplay
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ExtraModeDetailsToDisplay));
            }
        }

        /// <summary>
        /// True only while the cached telemetry shows Boost. ExecuteBoostSelectedCommand uses it to
        /// choose between stopping a boost and opening the boost settings.
        /// </summary>
        public bool ApplianceInBoostMode
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(ApplianceInBoostMode));
            }
        }

        /// <summary>
        /// Set by the Away case of UpdateDisplay and cleared by UpdateDisplayForEditMode when
        /// editing starts.
        /// </summary>
        public bool ApplianceInAwayMode
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(ApplianceInAwayMode));
            }
        }

        /// <summary>
        /// Replaced by UpdateBackgroundColourBasedOnTempValue with an entry from
        /// Constants.TemperatureColourList. The initializer only covers the time before the first
        /// update.
        /// </summary>
        public Color BackgroundColor
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        } = Color.FromArgb("#FF2F3F51");

        /// <summary>
        /// Gradient start colour. UpdateBackgroundColourBasedOnTempValue resets it to a fixed value
        /// on each call, unlike BackgroundColor, which follows the temperature.
        /// </summary>
        public Color StartColor
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;
                OnPropertyChanged(nameof(StartColor));
            }
        } = Color.FromArgb("#FF2F3F51");

        public Color EndColor
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;
                OnPropertyChanged(nameof(EndColor));
            }
        } = Color.FromArgb("#FF2F3F51");

        /// <summary>
        /// Carousel position as an index into _temperatureRangeList.
        /// SetTempIndexBasedOnSelectedTempValue turns a temperature into a position, and
        /// ExecuteTemperatureChangedCommand turns a position back into a temperature.
        /// </summary>
        public int SelectedTemperatureIndex
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(SelectedTemperatureIndex));
            }
        }

        /// <summary>
        /// Setpoint in whole degrees. The value 255 is special-cased by the index and colour
        /// helpers, and the Advance command sends it for two appliance types.
        /// </summary>
        public short SelectedTemperatureValue
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(SelectedTemperatureValue));
            }
        }

        /// <summary>
        /// Setpoint text taken from the telemetry's SetpointToDisplay rather than from
        /// SelectedTemperatureValue. The two can therefore differ.
        /// </summary>
        public string TemperatureToDisplay
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(TemperatureToDisplay));
            }
        }

        /// <summary>
        /// Lower bound of the selectable range. Setting it alone does not rebuild
        /// _temperatureRangeList; only UpdateTempRange does that.
        /// </summary>
        public int MinValue
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(MinValue));
            }
        } = 7;

        /// <summary>
        /// Upper bound of the selectable range. Values above it are clamped to the last carousel
        /// index by SetTempIndexBasedOnSelectedTempValue.
        /// </summary>
        public int MaxValue
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(MaxValue));
            }
        } = 30;

        /// <summary>
        /// True while the user is choosing a new setpoint. In that state
        /// ExecuteTemperatureChangedCommand reclassifies the mode, the back command returns to the
        /// overview instead of leaving, and mode selection and boost do nothing. UpdateDisplay
        /// clears it on every redraw.
        /// </summary>
        public bool InEditTempMode
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(InEditTempMode));
            }
        }

        /// <summary>
        /// Mode the pending edit will apply, read by ExecuteEditTemperatureButtonCommand. Turning
        /// the carousel can move it among Manual, Eco and Frost.
        /// </summary>
        public Mode EditMode
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(EditMode));
            }
        }

        /// <summary>
        /// Uses SetProperty instead of the field pattern. UpdateDisplay first writes the backing
        /// field directly, so its later assignment here finds an equal value and returns early.
        /// That is why UpdateDisplay raises PropertyChanged for it explicitly.
        /// </summary>
        public ApplianceOverview ApplianceOverview
        {
            get => _applianceOverview;
            set
            {
                if (Equals(_applianceOverview, value)) return;

                SetProperty(ref _applianceOverview, value);
            }
        }

        /// <summary>
        /// True when the cached hub list has no entry for this appliance. UpdateDisplay then skips
        /// the background colour update.
        /// </summary>
        public bool ApplianceHasNoTelemetry
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(ApplianceHasNoTelemetry));
            }
        }


        /// <summary>
        /// Shows the heating or setback status row. It is turned on for Boost and by
        /// UpdateTimerDisplay, and hidden by the Away, Eco, Frost and Manual cases.
        /// </summary>
        public bool ShowComfortOrSetbackStatus
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(ShowComfortOrSetbackStatus));
            }
        }

        /// <summary>
        /// Label of the status row: heating or setback.
        /// </summary>
        public string ComfortOrSetbackText
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ComfortOrSetbackText));
            }
        }

        /// <summary>
        /// Value of the status row, ON or OFF, paired with ComfortOrSetbackText.
        /// </summary>
        public string ComfortOrSetbackStatusText
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ComfortOrSetbackStatusText));
            }
        }

        /// <summary>
        /// Summary sentence for non-timer modes, e.g. the boost target or that schedules are
        /// disabled. It stays empty for timer modes.
        /// </summary>
        public string ModeSummaryText
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ModeSummaryText));
            }
        }

        /// <summary>
        /// Label of the summary button. Its action is chosen separately in
        /// ExecuteModeSummaryButtonCommand from the displayed mode, not from this text.
        /// </summary>
        public string ModeSummaryButtonText
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(ModeSummaryButtonText));
            }
        }


        /// <summary>
        /// Visible only for the Away, Boost, Eco, Frost and Manual cases of UpdateDisplay.
        /// </summary>
        public bool ModeSummaryVisible
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(ModeSummaryVisible));
            }
        }


        /// <summary>
        /// Only UpdateTimerDisplay sets it true. Each non-timer case of UpdateDisplay hides it.
        /// </summary>
        public bool TimerModeSummaryVisible
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(TimerModeSummaryVisible));
            }
        }

        /// <summary>
        /// Whether the timer panel treats a period as running. During an Advance it is forced false
        /// inside a period.
        /// </summary>
        public bool HasActiveCurrentPeriod
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(HasActiveCurrentPeriod));
            }
        }

        /// <summary>
        /// Heating on or off sentence with the relevant start or end time, built by
        /// UpdateTimerDisplay.
        /// </summary>
        public string TimerHeatingOnOffSummary
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(TimerHeatingOnOffSummary));
            }
        }

        /// <summary>
        /// Turn-on-now or turn-off-now label, chosen from the same period state as the summary.
        /// </summary>
        public string AdvanceButtonText
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(AdvanceButtonText));
            }
        }

        /// <summary>
        /// Pixel height for the today list, kept as 68 per period by the UpcomingTimerPeriodsToday
        /// setter.
        /// </summary>
        public int UpcomingPeriodsListHeight
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(UpcomingPeriodsListHeight));
            }
        }

        public int UpcomingPeriodsTomorrowListHeight
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(UpcomingPeriodsTomorrowListHeight));
            }
        }

        /// <summary>
        /// Confirmation prompt for the pending edit. It is set from the edit mode and changes when
        /// turning the carousel moves the mode between Manual, Eco and Frost.
        /// </summary>
        public string EditConfirmationText
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;

                field = value;
                OnPropertyChanged(nameof(EditConfirmationText));
            }
        }

        /// <summary>
        /// True when UpdateTimerDisplay receives no schedule details.
        /// </summary>
        public bool TimerDetailsLoadError
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(TimerDetailsLoadError));
            }
        }


        /// <summary>
        /// Mirrors HasLock from the cached telemetry. The edit, mode, summary, advance and boost
        /// handlers return early when it is set.
        /// </summary>
        public bool ApplianceIsLocked
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(ApplianceIsLocked));
            }
        }

        /// <summary>
        /// Replacing the collection also sets UpcomingPeriodsListHeight to 68 per period, e.g. 3
        /// periods give 204. Edits inside the same collection do not update the height, so
        /// UpdateTimerDisplay always assigns a new collection.
        /// </summary>
        public ObservableCollection<Period> UpcomingTimerPeriodsToday
        {
            get => _upcomingTimerPeriodsToday;
            set
            {
                if(Equals(_upcomingTimerPeriodsToday, value)) return;

                SetProperty(ref _upcomingTimerPeriodsToday, value);

                UpcomingPeriodsListHeight = value != null ? value.Count * 68 : 0;
            }
        }

        /// <summary>
        /// Same rule as the today list, feeding UpcomingPeriodsTomorrowListHeight, e.g. 2 periods
        /// give 136.
        /// </summary>
        public ObservableCollection<Period> UpcomingTimerPeriodsTomorrow
        {
            get => _upcomingTimerPeriodsTomorrow;
            set
            {
                if(Equals(_upcomingTimerPeriodsTomorrow, value)) return;

                SetProperty(ref _upcomingTimerPeriodsTomorrow, value);

                UpcomingPeriodsTomorrowListHeight = value != null ? value.Count * 68 : 0;
            }
        }

        /// <summary>
        /// Active timer period from the last UpdateTimerDisplay, or null outside a period.
        /// ExecuteAdvanceButtonCommand uses it to choose the advance temperature.
        /// </summary>
        public Period CurrentPeriod
        {
            get => field;
            set
            {
                if(Equals(field, value)) return;

                field = value;

                OnPropertyChanged(nameof(CurrentPeriod));
            }
        }


        /// <summary>
        /// Set true by the first UpdateDisplay that reaches the main thread. Before that, carousel
        /// moves change the temperature value but not the background.
        /// </summary>
        public bool LoadComplete
        {
            get => field;
            set
            {
                if (field == value) return;

                field = value;
                OnPropertyChanged(nameof(LoadComplete));
            }
        }


        /// <summary>
        /// Carousel labels, one per degree from MinValue to MaxValue, added when the loadCarousel
        /// parameter arrives. Entries are appended without clearing, so the content depends on what
        /// is already in the collection.
        /// </summary>
        public ObservableCollection<SfCarouselItem> CollectionOfItems
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;

                field = value;

                OnPropertyChanged(nameof(CollectionOfItems));
            }
        } = new ObservableCollection<SfCarouselItem>();
        #endregion
        /// <summary>
        /// Starts a background refresh unless IsRefreshing is already set. It marks the page as
        /// refreshing and asks the next schedule lookup to query the appliance too. It returns
        /// without waiting, and RefreshApplianceFromServer clears IsRefreshing on the main thread
        /// when it ends.
        /// </summary>
        public void ExecuteRefreshCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the refresh button. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}",this);

            try
            {
                // IsRefreshing doubles as the in-progress guard, so repeated taps or a resume
                // during a refresh do nothing.
                if (IsRefreshing) return;

                UpdateDisplayAsRefreshing();

                // After a manual refresh, the timer schedule is fetched from the appliance as well
                // as drawn from cache.
                _loadTimerModeDetailsFromApplianceWhenNeededForDisplay = true;

                RefreshApplianceFromServer();
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
        }
        /// <summary>
        /// Handles each recognised navigation key in a fixed order: zone, range, carousel, refresh
        /// flag, appliance, mode results, then refresh. A mode result therefore sees the zone and
        /// appliance already set when both arrive together. As async void, the caller does not
        /// wait, and exceptions are only logged here.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                try
                {
                    if (parameters.ContainsKey("selectedZone"))
                    {
                        SelectedZone = parameters.GetValue<Zone>("selectedZone");

                        try
                        {
                            // Inserts "zonescr_" after the third character of the zone's icon
                            // name, e.g. "ic_sofa" becomes "ic_zonescr_sofa". A null icon or one
                            // shorter than three characters throws and falls back to the fixed
                            // icon.
                            ZoneIcon = SelectedZone.Icon.Insert(3, "zonescr_");
                        }
                        catch
                        {
                            ZoneIcon = "ic_zonescr_sofa";
                        }
                    }

                    // Either bound alone rebuilds the range, using the current value of the other,
                    // e.g. only maxValue 18 gives 7..18 while MinValue is still 7.
                    if (parameters.ContainsKey("minValue") || parameters.ContainsKey("maxValue"))
                    {
                        if (parameters.ContainsKey("minValue"))
                        {
                            MinValue = parameters.GetValue<int>("minValue");
                        }

                        if (parameters.ContainsKey("maxValue"))
                        {
                            MaxValue = parameters.GetValue<int>("maxValue");
                        }

                        UpdateTempRange(MinValue, MaxValue);
                    }

                    if (parameters.ContainsKey("loadCarousel"))
                    {
                        // Builds one centred white label per degree, so carousel position i shows
                        // MinValue + i, matching _temperatureRangeList.
                        for (var i = MinValue; i <= MaxValue; i++)
                        {
                            CollectionOfItems.Add(new SfCarouselItem
                            {
                                ItemContent = new Label
                                {
                                    Text = i.ToString(),
                                    FontSize = 85,
                                    TextColor = Colors.White,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center
                                }
                            });
                        }
                    }

                    if (parameters.ContainsKey("refreshTimerDetails"))
                    {
                        // Lets a caller ask that the next schedule display also query the
                        // appliance.
                        _loadTimerModeDetailsFromApplianceWhenNeededForDisplay = true;
                    }

                    if (parameters.ContainsKey("selectedAppliance"))
                    {
                        SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");

                        // Later log entries are tagged with this appliance id until the back
                        // command clears it.
                        Logger.CurrentSelectedApplianceId = SelectedAppliance.ApplianceId;

                        // Telemetry is cached per hub as one list under "ApplianceTelemetry" plus
                        // the hub id. A missing key or a read error becomes an empty list through
                        // Catch.
                        var applianceOverviews = await BlobCache.LocalMachine
                            .GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone?.HubId}")
                            .Catch(Observable.Return(new List<ApplianceOverview>()));

                        applianceOverviews = applianceOverviews ?? new List<ApplianceOverview>();

                        var applianceOverview = applianceOverviews.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
                        // Draws from cache only when this appliance already has an entry.
                        // Otherwise the fields keep their previous values until another path calls
                        // UpdateDisplay.
                        if (applianceOverview != null)
                        {
                            await UpdateDisplay();
                        }
                    }

                    // This result carries only a duration, so the boost is sent at a fixed 21
                    // degrees.
                    if (parameters.ContainsKey("boostDurationPopupResult"))
                    {
                        var result = parameters.GetValue<short>("boostDurationPopupResult");

                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Boost,
                            Status = ApplianceModeStatus.Active,
                            Time = result,
                            Temperature = 21
                        };

                        await ApplyNewMode();
                    }

                    // Boost with both duration and temperature taken from the returned result.
                    if (parameters.ContainsKey("selectBoostModeSettingsResult"))
                    {
                        var boostResult = parameters.GetValue<SelectBoostModeSettingsResult>("selectBoostModeSettingsResult");

                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Boost,
                            Status = ApplianceModeStatus.Active,
                            Time = boostResult.Duration,
                            Temperature = boostResult.Temperature
                        };

                        await ApplyNewMode();
                    }

                    // Away with the chosen temperature and end date and time. ApplyNewMode shows
                    // the spinner because the default flag is true.
                    if (parameters.ContainsKey("selectAwayModeSettingsResult"))
                    {
                        var awayResult = parameters.GetValue<SelectAwayModeSettingsResult>("selectAwayModeSettingsResult");

                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Away,
                            Status = ApplianceModeStatus.Active,
                            Temperature = awayResult.Temperature,
                            Date = awayResult.AwayUntil
                        };

                        await ApplyNewMode();
                    }

                    // Draws the cached state at once, then shows the spinner and starts a server
                    // refresh that redraws when it returns. It is only honoured once
                    // SelectedAppliance is set.
                    if (parameters.ContainsKey("refreshAppliance") && SelectedAppliance != null)
                    {
                        await UpdateDisplay();
                        UpdateDisplayAsRefreshing();
                        RefreshApplianceFromServer();

                    }

                }
                catch (Exception err)
                {
                        Logger.LogException(err, this);
                }
            }
            finally
            {
                // Clearing the dictionary means a second call with the same dictionary finds no
                // keys and applies nothing again.
                parameters.Clear();
            }

        }

        /// <summary>
        /// Rebuilds every overview field from the cached telemetry for the selected appliance.
        /// Values are computed into locals and then assigned together in one main-thread callback.
        /// With no cache entry it shows the no-telemetry state: setpoint 7, room "--", no mode and
        /// no summary. Timer-family modes also start GetScheduleInfo, which fills the timer panel
        /// later on its own.
        /// </summary>
        public override async Task UpdateDisplay()
        {
            Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            try
            {
                // Same per-hub cache read as in ApplyQueryAttributes; the result is then searched
                // by appliance id.
                var applianceOverviews = await BlobCache.LocalMachine
                    .GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone.HubId}")
                    .Catch(Observable.Return(new List<ApplianceOverview>()));

                applianceOverviews = applianceOverviews ?? new List<ApplianceOverview>();

                var applianceOverview = applianceOverviews.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);

                var modeIconToDisplay = string.Empty;
                var modeNameToDisplay = string.Empty;
                var extraModeDetailsToDisplay = string.Empty;
                // Defaults kept when there is no telemetry: setpoint 7 and its text, room "--",
                // and every mode flag off.
                var activeSetpoint = (short)7;
                var tempToDisplay = activeSetpoint.ToString();
                var roomTemperature = "--";
                var applianceInBoostMode = false;
                var modeSummaryText = string.Empty;
                var modeSummaryButtonText = string.Empty;
                var modeSummaryVisible = false;
                var applianceInAwayMode = false;
                var applianceIsLocked = false;
                var applianceHasNoTelemetry = false;

                // Reset on each pass. The Frost case below and the later schedule lookup can turn
                // it off again.
                _allowEditTemp = true;

                if (applianceOverview != null)
                {
                    // Written straight into the backing field here, before the main-thread block.
                    // This is why the later ApplianceOverview assignment finds an equal value and
                    // needs the explicit OnPropertyChanged.
                    this._applianceOverview = applianceOverview;
                    applianceIsLocked = applianceOverview.HasLock;

                    applianceHasNoTelemetry = false;
                    // A missing active setpoint becomes 7, the same value used with no telemetry.
                    // The displayed text comes separately from SetpointToDisplay.
                    activeSetpoint = applianceOverview.ActiveSetPointTemperature ?? 7;
                    tempToDisplay = applianceOverview.SetpointToDisplay;
                    roomTemperature = applianceOverview.RoomTemperature.HasValue ? applianceOverview.RoomTemperature.Value.ToString() : "--";
                    
                    var telemetryMode = applianceOverview.ModeToDisplay;

                    // The mode chooses the icon, name, summary and which panels show. Any
                    // ModeToDisplay value not listed keeps the empty defaults with the summary
                    // hidden.
                    switch (telemetryMode)
                    {
                        // All timer-family modes share the schedule icon, and only Advance gets
                        // its own name. StatusTwo picks the program label, and the summary panel
                        // stays hidden because the timer panel replaces it.
                        case Mode.Timer:
                        case Mode.Advance:
                        case Mode.HomeAllDay:
                        case Mode.OutAllDay:
                        case Mode.UserTimer:
                            modeIconToDisplay = "ic_schedule_white";
                            modeNameToDisplay = applianceOverview.ModeToDisplay == Mode.Advance
                                ? LanguageResources.AdvanceLowercase
                                : LanguageResources.ScheduleLowercase;
                            if (applianceOverview.StatusTwo == EStatusTwo.UserTimer)
                                extraModeDetailsToDisplay = LanguageResources.UserTimerLowercase.ToUpper();
                            else if (applianceOverview.StatusTwo == EStatusTwo.OutAllDay)
                                extraModeDetailsToDisplay = LanguageResources.OutAllDayLowercase.ToUpper();
                            else if (applianceOverview.StatusTwo == EStatusTwo.HomeAllDay)
                                extraModeDetailsToDisplay = LanguageResources.HomeAllDayLowercase.ToUpper();
                            
                            // Fire-and-forget call that returns before the schedule is known.
                            // UpdateTimerDisplay later fills the timer panel and may change
                            // _allowEditTemp.
                            GetScheduleInfo(applianceOverview.StatusTwo, applianceOverview);
                            break;
                        case Mode.Away:
                            modeIconToDisplay = "ic_away_white";
                            modeNameToDisplay = LanguageResources.AwayLowercase;
                            applianceInAwayMode = true;

                            // An end time today shows only the time, e.g. "18:00". Any other day
                            // adds the date before the time. Both are uppercased.
                            if (applianceOverview.AwayDateTime != null)
                                extraModeDetailsToDisplay = applianceOverview.AwayDateTime.Value.Date == DateTime.Today.Date
                                    ? $"{LanguageResources.Until} {applianceOverview.AwayDateTime.Value:HH:mm}".ToUpper()
                                    : $"{LanguageResources.Until} {applianceOverview.AwayDateTime.Value:dd-MMM-yyyy HH:mm}".ToUpper();

                            // A missing away temperature is shown as 7.
                            modeSummaryText = string.Format(LanguageResources.ApplianceWillOperateAtXDegreesInAwayMode, applianceOverview.AwayTemperature ?? 7);
                            modeSummaryButtonText = LanguageResources.TurnOnNowUppercase;
                            modeSummaryVisible = true;

                            // Hides the status row and timer panel, which an earlier timer display
                            // may have left visible.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ShowComfortOrSetbackStatus = false;
                                TimerModeSummaryVisible = false;
                            });

                            break;
                        // Boost uses the control-hub icon and the switch-mode name.
                        // ExecuteModeSummaryButtonCommand and ExecuteBoostSelectedCommand both
                        // read this state to stop the boost.
                        case Mode.Boost:
                            modeIconToDisplay = "ic_control_hub";
                            modeNameToDisplay = LanguageResources.SwitchModeLowercase;
                            applianceInBoostMode = true;
                            // ModeExtraInfo fills the second placeholder with the time remaining,
                            // already in hours and minutes (" 1h 30m").
                            modeSummaryText = string.Format(
                                LanguageResources.BoostingToXForYMinutes,
                                applianceOverview.ActiveSetPointTemperature,
                                applianceOverview.ModeExtraInfo);
                            modeSummaryButtonText = LanguageResources.StopUppercase;
                            modeSummaryVisible = true;

                            // Set on the calling thread, unlike the other panel flags in this
                            // switch, which go through BeginInvokeOnMainThread.
                            ShowComfortOrSetbackStatus = true;

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                TimerModeSummaryVisible = false;

                                ComfortOrSetbackText = LanguageResources.Heating;
                                ComfortOrSetbackStatusText = LanguageResources.OnUppercase;
                            });
                            
                            break;
                        // Eco, Frost and Manual all show the schedules-disabled summary with an
                        // enable-schedule button. Only the mode name inserted into the text
                        // differs.
                        case Mode.Eco:
                            modeIconToDisplay = "ic_eco_white";
                            modeNameToDisplay = LanguageResources.EcoLowercase;
                            modeSummaryText = string.Format(LanguageResources.XModeOnAllSchedulesAreDisabled,
                                LanguageResources.Eco);
                            modeSummaryButtonText = LanguageResources.EnableScheduleUppercase;
                            modeSummaryVisible = true;

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ShowComfortOrSetbackStatus = false;
                                TimerModeSummaryVisible = false;
                            });
                            break;
                        // Frost is the only case in this switch that blocks temperature editing.
                        case Mode.Frost:
                            modeIconToDisplay = "ic_frost_white";
                            modeNameToDisplay = LanguageResources.FrostLowercase;
                            modeSummaryText = string.Format(
                                LanguageResources.XModeOnAllSchedulesAreDisabled,
                                LanguageResources.FrostProtect);
                            modeSummaryButtonText = LanguageResources.EnableScheduleUppercase;
                            modeSummaryVisible = true;

                            _allowEditTemp = false;

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ShowComfortOrSetbackStatus = false;
                                TimerModeSummaryVisible = false;
                            });
                            break;
                        case Mode.Manual:
                            modeIconToDisplay = "ic_manual_white";
                            modeNameToDisplay = LanguageResources.ManualLowercase;
                            modeSummaryText = string.Format(
                                LanguageResources.XModeOnAllSchedulesAreDisabled,
                                LanguageResources.Manual);
                            modeSummaryButtonText = LanguageResources.EnableScheduleUppercase;
                            modeSummaryVisible = true;

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ShowComfortOrSetbackStatus = false;
                                TimerModeSummaryVisible = false;
                            });
                            break;


                    }

                    Logger.LogEvent($"Mode to display is {applianceOverview.ModeToDisplay}. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                }
                else
                {
                    Logger.LogEvent($"Could not get appliance overview. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                    // No entry for this appliance means no telemetry. The main-thread block then
                    // assigns a null ApplianceOverview.
                    applianceHasNoTelemetry = true;
                }

                // All bound properties are set in one main-thread callback.
                // SelectedTemperatureValue must come before SetTempIndexBasedOnSelectedTempValue,
                // whose in-range branch reads the property rather than its argument.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Any edit in progress is discarded whenever the display is rebuilt, including
                    // the redraw done by the back command during an edit.
                    InEditTempMode = false;

                    ApplianceOverview = applianceOverview;
                    OnPropertyChanged(nameof(ApplianceOverview));
                    ApplianceHasNoTelemetry = applianceHasNoTelemetry;
                    ApplianceIsLocked = applianceIsLocked;
                    ApplianceInBoostMode = applianceInBoostMode;
                    ApplianceInAwayMode = applianceInAwayMode;
                    ModeIconToDisplay = modeIconToDisplay;
                    ModeNameToDisplay = modeNameToDisplay;
                    ModeSummaryText = modeSummaryText;
                    ModeSummaryButtonText = modeSummaryButtonText;
                    ModeSummaryVisible = modeSummaryVisible;
                    ExtraModeDetailsToDisplay = extraModeDetailsToDisplay;
                    SelectedTemperatureValue = activeSetpoint;
                    SetTempIndexBasedOnSelectedTempValue(activeSetpoint);
                    TemperatureToDisplay = tempToDisplay;
                    ZoneTemperature = roomTemperature + "˚";

                    LoadComplete = true;
                    // Without telemetry the background keeps its previous colour.
                    if (!ApplianceHasNoTelemetry)
                    {
                        UpdateBackgroundColourBasedOnTempValue();
                    }
                });
            }
            catch (Exception err)
            {
                HandleError(err, nameof(UpdateDisplay), nameof(ApplianceOverviewPageViewModel));
            }
        }
        /// <summary>
        /// Receives the carousel position, and Convert.ToInt32 accepts a boxed number or a numeric
        /// string. The position becomes a temperature through _temperatureRangeList, e.g. position
        /// 0 with range 7..30 gives 7. A position outside the list throws and is only logged,
        /// keeping the previous value.
        /// </summary>
        private void ExecuteTemperatureChangedCommand(object obj)
        {
            try
            {
                var index = Convert.ToInt32(obj);
                
                SelectedTemperatureValue = Convert.ToInt16(_temperatureRangeList[index]);

                Logger.LogEvent(
                    $"User selected new temperature. New Temp: {SelectedTemperatureValue} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}",
                    this);

                // Before the first UpdateDisplay completes, the colour is left alone.
                if (LoadComplete)
                {
                    UpdateBackgroundColourBasedOnTempValue();
                }

                if (InEditTempMode)
                {
                    // While editing Manual, Eco or Frost, the chosen temperature decides the mode:
                    // 7 is Frost, 8 to 19 is Eco, anything else is Manual. E.g. turning from 21
                    // down to 19 switches the pending edit to Eco, so the confirm button sends
                    // Eco. Boost and timer edits keep their mode.
                    switch (EditMode)
                    {
                        case Mode.Manual:
                        case Mode.Eco:
                        case Mode.Frost:
                            if (SelectedTemperatureValue == 7)
                            {
                                ModeIconToDisplay = "ic_frost_white";
                                ModeNameToDisplay = LanguageResources.FrostLowercase;
                                ExtraModeDetailsToDisplay = string.Empty;
                                EditConfirmationText = LanguageResources.ApplyFrostProtectTemperature;
                                EditMode = Mode.Frost;
                            }
                            else if (SelectedTemperatureValue >= 8 && SelectedTemperatureValue <= 19)
                            {
                                ModeIconToDisplay = "ic_eco_white";
                                ModeNameToDisplay = LanguageResources.EcoLowercase;
                                ExtraModeDetailsToDisplay = string.Empty;
                                EditConfirmationText = LanguageResources.ApplyEcoTemperature;
                                EditMode = Mode.Eco;
                            }
                            else
                            {
                                ModeIconToDisplay = "ic_manual_white";
                                ModeNameToDisplay = LanguageResources.ManualLowercase;
                                ExtraModeDetailsToDisplay = string.Empty;
                                EditConfirmationText = LanguageResources.ApplyManualTemperature;
                                EditMode = Mode.Manual;
                            }
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
            
        }

        /// <summary>
        /// Only raises the flag. Each path that calls it clears the flag again in its own finally
        /// block.
        /// </summary>
        private void UpdateDisplayAsRefreshing()
        {
            IsRefreshing = true;
        }


        /// <summary>
        /// On app resume, runs the same refresh as the refresh button, unless a refresh is already
        /// in progress.
        /// </summary>
        public override void OnResume(object recipient, MessengerTypes.OnResumeMessage sender)
        {
            base.OnResume(recipient, sender);


            try
            {
                // The refresh handler ignores its argument, so null is passed.
                ExecuteRefreshCommand(null);
            }
            catch (Exception err)
            {
                HandleError(err, nameof(OnResume), nameof(ApplianceOverviewPageViewModel));
            }
        }

        /// <summary>
        /// During an edit, back cancels the edit by redrawing from cache and stays on the page.
        /// Otherwise it clears the logging appliance id and goes back, asking the previous page to
        /// load its zone from cache and refresh it. CanNavigate blocks a second press until the
        /// await finishes.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            if (!CanNavigate) return;

            CanNavigate = false;

            try
            {
                if (InEditTempMode)
                {
                    Logger.LogEvent($"User was in edit temp mode, going back to overview. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                    await UpdateDisplay();
                }
                else
                {
                    // Parameters for the previous page: load the zone from cache first, then
                    // refresh it.
                    var param = new Dictionary<string, object>
                    {
                        { "loadZoneFromCache", true}, {"refreshZone", true}
                    };

                    Logger.LogEvent("Navigating back from ApplianceOverviewPageViewModel", this);

                    Logger.CurrentSelectedApplianceId = string.Empty;
                    await NavigationService.GoBackAsync(param);
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Opens the appliance-not-responding help page in the system browser. OpenAsync is not
        /// awaited, so CanNavigate is restored at once and only synchronous errors reach the catch.
        /// </summary>
        void ExecuteNeedHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the add appliance button. Appliance Id: " + SelectedAppliance?.ApplianceId + " Hub Id: " + SelectedZone?.HubId, this);

            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {

                try
                {
                    Logger.LogEvent("Launching ApplianceNotRespondingHelp in browser.", this);

                    Browser.OpenAsync(new Uri("https://www.heater-help.example/iot/ApplianceNotRespondingHelp"));
                }
                catch (Exception err)
                {
                    Logger.LogException(err, this);
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }


        /// <summary>
        /// Maps a temperature to a carousel index. Values below MinValue and the value 255 map to
        /// the first entry, values above MaxValue to the last, e.g. with 7..30 both 5 and 255 give
        /// 0 and 35 gives 23. The in-range branch looks up SelectedTemperatureValue, so callers set
        /// the property first, and a value missing from the list gives -1.
        /// </summary>
        private void SetTempIndexBasedOnSelectedTempValue(short value)
        {
            Logger.LogEvent($"Executing {nameof(SetTempIndexBasedOnSelectedTempValue)}, setting index based on selected temp value. Value: {value} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            if (value < MinValue || value == 255)
            {
                SelectedTemperatureIndex = _temperatureRangeList.IndexOf(MinValue);
            }
            else if (value > MaxValue)
            {
                SelectedTemperatureIndex = _temperatureRangeList.IndexOf(MaxValue);
            }
            else
            {
                SelectedTemperatureIndex = _temperatureRangeList.IndexOf(SelectedTemperatureValue);
            }
        }

        /// <summary>
        /// Picks the background from Constants.TemperatureColourList by degrees above 7, clamped to
        /// the list. It also resets the gradient start and end colours to fixed values on every
        /// call.
        /// </summary>
        private void UpdateBackgroundColourBasedOnTempValue()
        {
            // start with 7˚C - no temp gets a value of 0 in the list, but we want that to be 7˚C
            StartColor = Color.FromArgb("#004B137F");
            EndColor = Color.FromArgb("#FF4B137F");

            int colorIndex = 0;

            if (SelectedTemperatureValue != 255)
            {
                // E.g. 21 gives entry 14 and 5 gives -2, which the check below raises to 0.
                colorIndex = SelectedTemperatureValue - 7;
            }
            
            // Temperatures beyond the list, such as large maxima, reuse the last colour.
            if (colorIndex >= Constants.TemperatureColourList.Count)
            {
                colorIndex = Constants.TemperatureColourList.Count - 1;
            }

            if (colorIndex < 0)
            {
                colorIndex = 0;
            }
            
            BackgroundColor = Color.FromArgb(Constants.TemperatureColourList[colorIndex]);
        }


        /// <summary>
        /// Replaces the list with every integer from min to max inclusive, e.g. 7 and 18 give 12
        /// entries. If min is above max the list is empty, and every carousel position then throws
        /// in ExecuteTemperatureChangedCommand and is logged.
        /// </summary>
        private void UpdateTempRange(int min, int max)
        {
            _temperatureRangeList = new List<int>();

            for (var i = min; i <= max; i++)
            {
                _temperatureRangeList.Add(i);
            }
        }

        /// <summary>
        /// The summary button's action depends on the displayed mode. It stops a boost, ends away
        /// mode, or for Manual, Eco and Frost opens the timer picker to return to a schedule. Stops
        /// pass false for updateDisplayAndCacheBeforeApplianceReplies, so ApplyNewMode shows no
        /// spinner. Nothing happens while the appliance is locked.
        /// </summary>
        private async void ExecuteModeSummaryButtonCommand(object obj)
        {
            Logger.LogEvent($"User pressed the summary button. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            try
            {
                if (ApplianceIsLocked)
                    return;

                // A null overview or a timer-family mode matches no case and does nothing.
                switch (ApplianceOverview?.ModeToDisplay)
                {
                    case Mode.Boost:
                        // A boost stop still carries a temperature: the stored boost temperature,
                        // or 21.
                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Boost,
                            Status = ApplianceModeStatus.Inactive,
                            Temperature = ApplianceOverview?.BoostTemperature ?? (short)21,
                        };

                        await ApplyNewMode(updateDisplayAndCacheBeforeApplianceReplies: false);
                        break;
                    case Mode.Away:
                        // Ending away sends the current end time and temperature, or now and 7
                        // when they are absent.
                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Away,
                            Status = ApplianceModeStatus.Inactive,
                            Date = ApplianceOverview?.AwayDateTime ?? DateTime.Now,
                            Temperature = ApplianceOverview.AwayTemperature ?? (short)7
                        };

                        await ApplyNewMode(updateDisplayAndCacheBeforeApplianceReplies: false);
                        break;
                    case Mode.Manual:
                    case Mode.Eco:
                    case Mode.Frost:
                        // The finally block sets CanNavigate to true however the method exits.
                        if (CanNavigate)
                        {
                            await ShowTimerModePicker();
                        }
                        break;
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
        
        /// <summary>
        /// Toggles the schedule's advance. When the appliance already shows Advance it sends
        /// Inactive, otherwise Active. Cancelling returns to what the schedule says now: the
        /// current period's temperature, or setback or 255/7 outside a period. Starting does the
        /// reverse: inside a period it sends setback or 255/7, and outside one it sends the next
        /// period's temperature or 21.
        /// </summary>
        private async void ExecuteAdvanceButtonCommand(object obj)
        {
           Logger.LogEvent($"User pressed the advance button. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            try
            {
                // Marks navigation as busy for the duration; the finally block restores it.
                if (CanNavigate)
                {
                    CanNavigate = false;
                }

                if (ApplianceIsLocked)
                    return;

                var telemetryMode = ApplianceOverview?.ModeToDisplay;

                short temp;

                // Telemetry already in Advance, so this press cancels the advance.
                if (telemetryMode != null && telemetryMode == Mode.Advance)
                {
                    if (CurrentPeriod != null)
                    {
                        temp = CurrentPeriod.Temperature;
                    }
                    else
                    {
                        // Outside a period the target is the setback temperature when setback is
                        // on, or 7 when that temperature is missing.
                        if (ApplianceOverview?.SetbackEnabled != null && ApplianceOverview.SetbackEnabled.Value)
                        {
                            temp = (short)(ApplianceOverview.SetbackTemperature ?? 7);
                        }
                        else
                        {
                            // Two appliance types, compared by their type string, get 255, the
                            // value the index and colour helpers special-case. Other types get 7.
                            temp = SelectedAppliance.ApplianceType == "Quantum" || SelectedAppliance.ApplianceType == "Storage Heater" ? (short)255 : (short)7;
                        }
                    }

                    _newModeToApply = new ApplianceModeSettings
                    {
                        ApplianceModes = EApplianceModes.Advance,
                        Status = ApplianceModeStatus.Inactive,
                        Temperature = temp
                    };
                }
                else
                {
                    // Starting an advance during a period jumps to the off or setback state, with
                    // the same temperature choice as above.
                    if (CurrentPeriod != null)
                    {
                        if (ApplianceOverview?.SetbackEnabled != null && ApplianceOverview.SetbackEnabled.Value)
                        {
                            temp = (short)(ApplianceOverview.SetbackTemperature ?? 7);
                        }
                        else
                        {
                            temp = SelectedAppliance.ApplianceType == "Quantum" || SelectedAppliance.ApplianceType == "Storage Heater" ? (short)255 : (short)7;
                        }
                    }
                    else
                    {
                        // No current period, so the advance jumps to the next period's
                        // temperature, or 21 when none is known.
                        temp = (short)(_nextPeriod?.Temperature ?? 21);
                    }

                    _newModeToApply = new ApplianceModeSettings
                    {
                        ApplianceModes = EApplianceModes.Advance,
                        Status = ApplianceModeStatus.Active,
                        Temperature = temp
                    };
                }

                await ApplyNewMode(updateDisplayAndCacheBeforeApplianceReplies: false);
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
            finally
            {
                CanNavigate = true;
            }

        }
        
        /// <summary>
        /// Confirms the edit. Manual and Eco become a mode change at the chosen temperature, Frost
        /// always sends 7, and any other edit mode, such as Boost or a timer mode, only changes the
        /// setpoint through UpdateSetpointTemperature. Only TaskCanceledException is swallowed
        /// without logging.
        /// </summary>
        private async void ExecuteEditTemperatureButtonCommand(object obj)
        {
            Logger.LogEvent($"User pressed the edit temperature button. Mode to edit: {EditMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            if (ApplianceIsLocked)
                return;

            try
            {
                switch (EditMode)
                {
                    case Mode.Manual:
                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Manual,
                            Status = ApplianceModeStatus.Active,
                            Temperature = SelectedTemperatureValue
                        };
                        await ApplyNewMode();
                        break;
                    case Mode.Frost:
                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.FrostProtect,
                            Status = ApplianceModeStatus.Active,
                            Temperature = 7
                        };
                        await ApplyNewMode();
                        break;
                    case Mode.Eco:
                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Eco,
                            Status = ApplianceModeStatus.Active,
                            Temperature = SelectedTemperatureValue
                        };
                        await ApplyNewMode();
                        break;
                    default:
                        // The short setpoint is narrowed to a byte for the setpoint call. The
                        // default 7..30 range and 255 all fit.
                        await UpdateSetpointTemperature((byte)SelectedTemperatureValue);
                        break;
                }
            }
            catch (Exception err)
            {
                if (err is TaskCanceledException) return;

                Logger.LogException(err, this);
            }
        }


        /// <summary>
        /// Shows the mode dialog, telling it whether the appliance is one of two listed types, and
        /// routes the choice. Timer opens the timer picker, Manual and Eco enter edit mode, Frost
        /// is applied at once at 7, and Away opens the away settings page. It is ignored while
        /// locked, editing or busy navigating.
        /// </summary>
        private async void ExecuteSelectModeButtonCommand(object obj)
        {
            Logger.LogEvent($"User pressed the select mode button, showing mode options. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            if (ApplianceIsLocked)
                return;

            if (InEditTempMode) return;

            if (!CanNavigate)
                return;

            try
            {
                InEditTempMode = false;

                // The dialog returns an object. The as EApplianceModes? cast turns anything else,
                // such as a dismissal result, into null, which does nothing.
                var resultMode = (await _popupService.ShowPopupAsync(new DialogSelectApplianceMode(SelectedAppliance.ApplianceType == "Quantum" || SelectedAppliance.ApplianceType == "Storage Heater"))) as EApplianceModes?;

                if (resultMode != null)
                {
                    switch (resultMode)
                    {
                        case EApplianceModes.TimerMode:
                            await ShowTimerModePicker();
                            break;
                        case EApplianceModes.Manual:
                            UpdateDisplayForEditMode(Mode.Manual);
                            break;
                        case EApplianceModes.Eco:
                            UpdateDisplayForEditMode(Mode.Eco);
                            break;
                        case EApplianceModes.FrostProtect:
                            _newModeToApply = new ApplianceModeSettings
                            {
                                ApplianceModes = EApplianceModes.FrostProtect,
                                Status = ApplianceModeStatus.Active,
                                Temperature = 7
                            };
                            await ApplyNewMode();
                            break;
                        case EApplianceModes.Away:
                            // The away page gets a 7..18 range with the carousel enabled and the
                            // current away temperature preselected, or 7 when there is none.
                            var awayParam = new Dictionary<string, object>
                            {
                                { "loadCarousel", true},
                                { "zoneName", SelectedZone.ZoneName},
                                { "minValue", (short)7},
                                { "maxValue", (short)18},
                                { "selectedTemp", ApplianceOverview?.AwayTemperature ?? (short)7 }
                            };

                            // The existing end date is passed only when away is already active and
                            // has one.
                            if (ApplianceOverview != null && ApplianceOverview.ModeToDisplay == Mode.Away &&
                                ApplianceOverview.AwayDateTime != null)
                            {
                                awayParam.Add("selectedDate", ApplianceOverview.AwayDateTime);
                            }

                            await NavigationService.NavigateAsync("SelectAwayModeSettings", awayParam, true);
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
            finally
            {
                CanNavigate = true;
            }

        }

        /// <summary>
        /// Shows a dialog with one button per timer program: home all day, out all day and user
        /// timer. Each button stores a TimerMode request with that StatusTwo, marks the schedule
        /// for fetching from the appliance and applies the request. The work happens inside the
        /// button actions, not after the await.
        /// </summary>
        private async Task ShowTimerModePicker()
        {
            var contextDialogConfig = new DialogConfig
                    (LanguageResources.WhichTimerModeDoYouWantToApply, string.Empty);

            var dialogItems = new List<ButtonConfig>();

            dialogItems.Add(new ButtonConfig()
            {
                Text = LanguageResources.HomeAllDay,
                ButtonAction = async () =>
                {
                    _newModeToApply = new ApplianceModeSettings
                    {
                        ApplianceModes = EApplianceModes.TimerMode,
                        Status = ApplianceModeStatus.Active,
                        StatusTwo = EStatusTwo.HomeAllDay
                    };

                    // Forces the next GetScheduleInfo to fetch this program's periods from the
                    // appliance as well as from the cache.
                    _loadTimerModeDetailsFromApplianceWhenNeededForDisplay = true;
                    await ApplyNewMode();
                }
            });

            dialogItems.Add(new ButtonConfig()
            {
                Text = LanguageResources.OutAllDay,
                ButtonAction = async () =>
                {
                    _newModeToApply = new ApplianceModeSettings
                    {
                        ApplianceModes = EApplianceModes.TimerMode,
                        Status = ApplianceModeStatus.Active,
                        StatusTwo = EStatusTwo.OutAllDay
                    };

                    _loadTimerModeDetailsFromApplianceWhenNeededForDisplay = true;

                    await ApplyNewMode();
                }
            });

            dialogItems.Add(new ButtonConfig()
            {
                Text = LanguageResources.UserTimer,
                ButtonAction = async () =>
                {
                    _newModeToApply = new ApplianceModeSettings
                    {
                        ApplianceModes = EApplianceModes.TimerMode,
                        Status = ApplianceModeStatus.Active,
                        StatusTwo = EStatusTwo.UserTimer
                    };

                    _loadTimerModeDetailsFromApplianceWhenNeededForDisplay = true;
                    await ApplyNewMode();
                }
            });

            contextDialogConfig.Buttons = dialogItems;


            var result = await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
        }


        /// <summary>
        /// Sends _newModeToApply for the selected appliance on the selected hub. Replacing the
        /// token first makes a running server refresh throw at its next check instead of redrawing
        /// over the new mode. When the flag is true the spinner shows, and the flag is also passed
        /// to SetModeForAppliances. Cancellation is swallowed, and other exceptions reach the
        /// caller after IsRefreshing is cleared.
        /// </summary>
        private async Task ApplyNewMode(bool updateDisplayAndCacheBeforeApplianceReplies = true)
        {
            // A null request sends nothing and leaves IsRefreshing untouched.
            if (_newModeToApply != null)
            {
                CancelRunningTaskAndCreateNewToken();
                
                try
                {
                    Logger.LogEvent($"Applying new mode to appliance. New Mode: {_newModeToApply?.ApplianceModes}. Status: {_newModeToApply?.Status}. Appliance Id: {SelectedAppliance?.ApplianceId}. Zone Id: {SelectedZone?.ZoneId}. Hub Id: {SelectedZone?.HubId}", this);
                    if (updateDisplayAndCacheBeforeApplianceReplies)
                    {
                        UpdateDisplayAsRefreshing();
                    }

                    // The send helpers take a list of ids; here it always holds just this
                    // appliance.
                    var applianceIds = new List<string>
                    {
                        SelectedAppliance.ApplianceId
                    };

                    await SetModeForAppliances(_newModeToApply, SelectedZone.HubId,
                        applianceIds, _token,
                        updateDisplayAndCacheBeforeApplianceReplies);
                }
                catch (OperationCanceledException)
                {
                    //do nothing
                }
                finally
                {
                    IsRefreshing = false;
                }
            }
        }

        /// <summary>
        /// Sends a new setpoint for the selected appliance through the base helper. Unlike
        /// ApplyNewMode, it keeps the current token and lets every exception, cancellation
        /// included, reach the caller, where ExecuteEditTemperatureButtonCommand ignores
        /// TaskCanceledException.
        /// </summary>
        private async Task UpdateSetpointTemperature(byte newTemperature, bool updateDisplayAndCacheBeforeApplianceReplies = true)
        {
            Logger.LogEvent($"Executing {nameof(UpdateSetpointTemperature)}. New Temperature: {newTemperature} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            try
            {
                if (updateDisplayAndCacheBeforeApplianceReplies)
                {
                    UpdateDisplayAsRefreshing();
                }

                var applianceIds = new List<string>
                {
                    SelectedAppliance.ApplianceId
                };


                await UpdateSetpointTemperatureForAppliances(newTemperature, SelectedZone.HubId,
                    applianceIds,
                    updateDisplayAndCacheBeforeApplianceReplies);
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Fetches fresh telemetry for this appliance, writes it to the hub cache and redraws from
        /// the cache, all in a background task that is not awaited. A failed fetch removes this
        /// appliance's cached telemetry, so the redraw shows the no-telemetry state instead of old
        /// values. If a newer refresh or mode change cancels this run's token, the run stops before
        /// writing the cache or redrawing.
        /// </summary>
        private void RefreshApplianceFromServer()
        {
            Logger.LogEvent($"Executing {nameof(RefreshApplianceFromServer)}. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            // Cancels any earlier refresh or mode change still holding the old token.
            CancelRunningTaskAndCreateNewToken();
            
            var res = Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Read once at task start, so later token swaps only stop this run by
                    // cancelling the source this token came from.
                    var capturedToken = _token;

                    var applianceIds = new List<string>
                    {
                        SelectedAppliance.ApplianceId
                    };

                    try
                    {
                        Logger.LogEvent($"Calling API to get appliance overview. Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);
                        var heatingApplianceTelemetry = await _apiService.GetApplianceOverview(SelectedZone?.HubId, applianceIds);
                        Logger.LogEvent($"API successfully returned appliance overview. Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId}", this);

                        // Checked after the network call, so a reply that arrives after a newer
                        // request is dropped without touching the cache.
                        capturedToken.ThrowIfCancellationRequested();

                        // The redraw below reads only the cache, so this write is what makes the
                        // new telemetry visible.
                        await UpdateTelemetryInCacheForAppliances(SelectedZone?.HubId, applianceIds, heatingApplianceTelemetry);
                    }
                    catch (Exception err)
                    {
                        // Cancellation is rethrown so the outer catch ends the run quietly without
                        // removing cached telemetry.
                        if (err is OperationCanceledException)
                        {
                            throw;
                        }

                        // Any other failure clears this appliance's cached telemetry, and the
                        // following UpdateDisplay then shows the no-telemetry state.
                        await RemoveTelemetryInCacheForAppliances(SelectedZone?.HubId, applianceIds);

                        Logger.LogException(err, this);
                    }


                    // Checked again so a cancelled run never redraws, even after a failed fetch.
                    capturedToken.ThrowIfCancellationRequested();

                    await UpdateDisplay();
                }
                catch (Exception err)
                {
                    if (!(err is OperationCanceledException))
                    {
                        HandleError(err, nameof(RefreshApplianceFromServer), nameof(ApplianceOverviewPageViewModel));
                    }
                }
                finally
                {
                    // Runs on every exit, cancellation included.
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        IsRefreshing = false;
                    });
                }

            });
        }

        /// <summary>
        /// Draws the timer periods for the given program from a background task. It reads the
        /// per-appliance schedule cache and draws the entry whose TimerMode matches. If there is no
        /// such entry, or _loadTimerModeDetailsFromApplianceWhenNeededForDisplay is set, it then
        /// asks the server too. So a normal pass draws from cache only, while after a refresh or
        /// program change the cached version appears first and the server reply replaces it.
        /// </summary>
        private void GetScheduleInfo(EStatusTwo scheduleMode, ApplianceOverview applianceOverview)
        {
            Logger.LogEvent($"Executing {nameof(GetScheduleInfo)}. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            var res = Task.Factory.StartNew(
                async () =>
                {
                    try
                    {
                        //load from cache first
                        var cachedTimerMode = _loadTimerModeDetailsFromApplianceWhenNeededForDisplay;

                        // Schedules are cached per appliance under "ApplianceSchedules" plus the
                        // appliance id, as a list with entries per timer program. Read errors
                        // become an empty list.
                        var applianceTimerModeDetails = await BlobCache.LocalMachine
                            .GetObject<List<ApplianceTimerModeDetails>>(
                                $"ApplianceSchedules{SelectedAppliance.ApplianceId}")
                            .Catch(Observable.Return(new List<ApplianceTimerModeDetails>()));

                        if (applianceTimerModeDetails != null)
                        {
                            // Only the entry for the program now running is drawn.
                            var timerModeDetailsForCurrentTimerMode = applianceTimerModeDetails.FirstOrDefault(x => x.TimerMode == scheduleMode);

                            if (timerModeDetailsForCurrentTimerMode != null)
                            {
                                Logger.LogEvent($"Updating timer display from cache. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                                //update display
                                UpdateTimerDisplay(timerModeDetailsForCurrentTimerMode, applianceOverview);
                            }
                            else
                            {
                                // No cached entry for this program, so the server fetch below is
                                // required.
                                cachedTimerMode = true;
                            }
                            
                        }
                        else
                        {
                            cachedTimerMode = true;
                        }

                        if (cachedTimerMode)
                        {
                            Logger.LogEvent($"Updating timer display from appliance - no details in cache. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                            //still need to get timer/advance periods so load it from the controller
                            await GetTimerDetailsFromServer(scheduleMode, applianceOverview);
                        }
                    }
                    catch (Exception err)
                    {
                        HandleError(err, nameof(GetScheduleInfo), nameof(ApplianceOverviewPageViewModel));
                    }
                });
        }

        /// <summary>
        /// Queries only when the device reports internet access. Offline it does nothing, leaving
        /// whatever timer display already exists. A returned schedule replaces the cached entry for
        /// the same program, and the load flag is cleared before drawing. A null reply leaves the
        /// flag set and draws nothing, and errors are only logged.
        /// </summary>
        private async Task GetTimerDetailsFromServer(EStatusTwo timerMode, ApplianceOverview applianceOverview)
        {
            Logger.LogEvent($"Executing {nameof(GetTimerDetailsFromServer)}. Timer Mode: {timerMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            try
            {
                if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                {
                    var model = new GetTimerModeDetailsRequest()
                    {
                        HubId = SelectedZone.HubId,
                        ApplianceId = SelectedAppliance.ApplianceId,
                        TimerMode = timerMode
                    };

                    Logger.LogEvent(
                        $"Calling API to get timer details from server. Timer Mode: {timerMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}",
                        this);
                    var timerModeDetails = await _apiService.ApiGetTimerModeDetailsForAppliance(model);

                    if (timerModeDetails != null)
                    {
                        Logger.LogEvent($"Timer details returned from API - updating cache. Timer Mode: {timerMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                        var allApplianceTimerModeDetails = await BlobCache.LocalMachine
                            .GetObject<List<ApplianceTimerModeDetails>>(
                                $"ApplianceSchedules{SelectedAppliance.ApplianceId}")
                            .Catch(Observable.Return(new List<ApplianceTimerModeDetails>()));

                        allApplianceTimerModeDetails = allApplianceTimerModeDetails ??
                                                       new List<ApplianceTimerModeDetails>();

                        // remove item that we're updating
                        allApplianceTimerModeDetails = allApplianceTimerModeDetails.Where(x => x.TimerMode != timerMode)
                            .ToList();

                        // then add it
                        allApplianceTimerModeDetails.Add(timerModeDetails);

                        // Writing the whole list back keeps the other programs, e.g. updating
                        // HomeAllDay leaves the cached OutAllDay and UserTimer entries as they
                        // were.
                        await BlobCache.LocalMachine.InsertObject(
                            $"ApplianceSchedules{SelectedAppliance.ApplianceId}", allApplianceTimerModeDetails);

                        Logger.LogEvent($"Timer details saved to local storage. Timer Mode: {timerMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                        // Cleared only after a successful save, so a failed or offline fetch is
                        // retried on the next schedule display.
                        _loadTimerModeDetailsFromApplianceWhenNeededForDisplay = false;

                        UpdateTimerDisplay(timerModeDetails, applianceOverview);

                    }
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err,  this);
            }

        }
        /// <summary>
        /// Turns one program's schedule into the timer panel: the summary text, the advance button
        /// label, the heating or setback status and today's and tomorrow's upcoming periods. It
        /// sets _allowEditTemp directly on the calling thread and the bound properties in one
        /// main-thread callback. A null schedule shows the load error with empty lists.
        /// </summary>
        private void UpdateTimerDisplay(ApplianceTimerModeDetails timerModeDetails, ApplianceOverview applianceOverview)
        {
            Logger.LogEvent($"Executing {nameof(UpdateTimerDisplay)}. Timer Mode: {timerModeDetails?.TimerMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            var timerDetailsLoadError = false;

            var hasActiveCurrentPeriod = false;
            var timerHeatingOnOffSummary = string.Empty;
            var periods = new List<Period>();
            var tomorrowPeriods = new List<Period>();
            var advanceButtonText = string.Empty;
            var showComfortOrSetbackStatus = false;
            var comfortOrSetbackText = string.Empty;
            var comfortOrSetbackStatusText = string.Empty;
            Period currentPeriod = null;
            Period nextPeriod = null;

            if (timerModeDetails != null)
            {
                timerDetailsLoadError = false;

                // A period counts as active only when the details include a current period.
                hasActiveCurrentPeriod = timerModeDetails.CurrentPeriod != null;

                if (hasActiveCurrentPeriod)
                {
                    currentPeriod = timerModeDetails.CurrentPeriod;
                }

                nextPeriod = timerModeDetails.NextPeriod;

                // During an Advance the period meaning is inverted. Inside a period the advance
                // has turned heating off until the next start, and outside one it has turned
                // heating on until the next period's end.
                if (applianceOverview != null && applianceOverview.ApplianceModes.HasFlag(EApplianceModes.Advance))
                {
                    if (hasActiveCurrentPeriod)
                    {
                        // Reported as having no active period, so the panel shows the heating-off
                        // state and editing is blocked.
                        hasActiveCurrentPeriod = false;
                        if (nextPeriod != null)
                        {
                            timerHeatingOnOffSummary = string.Format(LanguageResources.HeatingOffNextOnAt,
                                timerModeDetails.NextPeriod.FormattedStartTime);
                        }
                        else
                        {
                            timerHeatingOnOffSummary = LanguageResources.HeatingOffUntilNextSchedulePeriod;
                        }

                        advanceButtonText = LanguageResources.TurnOnNowUppercase;
                        showComfortOrSetbackStatus = true;
                        _allowEditTemp = false;
                        // With setback enabled the status reads setback ON, otherwise heating OFF.
                        if (applianceOverview.SetbackEnabled != null && applianceOverview.SetbackEnabled.Value)
                        {
                            comfortOrSetbackText = LanguageResources.Setback;
                            comfortOrSetbackStatusText = LanguageResources.OnUppercase;
                        }
                        else
                        {
                            comfortOrSetbackText = LanguageResources.Heating;
                            comfortOrSetbackStatusText = LanguageResources.OffUppercase;
                        }

                    }
                    else
                    {
                        if (nextPeriod != null)
                        {
                            timerHeatingOnOffSummary = string.Format(LanguageResources.HeatingOnUntil,
                                timerModeDetails.NextPeriod.FormattedEndTime);
                        }
                        else
                        {
                            timerHeatingOnOffSummary = LanguageResources.HeatingOnUntilNextSchedulePeriod;
                        }

                        advanceButtonText = LanguageResources.TurnOffNowUppercase;

                        showComfortOrSetbackStatus = true;
                        comfortOrSetbackText = LanguageResources.Heating;
                        comfortOrSetbackStatusText = LanguageResources.OnUppercase;
                        _allowEditTemp = true;
                    }
                }
                else
                {
                    // Normal schedule: inside a period heating is on until that period ends,
                    // otherwise off until the next start. E.g. a period ending at 17:00 gives the
                    // heating-on-until text with 17:00.
                    var heatingOnOffString = nextPeriod != null ?
                        string.Format(LanguageResources.HeatingOffNextOnAt,
                        timerModeDetails.NextPeriod.FormattedStartTime) : LanguageResources.HeatingOffUntilNextSchedulePeriod;

                    timerHeatingOnOffSummary = hasActiveCurrentPeriod ?
                        string.Format(LanguageResources.HeatingOnUntil, currentPeriod.FormattedEndTime) : heatingOnOffString;

                    showComfortOrSetbackStatus = true;

                    // Temperature editing is allowed only while a period is heating.
                    if (hasActiveCurrentPeriod)
                    {
                        comfortOrSetbackText = LanguageResources.Heating;
                        comfortOrSetbackStatusText = LanguageResources.OnUppercase;
                        _allowEditTemp = true;
                    }
                    else
                    {
                        _allowEditTemp = false;
                        if (applianceOverview != null && applianceOverview.SetbackEnabled != null && applianceOverview.SetbackEnabled.Value)
                        {
                            comfortOrSetbackText = LanguageResources.Setback;
                            comfortOrSetbackStatusText = LanguageResources.OnUppercase;
                        }
                        else
                        {
                            comfortOrSetbackText = LanguageResources.Heating;
                            comfortOrSetbackStatusText = LanguageResources.OffUppercase;
                        }
                    }

                    // The button offers the opposite of the current state.
                    advanceButtonText = hasActiveCurrentPeriod ? LanguageResources.TurnOffNowUppercase : LanguageResources.TurnOnNowUppercase;
                }

                periods = timerModeDetails.UpcomingPeriodsForToday;
                tomorrowPeriods = timerModeDetails.UpcomingPeriodsForTomorrow;
            }
            else
            {
                timerDetailsLoadError = true;
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                TimerDetailsLoadError = timerDetailsLoadError;

                CurrentPeriod = currentPeriod;
                _nextPeriod = nextPeriod;

                AdvanceButtonText = advanceButtonText;
                TimerHeatingOnOffSummary = timerHeatingOnOffSummary;
                HasActiveCurrentPeriod = hasActiveCurrentPeriod;
                // New collections each time, so the property setters recompute the list heights.
                UpcomingTimerPeriodsToday = new ObservableCollection<Period>(periods);
                UpcomingTimerPeriodsTomorrow = new ObservableCollection<Period>(tomorrowPeriods);
                ShowComfortOrSetbackStatus = showComfortOrSetbackStatus;
                ComfortOrSetbackText = comfortOrSetbackText;
                ComfortOrSetbackStatusText = comfortOrSetbackStatusText;
                TimerModeSummaryVisible = true;
            });
        }

        /// <summary>
        /// Opens the settings page with the Clone() results of the appliance and overview plus the
        /// hub id. A null ApplianceOverview throws on Clone, which is only logged, so the page does
        /// not open before telemetry has loaded.
        /// </summary>
        private async void ExecuteOpenApplianceSettingsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed appliance settings button. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                // Leaves edit mode before navigating away.
                InEditTempMode = false;

                var param = new Dictionary<string, object>
                {
                    {"selectedAppliance", SelectedAppliance.Clone()},
                    {"hubId", SelectedZone.HubId},
                    {"applianceOverview", ApplianceOverview.Clone()}
                };

                await NavigationService.NavigateAsync("ApplianceSettingsPage", param, true);
            }
            catch (Exception err)
            {
                Logger.LogException(err,  this);
            }
            finally
            {
                CanNavigate = true;
            }
        }

         /// <summary>
         /// Enters edit mode for the displayed mode, but only when _allowEditTemp permits it and an
         /// overview is loaded. Locked appliances and busy navigation are ignored.
         /// </summary>
         void ExecuteEnterEditModeCommand(object obj)
        {
            Logger.LogEvent($"User pressed edit mode button. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            if (ApplianceIsLocked)
                return;

            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                if (_allowEditTemp && ApplianceOverview != null)
                {
                    // Starts from the displayed mode, so timer-family modes fall into the default
                    // branch of UpdateDisplayForEditMode.
                    UpdateDisplayForEditMode(ApplianceOverview.ModeToDisplay);
                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }


        /// <summary>
        /// Prepares the carousel for editing. It picks a starting temperature, sets the icon, name
        /// and confirmation text, and then aligns the index and colour. EditMode and InEditTempMode
        /// are set last, after the value, index and colour. It clears ApplianceInAwayMode, and the
        /// next UpdateDisplay restores it from telemetry.
        /// </summary>
        void UpdateDisplayForEditMode(Mode startingMode)
        {
            Logger.LogEvent($"Executing {nameof(UpdateDisplayForEditMode)}, updating display for edit mode. Mode: {startingMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);

            ApplianceInAwayMode = false;
            
            switch(startingMode)
            {
                case Mode.Eco:
                    // Keeps the current setpoint when already in Eco, otherwise starts at 18. The
                    // Manual case below does the same with 21.
                    SelectedTemperatureValue = ApplianceOverview?.ModeToDisplay == Mode.Eco ?
                        ApplianceOverview.ActiveSetPointTemperature ?? (short)18 : (short)18;

                    ModeIconToDisplay = "ic_eco_white";
                    ModeNameToDisplay = LanguageResources.EcoLowercase;
                    ExtraModeDetailsToDisplay = string.Empty;
                    EditConfirmationText = LanguageResources.ApplyEcoTemperature;
                    break;
                case Mode.Manual:
                    SelectedTemperatureValue = ApplianceOverview?.ModeToDisplay == Mode.Manual ?
                        ApplianceOverview.ActiveSetPointTemperature ?? (short)21 :
                        (short)21;

                    ModeIconToDisplay = "ic_manual_white";
                    ModeNameToDisplay = LanguageResources.ManualLowercase;
                    ExtraModeDetailsToDisplay = string.Empty;
                    EditConfirmationText = LanguageResources.ApplyManualTemperature;
                    break;
                case Mode.Frost:
                    // Frost always starts at 7, matching the fixed temperature its confirmation
                    // sends.
                    SelectedTemperatureValue = 7;

                    ModeIconToDisplay = "ic_frost_white";
                    ModeNameToDisplay = LanguageResources.FrostLowercase;
                    ExtraModeDetailsToDisplay = string.Empty;
                    EditConfirmationText = LanguageResources.ApplyFrostProtectTemperature;
                    break;
                // Boost and timer edits keep the current icon and name and start from the active
                // setpoint, or 21. Only the confirmation text changes.
                case Mode.Boost:
                    SelectedTemperatureValue = ApplianceOverview?.ActiveSetPointTemperature ?? (short)21;
                    EditConfirmationText = LanguageResources.ApplyBoostTemperature;
                    break;
                default:
                    SelectedTemperatureValue = ApplianceOverview?.ActiveSetPointTemperature ?? (short)21;
                    EditConfirmationText = LanguageResources.ApplyNewTemperatureUntilEndOfCurrentPeriod;
                    break;
            }

            // Called after SelectedTemperatureValue is set, because its in-range lookup reads that
            // property.
            SetTempIndexBasedOnSelectedTempValue(SelectedTemperatureValue);
            UpdateBackgroundColourBasedOnTempValue();
            EditMode = startingMode;
            InEditTempMode = true;
            Logger.LogEvent($"Edit mode display updated successfully. New Mode: {startingMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
        }


        /// <summary>
        /// Outside edit mode, the boost button stops a running boost, or, when none is running,
        /// opens the boost settings page with 21 preselected. In edit mode it does nothing. It is
        /// ignored while locked.
        /// </summary>
        private async void ExecuteBoostSelectedCommand(object obj)
        {
            Logger.LogEvent($"User pressed the boost button. Mode to edit: {EditMode} Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
            if (ApplianceIsLocked)
                return;
            try
            {
                if (!InEditTempMode)
                {
                    // Stopping sends Boost Inactive with the stored boost temperature, or 21, and
                    // no spinner.
                    if (ApplianceInBoostMode)
                    {
                        Logger.LogEvent($"Deactivating boost mode. Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                        _newModeToApply = new ApplianceModeSettings
                        {
                            ApplianceModes = EApplianceModes.Boost,
                            Status = ApplianceModeStatus.Inactive,
                            Temperature = ApplianceOverview?.BoostTemperature ?? (short)21
                        };
                        await ApplyNewMode(updateDisplayAndCacheBeforeApplianceReplies: false);
                    }
                    else
                    {
                        if (CanNavigate)
                        {
                            CanNavigate = false;
                            // The boost page always opens at 21, whatever the current setpoint.
                            short selectedBoostTemp = 21;

                            var boostParam = new Dictionary<string, object>
                            {
                                { "zoneName", SelectedZone.ZoneName },
                                { "selectedTemp", selectedBoostTemp }
                            };

                            Logger.LogEvent($"Opening boost mode settings Appliance Id: {SelectedAppliance?.ApplianceId} Zone Id: {SelectedZone?.ZoneId} Hub Id: {SelectedZone?.HubId}", this);
                            await NavigationService.NavigateAsync("SelectBoostModeSettings", boostParam, true);

                        }
                    }


                }
            }
            catch (Exception err)
            {
                Logger.LogException(err, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Cancels the current source, so anything holding its token stops at its next check, then
        /// installs a fresh source and token for the next request. A failure to cancel is only
        /// logged, and the new source is still created.
        /// </summary>
        private void CancelRunningTaskAndCreateNewToken()
        {
            try
            {
                try
                {
                    _tokenSource?.Cancel();
                }
                catch (Exception err)
                {
                    Logger.LogEvent($"Could not cancel token source. {err.Message}", this);
                }

                _tokenSource = new CancellationTokenSource();
                _token = _tokenSource.Token;
            }
            catch (Exception err)
            {
                HandleError(err, nameof(CancelRunningTaskAndCreateNewToken), nameof(ZoneOverviewPageViewModel));
            }
        }


        /// <summary>
        /// Cancels any refresh or mode request still holding the current token when the page is
        /// torn down.
        /// </summary>
        public override void Destroy()
        {
            try
            {
                base.Destroy();
                _tokenSource?.Cancel();
            }
            catch (Exception err)
            {
                Logger.LogEvent("Could not cancel token source. " + err.Message, this);
            }
            base.Destroy();
        }
    }
}
