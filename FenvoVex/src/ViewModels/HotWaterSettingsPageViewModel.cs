/*
 * Shows and edits the settings of one hot water appliance and routes the user to the pages that
 * change them. Navigation hands in the appliance, hub id and overview through
 * ApplyQueryAttributes, and LoadDisplay turns the overview into display strings and an editable
 * flag. Each command handler logs the tap, then uses the shared CanNavigate flag so a second tap
 * does nothing while a navigation or dialog is under way. Deleting calls the cloud API first and
 * then prunes each local cache list for the hub. Energy usage opens a cached report, or offers a
 * background download whose callback stores the report and broadcasts a message.
 */
using CommunityToolkit.Mvvm.Messaging;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using FenvoVex.Model.Common;

namespace FenvoVex.ViewModels
{
    public class HotWaterSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used for the zone delete call and handed to the background download service as the
        /// source of the energy report.
        /// </summary>
        readonly IAPIService _apiService;
        /// <summary>
        /// Only read in RemoveAppliance, where it supplies the error text passed to HandleError.
        /// </summary>
        readonly FenvoVex.Common.Constants.DialogMessages _dialogMessages;
        /// <summary>
        /// Read directly by LoadDisplay and passed as-is to the temperature settings pages, so all
        /// three edit pages get the same object this page displays.
        /// </summary>
        ApplianceOverview _applianceOverview;
        ICommand _navigateToHelpCommand;
        ICommand _deleteApplianceCommand;
        ICommand _helpCommand;
        ICommand _changeBoostTemperatureCommand;
        ICommand _changeNormalTemperatureCommand;
        ICommand _changeHygieneSettingsCommand;
        ICommand _navigateToApplianceDetailsCommand;
        ICommand _renameApplianceCommand;
        ICommand _usageReportCommand;
        Appliance _selectedAppliance;
        bool _settingsCanBeEdited;
        /// <summary>
        /// Display-ready string backing BoostTemp, filled by LoadDisplay; the other three string
        /// fields below are filled the same way.
        /// </summary>
        string _boostTemp;
        string _normalTemp;
        string _hygieneTemp;
        string _hygieneFrequency;
        /// <summary>
        /// Evaluated once, when the view model is built, from the app's service-mode flag; later
        /// changes to that flag do not reach this value unless CanDelete is set.
        /// </summary>
        bool _canDelete = !(Application.Current as App).CurrentHubInServiceMode;
        /// <summary>
        /// Every command is created here, and each one is bound to its private Execute handler; the
        /// services come from the caller and the base class keeps the navigation and popup
        /// services.
        /// </summary>
        public HotWaterSettingsPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService,
            FenvoVex.Common.Constants.DialogMessages dialogMessages)
        : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            DeleteApplianceCommand = new Command(ExecuteDeleteApplianceCommand);
            ChangeBoostTemperatureCommand = new Command(ExecuteChangeBoostTemperatureCommand);
            ChangeNormalTemperatureCommand = new Command(ExecuteChangeNormalTemperatureCommand);
            ChangeHygieneSettingsCommand = new Command(ExecuteChangeHygieneSettingsCommand);
            OpenEnergyUsageCommand = new Command(ExecuteOpenTsiEnergyUsageCommand);
            RenameApplianceCommand = new Command(ExecuteRenameApplianceCommand);
            HelpCommand = new Command(ExecuteHelpCommand);
            NavigateToApplianceDetailsCommand = new Command(ExecuteNavigateToApplianceDetailsCommand);
        }
        public ICommand NavigateToHelpCommand
        {
            get { return _navigateToHelpCommand; }
            set
            {
                if (Equals(_navigateToHelpCommand, value))
                {
                    return;
                }

                _navigateToHelpCommand = value;
                OnPropertyChanged(nameof(NavigateToHelpCommand));
            }
        }
        public ICommand DeleteApplianceCommand
        {
            get { return _deleteApplianceCommand; }
            set
            {
                if (Equals(_deleteApplianceCommand, value))
                {
                    return;
                }

                _deleteApplianceCommand = value;
                OnPropertyChanged(nameof(DeleteApplianceCommand));
            }
        }
        public ICommand HelpCommand
        {
            get { return _helpCommand; }
            set
            {
                if (Equals(_helpCommand, value))
                {
                    return;
                }

                _helpCommand = value;
                OnPropertyChanged(nameof(HelpCommand));
            }
        }
        public ICommand ChangeBoostTemperatureCommand
        {
            get { return _changeBoostTemperatureCommand; }
            set
            {
                if (Equals(_changeBoostTemperatureCommand, value))
                {
                    return;
                }

                _changeBoostTemperatureCommand = value;
                OnPropertyChanged(nameof(ChangeBoostTemperatureCommand));
            }
        }

        public ICommand ChangeNormalTemperatureCommand
        {
            get { return _changeNormalTemperatureCommand; }
            set
            {
                if (Equals(_changeNormalTemperatureCommand, value))
                {
                    return;
                }

                _changeNormalTemperatureCommand = value;
                OnPropertyChanged(nameof(ChangeNormalTemperatureCommand));
            }
        }

        public ICommand ChangeHygieneSettingsCommand
        {
            get { return _changeHygieneSettingsCommand; }
            set
            {
                if (Equals(_changeHygieneSettingsCommand, value))
                {
                    return;
                }

                _changeHygieneSettingsCommand = value;
                OnPropertyChanged(nameof(ChangeHygieneSettingsCommand));
            }
        }
        public ICommand NavigateToApplianceDetailsCommand
        {
            get { return _navigateToApplianceDetailsCommand; }
            set
            {
                if (Equals(_navigateToApplianceDetailsCommand, value))
                {
                    return;
                }

                _navigateToApplianceDetailsCommand = value;
                OnPropertyChanged(nameof(NavigateToApplianceDetailsCommand));
            }
        }
        public ICommand RenameApplianceCommand
        {
            get { return _renameApplianceCommand; }
            set
            {
                if (Equals(_renameApplianceCommand, value))
                {
                    return;
                }

                _renameApplianceCommand = value;
                OnPropertyChanged(nameof(RenameApplianceCommand));
            }
        }

        public ICommand OpenEnergyUsageCommand
        {
            get { return _usageReportCommand; }
            set
            {
                if (Equals(_usageReportCommand, value))
                {
                    return;
                }

                _usageReportCommand = value;
                OnPropertyChanged(nameof(OpenEnergyUsageCommand));
            }
        }
        /// <summary>
        /// Set from the query parameters; its ZoneId, ApplianceId and FriendlyName feed every log
        /// line, the delete request and the parameters sent to other pages.
        /// </summary>
        public Appliance SelectedAppliance
        {
            get { return _selectedAppliance; }
            set
            {
                if (Equals(_selectedAppliance, value))
                {
                    return;
                }

                _selectedAppliance = value;
                OnPropertyChanged(nameof(SelectedAppliance));
            }
        }

        /// <summary>
        /// Checks for equality first and then hands the store and change notification to
        /// SetProperty, unlike the other properties, which raise OnPropertyChanged themselves.
        /// </summary>
        public ApplianceOverview ApplianceOverview
        {
            get { return _applianceOverview; }
            set
            {
                if (Equals(_applianceOverview, value))
                {
                    return;
                }

                SetProperty(ref _applianceOverview, value);
            }
        }
        /// <summary>
        /// Bound by the view to enable the edit controls; LoadDisplay turns it off when there is no
        /// overview or when the mode is Standalone, Shutdown or SafeMode.
        /// </summary>
        public bool ApplianceSettingsCanBeEdited
        {
            get { return _settingsCanBeEdited; }
            set
            {
                if (_settingsCanBeEdited == value)
                {
                    return;
                }

                _settingsCanBeEdited = value;
                OnPropertyChanged(nameof(ApplianceSettingsCanBeEdited));
            }
        }


        /// <summary>
        /// Compared with an ordinal string check, so only a real change in text raises a change
        /// notification.
        /// </summary>
        public string BoostTemp
        {
            get { return _boostTemp; }
            set
            {
                if (string.Equals(_boostTemp, value, StringComparison.Ordinal))
                {
                    return;
                }

                _boostTemp = value;
                OnPropertyChanged(nameof(BoostTemp));
            }
        }

        public string NormalTemp
        {
            get { return _normalTemp; }
            set
            {
                if (string.Equals(_normalTemp, value, StringComparison.Ordinal))
                {
                    return;
                }

                _normalTemp = value;
                OnPropertyChanged(nameof(NormalTemp));
            }
        }

        public string HygieneTemp
        {
            get { return _hygieneTemp; }
            set
            {
                if (string.Equals(_hygieneTemp, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hygieneTemp = value;
                OnPropertyChanged(nameof(HygieneTemp));
            }
        }

        /// <summary>
        /// Holds the whole line the view shows, the Recurrence label plus the frequency word, not
        /// only the word.
        /// </summary>
        public string HygieneFrequency
        {
            get { return _hygieneFrequency; }
            set
            {
                if (string.Equals(_hygieneFrequency, value, StringComparison.Ordinal))
                {
                    return;
                }

                _hygieneFrequency = value;
                OnPropertyChanged(nameof(HygieneFrequency));
            }

        }





        /// <summary>
        /// Starts from the service-mode check on the field, so deletion is offered only when the
        /// current hub was not in service mode at construction.
        /// </summary>
        public bool CanDelete
        {
            get { return _canDelete; }
            set
            {
                if (_canDelete == value)
                {
                    return;
                }

                _canDelete = value;
                OnPropertyChanged(nameof(CanDelete));
            }
        }
        /// <summary>
        /// Hub id from the query parameters; every API request, cache key and outgoing navigation
        /// parameter set in this class uses it.
        /// </summary>
        string _hubId;
        /// <summary>
        /// The order of the checks matters: SelectedAppliance and _hubId are read before the
        /// overview, so LoadDisplay, which runs as soon as the overview arrives, can already log
        /// both ids.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                // Each key is optional, and a missing key leaves the earlier value in place; if
                // one GetValue throws, the keys after it are skipped and only the exception is
                // logged.
                if (parameters.ContainsKey(EntryParameters.SelectedAppliance.ToString()))
                {
                    SelectedAppliance = parameters.GetValue<Appliance>(EntryParameters.SelectedAppliance.ToString());
                }
                if (parameters.ContainsKey(EntryParameters.HubId.ToString()))
                {
                    _hubId = parameters.GetValue<string>(EntryParameters.HubId.ToString());
                }
                // LoadDisplay runs only when an overview arrives, so a query without one leaves
                // the displayed strings unchanged.
                if (parameters.ContainsKey(EntryParameters.ApplianceOverview.ToString()))
                {
                    ApplianceOverview = parameters.GetValue<ApplianceOverview>(EntryParameters.ApplianceOverview.ToString());
                    LoadDisplay();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // The dictionary is emptied even after an error, so these parameters are consumed
                // once and are not applied again by a later call with the same dictionary.
                parameters.Clear();
            }
        }
        /// <summary>
        /// Returns to the previous page with the current appliance and a RefreshAppliance flag of
        /// true, which asks that page to refresh the appliance.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            Logger.LogEvent($"User has pressed the back button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            // CanNavigate acts as a re-entry guard: the first tap clears it, later taps fall
            // through, and the finally block sets it again even if navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { Common.Constants.EntryParameters.SelectedAppliance.ToString(), SelectedAppliance },
                        {Common.Constants.EntryParameters.RefreshAppliance.ToString(), true }
                    };
                    Logger.LogEvent("Navigating back from HotWaterSettingsPageViewModel");
                    await NavigationService.GoBackAsync(param);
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
        /// Opens the rename page for this appliance; a null SelectedAppliance makes the Clone call
        /// throw, and the catch below only logs it.
        /// </summary>
        async private void ExecuteRenameApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the rename appliance button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        {EntryParameters.HubId.ToString(), _hubId},
                        {EntryParameters.SelectedAppliance.ToString(),SelectedAppliance.Clone() },
                    };
                    await NavigationService.NavigateAsync(RouteConstants.RenameAppliance, param, true);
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
        /// Opens the energy usage report when the hub already has one in the cache, and otherwise
        /// offers to fetch one through ShowFirstLoadPopup.
        /// </summary>
        async private void ExecuteOpenTsiEnergyUsageCommand(object obj)
        {
            Logger.LogEvent($"User opened energy usage. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The loading indicator stays up across the cache lookups and the navigation
                    // or popup, and disposing it at the end of the using block dismisses it, even
                    // if an exception escapes.
                    using (_dialogs.Loading(LanguageResources.Loading))
                    {
                        // Both lookups key the report by hub, not by appliance, so one cached
                        // report serves every appliance on the hub.
                        bool hasReport = await TsiCacheHelper.HasEnergyReport(_hubId);
                        if (hasReport)
                        {
                            // The cached report goes to the report page, which shows it at once.
                            TsiEnergyUsageReport existingReport = await TsiCacheHelper.GetTsiUsageReport(_hubId);
                            // Same parameters as the Wait path in ShowFirstLoadPopup plus the
                            // cached report under the literal key "existingReport"; LoadData is
                            // still true.
                            var param = new Dictionary<string, object>
                            {
                                { EntryParameters.Title.ToString(), SelectedAppliance?.FriendlyName },
                                { EntryParameters.HubId.ToString(), _hubId },
                                { EntryParameters.ZoneId.ToString(), SelectedAppliance?.ZoneId },
                                { EntryParameters.ApplianceId.ToString(), SelectedAppliance?.ApplianceId },
                                { EntryParameters.LoadData.ToString(), true },
                                { "existingReport", existingReport }
                            };
                            await NavigationService.NavigateAsync(RouteConstants.TsiEnergyUsageReportPage, param, true);
                        }
                        else
                        {
                            // With no cached report the choice is left to the user rather than
                            // starting a download directly.
                            await ShowFirstLoadPopup();
                        }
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
        /// Two dialogs, chosen by whether a background fetch of the energy report, keyed by the API
        /// method's name, is already running: if not, the user may wait, start a background fetch
        /// or cancel; if it is, the user is only told that the reports are still loading.
        /// </summary>
        private async Task ShowFirstLoadPopup()
        {
            // nameof produces the same method-name string that is passed to GetData below, so this
            // check and the download it guards use the same key.
            if (!BackgroundDownloadService.IsMethodRunning(nameof(_apiService.GetTsiEnergyUsageReport)))
            {
                var deviceProgressDialog = new DialogConfig(LanguageResources.LargeDownloadTitle, LanguageResources.FirstDataLoadMessage);
                List<ButtonConfig> buttons = new();
                // Wait opens the report page with no cached report but LoadData true, which asks
                // that page to fetch the data itself.
                buttons.Add(new ButtonConfig { Text = LanguageResources.Wait, ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                {
                    var reportParam = new Dictionary<string, object>
                    {
                        { EntryParameters.Title.ToString(), SelectedAppliance?.FriendlyName },
                        { EntryParameters.HubId.ToString(), _hubId},
                        { EntryParameters.ZoneId.ToString(), SelectedAppliance?.ZoneId},
                        { EntryParameters.ApplianceId.ToString(), SelectedAppliance?.ApplianceId },
                        { EntryParameters.LoadData.ToString(), true }
                    };
                    await NavigationService.NavigateAsync(RouteConstants.TsiEnergyUsageReportPage, reportParam, true);
                } });
                // Come back later starts a background fetch for the hub and returns at once. Run
                // at 14:30, StartDate is midnight 28 days earlier and EndDate is 14:30 today, so
                // the window spans just over 28 days; at 10-minute intervals that is 144 points
                // per day, about 4,100 in all, aggregated, with the prior period included.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.ComeBackLater,
                    ButtonAction = () =>
                    {
                        // Request data for all devices and store
                        TsiEnergyUsageReportRequestForHub tsiRequest = new TsiEnergyUsageReportRequestForHub
                        {
                            HubId = _hubId,
                            StartDate = (DateTime.Now - TimeSpan.FromDays(28)).Date,
                            EndDate = DateTime.Now,
                            TsiReportType = TsiReportType.Aggregated,
                            Interval = TimeSpan.FromMinutes(10),
                            IncludePreviousPeriod = true
                        };
                        // The callback from StoreDataAndNotify runs when the fetch finishes, so
                        // the result is cached even if the user has left this page by then.
                        BackgroundDownloadService.GetData(_apiService, tsiRequest, nameof(_apiService.GetTsiEnergyUsageReport), StoreDataAndNotify());
                        return Task.CompletedTask;
                    }
                });
                // Adding a Cancel button for the popup - this allows the user to back out of the Reports and everything is okay.

                buttons.Add(new ButtonConfig { Text = LanguageResources.Cancel });
                // The buttons list in the order added: Wait in the primary style, then Come back
                // later, then a Cancel with no action.
                deviceProgressDialog.Buttons = buttons;
                await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(deviceProgressDialog));
            }
            else
            {
                // A fetch is already running, so no second one is offered; the single button has
                // no action and only closes the dialog.
                var deviceProgressDialog = new DialogConfig(LanguageResources.ReportsLoadingTitle, LanguageResources.TakeMoreTimeReportsMessage);
                List<ButtonConfig> buttons = new();
                buttons.Add(new ButtonConfig { Text = LanguageResources.ComeBackLater, ButtonStyle = EButtonStyleType.Primary });
                deviceProgressDialog.Buttons = buttons;
                await _popupService.ShowPopupAsync(new MessageDialog(deviceProgressDialog));
            }
        }

        /// <summary>
        /// Builds the completion callback for the background download. It first stores the report
        /// in the cache for the hub and then sends ReportsReadyMessage, so any page that gets the
        /// message can already read the report from the cache. The lambda reads _hubId when it
        /// runs, not when it is built.
        /// </summary>
        private Func<TsiEnergyUsageReport, Task> StoreDataAndNotify()
        {
            return async result =>
            {
                await TsiCacheHelper.StoreUsageReport(result, _hubId);
                WeakReferenceMessenger.Default.Send(new MessengerTypes.ReportsReadyMessage(_hubId));
            };
        }

        /// <summary>
        /// Asks for confirmation before deleting; Cancel, listed first, has no action, and only the
        /// Delete-styled button calls RemoveAppliance.
        /// </summary>
        async private void ExecuteDeleteApplianceCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the delete appliance button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DialogConfig deviceProgressDialog = new DialogConfig(LanguageResources.DeleteApplianceTitle, LanguageResources.DeleteApplianceDetail);
                    List<ButtonConfig> buttons = new();
                    buttons.Add(new ButtonConfig { Text = LanguageResources.Cancel });
                    buttons.Add(new ButtonConfig { Text = LanguageResources.YesDelete, ButtonStyle = EButtonStyleType.Delete, ButtonAction = async () =>
                    {
                        // The button action clears CanNavigate itself and restores it in its own
                        // finally, so the guard holds while RemoveAppliance runs whatever state
                        // the outer handler has left it in.
                        CanNavigate = false;
                        try
                        {
                            await RemoveAppliance();
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    } });
                    deviceProgressDialog.Buttons = buttons;

                    await _popupService.ShowPopupAsync(new MessageDialog(deviceProgressDialog));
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
        /// Opens the appliance help page in the system browser; ExecuteNavigateToHelpCommand below
        /// does the same steps with a different log line.
        /// </summary>
        void ExecuteHelpCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Logger.LogEvent("Launching ApplianceHelp in browser.");
                        Browser.OpenAsync(new Uri("https://www.heating-vendor.example/iot/ApplianceHelp"));
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Sends the hub id and the current overview to the shared temperature settings page with
        /// Mode set to Boost; the normal and hygiene handlers below differ only in the Mode value
        /// and the log text.
        /// </summary>
        async private void ExecuteChangeBoostTemperatureCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the change boost temperature button. Current Boost Temp: {ApplianceOverview?.BoostTemperatureString} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { EntryParameters.HubId.ToString(), _hubId},
                        { EntryParameters.ApplianceOverview.ToString(), _applianceOverview },
                        {EntryParameters.Mode.ToString(),SelectHWTemperatureSettingsMode.Boost }
                    };

                    await NavigationService.NavigateAsync(RouteConstants.ChangeHWTemperatureSettings, param, true);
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
        /// Sends the user to the shared temperature settings page in Normal mode with the hub id
        /// and overview.
        /// </summary>
        async private void ExecuteChangeNormalTemperatureCommand(object obj)
        {

            // A null NormalTemperature is logged as the first time a normal temperature is being
            // set, otherwise the current value is logged.
            Logger.LogEvent((_applianceOverview?.NormalTemperature == null) ?
                $"User has pressed the change normal temperature button. First time adding normal temp. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}" :
                $"User has pressed the change normal temperature button. Current normal Temp: {ApplianceOverview?.NormalTemperature} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { EntryParameters.HubId.ToString(), _hubId},
                        { EntryParameters.ApplianceOverview.ToString(), _applianceOverview },
                        {EntryParameters.Mode.ToString(),SelectHWTemperatureSettingsMode.Normal }
                    };

                    await NavigationService.NavigateAsync(RouteConstants.ChangeHWTemperatureSettings, param, true);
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
        /// Hygiene mode on the shared settings page covers both the hygiene temperature and its
        /// recurrence.
        /// </summary>
        async private void ExecuteChangeHygieneSettingsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the change hygiene settings button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { EntryParameters.HubId.ToString(), _hubId},
                        { EntryParameters.ApplianceOverview.ToString(), _applianceOverview },
                        {EntryParameters.Mode.ToString(),SelectHWTemperatureSettingsMode.Hygiene }
                    };

                    await NavigationService.NavigateAsync(RouteConstants.ChangeHWTemperatureSettings, param, true);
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
        /// Opens the same help page as ExecuteHelpCommand.
        /// </summary>
        void ExecuteNavigateToHelpCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the navigate to help button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Logger.LogEvent("Launching ApplianceHelp in browser.");
                        Browser.OpenAsync(new Uri("https://www.heating-vendor.example/iot/ApplianceHelp"));

                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Looks up the stored info record for this appliance and sends it with the appliance and
        /// hub id to the details page.
        /// </summary>
        async private void ExecuteNavigateToApplianceDetailsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the navigate to appliance details button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"Getting appliance info from local storage. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                    // Catch turns any read failure, including a missing key, into an empty list,
                    // so the lookup below then yields null and the details page gets null as
                    // ApplianceInfo.
                    List<ApplianceInfo> applianceInfoes = await BlobCache.LocalMachine.GetObject<List<ApplianceInfo>>(CacheKeys.ApplianceInfo.ToString()).Catch(Observable.Return(new List<ApplianceInfo>()));

                    // Matches on ApplianceId alone; with duplicate entries the first one in cache
                    // order wins.
                    ApplianceInfo applianceInfo = applianceInfoes?.FirstOrDefault(x => (x.ApplianceId == SelectedAppliance.ApplianceId));

                    var param = new Dictionary<string, object>()
                    {
                        {EntryParameters.HubId.ToString(),_hubId },
                        {EntryParameters.Appliance.ToString(), SelectedAppliance},
                        {EntryParameters.ApplianceInfo.ToString(), applianceInfo}
                    };
                    await NavigationService.NavigateAsync(RouteConstants.ApplianceDetailsPage, param, true);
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
        /// Turns the overview into the strings and editable flag the view binds to; with no
        /// overview it only turns editing off and leaves the strings as they were.
        /// </summary>
        void LoadDisplay()
        {
            Logger.LogEvent($"Executing {nameof(LoadDisplay)}. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");

            try
            {
                if (_applianceOverview != null)
                {
                    // Each temperature gets a degree sign appended: a BoostTemperature of 60 shows
                    // as "60°", and a null value shows as the sign alone.
                    BoostTemp = $"{_applianceOverview.BoostTemperature}°";
                    NormalTemp = $"{_applianceOverview.NormalTemperature}°";
                    HygieneTemp = $"{_applianceOverview.HygieneTemperature}°";

                    // Only 0, 1, 7 and 28 are mapped, to Off, Daily, Weekly and Monthly; any other
                    // value leaves HygieneFrequency as it was before the prefix below is added.
                    switch (_applianceOverview.HygieneFrequency)
                    {
                        case 0:
                            HygieneFrequency = LanguageResources.Off;
                            break;
                        case 1:
                            HygieneFrequency = LanguageResources.Daily;
                            break;
                        case 7:
                            HygieneFrequency = LanguageResources.Weekly;
                            break;
                        case 28:
                            HygieneFrequency = LanguageResources.Monthly;
                            break;
                    }
                    // For a frequency of 7 this gives the Recurrence label, a colon and the Weekly
                    // text, such as "Recurrence : Weekly" in English.
                    HygieneFrequency = $"{LanguageResources.Recurrence} : {HygieneFrequency}";
                    // Editing is allowed for every mode except Standalone, Shutdown and SafeMode.
                    ApplianceSettingsCanBeEdited = (_applianceOverview.ModeToDisplay != Mode.Standalone) && (_applianceOverview.ModeToDisplay != Mode.Shutdown) && (_applianceOverview.ModeToDisplay != Mode.SafeMode);
                }
                else
                {
                    ApplianceSettingsCanBeEdited = false;
                }
                Logger.LogEvent($"Display loaded successfully. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        /// <summary>
        /// Deletes the appliance's zone through the API, removes it from each local cache for the
        /// hub, then shows the delete success page. The API call comes first, so a failed call
        /// leaves the caches untouched; if a later cache step throws, the steps after it are
        /// skipped. Every exception goes to HandleError with the delete error message.
        /// </summary>
        async Task RemoveAppliance()
        {
            Logger.LogEvent($"Executing {nameof(RemoveAppliance)}. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            try
            {
                // With no selected appliance nothing happens, and no dialog or navigation follows.
                if (SelectedAppliance != null)
                {
                    // The deleting indicator covers the API call, every cache update and the
                    // navigation, and is dismissed when the using block ends, also on error.
                    using (_dialogs.Loading(LanguageResources.Deleting))
                    {
                        ZoneParameter param = new ZoneParameter() { HubId = _hubId, ZoneId = SelectedAppliance.ZoneId };
                        Logger.LogEvent($"Calling API to delete HW appliance. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                        // The request names only the hub and the zone, so the appliance is removed
                        // by deleting its zone.
                        await _apiService.DeleteZone(param);

                        Logger.LogEvent($"Appliance removed from cloud - updating cache. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                        // update cache
                        string zonesKey = string.Format(CacheKeys.ZonesInHub, _hubId);
                        // Each cache read falls back to an empty list on failure, so a missing key
                        // ends with an empty list written back under that key.
                        List<Zone> cachedZones = await BlobCache.LocalMachine.GetObject<List<Zone>>(zonesKey).Catch(Observable.Return(new List<Zone>()));
                        // Guards against a null stored in the cache, which Catch does not replace,
                        // before the filter runs.
                        cachedZones ??= new List<Zone>();
                        // Zones are filtered by ZoneId, and the telemetry and info lists below by
                        // ApplianceId; every matching entry is dropped, not just the first.
                        cachedZones = cachedZones.Where(x => x.ZoneId != SelectedAppliance.ZoneId).ToList();
                        await BlobCache.LocalMachine.InsertObject(zonesKey, cachedZones);

                        // Same read, filter and write steps for the hub's telemetry list, keyed by
                        // the hub id.
                        string applianceTelemetryKey = string.Format(CacheKeys.ApplianceTelemetryInHub, _hubId);
                        List<ApplianceOverview> cachedTelemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>(applianceTelemetryKey).Catch(Observable.Return(new List<ApplianceOverview>()));
                        cachedTelemetry ??= new List<ApplianceOverview>();
                        cachedTelemetry = cachedTelemetry.Where(x => x.ApplianceId != SelectedAppliance.ApplianceId).ToList();
                        await BlobCache.LocalMachine.InsertObject(applianceTelemetryKey, cachedTelemetry);

                        // The appliance info list uses one fixed key, not a key per hub, so this
                        // filter removes the appliance from the list for all hubs.
                        List<ApplianceInfo> cachedApplianceInfo = await BlobCache.LocalMachine.GetObject<List<ApplianceInfo>>(CacheKeys.ApplianceInfo.ToString()).Catch(Observable.Return(new List<ApplianceInfo>()));
                        cachedApplianceInfo ??= new List<ApplianceInfo>();
                        cachedApplianceInfo = cachedApplianceInfo.Where(x => (x.ApplianceId != SelectedAppliance.ApplianceId)).ToList();
                        await BlobCache.LocalMachine.InsertObject(CacheKeys.ApplianceInfo.ToString(), cachedApplianceInfo);

                        // Also drops this appliance from the cached energy report for the hub, so
                        // the report pages no longer show it.
                        await TsiCacheHelper.RemoveApplianceFromReport(SelectedAppliance.ApplianceId,_hubId);

                        Logger.LogEvent($"Local storage updated successfully. HW appliance and related cache removed. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId} Appliance Id: {SelectedAppliance?.ApplianceId}");
                        // The success page gets the friendly name to display and a page type
                        // saying that an appliance was deleted.
                        var navigationParameter = new Dictionary<string, object>
                        {
                            {EntryParameters.ItemName.ToString(), SelectedAppliance.FriendlyName },
                            {EntryParameters.HubId.ToString(), _hubId},
                            {EntryParameters.DeleteSuccessMode.ToString(), DeleteSuccessPageType.Appliance}
                        };
                        await NavigationService.NavigateAsync(RouteConstants.DeleteSuccess, navigationParameter, true);
                    }
                }

            }
            catch (Exception ex)
            {
                // The class and method names are passed as text along with the user-facing delete
                // error message.
                HandleError(ex, nameof(RemoveAppliance), nameof(HotWaterSettingsPageViewModel), _dialogMessages.DeleteAppliance_Error);
            }
        }
    }
}
