/*
 * Drives the settings screen for one zone. It receives the zone through navigation query
 * attributes and reads cached zone and appliance-telemetry lists to decide which options to show
 * and whether every appliance is locked. It exposes commands to open help, rename, schedules,
 * energy reports, delete or go back. Each command handler checks and clears CanNavigate before
 * acting and restores it in a finally block, so a repeated tap while an action is running is
 * ignored. Cached lists are read from the Akavache local-machine cache under keys built from the
 * hub id, and a failed read falls back to an empty list. Deleting calls the API first, then
 * rewrites or invalidates the related cache entries, then opens the success page.
 */
using System.Windows.Input;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model.Common;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using static FenvoVex.Common.Constants.MessengerTypes;
using IPopupService = FenvoVex.Services.Interfaces.IPopupService;

namespace FenvoVex.ViewModels;

/// <summary>
/// The view model for Zone Settings page.
/// </summary>
public class ZoneSettingsPageViewModel : BaseViewModel
{
    /// <summary>
    /// Used by RemoveZone to delete the zone on the server, and handed to the background download
    /// service to fetch the hub's energy-usage report.
    /// </summary>
    private readonly IAPIService _apiService;
    /// <summary>
    /// Localized error texts; RemoveZone passes its DeleteZone_Error entry to HandleError when
    /// deletion fails.
    /// </summary>
    private readonly DialogMessages _dialogMessages;

    /// <summary>
    /// Initializes a new instance of the <see cref="ZoneSettingsPageViewModel"/> class.
    /// </summary>
    public ZoneSettingsPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages)
        : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        // The commands are built once here. Each handler is an instance method, so it reads
        // SelectedZone when it runs rather than when the command was created.
        NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
        NavigateBackToZoneCommand = new Command(BackToZonePage);
        DeleteZoneCommand = new Command(ExecuteDeleteZoneCommand);
        RenameZoneCommand = new Command(ExecuteRenameZoneCommand);
        SchedulesCommand = new Command(ExecuteSchedulesCommand);
        OpenEnergyUsageCommand = new Command(ExecuteOpenTsiEnergyUsageCommand);
        // Assigning the API service after the commands causes no problem, because no command
        // handler can run while the constructor is still executing.
        _apiService = apiService;
    }
    
    private ICommand _openEnergyUsageCommand;
    /// <summary>
    /// To execute the command to open the power and energy reports (TSI data)
    /// </summary>
    public ICommand OpenEnergyUsageCommand
    {
        get => _openEnergyUsageCommand;
        set
        {
            // Comparing against the current instance skips PropertyChanged when the same command
            // is assigned again. Every command property below repeats this guard.
            if (Equals(_openEnergyUsageCommand, value))
                return;
            _openEnergyUsageCommand = value;
            OnPropertyChanged();
        }
    }
    
    private ICommand _navigateToHelpCommand;
    /// <summary>
    /// The command to navigate to the Zone help page
    /// </summary>
    public ICommand NavigateToHelpCommand
    {
        get => _navigateToHelpCommand;
        set
        {
            if (Equals(_navigateToHelpCommand, value))
                return;
            _navigateToHelpCommand = value;
            OnPropertyChanged();
        }
    }

    private ICommand _navigateBackToZoneCommand;
    /// <summary>
    /// The command to navigate back to Zone page
    /// </summary>
    public ICommand NavigateBackToZoneCommand
    {
        get => _navigateBackToZoneCommand;
        set
        {
            if (Equals(_navigateBackToZoneCommand, value))
                return;
            _navigateBackToZoneCommand = value;
            OnPropertyChanged();
        }
    }

    private ICommand _deleteZoneCommand;
    /// <summary>
    /// To delete a zone
    /// </summary>
    public ICommand DeleteZoneCommand
    {
        get => _deleteZoneCommand;
        set
        {
            if (Equals(_deleteZoneCommand, value))
                return;
            _deleteZoneCommand = value;
            OnPropertyChanged();
        }
    }

    private ICommand _renameZoneCommand;
    /// <summary>
    /// To rename a zone
    /// </summary>
    public ICommand RenameZoneCommand
    {
        get => _renameZoneCommand;
        set
        {
            if (Equals(_renameZoneCommand, value))
                return;
            _renameZoneCommand = value;
            OnPropertyChanged();
        }
    }

    private ICommand _schedulesCommand;
    /// <summary>
    /// To quickly select a schedule for all appliances in zone
    /// </summary>
    public ICommand SchedulesCommand
    {
        get => _schedulesCommand;
        set
        {
            if (Equals(_schedulesCommand, value))
                return;
            _schedulesCommand = value;
            OnPropertyChanged();
        }
    }

    private Zone _selectedZone;
    /// <summary>
    /// The selected zone
    /// </summary>
    public Zone SelectedZone
    {
        get => _selectedZone;
        set
        {
            if (Equals(_selectedZone, value))
                return;
            // Returns early when the new zone equals the current one under Zone's Equals, so in
            // that case SetProperty is never called.
            SetProperty(ref _selectedZone, value);
        }
    }

    private string _title;
    public string Title
    {
        get => _title;
        set
        {
            // The ordinal comparison treats titles that differ only in letter case as different
            // values, so such a change still raises PropertyChanged.
            if (string.Equals(_title, value, StringComparison.Ordinal))
                return;
            _title = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The initializer runs once, when the view model is created, and copies the app's service-mode
    /// flag for the current hub. Delete is allowed only when the hub is not in service mode. A
    /// later change to that flag has no effect here unless CanDelete is set.
    /// </summary>
    private bool _canDelete = !((App)Application.Current).CurrentHubInServiceMode;
    public bool CanDelete
    {
        get => _canDelete;
        set
        {
            if (_canDelete == value)
                return;

            _canDelete = value;
            OnPropertyChanged();
        }
    }

    private bool _isZoneOptionsVisible;
    /// <summary>
    /// Set to true only when the received zone has at least one appliance, and to false when it has
    /// none. If the zone parameter is null, the previous value stays.
    /// </summary>
    public bool IsZoneOptionsVisible
    {
        get => _isZoneOptionsVisible;
        set
        {
            if (_isZoneOptionsVisible == value)
                return;

            _isZoneOptionsVisible = value;
            OnPropertyChanged();
        }
    }

    private bool _allAppliancesLocked;
    /// <summary>
    /// Computed by CheckAllAppliancesLocked from cached telemetry. It keeps its previous value,
    /// initially false, when the zone has no appliances or no telemetry entries.
    /// </summary>
    public bool AllAppliancesLocked
    {
        get => _allAppliancesLocked;
        set
        {
            if (_allAppliancesLocked == value)
                return;

            _allAppliancesLocked = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Inherits ApplyQueryAttributes
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            // The keys are handled in a fixed order: SelectedZone first, then refreshAppliances,
            // then refreshZoneFromCache. One navigation can carry several keys, and in that case
            // the refreshes act on the zone that was just set.
            if (parameters.ContainsKey("SelectedZone"))
            {
                SelectedZone = parameters.GetValue<Zone>("SelectedZone");
                Title = LanguageResources.ZoneSettings;
                // The title is set even when the passed zone is null. The visibility and lock
                // checks run only for a non-null zone.
                if (SelectedZone != null)
                {
                    if (SelectedZone.NumberOfAppliances > 0)
                    {
                        IsZoneOptionsVisible = true;
                        // The lock check is awaited before any refresh below runs, so it uses the
                        // appliance list the zone arrived with.
                        await CheckAllAppliancesLocked();
                    }
                    else
                    {
                        IsZoneOptionsVisible = false;
                    }
                }
                
            }
            if (parameters.ContainsKey("refreshAppliances"))
            {
                await RefreshAppliancesFromCache();
            }
            if (parameters.ContainsKey("refreshZoneFromCache"))
            {
                await RefreshZoneFromCache();
            }

        }
        catch (Exception ex)
        {
            // The method is async void, so an exception not caught here would not return to any
            // caller. All failures in the three steps are logged instead.
            FenvoVex.Common.Util.Logger.LogException(ex, this);
        }
        finally
        {
            // The finally block empties the dictionary whether or not processing succeeded, so its
            // keys cannot be acted on again through this same instance.
            parameters.Clear();
        }
    }
    /// <summary>
    /// Opens the energy report right away when one is cached for the hub. Otherwise it shows the
    /// download choice dialog from ShowFirstLoadPopup.
    /// </summary>
    private async void ExecuteOpenTsiEnergyUsageCommand(object obj)
    {
        FenvoVex.Common.Util.Logger.LogEvent($"User has pressed the open energy usage page. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The loading indicator covers the cache lookups and the navigation. It is
                // disposed when the using block ends, also when an exception is thrown.
                using (_dialogs.Loading(LanguageResources.Loading))
                {
                    // The cache lookup is keyed by hub id only. The zone id travels to the report
                    // page as a separate parameter.
                    var hasReport = await TsiCacheHelper.HasEnergyReport(SelectedZone.HubId);
                    if (hasReport)
                    {
                        var existingReport = await TsiCacheHelper.GetTsiUsageReport(SelectedZone.HubId);
                        var param = new Dictionary<string, object>
                        {
                            { "title", SelectedZone.ZoneName },
                            { "hubId", SelectedZone.HubId },
                            { "zoneId", SelectedZone.ZoneId },
                            { "loadData", true },
                            { "existingReport", existingReport },
                        };
                        // The report page receives the cached report together with loadData set to
                        // true.
                        await NavigationService.NavigateAsync("TsiEnergyUsageReportPage", param);
                    }
                    else
                    {
                        // No cached report exists for this hub, so the user is asked whether to
                        // wait for it, download it in the background, or cancel.
                        await ShowFirstLoadPopup();
                    }
                }
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Picks one of two dialogs depending on whether a background download registered under the
    /// name GetTsiEnergyUsageReport is still running. A running download gets only an informational
    /// message, so a second download is not offered.
    /// </summary>
    private async Task ShowFirstLoadPopup()
    {
        if (!FenvoVex.Services.BackgroundDownloadService.IsMethodRunning("GetTsiEnergyUsageReport"))
        {
            // Offers three choices: Wait opens the report page now, Come back later starts a
            // background download, and Cancel does nothing.
            DialogConfig DialogConfig = new DialogConfig(LanguageResources.LargeDownloadTitle,
                LanguageResources.FirstDataLoadMessage);
            List<ButtonConfig> buttons = new List<ButtonConfig>();
            buttons.Add(new ButtonConfig { Text = LanguageResources.Wait, ButtonStyle = EButtonStyleType.Primary,
                ButtonAction = async () =>
                {
                    // No existingReport entry is passed here, unlike the cached path in
                    // ExecuteOpenTsiEnergyUsageCommand.
                    Dictionary<string, object> reportParam = new Dictionary<string, object>
                    {
                        { "title", SelectedZone.ZoneName },
                        { "hubId", SelectedZone.HubId },
                        { "zoneId", SelectedZone.ZoneId },
                        { "loadData", true },
                    };
                    await NavigationService.NavigateAsync("TsiEnergyUsageReportPage", reportParam);
                }
            });
            buttons.Add(new ButtonConfig { Text = LanguageResources.ComeBackLater,
                ButtonAction = () =>
                {
                    // StartDate is 28 days before now, cut back to midnight, and EndDate is now. A
                    // request made at 14:30 therefore covers 28 whole days plus today up to 14:30,
                    // in 10-minute buckets of 144 per day. The previous period is also included.
                    var request = new TsiEnergyUsageReportRequestForHub
                    {
                        HubId = SelectedZone.HubId, 
                        StartDate = (DateTime.Now - TimeSpan.FromDays(28.0)).Date,
                        EndDate = DateTime.Now,
                        TsiReportType = TsiReportType.Aggregated,
                        Interval = TimeSpan.FromMinutes(10),
                        IncludePreviousPeriod = true
                    };
                    // The method name passed here is the same key that IsMethodRunning checks
                    // above. While this download is pending, the next tap therefore lands in the
                    // "taking more time" branch.
                    FenvoVex.Services.BackgroundDownloadService.GetData<TsiEnergyUsageReport>(_apiService, request, "GetTsiEnergyUsageReport", StoreDataAndNotify());
                    // The action returns at once without waiting for the download. The cached
                    // result and the ready message arrive later through the callback from
                    // StoreDataAndNotify.
                    return Task.CompletedTask;
                }
            });
            // Cancel has no ButtonAction, so choosing it only closes the dialog.
            buttons.Add(new ButtonConfig { Text = LanguageResources.Cancel });
            DialogConfig.Buttons = buttons;
            await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(DialogConfig));
        }
        else
        {
            // A download is already in progress, so the dialog shows a single button with no
            // action.
            DialogConfig DialogConfig = new DialogConfig(LanguageResources.ReportsLoadingTitle,
                LanguageResources.TakeMoreTimeReportsMessage);
            List<ButtonConfig> buttons = new List<ButtonConfig>();
            buttons.Add(new ButtonConfig { Text = LanguageResources.ComeBackLater, ButtonStyle = EButtonStyleType.Primary});
            DialogConfig.Buttons = buttons;
            await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
        }
    }

    /// <summary>
    /// Builds the completion callback for the background download. It reads SelectedZone.HubId when
    /// the result arrives, not when the download starts.
    /// </summary>
    Func<TsiEnergyUsageReport, Task> StoreDataAndNotify()
    {
        return async (TsiEnergyUsageReport result) =>
        {
            await TsiCacheHelper.StoreUsageReport(result, SelectedZone.HubId);
            // The message is sent only after the report has been stored. Any recipient handling
            // ReportsReadyMessage for this hub can then read the report from the cache.
            WeakReferenceMessenger.Default.Send<ReportsReadyMessage>(new ReportsReadyMessage(SelectedZone.HubId));
        };
    }
    
    /// <summary>
    /// Updates only the Appliances list of the current SelectedZone object from the cached copy.
    /// Every other zone field keeps its value.
    /// </summary>
    private async Task RefreshAppliancesFromCache()
    {
        try
        {
            Logger.LogEvent($"Executing {nameof(RefreshAppliancesFromCache)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);

            // Catch replaces a failed read, such as a missing key, with an empty list. Awaiting
            // the observable then yields either the cached list or that empty list.
            var zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedZone.HubId}").Catch(Observable.Return<List<Zone>>(new List<Zone>()));
            // Also covers a key whose stored value is null, so the lookup below never runs on
            // null.
            if (zones == null)
            {
                zones = new List<Zone>();
            }
            // The zone is matched by ZoneId. When no cached zone matches, SelectedZone is left
            // exactly as it was.
            var zone = zones.FirstOrDefault(x => x.ZoneId == SelectedZone.ZoneId);
            if (zone != null)
            {
                if (zone.Appliances != null)
                {
                    // Appliances are sorted by FriendlyName with the default string comparer. For
                    // example, Heater, Fan and Lamp become Fan, Heater, Lamp.
                    var updateAppliances = zone.Appliances
                        .OrderBy(x => x.FriendlyName)
                        .ToList();
                    
                    // Assigns a new sorted list instead of reordering the existing one in place.
                    SelectedZone.Appliances = updateAppliances;
                }
                else
                {
                    // Temporarily need to have at least an empty list
                    SelectedZone.Appliances = new List<Appliance>();
                }
            }
            // The appliance count is logged with null-conditional access, so the log line itself
            // cannot throw when the zone or its list is null.
            Logger.LogEvent($"Successfully refreshed appliances from cache. Number of Appliances: {SelectedZone?.Appliances?.Count} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }
    
    /// <summary>
    /// Refresh the zone from the zone in the cache.
    /// This is needed for when a schedule gets changed at the appliance level - so when the user navigates back to the ZoneSettingsPage, we get the updated zone and can use correct schedules at next navigation.
    /// </summary>
    private async Task RefreshZoneFromCache()
    {
        try
        {
            Logger.LogEvent($"Executing {nameof(RefreshZoneFromCache)}. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);

            // Reads with the same key, empty-list fallback and null guard as
            // RefreshAppliancesFromCache.
            var zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedZone.HubId}").Catch(Observable.Return<List<Zone>>(new List<Zone>()));
            if (zones == null)
            {
                zones = new List<Zone>();
            }
            var zone = zones.FirstOrDefault(x => x.ZoneId == SelectedZone.ZoneId);
            if (zone != null)
            {
                // Unlike the appliance refresh, this replaces the whole Zone object, so every
                // cached field, including schedules, is taken over. The setter raises the change
                // notification for it.
                SelectedZone = zone;
            }
            Logger.LogEvent($"Successfully refreshed zone from cache. Number of Appliances: {SelectedZone?.Appliances?.Count} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    /// <summary>
    /// Derives AllAppliancesLocked from the hub's cached telemetry list, filtered to entries whose
    /// ZoneId matches the selected zone.
    /// </summary>
    private async Task CheckAllAppliancesLocked()
    {
        try
        {
            // Telemetry is cached once per hub, so all zones of the hub share this key and must be
            // filtered below.
            List<ApplianceOverview> applianceOverviews = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone.HubId}")
            .Catch(Observable.Return<List<ApplianceOverview>>(new List<ApplianceOverview>()));
            if (applianceOverviews == null) {
                applianceOverviews = new List<ApplianceOverview>();
            }
            var applianceOverviewsInSelectedZone = applianceOverviews.Where(x => x.ZoneId == SelectedZone.ZoneId).ToList();

            Console.WriteLine("____________COUNT TELEM_________" + applianceOverviewsInSelectedZone.Count.ToString());

            // With no telemetry entries for this zone, AllAppliancesLocked is not changed.
            if (applianceOverviewsInSelectedZone.Count > 0)
            {
                int numApplLocked = applianceOverviewsInSelectedZone.Count(x => x.HasLock);
                // Counts telemetry entries that have a lock and compares the count with the zone's
                // appliance list. For example, 3 appliances with 3 locked entries gives true, and
                // 3 appliances with 2 locked entries gives false.
                AllAppliancesLocked = (numApplLocked == SelectedZone.Appliances.Count);
                // The locked count is logged only when at least one appliance is locked.
                if (numApplLocked > 0)
                {
                    Logger.LogEvent($"Number of Locked Appliances: {applianceOverviewsInSelectedZone?.Count(x => x.HasLock)} Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
                }
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    /// <summary>
    /// Opens the help page in the system browser through MAUI's Browser API.
    /// </summary>
    private void ExecuteNavigateToHelpCommand(object obj)
    {
        FenvoVex.Common.Util.Logger.LogEvent($"User has pressed the help button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The task returned by OpenAsync is not awaited. CanNavigate is therefore restored
                // as soon as the launch has been started.
                Microsoft.Maui.ApplicationModel.Browser.OpenAsync(new Uri("https://www.vendor.example/iot/Help"));
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }        
    }

    /// <summary>
    /// Navigates to the AddZone page with the hub id and the result of SelectedZone.Clone(), rather
    /// than the SelectedZone instance itself.
    /// </summary>
    private async void ExecuteRenameZoneCommand(object obj)
    {
        FenvoVex.Common.Util.Logger.LogEvent($"User has pressed the rename zone button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var param = new Dictionary<string, object>
                {
                    { "hubId", SelectedZone.HubId },
                    { "selectedZone", SelectedZone.Clone() },                    
                };
                await NavigationService.NavigateAsync("AddZone", param);
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Collects the cached telemetry for this zone and passes it with a clone of the zone to the
    /// schedule settings page.
    /// </summary>
    private async void ExecuteSchedulesCommand(object obj)
    {
        FenvoVex.Common.Util.Logger.LogEvent($"User has pressed the open schedules button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Uses the same per-hub telemetry key and empty-list fallback as
                // CheckAllAppliancesLocked.
                var applianceOverviews = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedZone.HubId}")
                .Catch(Observable.Return<List<ApplianceOverview>>(new List<ApplianceOverview>()));
                if (applianceOverviews == null)
                {
                    applianceOverviews = new List<ApplianceOverview>();
                }
                // Only entries whose ZoneId matches the selected zone are passed on to
                // ScheduleSettingsPage.
                var applianceOverviewsInSelectedZone = applianceOverviews.Where(x => x.ZoneId == SelectedZone.ZoneId).ToList();

                var param = new Dictionary<string, object>()
                    {
                        { "selectedZone", SelectedZone.Clone()},
                        { "applianceOverviews", applianceOverviewsInSelectedZone },
                    };
                await NavigationService.NavigateAsync("ScheduleSettingsPage", param);
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Runs a two-stage confirmation. The first dialog confirms the delete. A zone that still has
    /// appliances then gets a second dialog offering to delete them together with the zone, or to
    /// move them to another zone first.
    /// </summary>
    private async void ExecuteDeleteZoneCommand(object obj)
    {
        FenvoVex.Common.Util.Logger.LogEvent($"User has pressed the delete zone button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The first dialog has Cancel, with no action, and a delete-style Delete Zone
                // button that holds the rest of the flow.
                var deleteZoneDialog = new DialogConfig(LanguageResources.DeleteZone, LanguageResources.DeleteZoneDetail);
                var deleteZoneButtons = new List<ButtonConfig>
                        {
                            new ButtonConfig { Text = LanguageResources.Cancel},
                            new ButtonConfig { Text = LanguageResources.DeleteZone, ButtonStyle = EButtonStyleType.Delete,
                                ButtonAction = async () =>
                                {
                                    // Button actions clear CanNavigate themselves and restore it
                                    // in their own finally blocks, so they do not rely on the
                                    // state left by the outer handler.
                                    CanNavigate = false;
                                    try
                                    {
                                        // The test uses NumberOfAppliances. A value of zero skips
                                        // the second dialog and deletes the zone directly.
                                        if (SelectedZone.NumberOfAppliances != 0)
                                        {
                                            // More than one appliance in the list selects the
                                            // plural wording. One appliance, or an empty list,
                                            // selects the singular wording in the else branch.
                                            if (SelectedZone.Appliances.Count > 1)
                                            {
                                                // string.Format puts NumberOfAppliances into the
                                                // localized detail text. For a zone with 4
                                                // appliances, the message shows 4.
                                                var deleteApplianceSingleDialog = new DialogConfig(LanguageResources.MoveAppliance + "?", string.Format(LanguageResources.DeletingAppliancesDetail, SelectedZone.NumberOfAppliances).ToString());
                                                var deleteApplianceSingleButtons = new List<ButtonConfig>
                                                        {
                                                            new ButtonConfig { Text = LanguageResources.DeleteTheAppliances,
                                                                ButtonAction = async () =>
                                                                {
                                                                    // Deletes the zone together with its appliances
                                                                    // through RemoveZone, which also updates the cache
                                                                    // and opens the success page.
                                                                    await RemoveZone(SelectedZone);
                                                                }
                                                            },
                                                            new ButtonConfig { Text = LanguageResources.MoveToAnotherZone, ButtonStyle = EButtonStyleType.Primary,
                                                                ButtonAction = async () =>
                                                                {
                                                                    CanNavigate = false;
                                                                    try
                                                                    {
                                                                        // Collects the ids of every appliance in the zone
                                                                        // for the SelectZone page.
                                                                        List<string> applianceIds = new List<string>();
                                                                        foreach (var appliance in SelectedZone.Appliances)
                                                                        {
                                                                            applianceIds.Add(appliance.ApplianceId);
                                                                        }
                                                                        // SelectZone receives the hub id, the DeleteZone
                                                                        // mode, the appliance ids and the id of the zone
                                                                        // being deleted.
                                                                        var param = new Dictionary<string, object>()
                                                                        {
                                                                            { "hubId", SelectedZone.HubId },
                                                                            { "selectZoneMode", SelectZoneMode.DeleteZone },
                                                                            { "selectedAppliances", applianceIds },
                                                                            { "currentZoneId", SelectedZone.ZoneId },
                                                                        };
                                                                        await NavigationService.NavigateAsync("SelectZone", param);
                                                                    }
                                                                    finally
                                                                    {
                                                                        CanNavigate = true;
                                                                    }
                                                                }
                                                            }
                                                        };
                                                deleteApplianceSingleDialog.Buttons = deleteApplianceSingleButtons;
                                                await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.MessageDialog(deleteApplianceSingleDialog));
                                            }
                                            else
                                            {
                                                // Same choices as the plural branch, but with the
                                                // singular title and detail texts and the
                                                // DeleteTheAppliance button label.
                                                var deleteApplianceSingleDialog = new DialogConfig(LanguageResources.MoveAppliance + "?", LanguageResources.DeletingAppliancesSingleDetail);
                                                var deleteApplianceSingleButtons = new List<ButtonConfig>
                                                        {
                                                            new ButtonConfig { Text = LanguageResources.DeleteTheAppliance,
                                                                ButtonAction = async () =>
                                                                {
                                                                    // Same path as the plural branch: the zone and its
                                                                    // appliance are removed through RemoveZone.
                                                                    await RemoveZone(SelectedZone);
                                                                }
                                                            },
                                                            new ButtonConfig { Text = LanguageResources.MoveToAnotherZone, ButtonStyle = EButtonStyleType.Primary,
                                                                ButtonAction = async () =>
                                                                {
                                                                    CanNavigate = false;
                                                                    try
                                                                    {
                                                                        // Builds the same id list as the plural branch,
                                                                        // holding at most one id here.
                                                                        List<string> applianceIds = new List<string>();
                                                                        foreach (var appliance in SelectedZone.Appliances)
                                                                        {
                                                                            applianceIds.Add(appliance.ApplianceId);
                                                                        }
                                                                        var param = new Dictionary<string, object>()
                                                                        {
                                                                            { "hubId", SelectedZone.HubId },
                                                                            { "selectZoneMode", SelectZoneMode.DeleteZone },
                                                                            { "selectedAppliances", applianceIds },
                                                                            { "currentZoneId", SelectedZone.ZoneId },
                                                                        };
                                                                        await NavigationService.NavigateAsync("SelectZone", param);
                                                                    }
                                                                    finally
                                                                    {
                                                                        CanNavigate = true;
                                                                    }
                                                                }
                                                            }
                                                        };
                                                deleteApplianceSingleDialog.Buttons = deleteApplianceSingleButtons;
                                                await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.MessageDialog(deleteApplianceSingleDialog));
                                            }
                                        }
                                        else
                                        {
                                            // The zone has no appliances, so no second dialog is
                                            // needed.
                                            await RemoveZone(SelectedZone);
                                        }
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            },
                        };

                deleteZoneDialog.Buttons = deleteZoneButtons;
                // The outer finally restores CanNavigate once ShowPopupAsync completes. The nested
                // button actions manage the flag on their own.
                await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.MessageDialog(deleteZoneDialog));
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Returns to the previous page, passing the current zone and a refreshZone flag set to true.
    /// </summary>
    private async void BackToZonePage(object obj)
    {
        FenvoVex.Common.Util.Logger.LogEvent($"User has pressed the back to zone page button. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var param = new Dictionary<string, object>
                {
                    { "selectedZone", SelectedZone },
                    { "refreshZone", true },
                };
                FenvoVex.Common.Util.Logger.LogEvent("Navigating back from ZoneSettingsPageViewModel", this);
                await NavigationService.GoBackAsync(param);
            }
            catch (Exception ex)
            {
                FenvoVex.Common.Util.Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
   
    /// <summary>
    /// Deletes the zone through the API and then brings the local cache in line. It removes each
    /// appliance's schedules and report data, drops the zone from the hub's zone and telemetry
    /// lists, and invalidates the hub's energy report and the ApplianceInfo list. It finishes by
    /// opening the delete-success page.
    /// </summary>
    private async Task RemoveZone(Zone zoneToRemove)
    {
        try
        {
            // The null check is made on SelectedZone, not on the parameter. Every caller in this
            // class passes SelectedZone.
            if (SelectedZone != null)
            {
                // The Deleting indicator stays up through the API call, all cache updates and the
                // navigation, and is disposed when the block exits, also on an exception.
                using (IProgressDialog loadingDialog = _dialogs.Loading(LanguageResources.Deleting))
                {
                    FenvoVex.Common.Util.Logger.LogEvent($"Calling API to delete zone. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);
                    // The server delete comes first. If it throws, no cache entry has been touched
                    // and control goes straight to HandleError.
                    await _apiService.DeleteZone(new ZoneParameter
                    {
                        ZoneId = zoneToRemove.ZoneId,
                        HubId = zoneToRemove.HubId
                    });
                    FenvoVex.Common.Util.Logger.LogEvent($"Successfully returned from API. Hub Id: {SelectedZone?.HubId} Zone Id: {SelectedZone?.ZoneId} Zone Name: {SelectedZone?.ZoneName}", this);

                    // Remove the zone from the cache
                    var zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{zoneToRemove.HubId}").Catch(Observable.Return<List<Zone>>(new List<Zone>()));
                    // Uses the same null guard as the other cache reads, so the filter below
                    // always runs on a list.
                    if (zones == null)
                    {
                        zones = new List<Zone>();
                    }

                    // Runs after the server delete has succeeded. A failure inside this loop still
                    // goes to HandleError, even though the zone is already gone on the server.
                    foreach (var appliance in zoneToRemove.Appliances)
                    {
                        // Removes the cached schedules for each appliance in the deleted zone,
                        // keyed by appliance id.
                        await BlobCache.LocalMachine.Invalidate($"ApplianceSchedules{appliance.ApplianceId}");
                        await FenvoVex.Common.Util.TsiCacheHelper.RemoveApplianceFromReport(appliance.ApplianceId, SelectedZone.HubId);
                    }
                    
                    //Changed to two steps because akavache no longer handles reading values populated in the past. So read the objects in, modify and write it back.
                    zones = zones.Where(x => x.ZoneId != zoneToRemove.ZoneId).ToList();
                    // Writes the filtered list back under the same per-hub key. The deleted zone
                    // is thereby removed while the hub's other zones stay.
                    await BlobCache.LocalMachine.InsertObject($"Zones{zoneToRemove.HubId}", zones);

                    // Invalidates the hub's energy report and the shared ApplianceInfo list, so
                    // later reads of these keys do not return entries that include the deleted
                    // zone.
                    await BlobCache.LocalMachine.InvalidateObject<EnergyUsageReport>($"EnergyUsageReport{SelectedZone.HubId}");
                    await BlobCache.LocalMachine.InvalidateObject<List<ApplianceInfo>>("ApplianceInfo");

                    List<ApplianceOverview> applianceOverviews = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{zoneToRemove.HubId}")
                    .Catch(Observable.Return<List<ApplianceOverview>>(new List<ApplianceOverview>()));
                    if (applianceOverviews == null) {
                        applianceOverviews = new List<ApplianceOverview>();
                    }
                    //Changed to two steps because akavache no longer handles reading values populated in the past. So read the objects in, modify and write it back.
                    applianceOverviews = applianceOverviews.Where(x => x.ZoneId != zoneToRemove.ZoneId).ToList();
                    // Writes the hub's telemetry back without the deleted zone's entries.
                    // CheckAllAppliancesLocked and the schedules command read this same key.
                    await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{zoneToRemove.HubId}", applianceOverviews);
                    
                    FenvoVex.Common.Util.Logger.LogEvent("Local storage updated successfully.", this);

                    // The success page receives the zone name, the hub id and the Zone page type.
                    // The name is read from the backing field, which holds the same zone as
                    // SelectedZone.
                    var param = new Dictionary<string, object>()
                    {
                        { "itemName", _selectedZone.ZoneName },
                        { "hubId", SelectedZone.HubId },
                        { "deleteSuccessMode", DeleteSuccessPageType.Zone}
                    };
                    await NavigationService.NavigateAsync("DeleteSuccess", param);
                }
            }
            else
            {
                // No zone is selected, so nothing is deleted and only a log entry is written.
                FenvoVex.Common.Util.Logger.LogEvent("Can not delete zone - selected zone is null.", this);
            }
        }
        catch (Exception ex)
        {
            // Any failure, from the API call or from the cache updates, is passed to HandleError
            // with this method's name, the page name and the localized delete-zone error text.
            HandleError(ex, nameof(FenvoVex.ViewModels.ZoneSettingsPageViewModel.RemoveZone), nameof(FenvoVex.Views.ZoneSettingsPage), 
                _dialogMessages.DeleteZone_Error, "");
        }
    }
}
