/*
 * Drives an energy usage report screen that drills from a hub down to zones and single appliances,
 * and back out, over four time ranges. Navigation parameters set the hub, zone and appliance ids
 * and the starting level. OnNavigatedTo then either loads the report (cache first, then the API
 * when asked) or re-applies a newly chosen range. The whole report is held in one field, and
 * UpdateDisplay recomputes every bound property from it, the current range and the current display
 * level, using LoadChart to bucket the rows into chart points. Item taps and the back command only
 * change the level and ids and call UpdateDisplay again, so drilling in or out never refetches.
 * Each command handler checks CanNavigate, clears it on entry and restores it, so a repeat tap
 * while one is running returns at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Akavache;
using Acr.UserDialogs;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using FenvoVex.Resx;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// All screen values are outputs of UpdateDisplay. The state they come from is the held report,
    /// the selected range and the pair of level fields.
    /// </summary>
    public class EnergyUsageReportPageViewModel : BaseViewModel
    {
        #region -- Private helpers --

        /// <summary>
        /// API client, used only by RefreshReportDataFromServer to fetch the report for _HubId.
        /// </summary>
        private IAPIService _apiService;
        /// <summary>
        /// Hub id. It is sent in the API request and also appended to the local cache key, so each
        /// hub's report is cached under its own key.
        /// </summary>
        string _HubId;
        /// <summary>
        /// Hub name shown as the title in the hub view. It is set from the title parameter only
        /// when the page is opened at hub level.
        /// </summary>
        string _HubName;
        /// <summary>
        /// Zone currently drilled into. When it is empty, back from an appliance view returns to
        /// the hub view instead of a zone.
        /// </summary>
        string _ZoneId;
        /// <summary>
        /// Appliance shown when the display level is Appliance. It is cleared when backing out of
        /// that view.
        /// </summary>
        string _ApplianceId;

        /// <summary>
        /// Level currently displayed. Item taps and back change it, and UpdateDisplay reads it to
        /// decide which rows to sum and list.
        /// </summary>
        EnergyUsageReportDisplayType _DisplayType;
        /// <summary>
        /// Selected time range. It keeps the enum's default value until a range arrives through
        /// OnNavigatedTo.
        /// </summary>
        EnergyUsageReportRange _Range;
        /// <summary>
        /// Level the page was opened at. It marks how far back can step inside the page before the
        /// page itself is left.
        /// </summary>
        EnergyUsageReportOpenedAtLevel _OpenedAtLevel;

        /// <summary>
        /// Whole report for the hub, from the cache or the server. While it is null, UpdateDisplay
        /// produces an empty state with no rows and zero totals.
        /// </summary>
        private EnergyUsageReport _EnergyUsageReport = null;
        #endregion

        #region -- Public properties --

        /// <summary>
        /// Callback supplied by the view to reset its chart. It is invoked before every level
        /// change, and on a range change once chart data has been bound.
        /// </summary>
        public Action ResetChartAction { get; set; }

        public ICommand HelpCommand { get; set; }
        public ICommand NeedHelpCommand { get; set; }
        public ICommand OpenSelectRangeCommand { get; set; }
        public ICommand BackCommand { get; set; }
        public ICommand ItemSelectedCommand { get; set; }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { SetProperty(ref _Title, value); }
        }

        /// <summary>
        /// Height the view gives the list, computed in UpdateDisplay as 68 per row.
        /// </summary>
        private int _ListHeight;
        public int ListHeight
        {
            get { return _ListHeight; }
            set { SetProperty(ref _ListHeight, value); }
        }

        /// <summary>
        /// Unit and range caption, such as the kWh resource, a dash and the last-7-days resource.
        /// It is set only by UpdateFiltersDisplay.
        /// </summary>
        private string _RangeString;
        public string RangeString
        {
            get { return _RangeString; }
            set { SetProperty(ref _RangeString, value); }
        }

        private ObservableCollection<ReportListItem> _ListItems;
        public ObservableCollection<ReportListItem> ListItems
        {
            get { return _ListItems; }
            set { SetProperty(ref _ListItems, value); }
        }

        private ObservableCollection<EnergyUsageChartDatapoint> _ChartData;
        public ObservableCollection<EnergyUsageChartDatapoint> ChartData
        {
            get { return _ChartData; }
            set { SetProperty(ref _ChartData, value); }
        }

        private bool _IsRefreshing;
        public bool IsRefreshing
        {
            get { return _IsRefreshing; }
            set { SetProperty(ref _IsRefreshing, value); }
        }

        private double _CurrentTotal;
        public double CurrentTotal
        {
            get { return _CurrentTotal; }
            set { SetProperty(ref _CurrentTotal, value); }
        }

        private double _PreviousTotal;
        public double PreviousTotal
        {
            get { return _PreviousTotal; }
            set { SetProperty(ref _PreviousTotal, value); }
        }

        /// <summary>
        /// Image name for the trend icon. It is empty when the two totals are equal and otherwise
        /// names an up or a down image.
        /// </summary>
        private string _TrendArrow;
        public string TrendArrow
        {
            get { return _TrendArrow; }
            set { SetProperty(ref _TrendArrow, value); }
        }

        private string _PreviousTotalTitle;
        public string PreviousTotalTitle
        {
            get { return _PreviousTotalTitle; }
            set { SetProperty(ref _PreviousTotalTitle, value); }
        }

        private string _CurrentTotalTitle;
        public string CurrentTotalTitle
        {
            get { return _CurrentTotalTitle; }
            set { SetProperty(ref _CurrentTotalTitle, value); }
        }

        /// <summary>
        /// Axis caption naming the bucket unit of the current range (hour, day, date or month).
        /// </summary>
        private string _XLabel;
        public string XLabel
        {
            get { return _XLabel; }
            set { SetProperty(ref _XLabel, value); }
        }

        /// <summary>
        /// First-to-last period caption built by LoadChart. It is a single space when the chart has
        /// no points.
        /// </summary>
        private string _ReportTitle;
        public string ReportTitle
        {
            get { return _ReportTitle; }
            set { SetProperty(ref _ReportTitle, value); }
        }

        /// <summary>
        /// UpdateDisplay sets ShowData and ShowError as opposites, depending on whether the chart
        /// has any points.
        /// </summary>
        private bool _ShowData;
        public bool ShowData
        {
            get { return _ShowData; }
            set { SetProperty(ref _ShowData, value); }
        }

        private bool _ShowError;
        public bool ShowError
        {
            get { return _ShowError; }
            set { SetProperty(ref _ShowError, value); }
        }

        private string _ErrorTitle;
        public string ErrorTitle
        {
            get { return _ErrorTitle; }
            set { SetProperty(ref _ErrorTitle, value); }
        }

        private string _ErrorDetail;
        public string ErrorDetail
        {
            get { return _ErrorDetail; }
            set { SetProperty(ref _ErrorDetail, value); }
        }

        /// <summary>
        /// Image name for the empty state. UpdateDisplay chooses it together with ErrorTitle and
        /// ErrorDetail.
        /// </summary>
        private string _ErrorImage;
        public string ErrorImage
        {
            get { return _ErrorImage; }
            set { SetProperty(ref _ErrorImage, value); }
        }


        /// <summary>
        /// True when the current level counts at least one appliance. An appliance view counts one
        /// whenever that appliance is found in the report.
        /// </summary>
        private bool _HasAppliances;
        public bool HasAppliances
        {
            get { return _HasAppliances; }
            set { SetProperty(ref _HasAppliances, value); }
        }

        #endregion

        #region -- Constructor --

        /// <summary>
        /// The constructor only stores the API service and wires up the commands. No data is loaded
        /// until OnNavigatedTo receives loadData.
        /// </summary>
        public EnergyUsageReportPageViewModel(INavigationService navigationService,
                                              IAPIService apiService)
            : base(navigationService)
        {
            _apiService = apiService;
            // These are plain Command objects with no can-execute check, so the CanNavigate test
            // inside each handler does all of the gating.
            HelpCommand = new Command(ExecuteHelpCommand);
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);
            OpenSelectRangeCommand = new Command(ExecuteOpenSelectRangeCommand);
            ItemSelectedCommand = new Command(ExecuteItemSelectedCommand);
            BackCommand = new Command(ExecuteBackCommand);
        }

        #endregion

        #region ** Exe commands **

        /// <summary>
        /// Opens the info card page with this report's card list. Because the flag is cleared while
        /// the navigation is awaited, a second tap during it returns immediately.
        /// </summary>
        private async void ExecuteHelpCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;

            try
            {
                // The info page receives the report's card list under the cardsList key.
                var navParams = new NavigationParameters
                {
                    { "cardsList", InfoCardLists.EnergyUsageReportCards }
                };

                await NavigationService.NavigateAsync("InfoCardPage", navParams);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteHelpCommand), typeof(EnergyUsageReportPageViewModel).ToString());
            }

            // The flag is restored after the try/catch, so a failed navigation is logged and the
            // button keeps working.
            CanNavigate = true;
        }

        /// <summary>
        /// Opens a fixed help web address through the platform. The call is synchronous, so the
        /// flag is held only for the duration of the call.
        /// </summary>
        private void ExecuteNeedHelpCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;

            try
            {
                Device.OpenUri(new Uri("https://www.heating-vendor.example/iot/Help"));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteNeedHelpCommand), typeof(EnergyUsageReportPageViewModel).ToString());
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Steps back one level inside the page while the shown level is deeper than the opening
        /// level, and leaves the page only once they match. Example: opened at hub, then a zone
        /// tapped, then an appliance. The first back shows the zone, the second shows the hub, and
        /// the third calls GoBackAsync.
        /// </summary>
        private async void ExecuteBackCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;

            try
            {
                // The view's chart is reset before the level changes and new data is bound.
                ResetChartAction?.Invoke();

                if (_OpenedAtLevel == EnergyUsageReportOpenedAtLevel.Hub)
                {
                    switch (_DisplayType)
                    {
                        case EnergyUsageReportDisplayType.Zone:
                            {
                                // Clearing the zone id means any later back from an appliance view
                                // falls through to the hub view.
                                _ZoneId = String.Empty;
                                _DisplayType = EnergyUsageReportDisplayType.Hub;
                                UpdateDisplay();
                                return;
                            }

                        case EnergyUsageReportDisplayType.Appliance:
                            {
                                _ApplianceId = String.Empty;
                                // The return level depends only on whether _ZoneId is set. An
                                // appliance tapped inside a zone view has it set, while tapping an
                                // appliance row in the hub list does not set it.
                                if (!String.IsNullOrEmpty(_ZoneId))
                                {
                                    _DisplayType = EnergyUsageReportDisplayType.Zone;
                                }
                                else
                                {
                                    _DisplayType = EnergyUsageReportDisplayType.Hub;
                                }
                                UpdateDisplay();
                                return;
                            }
                        // Already at the opening level, or at any other level value, so the page
                        // itself is popped.
                        default:
                            {
                                await NavigationService.GoBackAsync();
                                return;
                            }
                    }
                }
                else if (_OpenedAtLevel == EnergyUsageReportOpenedAtLevel.Zone)
                {
                    // Opened at zone level: only an appliance view can step back inside the page.
                    switch (_DisplayType)
                    {
                        case EnergyUsageReportDisplayType.Appliance:
                            {
                                _ApplianceId = String.Empty;
                                _DisplayType = EnergyUsageReportDisplayType.Zone;
                                UpdateDisplay();
                                return;
                            }
                        default:
                            {
                                await NavigationService.GoBackAsync();
                                return;
                            }
                    }
                }
                else
                {
                    // Opened at appliance level, or at an unlisted level value: there are no
                    // in-page levels to step back through.
                    await NavigationService.GoBackAsync();
                    return;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(EnergyUsageReportPageViewModel).ToString());
            }
            finally
            {
                // The finally block also runs after the early returns in each branch, so the flag
                // is restored on every path out of the try.
                CanNavigate = true;
            }
        }

        #endregion

        #region -- Overrides --
        /// <summary>
        /// Copies navigation parameters into the id and level fields before the page appears,
        /// without loading any data. A key that is absent leaves its field's previous value.
        /// openedAtLevel is read first because the title check depends on it: with openedAtLevel
        /// Hub and title "Home", both Title and _HubName become "Home".
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                if (parameters.ContainsKey("openedAtLevel"))
                {
                    // The starting display level mirrors the opening level. A value that matches
                    // no case leaves _DisplayType unchanged.
                    _OpenedAtLevel = parameters.GetValue<EnergyUsageReportOpenedAtLevel>("openedAtLevel");
                    // Set the initial display type
                    switch (_OpenedAtLevel)
                    {
                        case EnergyUsageReportOpenedAtLevel.Hub:
                            _DisplayType = EnergyUsageReportDisplayType.Hub;
                            break;
                        case EnergyUsageReportOpenedAtLevel.Zone:
                            _DisplayType = EnergyUsageReportDisplayType.Zone;
                            break;
                        case EnergyUsageReportOpenedAtLevel.Appliance:
                            _DisplayType = EnergyUsageReportDisplayType.Appliance;
                            break;
                    }
                }
                if (parameters.ContainsKey("title"))
                {
                    Title = parameters.GetValue<string>("title");
                    // Only a hub-level title is kept as the hub name. UpdateDisplay puts _HubName
                    // back into Title whenever the hub view is shown again.
                    if (_OpenedAtLevel == EnergyUsageReportOpenedAtLevel.Hub)
                    {
                        _HubName = Title;
                    }
                }
                if (parameters.ContainsKey("hubId"))
                {
                    _HubId = parameters.GetValue<string>("hubId");
                }
                if (parameters.ContainsKey("zoneId"))
                {
                    _ZoneId = parameters.GetValue<string>("zoneId");
                }
                if (parameters.ContainsKey("applianceId"))
                {
                    _ApplianceId = parameters.GetValue<string>("applianceId");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(EnergyUsageReportPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Sets the range caption and the axis label from _Range alone. A range value with no case
        /// leaves both properties as they were. Example: Last7Days gives the kWh resource, a dash
        /// and the last-7-days resource, with the day resource as the axis label.
        /// </summary>
        private void UpdateFiltersDisplay()
        {
            switch (_Range)
            {
                case EnergyUsageReportRange.Last24Hours:
                    {
                        RangeString = $"{LanguageResources.kWh} - {LanguageResources.Last24Hours}";
                        XLabel = LanguageResources.Hour;
                        break;
                    }
                case EnergyUsageReportRange.Last7Days:
                    {
                        RangeString = $"{LanguageResources.kWh} - {LanguageResources.Last7Days}";
                        XLabel = LanguageResources.Day;
                        break;
                    }
                case EnergyUsageReportRange.Last28Days:
                    {
                        RangeString = $"{LanguageResources.kWh} - {LanguageResources.Last28Days}";
                        XLabel = LanguageResources.Date;
                        break;
                    }
                case EnergyUsageReportRange.LastYear:
                    {
                        RangeString = $"{LanguageResources.kWh} - {LanguageResources.LastYear}";
                        XLabel = LanguageResources.Month;
                        break;
                    }
            }
        }

        /// <summary>
        /// Follows one of two paths. A loadData parameter means a first load: the captions are set
        /// and GetReportData starts, asking the server only when forceRefreshFromServer is true.
        /// Any other arrival recomputes the display from the report already held, applying a new
        /// range first if one was passed.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            try
            {
                // First time loading the data
                if (parameters.ContainsKey("loadData"))
                {
                    // Loading is cache-only when the flag is absent.
                    bool forceRefreshFromServer = false;
                    if (parameters.ContainsKey("forceRefreshFromServer"))
                    {
                        forceRefreshFromServer = parameters.GetValue<bool>("forceRefreshFromServer");
                    }

                    UpdateFiltersDisplay();
                    // GetReportData returns at once; the actual loading runs later on the main
                    // thread.
                    GetReportData(forceRefreshFromServer);
                }
                else
                {
                    // Handle the situation where the user changes the range
                    if (parameters.ContainsKey("energyUsageRangeSelectedManually"))
                    {
                        _Range = parameters.GetValue<EnergyUsageReportRange>("energyUsageRangeSelectedManually");

                        // The chart reset runs only once chart data has been bound, that is after
                        // at least one UpdateDisplay.
                        if (ChartData != null)
                        {
                            ResetChartAction?.Invoke();
                        }
                    }
                    // The captions are refreshed before UpdateDisplay, so RangeString and XLabel
                    // match the range the data is rebuilt for.
                    UpdateFiltersDisplay();
                    UpdateDisplay();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(EnergyUsageReportPageViewModel).ToString());
            }
        }

        #endregion

        #region -- Private helpers --

        /// <summary>
        /// Shows cached data first, then, if force is set, replaces it from the server. When force
        /// is false and there is no cache entry, UpdateDisplay is never called and the dialog
        /// closes when the using block ends.
        /// </summary>
        private void GetReportData(bool force = false)
        {
            // Loading is queued on the main thread, so property updates for the bindings happen
            // there. Every later step happens inside this callback, and errors are handled here
            // rather than passed to the caller.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // The using block disposes the dialog whichever path runs inside it.
                    using (IProgressDialog loading = _dialogs.Loading(LanguageResources.Loading))
                    {
                        // Optimistically reload the local version of the data first
                        var cachedData = await BlobCache.LocalMachine.GetObject<EnergyUsageReport>($"EnergyUsageReport{_HubId}").Catch(Observable.Return((EnergyUsageReport)null));
                        if (cachedData != null)
                        {
                            _EnergyUsageReport = cachedData;
                            UpdateDisplay();
                            // The dialog is hidden 200 ms after the cached view is bound. With no
                            // cache entry, it stays up through the server call until the using
                            // block ends.
                            await Task.Delay(200);
                            loading.Hide();
                        }

                        // Then check for updated data
                        if (force)
                        {
                            // Errors inside the refresh are handled there, so UpdateDisplay still
                            // runs, with the cached report or the previous one.
                            await RefreshReportDataFromServer();
                            UpdateDisplay();
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(GetReportData), typeof(EnergyUsageReportPageViewModel).ToString());
                }
                finally
                {
                    // Clears the refreshing indicator on every exit from the callback, including
                    // after a caught error.
                    IsRefreshing = false;
                }
            });
        }

        /// <summary>
        /// Fetches the report for _HubId, writes it to the local cache under the key GetReportData
        /// reads, then makes it the current report. Without internet access, or when the API
        /// returns null, the current report stays as it was. It does not update the display; its
        /// caller does that.
        /// </summary>
        private async Task RefreshReportDataFromServer()
        {
            try
            {
                Logger.LogEvent($"Calling API to refresh energy report from server", nameof(RefreshReportDataFromServer), typeof(EnergyUsageReportPageViewModel).ToString());

                // Only full internet access counts. Any other access level skips the call without
                // raising an error.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var energyUsageReport = await _apiService.GetEnergyUsageReport(new EnergyUsageReportRequest
                    {
                        HubId = _HubId
                    });

                    if (energyUsageReport != null)
                    {
                        Logger.LogEvent($"Energy usage report returned from server", nameof(RefreshReportDataFromServer), typeof(EnergyUsageReportPageViewModel).ToString());
                        // The cache write comes before the field assignment, so a failed write
                        // lands in the catch and the old report stays in use.
                        await BlobCache.LocalMachine.InsertObject($"EnergyUsageReport{_HubId}", energyUsageReport);
                        _EnergyUsageReport = energyUsageReport;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(RefreshReportDataFromServer), typeof(EnergyUsageReportPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Rebuilds every bound value from _EnergyUsageReport, _Range and _DisplayType. Results go
        /// into locals first and are assigned together at the end. As a result, a null report, an
        /// unmatched id or a failure while reading still replaces the previous level's values
        /// instead of leaving them on screen.
        /// </summary>
        private void UpdateDisplay()
        {
            try
            {
                var error = false;
                var title = string.Empty;
                var list = new List<ReportListItem>();
                var reportChart = new EnergyUsageChart();
                var previousTotalTitle = string.Empty;
                var currentTotalTitle = string.Empty;
                var previousTotal = 0.0;
                var currentTotal = 0.0;
                // The dataset starts empty, so a range with no case gives sums of 0 and an empty
                // chart.
                var dataset = new List<EnergyUsageReportData>();
                var householdAppliancesCount = 0;

                // With no report, every local keeps its default: an empty title, no rows, zero
                // totals and a count of 0.
                if (_EnergyUsageReport != null)
                {
                    try
                    {
                        switch (_Range)
                        {
                            case EnergyUsageReportRange.LastYear:
                                dataset = _EnergyUsageReport.LastYear;
                                previousTotalTitle = LanguageResources.PriorLastYear;
                                currentTotalTitle = LanguageResources.LastYear;
                                break;
                            case EnergyUsageReportRange.Last28Days:
                                dataset = _EnergyUsageReport.Last28Days;
                                previousTotalTitle = LanguageResources.PriorLast28Days;
                                currentTotalTitle = LanguageResources.Last28Days;
                                break;
                            case EnergyUsageReportRange.Last7Days:
                                // The last 7 days reuse the 28-day rows, keeping those dated on or
                                // after seven days before today. With today on the 10th, rows from
                                // the 3rd onward are kept.
                                dataset = _EnergyUsageReport.Last28Days.Where(x => x.Datapoint.Date >= DateTime.Today.AddDays(-7)).ToList();

                                previousTotalTitle = LanguageResources.PriorLast7Days;
                                currentTotalTitle = LanguageResources.Last7Days;
                                break;
                            case EnergyUsageReportRange.Last24Hours:
                                dataset = _EnergyUsageReport.Last24Hours;

                                previousTotalTitle = LanguageResources.PriorLast24Hours;
                                currentTotalTitle = LanguageResources.Last24Hours;
                                break;
                        }

                        switch (_DisplayType)
                        {
                            // Hub totals sum every row in the range, and each zone then gets one
                            // list row with its own sums.
                            case EnergyUsageReportDisplayType.Hub:
                                {
                                    title = _HubName;
                                    previousTotal = dataset.Sum(x => x.TotalPreviousUsage);
                                    currentTotal = dataset.Sum(x => x.TotalCurrentUsage);

                                    // zoneData is a deferred query over dataset, evaluated again
                                    // for each Sum below.
                                    foreach (var z in _EnergyUsageReport.ZonesAndAppliances)
                                    {
                                        var zoneData = dataset.Where(x => x.ZoneId == z.ZoneId);
                                        // A water heater zone with appliances is listed as its
                                        // first appliance, so tapping that row opens the appliance
                                        // view directly. Its usage is still summed over all of the
                                        // zone's rows.
                                        if (z.ZoneType == ZoneType.WaterHeater.ToString() && z.Appliances.Count > 0)
                                        {
                                            var cylinderAppliance = z.Appliances.First();
                                            list.Add(new ReportListItem
                                            {
                                                Id = cylinderAppliance.ApplianceId,
                                                IconColor = z.IconColor,
                                                Icon = z.Icon,
                                                Title = cylinderAppliance.FriendlyName,
                                                Subtitle = cylinderAppliance.ApplianceId,
                                                ReportListItemType = EReportListItemType.Appliance,
                                                EnergyUsage = Math.Round(zoneData.Sum(x => x.TotalCurrentUsage), 2),
                                                PreviousEnergyUsage = Math.Round(zoneData.Sum(x => x.TotalPreviousUsage), 2),
                                            });
                                        }
                                        else
                                        {
                                            // Other zones are listed as zones, and usage is shown
                                            // only when the zone has appliances. The subtitle uses
                                            // the singular resource for exactly one appliance and
                                            // the plural for zero or several.
                                            list.Add(new ReportListItem
                                            {
                                                Id = z.ZoneId,
                                                IconColor = z.IconColor,
                                                Icon = z.Icon,
                                                Title = z.ZoneName,
                                                ShowUsage = z.Appliances.Count > 0,
                                                Subtitle = $"{z.Appliances.Count} {(z.Appliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}",
                                                ReportListItemType = EReportListItemType.Zone,
                                                EnergyUsage = Math.Round(zoneData.Sum(x => x.TotalCurrentUsage), 2),
                                                PreviousEnergyUsage = Math.Round(zoneData.Sum(x => x.TotalPreviousUsage), 2),
                                            });
                                        }
                                    }
                                    // Counts the appliances in every zone. Zero here leads to the
                                    // no-appliances empty state.
                                    householdAppliancesCount = _EnergyUsageReport.ZonesAndAppliances.SelectMany(x => x.Appliances).Count();
                                    reportChart = LoadChart(dataset);
                                    break;
                                }

                            // A zone missing from the report, such as one with an empty id, leaves
                            // every local at its default and so gives an empty state.
                            case EnergyUsageReportDisplayType.Zone:
                                {
                                    // Fetch params
                                    var zone = _EnergyUsageReport.ZonesAndAppliances.FirstOrDefault(x => x.ZoneId == _ZoneId);
                                    if (zone != null)
                                    {
                                        title = zone.ZoneName;
                                        // ToList fixes the filtered rows once, because they are
                                        // summed again per appliance and then charted.
                                        var zoneData = dataset.Where(x => x.ZoneId == zone.ZoneId).ToList();
                                        previousTotal = zoneData.Sum(x => x.TotalPreviousUsage);
                                        currentTotal = zoneData.Sum(x => x.TotalCurrentUsage);

                                        foreach (var a in zone.Appliances)
                                        {
                                            // Each appliance row sums only that appliance's rows
                                            // within the zone, so an appliance with no rows shows
                                            // 0.
                                            list.Add(new ReportListItem
                                            {
                                                Id = a.ApplianceId,
                                                IconColor = "#00000000",
                                                Icon = a.Icon,
                                                Title = a.FriendlyName,
                                                Subtitle = a.ApplianceModel,
                                                ReportListItemType = EReportListItemType.Appliance,
                                                EnergyUsage = Math.Round(zoneData.Where(x => x.ApplianceId == a.ApplianceId)
                                                                                 .Sum(x => x.TotalCurrentUsage), 2),
                                                PreviousEnergyUsage = Math.Round(zoneData.Where(x => x.ApplianceId == a.ApplianceId)
                                                                                         .Sum(x => x.TotalPreviousUsage), 2)
                                            });
                                        }
                                        householdAppliancesCount = zone.Appliances.Count();
                                        reportChart = LoadChart(zoneData);
                                    }
                                    break;
                                }

                            case EnergyUsageReportDisplayType.Appliance:
                                {
                                    // Appliances are searched across all zones, so the appliance
                                    // id alone finds it and _ZoneId is not needed.
                                    var appliance = _EnergyUsageReport.ZonesAndAppliances.SelectMany(x => x.Appliances)
                                                  .FirstOrDefault(x => x.ApplianceId == _ApplianceId);
                                    if (appliance != null)
                                    {
                                        title = appliance.FriendlyName;
                                        var applianceData = dataset.Where(x => x.ApplianceId == appliance.ApplianceId).ToList();
                                        previousTotal = applianceData.Sum(x => x.TotalPreviousUsage);
                                        currentTotal = applianceData.Sum(x => x.TotalCurrentUsage);

                                        // A count of one makes HasAppliances true for the
                                        // appliance view.
                                        householdAppliancesCount = 1;
                                        reportChart = LoadChart(applianceData);
                                    }
                                    break;
                                }
                        }
                    }
                    catch (Exception exData)
                    {
                        // Marks the failure, so an empty chart shows the could-not-create message
                        // instead of a no-data message.
                        error = true;
                        HandleError(exData, nameof(UpdateDisplay), typeof(EnergyUsageReportPageViewModel).ToString());
                    }
                }

                // Assigned even when empty, so a level that finds no match clears the last title.
                Title = title;
                HasAppliances = householdAppliancesCount > 0;
                ReportTitle = reportChart.Title;
                ChartData = new ObservableCollection<EnergyUsageChartDatapoint>(reportChart.Datapoints);

                PreviousTotalTitle = previousTotalTitle;
                PreviousTotal = Math.Round(previousTotal, 2);
                CurrentTotalTitle = currentTotalTitle;
                // Compares the unrounded totals. For example, 10.004 now against 10.001 before
                // shows the up image, although both values display as 10.
                TrendArrow = currentTotal == previousTotal ? string.Empty : currentTotal > previousTotal ? "ic_energy_up" : "ic_energy_down";
                CurrentTotal = Math.Round(currentTotal, 2);

                // Rows are ordered by the numeric value of their item type, then alphabetically by
                // title.
                ListItems = new ObservableCollection<ReportListItem>(list.OrderBy(x => x.ReportListItemType).ThenBy(x => x.Title).ToList());
                // For example, 5 rows give a height of 340.
                ListHeight = list.Count * 68;

                if (reportChart.Datapoints.Count > 0)
                {
                    ShowError = false;
                    ShowData = true;
                }
                else
                {
                    // The empty state is chosen in this order: a caught error; then an appliance
                    // view or any counted appliance (not enough data); otherwise no appliances.
                    if (error)
                    {
                        ErrorImage = "gr_no_data";
                        ErrorTitle = LanguageResources.CouldNotCreateReportUppercase;
                        ErrorDetail = LanguageResources.CouldNotCreateReportDetail;
                    }
                    else
                    {

                        if (_DisplayType == EnergyUsageReportDisplayType.Appliance || householdAppliancesCount > 0)
                        {
                            ErrorImage = "gr_no_data";
                            ErrorTitle = LanguageResources.NotEnoughDataUppercase;
                            ErrorDetail = LanguageResources.NotEnoughDataDetail;
                        }
                        else
                        {
                            ErrorImage = "ic_add_product";
                            ErrorTitle = LanguageResources.NoAppliancesUppercase;
                            ErrorDetail = LanguageResources.NoAppliancesDetailEnergyUsage;
                        }
                    }

                    ShowError = true;
                    ShowData = false;
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(UpdateDisplay), typeof(EnergyUsageReportPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Buckets the rows by the range's unit into one chart point per bucket, and builds the
        /// first-to-last caption. The rows are sorted by timestamp first, and grouping keeps
        /// first-appearance order, so the buckets come out in time order. Date labels use the
        /// current culture's names. With no rows, the chart has no points and the caption stays a
        /// single space.
        /// </summary>
        private EnergyUsageChart LoadChart(List<EnergyUsageReportData> data)
        {
            // Load the chart (most granular data we have)
            var chart = new EnergyUsageChart();

            // Datapoints
            var energyUsageChartDatapoints = new List<EnergyUsageChartDatapoint>();

            var periodLabel = " ";

            data = data.OrderBy(x => x.Datapoint).ToList();

            switch (_Range)
            {
                // Per calendar month
                case EnergyUsageReportRange.LastYear:
                    {
                        // One bucket per calendar year and month, so rows from the same month in
                        // different years stay apart.
                        var yearlyData = (from k in data
                                          select new { k.Datapoint.Year, k.Datapoint.Month, k.TotalCurrentUsage, k.TotalPreviousUsage } into x
                                          group x by new { x.Year, x.Month } into g
                                          select new
                                          {
                                              yr = g.Key.Year,
                                              mnth = g.Key.Month,
                                              total = g.Sum(k => k.TotalCurrentUsage),
                                              previousTotal = g.Sum(k => k.TotalPreviousUsage)
                                          }).ToList();

                        foreach (var r in yearlyData)
                        {
                            // The bucket date is the first of the month. The axis label is the
                            // first letter of the abbreviated month name (March gives M), and the
                            // previous period is the same month one year earlier.
                            var cDate = new DateTime(r.yr, r.mnth, 1);
                            energyUsageChartDatapoints.Add(new EnergyUsageChartDatapoint
                            {
                                XLabel = cDate.ToString("MMM").Substring(0, 1).ToUpper(),
                                Value = r.total,
                                StringValue = $"{Math.Round(r.total, 2)} {LanguageResources.kWh}",
                                Period = cDate.ToString("MMM yyyy"),
                                PreviousPeriod = cDate.AddYears(-1).ToString("MMM yyyy"),
                                PreviousPeriodStringValue = $"{Math.Round(r.previousTotal, 2)} kWh",
                            });
                        }

                        if (yearlyData != null && yearlyData.Count > 0)
                        {
                            // The caption uses the raw first and last timestamps, which are
                            // already in sorted order.
                            var firstDate = data.First().Datapoint;
                            var lastDate = data.Last().Datapoint;
                            periodLabel = $"{firstDate.ToString("MMM yyyy")} - {lastDate.ToString("MMM yyyy")}";
                        }

                        break;
                    }
                case EnergyUsageReportRange.Last28Days:
                    {
                        // One bucket per calendar day, because Date drops the time of day.
                        var monthlyData = (from k in data
                                           select new { k.Datapoint.Date, k.TotalCurrentUsage, k.TotalPreviousUsage } into x
                                           group x by new { x.Date } into g
                                           select new
                                           {
                                               date = g.Key.Date,
                                               total = g.Sum(k => k.TotalCurrentUsage),
                                               previousTotal = g.Sum(k => k.TotalPreviousUsage)
                                           }).ToList();

                        foreach (var r in monthlyData)
                        {
                            // The day number is padded to two digits, so the 5th gives 05. The
                            // previous period is 28 days earlier.
                            energyUsageChartDatapoints.Add(new EnergyUsageChartDatapoint
                            {
                                XLabel = r.date.Day.ToString("00"),
                                Value = r.total,
                                StringValue = $"{Math.Round(r.total, 2)} {LanguageResources.kWh}",
                                Period = r.date.ToString("dd MMM yyyy"),
                                PreviousPeriod = r.date.AddDays(-28).ToString("dd MMM yyyy"),
                                PreviousPeriodStringValue = $"{Math.Round(r.previousTotal, 2)} kWh",
                            });
                        }

                        if (monthlyData != null && monthlyData.Count > 0)
                        {
                            // The first and last buckets are the earliest and latest days, because
                            // the data was sorted before grouping.
                            var firstDate = monthlyData.First().date;
                            var lastDate = monthlyData.Last().date;
                            periodLabel = $"{firstDate.ToString("dd MMM yyyy")} - {lastDate.ToString("dd MMM yyyy")}";
                        }
                        break;
                    }
                case EnergyUsageReportRange.Last7Days:
                    {
                        // Uses the same day buckets as the 28-day range, but labels them by
                        // abbreviated weekday and compares each with the day 7 days earlier.
                        var weeklyData = (from k in data
                                          select new { k.Datapoint.Date, k.TotalCurrentUsage, k.TotalPreviousUsage } into x
                                          group x by new { x.Date } into g
                                          select new
                                          {
                                              date = g.Key.Date,
                                              total = g.Sum(k => k.TotalCurrentUsage),
                                              previousTotal = g.Sum(k => k.TotalPreviousUsage)
                                          }).ToList();

                        foreach (var r in weeklyData)
                        {
                            energyUsageChartDatapoints.Add(new EnergyUsageChartDatapoint
                            {
                                XLabel = r.date.ToString("ddd"),
                                Value = r.total,
                                StringValue = $"{Math.Round(r.total, 2)} {LanguageResources.kWh}",
                                Period = r.date.ToString("dd MMM yyyy"),
                                PreviousPeriod = r.date.AddDays(-7).ToString("dd MMM yyyy"),
                                PreviousPeriodStringValue = $"{Math.Round(r.previousTotal, 2)} kWh",
                            });
                        }

                        if (weeklyData != null && weeklyData.Count > 0)
                        {
                            var firstDate = weeklyData.First().date;
                            var lastDate = weeklyData.Last().date;
                            periodLabel = $"{firstDate.ToString("dd MMM yyyy")} - {lastDate.ToString("dd MMM yyyy")}";
                        }
                        break;
                    }

                case EnergyUsageReportRange.Last24Hours:
                    {
                        // One bucket per clock hour. Grouping by the date parts as well keeps the
                        // same hour on two different days apart.
                        var hourlyData = (from k in data
                                          select new { k.Datapoint.Year, k.Datapoint.Month, k.Datapoint.Day, k.Datapoint.Hour, k.TotalCurrentUsage, k.TotalPreviousUsage } into x
                                          group x by new { x.Year, x.Month, x.Day, x.Hour } into g
                                          select new
                                          {
                                              yr = g.Key.Year,
                                              mnth = g.Key.Month,
                                              day = g.Key.Day,
                                              hour = g.Key.Hour,
                                              total = g.Sum(k => k.TotalCurrentUsage),
                                              previousTotal = g.Sum(k => k.TotalPreviousUsage)
                                          }).ToList();

                        foreach (var r in hourlyData)
                        {
                            // The period text spans the whole hour: a Tuesday 14:00 bucket reads
                            // Tue 14:00 - 14:59 in an English culture. The previous period is the
                            // same hour one day earlier.
                            var cDate = new DateTime(r.yr, r.mnth, r.day, r.hour, 0, 0);
                            energyUsageChartDatapoints.Add(new EnergyUsageChartDatapoint
                            {
                                XLabel = r.hour.ToString("00"),
                                Value = r.total,
                                StringValue = $"{Math.Round(r.total, 2)} {LanguageResources.kWh}",
                                Period = $"{cDate.ToString("ddd HH")}:00 - {cDate.ToString("HH")}:59",
                                PreviousPeriod = $"{cDate.AddDays(-1).ToString("ddd HH")}:00 - {cDate.AddDays(-1).ToString("HH")}:59",
                                PreviousPeriodStringValue = $"{Math.Round(r.previousTotal, 2)} kWh",
                            });
                        }

                        if (hourlyData != null && hourlyData.Count > 0)
                        {
                            var firstDate = data.First().Datapoint;
                            var lastDate = data.Last().Datapoint;
                            // The caption runs from the first row's hour at :00 to the last row's
                            // hour at :59.
                            periodLabel = $"{firstDate.ToString("dd MMM yyyy HH")}:00 - {lastDate.ToString("dd MMM yyyy HH")}:59";
                        }
                        break;
                    }
            }

            chart.Datapoints = energyUsageChartDatapoints;
            chart.Title = periodLabel;

            return chart;
        }

        /// <summary>
        /// Drills one level down inside the page without navigating: a zone row shows that zone and
        /// an appliance row shows that appliance. _ZoneId is not set for appliance rows, and the
        /// back command relies on that. The argument must be a ReportListItem; anything else ends
        /// in the catch and is logged.
        /// </summary>
        private void ExecuteItemSelectedCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;

            try
            {
                // The chart is reset before the new level is computed and bound.
                ResetChartAction?.Invoke();

                var item = obj as ReportListItem;
                switch (item.ReportListItemType)
                {
                    case EReportListItemType.Zone:
                        _ZoneId = item.Id;
                        _DisplayType = EnergyUsageReportDisplayType.Zone;
                        UpdateDisplay();
                        break;
                    case EReportListItemType.Appliance:
                        _ApplianceId = item.Id;
                        _DisplayType = EnergyUsageReportDisplayType.Appliance;
                        UpdateDisplay();
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteItemSelectedCommand), typeof(EnergyUsageReportPageViewModel).ToString());
            }

            CanNavigate = true;
        }

        /// <summary>
        /// Opens the range picker page. OnNavigatedTo applies any range passed under
        /// energyUsageRangeSelectedManually when this page is shown again.
        /// </summary>
        private async void ExecuteOpenSelectRangeCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }
            CanNavigate = false;

            try
            {
                await NavigationService.NavigateAsync("EnergyUsageReportContext");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteOpenSelectRangeCommand), typeof(EnergyUsageReportPageViewModel).ToString());
            }

            CanNavigate = true;
        }

        #endregion
    }
}
