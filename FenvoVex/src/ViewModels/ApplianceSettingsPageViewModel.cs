/*
 * Shows the settings of one appliance and carries out the user's changes to it. The navigation
 * parameters fill SelectedAppliance, the hub id and ApplianceOverview, and LoadDisplay copies the
 * overview into the bound switch and setback values. Each toggle command writes the new flag into
 * the Akavache cache entry "ApplianceTelemetry" plus the hub id, calls the API, then updates the
 * in-memory overview. Every command handler clears CanNavigate while it runs and sets it back in a
 * finally block, so a second tap has no effect until the first one ends. Deleting the appliance
 * removes it from the cloud first and then from every cached list that refers to it.
 */
using Akavache;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System.Reactive.Linq;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// The view model for the settings page of one appliance. SelectedAppliance, the hub id and
    /// ApplianceOverview come from ApplyQueryAttributes and are read later by every command
    /// handler.
    /// </summary>
    public class ApplianceSettingsPageViewModel : BaseViewModel
    {
        readonly IAPIService _apiService;
        readonly Common.Constants.DialogMessages _dialogMessages;
        /// <summary>
        /// Set only from the "hubId" navigation parameter. It is appended to the cache keys
        /// "ApplianceTelemetry", "Zones" and "EnergyUsageReport", and it is sent in every API
        /// request, so a missing value gives keys with nothing after the prefix.
        /// </summary>
        private string _hubId;
        /// <summary>
        /// May stay null when no "applianceOverview" parameter arrives. The toggle handlers and
        /// LoadDisplay check for that and treat it as an appliance with no telemetry.
        /// </summary>
        private ApplianceOverview _applianceOverview;
        private Appliance _selectedAppliance;

        private ICommand _navigateToHelpCommand;
        private ICommand _schedulesCommand;
        private ICommand _deleteApplianceCommand;
        private ICommand _changeSetbackTemperatureCommand;
        private ICommand _toggleOpenWindowCommand;
        private ICommand _toggleSetbackCommand;
        private ICommand _toggleEcoStartCommand;
        private ICommand _renameApplianceCommand;
        private ICommand _moveApplianceCommand;
        private ICommand _openEnergyUsageCommand;
        private ICommand _navigateToApplianceDetailsCommand;
        private string _title;
        private bool _applianceHasTelemetry;
        private bool _openWindowToggleValue;
        private bool _ecoStartToggleValue;
        private bool _setbackToggleValue;
        private string _setbackTemp;
        private bool _applianceIsLocked;
        /// <summary>
        /// Read once when the view model is built, from the hub's service mode on the running App.
        /// Nothing in this class reads the App flag again, so a later change of mode only shows up
        /// through the CanDelete setter.
        /// </summary>
        private bool _canDelete = !((App)App.Current).CurrentHubInServiceMode;

        /// <summary>
        /// Each command property raises PropertyChanged only when a different instance is assigned.
        /// The constructor assigns all of them once.
        /// </summary>
        public ICommand NavigateToHelpCommand { get => _navigateToHelpCommand; set { if (Equals(_navigateToHelpCommand, value)) return; _navigateToHelpCommand = value; OnPropertyChanged(); } }
        public ICommand SchedulesCommand { get => _schedulesCommand; set { if (Equals(_schedulesCommand, value)) return; _schedulesCommand = value; OnPropertyChanged(); } }
        public ICommand DeleteApplianceCommand { get => _deleteApplianceCommand; set { if (Equals(_deleteApplianceCommand, value)) return; _deleteApplianceCommand = value; OnPropertyChanged(); } }
        public ICommand ChangeSetbackTemperatureCommand { get => _changeSetbackTemperatureCommand; set { if (Equals(_changeSetbackTemperatureCommand, value)) return; _changeSetbackTemperatureCommand = value; OnPropertyChanged(); } }
        public ICommand ToggleOpenWindowCommand { get => _toggleOpenWindowCommand; set { if (Equals(_toggleOpenWindowCommand, value)) return; _toggleOpenWindowCommand = value; OnPropertyChanged(); } }
        public ICommand ToggleSetbackCommand { get => _toggleSetbackCommand; set { if (Equals(_toggleSetbackCommand, value)) return; _toggleSetbackCommand = value; OnPropertyChanged(); } }
        public ICommand ToggleEcoStartCommand { get => _toggleEcoStartCommand; set { if (Equals(_toggleEcoStartCommand, value)) return; _toggleEcoStartCommand = value; OnPropertyChanged(); } }
        public ICommand RenameApplianceCommand { get => _renameApplianceCommand; set { if (Equals(_renameApplianceCommand, value)) return; _renameApplianceCommand = value; OnPropertyChanged(); } }
        public ICommand MoveApplianceCommand { get => _moveApplianceCommand; set { if (Equals(_moveApplianceCommand, value)) return; _moveApplianceCommand = value; OnPropertyChanged(); } }
        public ICommand OpenEnergyUsageCommand { get => _openEnergyUsageCommand; set { if (Equals(_openEnergyUsageCommand, value)) return; _openEnergyUsageCommand = value; OnPropertyChanged(); } }
        public ICommand NavigateToApplianceDetailsCommand { get => _navigateToApplianceDetailsCommand; set { if (Equals(_navigateToApplianceDetailsCommand, value)) return; _navigateToApplianceDetailsCommand = value; OnPropertyChanged(); } }
        /// <summary>
        /// The explicit Equals check returns before SetProperty, so assigning the same instance
        /// raises no change notification.
        /// </summary>
        public Appliance SelectedAppliance
        {
            get => _selectedAppliance;
            set
            {
                if (Equals(_selectedAppliance, value)) return;
                SetProperty(ref _selectedAppliance, value);
            }
        }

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
        /// The comparison is ordinal, so a title that differs only in letter case still counts as a
        /// change and notifies the UI.
        /// </summary>
        public string Title { get => _title; set { if (string.Equals(_title, value, StringComparison.Ordinal)) return; _title = value; OnPropertyChanged(); } }
        public bool ApplianceHasTelemetry { get => _applianceHasTelemetry; set { if (_applianceHasTelemetry == value) return; _applianceHasTelemetry = value; OnPropertyChanged(); } }
        /// <summary>
        /// The three switch values below are set by LoadDisplay from the overview. A toggle handler
        /// that fails sets its value back to the opposite of what the user chose, which moves the
        /// switch back.
        /// </summary>
        public bool OpenWindowToggleValue { get => _openWindowToggleValue; set { if (_openWindowToggleValue == value) return; _openWindowToggleValue = value; OnPropertyChanged(); } }
        public bool EcoStartToggleValue { get => _ecoStartToggleValue; set { if (_ecoStartToggleValue == value) return; _ecoStartToggleValue = value; OnPropertyChanged(); } }
        public bool SetbackToggleValue { get => _setbackToggleValue; set { if (_setbackToggleValue == value) return; _setbackToggleValue = value; OnPropertyChanged(); } }
        /// <summary>
        /// Holds the overview's ready-formatted SetbackTemperatureString. The numeric
        /// SetbackTemperature is what gets sent to the API.
        /// </summary>
        public string SetbackTemp { get => _setbackTemp; set { if (string.Equals(_setbackTemp, value, StringComparison.Ordinal)) return; _setbackTemp = value; OnPropertyChanged(); } }
        public bool CanDelete { get => _canDelete; set { if (_canDelete == value) return; _canDelete = value; OnPropertyChanged(); } }
        /// <summary>
        /// When true, the schedules and change-setback-temperature commands return at once. It is
        /// set from ApplianceOverview.HasLock, and a null overview counts as unlocked.
        /// </summary>
        public bool ApplianceIsLocked { get => _applianceIsLocked; set { if (_applianceIsLocked == value) return; _applianceIsLocked = value; OnPropertyChanged(); } }

        /// <summary>
        /// Every command is a plain Command with no CanExecute predicate. The only guards against
        /// repeated or parallel taps are the CanNavigate checks inside the handlers.
        /// </summary>
        public ApplianceSettingsPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, Common.Constants.DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            ToggleOpenWindowCommand = new Command(ExecuteToggleOpenWindowCommand);
            ToggleSetbackCommand = new Command(ExecuteToggleSetbackCommand);
            ToggleEcoStartCommand = new Command(ExecuteToggleEcoStartCommand);
            MoveApplianceCommand = new Command(ExecuteMoveApplianceCommand);
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            RenameApplianceCommand = new Command(ExecuteRenameApplianceCommand);
            DeleteApplianceCommand = new Command(ExecuteDeleteApplianceCommand);
            ChangeSetbackTemperatureCommand = new Command(ExecuteChangeSetbackTemperatureCommand);
            OpenEnergyUsageCommand = new Command(ExecuteOpenTsiEnergyUsageCommand);
            SchedulesCommand = new Command(ExecuteSchedulesCommand);
            NavigateToApplianceDetailsCommand = new Command(ExecuteNavigateToApplianceDetailsCommand);
        }

        /// <summary>
        /// Reads each known key only if it is present. The key "applianceOverview" is handled last,
        /// because LoadDisplay then sets ApplianceHasTelemetry from the overview. For example,
        /// "hasTelem" = false together with a non-null overview ends with ApplianceHasTelemetry
        /// true.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                if (parameters.ContainsKey("selectedAppliance"))
                {
                    // The title is set only when an appliance is passed in. Returning to this page
                    // with a dictionary that has no "selectedAppliance" leaves the earlier
                    // appliance and title in place.
                    SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");
                    Title = LanguageResources.ApplianceSettings;
                }

                if (parameters.ContainsKey("hubId"))
                {
                    _hubId = parameters.GetValue<string>("hubId");
                }

                if (parameters.ContainsKey("hasTelem"))
                {
                    ApplianceHasTelemetry = parameters.GetValue<bool>("hasTelem");
                }

                if (parameters.ContainsKey("applianceOverview"))
                {
                    ApplianceOverview = parameters.GetValue<ApplianceOverview>("applianceOverview");
                    // HasLock is read only when the overview is non-null. A null overview
                    // therefore unlocks the schedule and setback temperature commands.
                    ApplianceIsLocked = ApplianceOverview != null && ApplianceOverview.HasLock;
                    LoadDisplay();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this, "", "ApplyQueryAttributes");
            }
            finally
            {
                // Runs on success and after a logged exception alike. The dictionary is empty
                // afterwards, so nothing that reads it later can pick up these values again.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Turns open window detection on or off for the selected appliance. It first patches the
        /// cached telemetry list, then calls the API, and only then updates the in-memory overview.
        /// If anything throws, the switch is set back and the error is handed to HandleError.
        /// </summary>
        async void ExecuteToggleOpenWindowCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open window toggle. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleOpenWindowCommand");

            // CanNavigate acts as a busy flag. A tap that arrives while another handler is running
            // is only logged.
            if (CanNavigate)
            {
                CanNavigate = false;
                // The command parameter must be a boxed bool holding the switch's new state.
                bool isOpenWin = (bool)obj;
                try
                {
                    // Compares a nullable bool with the new value, so a null overview or a null
                    // flag always counts as different. For example, OpenWindowEnabled true with
                    // isOpenWin true makes no call, while null with false goes ahead.
                    if (ApplianceOverview?.OpenWindowEnabled != isOpenWin)
                    {
                        // The loading dialog stays up until this using block ends, which covers
                        // the cache round trip and the API call.
                        using (_dialogs.Loading(LanguageResources.Saving))
                        {
                            Logger.LogEvent($"Calling API to update open window. Old Value: {!isOpenWin} New Value: {isOpenWin} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleOpenWindowCommand");

                            // Catch turns a missing key or a failed read into an empty list. In
                            // that case the lookup below finds nothing, and an empty list is
                            // written back under the same key.
                            var allAppliancesTelemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}").Catch(Observable.Return(new List<ApplianceOverview>()));
                            // The lookup dereferences SelectedAppliance without a null check. If
                            // it is null, the exception lands in the catch below and the switch is
                            // set back.
                            var appliance = allAppliancesTelemetry.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
                            if (appliance != null)
                            {
                                appliance.OpenWindowEnabled = isOpenWin;
                            }

                            // The cache is written before the API call, so the stored flag already
                            // holds the new value when the request is sent.
                            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", allAppliancesTelemetry);

                            await _apiService.ApiSetOpenWindowDetection(new SetApplianceRequest() { HubId = _hubId, ApplianceIds = new List<string> { SelectedAppliance?.ApplianceId }, Enable = isOpenWin });
                            Logger.LogEvent($"API returned ok - assume appliance updated. Open window: {isOpenWin} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleOpenWindowCommand");
                        }

                        // Updated only after the API call returns. If the call throws, the
                        // overview keeps the old flag, so the next tap with the same value still
                        // counts as a change.
                        if (ApplianceOverview != null)
                        {
                            ApplianceOverview.OpenWindowEnabled = isOpenWin;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Example: the user turns the switch on (isOpenWin true) and the call fails,
                    // so the bound value is set to false.
                    OpenWindowToggleValue = !isOpenWin;
                    HandleError(e, nameof(ExecuteToggleOpenWindowCommand), nameof(ApplianceSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Turns setback on or off by sending the current setback temperature with a status of
        /// Active or Inactive. The cache and overview updates follow the same order as the open
        /// window toggle.
        /// </summary>
        async void ExecuteToggleSetbackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the setback toggle. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleSetbackCommand");

            if (CanNavigate)
            {
                CanNavigate = false;
                bool isSetBack = (bool)obj;
                try
                {
                    // A null overview or a null SetbackEnabled counts as different from the
                    // requested value, so the save path runs.
                    if (ApplianceOverview?.SetbackEnabled != isSetBack)
                    {
                        using (_dialogs.Loading(LanguageResources.Saving))
                        {
                            Logger.LogEvent($"Calling API to update setback. Old Value: {!isSetBack} New Value: {isSetBack} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleSetbackCommand");

                            var allAppliancesTelemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}").Catch(Observable.Return(new List<ApplianceOverview>()));
                            var appliance = allAppliancesTelemetry.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
                            if (appliance != null)
                            {
                                appliance.SetbackEnabled = isSetBack;
                                if (ApplianceOverview != null)
                                {
                                    // The stored temperature is kept next to the flag, so the
                                    // cached entry matches the temperature that the request below
                                    // sends.
                                    appliance.SetbackTemperature = ApplianceOverview.SetbackTemperature;
                                }
                            }

                            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", allAppliancesTelemetry);

                            // The request is built only when the overview exists, because the
                            // temperature it sends comes from there. A SetbackTemperature with no
                            // value is sent as 8.
                            if (ApplianceOverview != null)
                            {
                                // Use current set back temp when toggling setback enabled or not.
                                await _apiService.ApiSetSetbackTemperature(new SetApplianceSetbackTemperatureRequest()
                                {
                                    HubId = _hubId,
                                    ApplianceIds = new List<string> { SelectedAppliance?.ApplianceId },
                                    Status = isSetBack ? EStatus.Active : EStatus.Inactive,
                                    Temperature = ApplianceOverview.SetbackTemperature.GetValueOrDefault(8)
                                });
                            }

                            Logger.LogEvent($"API returned ok - assume appliance updated. Setback: {isSetBack} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleSetbackCommand");
                        }

                        if (ApplianceOverview != null)
                        {
                            // Changes only the flag. The setback temperature in the overview stays
                            // as it was.
                            ApplianceOverview.SetbackEnabled = isSetBack;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Puts the switch back to its state before the tap, for example on again when
                    // the user's attempt to switch it off failed.
                    SetbackToggleValue = !isSetBack;
                    HandleError(e, nameof(ExecuteToggleSetbackCommand), nameof(ApplianceSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Turns eco start on or off with the same steps as the open window toggle: cache entry
        /// first, then ApiSetEcoStart, then the in-memory overview. This handler writes its
        /// "calling API" log before the loading dialog opens.
        /// </summary>
        async void ExecuteToggleEcoStartCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the eco toggle. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleEcoStartCommand");

            if (CanNavigate)
            {
                CanNavigate = false;
                bool isEcoStart = (bool)obj;
                try
                {
                    // A null overview or a null EcoStartEnabled counts as a change, so the request
                    // is sent.
                    if (ApplianceOverview?.EcoStartEnabled != isEcoStart)
                    {
                        Logger.LogEvent($"Calling API to update eco. Old Value: {!isEcoStart} New Value: {isEcoStart} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleEcoStartCommand");

                        using (_dialogs.Loading(LanguageResources.Saving))
                        {
                            var allAppliancesTelemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}").Catch(Observable.Return(new List<ApplianceOverview>()));
                            var appliance = allAppliancesTelemetry.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);
                            if (appliance != null)
                            {
                                appliance.EcoStartEnabled = isEcoStart;
                            }

                            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", allAppliancesTelemetry);

                            await _apiService.ApiSetEcoStart(new SetApplianceRequest() { HubId = _hubId, ApplianceIds = new List<string> { SelectedAppliance?.ApplianceId }, Enable = isEcoStart });
                            Logger.LogEvent($"API returned ok - assume appliance updated. Eco: {isEcoStart} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteToggleEcoStartCommand");
                        }

                        if (ApplianceOverview != null)
                        {
                            ApplianceOverview.EcoStartEnabled = isEcoStart;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Sets the bound switch back to the value it had before the failed attempt.
                    EcoStartToggleValue = !isEcoStart;
                    HandleError(e, nameof(ExecuteToggleEcoStartCommand), nameof(ApplianceSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Opens the energy usage report for the selected appliance. If TsiCacheHelper has a stored
        /// report for the hub, that report is passed to the report page. Otherwise the first-load
        /// popup offers to wait or to fetch the data in the background.
        /// </summary>
        private async void ExecuteOpenTsiEnergyUsageCommand(object obj)
        {
            Common.Util.Logger.LogEvent($"User opened energy usage. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteOpenTsiEnergyUsageCommand");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    using (_dialogs.Loading(LanguageResources.Loading))
                    {
                        var hasReport = await TsiCacheHelper.HasEnergyReport(_hubId);
                        if (hasReport)
                        {
                            var existingReport = await TsiCacheHelper.GetTsiUsageReport(_hubId);
                            // Passing "existingReport" together with "loadData" hands the report
                            // page the cached data along with the appliance and zone ids.
                            var param = new Dictionary<string, object>
                                {
                                    { "title", SelectedAppliance?.FriendlyName },
                                    { "hubId", _hubId },
                                    { "zoneId", SelectedAppliance?.ZoneId },
                                    { "applianceId", SelectedAppliance?.ApplianceId },
                                    { "loadData", true},
                                    { "existingReport", existingReport }
                                };
                            await NavigationService.NavigateAsync("TsiEnergyUsageReportPage", param);
                        }
                        else
                        {
                            // Runs while the loading dialog is still open, because it sits inside
                            // the using block.
                            await ShowFirstLoadPopup();
                        }
                    }

                }
                catch (Exception e)
                {
                    // Failures here are only logged. No error dialog is shown, unlike in the
                    // toggle handlers.
                    Logger.LogException(e, this, "", "ExecuteOpenTsiEnergyUsageCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Builds one of two dialogs, chosen by whether a background download of
        /// GetTsiEnergyUsageReport is already running. The check uses the same method name that the
        /// come-back-later button passes to BackgroundDownloadService.GetData.
        /// </summary>
        private async Task ShowFirstLoadPopup()
        {
            if (!BackgroundDownloadService.IsMethodRunning(nameof(_apiService.GetTsiEnergyUsageReport)))
            {
                DialogConfig DialogConfig = new(LanguageResources.LargeDownloadTitle, LanguageResources.FirstDataLoadMessage);

                List<ButtonConfig> buttons = [];

                // The primary button opens the report page with "loadData" set and no existing
                // report, so that page has to fetch the data itself.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Wait,
                    ButtonStyle = Common.Constants.EButtonStyleType.Primary,
                    // Navigate
                    ButtonAction = async () =>
                    {
                        var reportParam = new Dictionary<string, object>
                                    {
                                        { "title", SelectedAppliance?.FriendlyName },
                                        { "hubId", _hubId },
                                        { "zoneId", SelectedAppliance?.ZoneId },
                                        { "applianceId", SelectedAppliance?.ApplianceId },
                                        { "loadData", true}
                                    };
                        await NavigationService.NavigateAsync("TsiEnergyUsageReportPage", reportParam);
                    }
                });

                // Starts a background download and returns at once. The range runs from midnight
                // 28 days ago up to now, in 10-minute steps, so the 28 full days alone hold 28 ×
                // 144 = 4032 intervals. The preceding period is requested as well.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.ComeBackLater,
                    // Initiate time series data download
                    ButtonAction = () =>
                    {
                        TsiEnergyUsageReportRequestForHub req = new TsiEnergyUsageReportRequestForHub();
                        req.HubId = _hubId;
                        req.StartDate = DateTime.Now.AddDays(-28).Date;
                        req.EndDate = DateTime.Now;
                        req.TsiReportType = Common.Constants.TsiReportType.Aggregated;
                        req.Interval = TimeSpan.FromMinutes(10);
                        req.IncludePreviousPeriod = true;

                        // The method name is the key that IsMethodRunning checks above. While this
                        // download is running, a later tap shows the "reports loading" dialog
                        // instead of offering a second download.
                        BackgroundDownloadService.GetData(_apiService, req, nameof(_apiService.GetTsiEnergyUsageReport), StoreDataAndNotify());
                        return Task.CompletedTask;
                    }
                });

                // Has no ButtonAction, so the button only closes the dialog.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Cancel,
                });

                DialogConfig.Buttons = buttons;

                await _popupService.ShowPopupAsync(new Views.Dialogs.MessageDialogVerticalButtons(DialogConfig));
            }
            else
            {
                // A download is already running, so this dialog offers only a button with no
                // action and starts nothing new.
                DialogConfig DialogConfig = new(LanguageResources.ReportsLoadingTitle, LanguageResources.TakeMoreTimeReportsMessage);

                List<ButtonConfig> buttons = [];

                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.ComeBackLater,
                    ButtonStyle = Common.Constants.EButtonStyleType.Primary
                });

                DialogConfig.Buttons = buttons;

                await _popupService.ShowPopupAsync(new Views.Dialogs.MessageDialog(DialogConfig));
            }
        }
        /// <summary>
        /// Returns the callback that BackgroundDownloadService runs with the finished report. The
        /// report is stored before ReportsReadyMessage is sent, so any receiver that reads the
        /// cache in response finds it there. The callback reads _hubId when it runs, not when it
        /// was built.
        /// </summary>
        private Func<TsiEnergyUsageReport, Task> StoreDataAndNotify()
        {
            return async (TsiEnergyUsageReport result) =>
            {
                await TsiCacheHelper.StoreUsageReport(result, _hubId);

                // WeakReferenceMessenger holds receivers weakly, so this view model does not keep
                // listeners alive.
                WeakReferenceMessenger.Default.Send(new Common.Constants.MessengerTypes.ReportsReadyMessage(_hubId));
            };
        }

        /// <summary>
        /// Asks for confirmation before deleting. Cancel only closes the dialog, and the delete
        /// button runs RemoveAppliance.
        /// </summary>
        private async void ExecuteDeleteApplianceCommand(object obj)
        {
            Logger.LogEvent($"User pressed delete appliance button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteDeleteApplianceCommand");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    DialogConfig deleteApplianceDialog = new(LanguageResources.DeleteApplianceTitle, LanguageResources.DeleteApplianceDetail);
                    List<ButtonConfig> deleteApplianceButtons = new List<ButtonConfig>();

                    deleteApplianceButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.Cancel,
                    });

                    deleteApplianceButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.YesDelete,
                        ButtonStyle = EButtonStyleType.Delete,
                        ButtonAction = async () =>
                        {
                            CanNavigate = false;
                            try
                            {
                                await RemoveAppliance();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    });

                    deleteApplianceDialog.Buttons = deleteApplianceButtons;

                    await _popupService.ShowPopupAsync(new Views.Dialogs.MessageDialog(deleteApplianceDialog));
                }
                catch (Exception e)
                {
                    Logger.LogException(e, this, "", "ExecuteDeleteApplianceCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        /// <summary>
        /// Looks up the appliance's entry in the "ApplianceInfo" cache and passes it, the hub id
        /// and the selected appliance to the details page.
        /// </summary>
        async void ExecuteNavigateToApplianceDetailsCommand(object obj)
        {
            Logger.LogEvent($"User pressed appliance details button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteNavigateToApplianceDetailsCommand");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // This cache key has no hub id in it, so the list holds entries from every hub
                    // and is filtered by appliance id.
                    List<ApplianceInfo> allAppliances = await BlobCache.LocalMachine.GetObject<List<ApplianceInfo>>("ApplianceInfo")
                        .Catch(Observable.Return(new List<ApplianceInfo>()));
                    // The "?." covers a cached null list. If no entry matches, null is passed
                    // under "applianceInfo".
                    ApplianceInfo appliance = allAppliances?.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId);

                    var param = new Dictionary<string, object>
                    {
                        { "hubId", _hubId }, 
                        { "appliance", SelectedAppliance }, 
                        { "applianceInfo", appliance }
                    };
                    await NavigationService.NavigateAsync("ApplianceDetailsPage", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, this, "", "ExecuteNavigateToApplianceDetailsCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }
        /// <summary>
        /// Sends a Clone of the appliance, so edits on the rename page do not change
        /// SelectedAppliance here. A null SelectedAppliance makes Clone throw, and the exception is
        /// caught and logged.
        /// </summary>
        private async void ExecuteRenameApplianceCommand(object obj)
        {
            Logger.LogEvent($"User pressed rename appliance button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteRenameApplianceCommand");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>
                    {
                        { "hubId", _hubId},
                        { "selectedAppliance", SelectedAppliance.Clone() }
                    };

                    await NavigationService.NavigateAsync("RenameAppliance", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, this, "", "ExecuteRenameApplianceCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        /// <summary>
        /// Opens zone selection in single-appliance move mode. The appliance id goes in a
        /// one-element list under "selectedAppliances", and its current zone is passed as well.
        /// </summary>
        private async void ExecuteMoveApplianceCommand(object obj)
        {
            Logger.LogEvent($"User pressed move appliance button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteMoveApplianceCommand");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>
                    {
                        { "hubId", _hubId },
                        { "selectZoneMode",  Common.Constants.SelectZoneMode.MoveSingleAppliance},
                        { "selectedAppliances", new List<string> { SelectedAppliance?.ApplianceId } },
                        { "currentZoneId", SelectedAppliance?.ZoneId }
                    };

                    await NavigationService.NavigateAsync("SelectZone", param);

                }
                catch (Exception e)
                {
                    Logger.LogException(e, this, "", "ExecuteMoveApplianceCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns before the CanNavigate check when the appliance is locked, so nothing changes
        /// except a log line. The live overview instance is passed, not a clone, so changes the
        /// next page makes to that object are seen here too.
        /// </summary>
        private async void ExecuteChangeSetbackTemperatureCommand(object obj)
        {
            Logger.LogEvent($"User pressed change setback temperature button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteChangeSetbackTemperatureCommand");

            if (ApplianceIsLocked) { return; }

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>
                    {
                        { "hubId", _hubId },
                        { "applianceOverview", _applianceOverview }
                    };

                    await NavigationService.NavigateAsync("ChangeSetbackTemperature", param);

                }
                catch (Exception e)
                {
                    Logger.LogException(e, this, "", "ExecuteChangeSetbackTemperatureCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Also does nothing when the appliance is locked. Unlike the setback temperature page, the
        /// schedule page gets clones of both the overview and the appliance. The "?." lets a null
        /// overview through, but a null appliance throws and the exception is caught and logged.
        /// </summary>
        private async void ExecuteSchedulesCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the schedule settings button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteSchedulesCommand");

            if (ApplianceIsLocked) { return; }

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>
                    {
                        { "hubId", _hubId },
                        { "applianceOverview",  _applianceOverview?.Clone() },
                        { "selectedAppliance", SelectedAppliance.Clone() }
                    };
                    await NavigationService.NavigateAsync("ScheduleSettingsPage", param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, this, "", "ExecuteSchedulesCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        /// <summary>
        /// Opens the help page in the system browser. Browser.OpenAsync is not awaited, so the
        /// finally block sets CanNavigate back right away. An exception that happens after the call
        /// returns does not reach this catch.
        /// </summary>
        private void ExecuteNavigateToHelpCommand(object obj)
        {
            Logger.LogEvent($"User has pressed help button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "ExecuteNavigateToHelpCommand");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    string url = "https://www.heaters.example/iot/ApplianceHelp";
                    Logger.LogEvent("Launching ApplianceHelp in browser.", this, "", "ExecuteNavigateToHelpCommand");
                    Microsoft.Maui.ApplicationModel.Browser.OpenAsync(new Uri(url));
                }
                catch (Exception e)
                {
                    Logger.LogException(e, this, "", "ExecuteNavigateToHelpCommand");
                }
                finally
                {
                    CanNavigate = true;
                }
            }

        }

        /// <summary>
        /// Copies the overview into the bound values. The "== true" turns a null flag into false,
        /// for example SetbackEnabled null gives an off switch. ApplianceHasTelemetry simply shows
        /// whether an overview exists.
        /// </summary>
        private void LoadDisplay()
        {
            try
            {
                if (_applianceOverview != null)
                {
                    SetbackTemp = _applianceOverview.SetbackTemperatureString;
                    SetbackToggleValue = _applianceOverview.SetbackEnabled == true;
                    EcoStartToggleValue = _applianceOverview.EcoStartEnabled == true;
                    OpenWindowToggleValue = _applianceOverview.OpenWindowEnabled == true;
                    ApplianceHasTelemetry = true;
                }
                else
                {
                    ApplianceHasTelemetry = false;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this, "", "LoadDisplay");
            }
        }

        /// <summary>
        /// Deletes the appliance in the cloud first. Only when that call returns does it remove the
        /// appliance from the zone list, the telemetry list and the appliance info list, drop the
        /// hub's energy report and the appliance's schedules, and remove the appliance from the
        /// time series report. If any step throws, HandleError shows the delete error message, and
        /// no cache step after the failing one runs.
        /// </summary>
        private async Task RemoveAppliance()
        {
            try
            {
                // With no selected appliance the method does nothing and does not navigate.
                if (SelectedAppliance != null)
                {
                    using (_dialogs.Loading(LanguageResources.Deleting))
                    {
                        var appliance = new ApplianceParameter()
                        {
                            HubId = this._hubId,
                            ApplianceId = this.SelectedAppliance.ApplianceId
                        };

                        Logger.LogEvent($"Calling API to delete appliance: {SelectedAppliance?.ApplianceId}. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId}", this, "", "RemoveAppliance");

                        await _apiService.DeleteAppliance(appliance);

                        Logger.LogEvent($"Appliance deleted from cloud - updating cache. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}", this, "", "RemoveAppliance");

                        // Remove appliance data in cache
                        List<Zone> zones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{_hubId}").Catch(Observable.Return(new List<Zone>())) ?? [];
                        Zone zone = zones.FirstOrDefault(x => x.ZoneId == SelectedAppliance.ZoneId);
                        if (zone != null)
                        {
                            // Builds a new filtered list instead of changing the old one in place.
                            // The zones list is written back even when no zone matches the
                            // appliance's ZoneId.
                            zone.Appliances = zone.Appliances.Where(x => x.ApplianceId != SelectedAppliance.ApplianceId).ToList();
                        }

                        await BlobCache.LocalMachine.InsertObject($"Zones{_hubId}", zones);

                        List<ApplianceOverview> applianceOverviews = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}").Catch(Observable.Return(new List<ApplianceOverview>())) ?? [];
                        // Removes every entry with this appliance id, so duplicate entries are
                        // removed as well.
                        applianceOverviews = applianceOverviews.Where(x => x.ApplianceId != SelectedAppliance.ApplianceId).ToList();

                        await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", applianceOverviews);

                        List<ApplianceInfo> applianceInfos = await BlobCache.LocalMachine.GetObject<List<ApplianceInfo>>("ApplianceInfo")
                            .Catch(Observable.Return(new List<ApplianceInfo>())) ?? [];
                        applianceInfos = applianceInfos.Where(x => x.ApplianceId != SelectedAppliance.ApplianceId).ToList();

                        await BlobCache.LocalMachine.InsertObject("ApplianceInfo", applianceInfos);

                        // The energy report for the whole hub is dropped instead of edited,
                        // because it still includes the deleted appliance's data.
                        await BlobCache.LocalMachine.InvalidateObject<EnergyUsageReport>($"EnergyUsageReport{_hubId}");
                        // The schedules are cached per appliance, not per hub, so this key uses
                        // the appliance id.
                        await BlobCache.LocalMachine.Invalidate($"ApplianceSchedules{SelectedAppliance.ApplianceId}");

                        await TsiCacheHelper.RemoveApplianceFromReport(SelectedAppliance.ApplianceId, _hubId);

                        // Reads the backing field directly, which holds the same instance as
                        // SelectedAppliance.
                        Dictionary<string, object> param = new()
                        {
                            { "itemName", _selectedAppliance.FriendlyName },
                            { "hubId", this._hubId },
                            { "deleteSuccessMode", DeleteSuccessPageType.Appliance }
                        };

                        // The success page gets the appliance name and the hub id. This page is
                        // left through navigation instead of GoBackAsync.
                        await this.NavigationService.NavigateAsync("DeleteSuccess", param);
                    }
                }
            }
            catch (Exception e)
            {
                HandleError(e, nameof(RemoveAppliance), nameof(ApplianceSettingsPageViewModel), _dialogMessages.DeleteAppliance_Error);
            }
        }

        /// <summary>
        /// Goes back with the selected appliance and a "refreshAppliance" flag, so the previous
        /// page receives the appliance and the request to refresh it.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>
                    {
                        { "selectedAppliance", SelectedAppliance},
                        { "refreshAppliance", true }
                    };
                    Logger.LogEvent("Navigating back from ApplianceSettingsPageViewModel", this, "", "ExecuteBackCommandAsync");
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this, "", "ExecuteBackCommandAsync");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
