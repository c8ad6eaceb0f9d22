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
using static FenvoVex.Common.Constants.MessengerTypes;

namespace FenvoVex.ViewModels
{
    public class HubSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Serves the service mode status and remove-hub calls directly, and is handed to
        /// BackgroundDownloadService as the source for the zone and energy report downloads.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Supplies DeleteHub_Error, the message shown when deleting fails, both for a non-success
        /// API result and for an exception.
        /// </summary>
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Backing fields for the command properties; the constructor assigns every one of them and
        /// nothing else in this class replaces them.
        /// </summary>
        private ICommand navigateToHubDetailsCommand;
        private ICommand navigateToChangeHubConnectionCommand;
        private ICommand navigateToHubUsersCommand;
        private ICommand navigateToRenameHubCommand;
        private ICommand navigateToHelpCommand;
        private ICommand navigateToServiceModeCommand;
        private ICommand navigateBackToHubsCommand;
        private ICommand navigateToEnergyUsageCommand;
        private ICommand navigateToReplaceHubCommand;
        private ICommand deleteHubCommand;
        private ICommand navigateToTransferOwnershipCommand;

        /// <summary>
        /// Set from the navigation query; its HubId keys the API requests and the per-hub cache
        /// keys such as Zones{HubId} and ApplianceTelemetry{HubId}.
        /// </summary>
        private Hub selectedHub;
        /// <summary>
        /// Chooses which delete confirmation text is shown and whether confirming navigates back
        /// before the removal runs.
        /// </summary>
        private bool isPrimaryUser;
        /// <summary>
        /// Computed only in ApplyQueryAttributes, from IsPrimaryUser and UserIsService at that
        /// moment.
        /// </summary>
        private bool isServiceOrPrimaryUser;
        private string title;
        private bool fromOverview;
        private string deleteButtonText = LanguageResources.DeleteHub;
        /// <summary>
        /// Copied from the App instance once, when the view model is built, so a later change on
        /// App is not seen here unless UserIsService is set. Construction requires
        /// Application.Current to be an App; otherwise the as-cast yields null and this initializer
        /// throws NullReferenceException.
        /// </summary>
        private bool userIsService = (Application.Current as App).UserIsService;
        /// <summary>
        /// Starts as the inverse of CurrentHubInServiceMode at construction: a hub in service mode
        /// gives CanDelete false. ExecuteDeleteHubCommand does not read this flag.
        /// </summary>
        private bool canDelete = !(Application.Current as App).CurrentHubInServiceMode;

        /// <summary>
        /// Passes the navigation and popup services to BaseViewModel and wires each command to its
        /// handler. Each Command is built from an Action&lt;object&gt; with no CanExecute, so the
        /// commands are always enabled and the handlers do their own guarding through CanNavigate.
        /// </summary>
        public HubSettingsPageViewModel(INavigationService navigationService,
            IPopupService popupService,
            IAPIService apiService,
            DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;

            NavigateToHubDetailsCommand = new Command(ExecuteNavigateToHubDetailsCommand);
            NavigateToChangeHubConnectionCommand = new Command(ExecuteNavigateToChangeHubConnectionCommand);
            NavigateToHubUsersCommand = new Command(ExecuteNavigateToHubUsersCommand);
            NavigateToRenameHubCommand = new Command(ExecuteNavigateToRenameHubCommand);
            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            NavigateToServiceModeCommand = new Command(ExecuteNavigateToServiceModeCommand);
            NavigateBackToHubsCommand = new Command(BackToHubsPage);
            DeleteHubCommand = new Command(ExecuteDeleteHubCommand);
            NavigateToTransferOwnershipCommand = new Command(ExecuteNavigateToTransferOwnershipCommand);
            NavigateToEnergyUsageCommand = new Command(ExecuteNavigateToTsiEnergyUsageCommand);
            NavigateToReplaceHubCommand = new Command(ExecuteNavigateToReplaceHubCommand);
            _apiService = apiService;
        }

        #region Commands

        /// <summary>
        /// Every command property follows one pattern: the setter ignores a value equal to the
        /// current one and otherwise raises PropertyChanged, so a view bound to it picks up a
        /// replaced command.
        /// </summary>
        public ICommand NavigateToHubDetailsCommand
        {
            get { return navigateToHubDetailsCommand; }
            set
            {
                if (Equals(navigateToHubDetailsCommand, value)) return;
                navigateToHubDetailsCommand = value;
                OnPropertyChanged(nameof(NavigateToHubDetailsCommand));
            }
        }

        public ICommand NavigateToChangeHubConnectionCommand
        {
            get { return navigateToChangeHubConnectionCommand; }
            set
            {
                if (Equals(navigateToChangeHubConnectionCommand, value)) return;
                navigateToChangeHubConnectionCommand = value;
                OnPropertyChanged(nameof(NavigateToChangeHubConnectionCommand));
            }
        }

        public ICommand NavigateToHubUsersCommand
        {
            get { return navigateToHubUsersCommand; }
            set
            {
                if (Equals(navigateToHubUsersCommand, value)) return;
                navigateToHubUsersCommand = value;
                OnPropertyChanged(nameof(NavigateToHubUsersCommand));
            }
        }

        public ICommand NavigateToRenameHubCommand
        {
            get { return navigateToRenameHubCommand; }
            set
            {
                if (Equals(navigateToRenameHubCommand, value)) return;
                navigateToRenameHubCommand = value;
                OnPropertyChanged(nameof(NavigateToRenameHubCommand));
            }
        }

        public ICommand NavigateToHelpCommand
        {
            get { return navigateToHelpCommand; }
            set
            {
                if (Equals(navigateToHelpCommand, value)) return;
                navigateToHelpCommand = value;
                OnPropertyChanged(nameof(NavigateToHelpCommand));
            }
        }

        public ICommand NavigateToServiceModeCommand
        {
            get { return navigateToServiceModeCommand; }
            set
            {
                if (Equals(navigateToServiceModeCommand, value)) return;
                navigateToServiceModeCommand = value;
                OnPropertyChanged(nameof(NavigateToServiceModeCommand));
            }
        }

        public ICommand NavigateBackToHubsCommand
        {
            get { return navigateBackToHubsCommand; }
            set
            {
                if (Equals(navigateBackToHubsCommand, value)) return;
                navigateBackToHubsCommand = value;
                OnPropertyChanged(nameof(NavigateBackToHubsCommand));
            }
        }

        public ICommand NavigateToEnergyUsageCommand
        {
            get { return navigateToEnergyUsageCommand; }
            set
            {
                if (Equals(navigateToEnergyUsageCommand, value)) return;
                navigateToEnergyUsageCommand = value;
                OnPropertyChanged(nameof(NavigateToEnergyUsageCommand));
            }
        }

        public ICommand NavigateToReplaceHubCommand
        {
            get { return navigateToReplaceHubCommand; }
            set
            {
                if (Equals(navigateToReplaceHubCommand, value)) return;
                navigateToReplaceHubCommand = value;
                OnPropertyChanged(nameof(NavigateToReplaceHubCommand));
            }
        }

        public ICommand DeleteHubCommand
        {
            get { return deleteHubCommand; }
            set
            {
                if (Equals(deleteHubCommand, value)) return;
                deleteHubCommand = value;
                OnPropertyChanged(nameof(DeleteHubCommand));
            }
        }

        public ICommand NavigateToTransferOwnershipCommand
        {
            get { return navigateToTransferOwnershipCommand; }
            set
            {
                if (Equals(navigateToTransferOwnershipCommand, value)) return;
                navigateToTransferOwnershipCommand = value;
                OnPropertyChanged(nameof(NavigateToTransferOwnershipCommand));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Assigning the same instance raises no change notification, since Equals on one object
        /// with itself is true.
        /// </summary>
        public Hub SelectedHub
        {
            get { return selectedHub; }
            set
            {
                if (Equals(selectedHub, value)) return;
                selectedHub = value;
                OnPropertyChanged(nameof(SelectedHub));
            }
        }

        public bool IsPrimaryUser
        {
            get { return isPrimaryUser; }
            set
            {
                if (isPrimaryUser == value) return;
                isPrimaryUser = value;
                OnPropertyChanged(nameof(IsPrimaryUser));
            }
        }

        public bool IsServiceOrPrimaryUser
        {
            get { return isServiceOrPrimaryUser; }
            set
            {
                if (isServiceOrPrimaryUser == value) return;
                isServiceOrPrimaryUser = value;
                OnPropertyChanged(nameof(IsServiceOrPrimaryUser));
            }
        }

        public string DeleteButtonText
        {
            get { return deleteButtonText; }
            set
            {
                // The comparison is ordinal and case-sensitive, so a value that differs only in
                // letter case still counts as a change and notifies.
                if (string.Equals(deleteButtonText, value, StringComparison.Ordinal)) return;
                deleteButtonText = value;
                OnPropertyChanged(nameof(DeleteButtonText));
            }
        }

        public string Title
        {
            get { return title; }
            set
            {
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// The setter does not recompute IsServiceOrPrimaryUser; that value changes only when a hub
        /// arrives through ApplyQueryAttributes.
        /// </summary>
        public bool UserIsService
        {
            get { return userIsService; }
            set
            {
                if (userIsService == value) return;
                userIsService = value;
                OnPropertyChanged(nameof(UserIsService));
            }
        }

        public bool CanDelete
        {
            get { return canDelete; }
            set
            {
                if (canDelete == value) return;
                canDelete = value;
                OnPropertyChanged(nameof(CanDelete));
            }
        }

        /// <summary>
        /// Set from the "fromOverview" query key; nothing else in this class reads it.
        /// </summary>
        public bool FromOverview
        {
            get { return fromOverview; }
            set
            {
                if (fromOverview == value) return;
                fromOverview = value;
                OnPropertyChanged(nameof(FromOverview));
            }
        }

        #endregion

        /// <summary>
        /// Base handling runs first, then the hub and the fromOverview flag are read from the
        /// navigation query.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                // The role test is an exact, case-sensitive match on "Primary". For example,
                // RoleName "Primary" on a non-service user gives IsPrimaryUser true and
                // IsServiceOrPrimaryUser true, while any other role on a service user gives false
                // and true.
                if (parameters.ContainsKey("SelectedHub"))
                {
                    SelectedHub = parameters.GetValue<Hub>("SelectedHub");
                    IsPrimaryUser = SelectedHub.RoleName == "Primary";
                    Title = LanguageResources.HubSettings;
                    IsPrimaryUser = SelectedHub.RoleName == "Primary";
                    IsServiceOrPrimaryUser = IsPrimaryUser || UserIsService;
                }

                // Read independently of the hub; when the key is absent the previous FromOverview
                // value stays.
                if (parameters.ContainsKey("fromOverview"))
                {
                    FromOverview = parameters.GetValue<bool>("fromOverview");
                }
            }
            catch (Exception ex)
            {
                // A failure in either block, such as a null hub making RoleName throw, is only
                // logged; properties assigned before the failure keep their new values.
                Logger.LogException(ex);
            }
            finally
            {
                // The dictionary is emptied on every path, so if the same instance is applied
                // again it carries no stale keys.
                parameters.Clear();
            }
        }

        #region Command implementation

        /// <summary>
        /// Opens the hub details page with the current hub under the key "hub"; a null SelectedHub
        /// is passed on as null.
        /// </summary>
        private async void ExecuteNavigateToHubDetailsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the hub details button. Hub Id: {SelectedHub?.HubId}");

            // Re-entrancy guard shared by all handlers: while one handler is awaiting, CanNavigate
            // is false and any other command press is ignored.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        {"hub", SelectedHub }
                    };

                    await NavigationService.NavigateAsync("HubDetailsPage", param);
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
        /// Puts an AddHubRequest for this hub into BlobCache.InMemory under the fixed key
        /// "AddHubRequest", then opens AddEditHubBLE in EditHub mode. The insert is awaited first,
        /// so the entry exists before the next page opens.
        /// </summary>
        private async void ExecuteNavigateToChangeHubConnectionCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the change hub connection button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"Saving add hub request to local storage. TakeOwnershipFromCurrentPrimaryUser = false Hub Id: {SelectedHub?.HubId}");

                    // InMemory storage lasts only for the life of the process, and a later insert
                    // under the same key replaces this request.
                    await BlobCache.InMemory.InsertObject("AddHubRequest", new AddHubRequest()
                    {
                        TakeOwnershipFromCurrentPrimaryUser = false,
                        HubDetails = SelectedHub
                    });

                    // SelectedHub.HubId is read without a null check; a null hub throws here after
                    // the cache insert has already happened, and the exception is logged.
                    var param = new Dictionary<string, object>()
                    {
                        {"pageType", AddEditHubBLEPageType.EditHub},
                        {"hubId", SelectedHub.HubId},
                    };

                    await NavigationService.NavigateAsync("AddEditHubBLE", param);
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
        /// Opens the users page with the current hub under the key "hub".
        /// </summary>
        private async void ExecuteNavigateToHubUsersCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the navigate to hub users button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        {"hub", SelectedHub }
                    };

                    await NavigationService.NavigateAsync("UsersPage", param);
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
        /// Opens the replace hub page with the current hub under the key "hub".
        /// </summary>
        private async void ExecuteNavigateToReplaceHubCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the replace hub button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        {"hub", SelectedHub }
                    };

                    await NavigationService.NavigateAsync("ReplaceHubPage", param);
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
        /// Decides between opening a cached energy report and offering a first download.
        /// </summary>
        private async void ExecuteNavigateToTsiEnergyUsageCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the energy usage button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The loading indicator from the base class covers the cache lookup and
                    // whatever follows, and is disposed when the using block exits, after the
                    // navigation or ShowFirstLoadPopup has been awaited.
                    using (_dialogs.Loading(LanguageResources.Loading))
                    {
                        var hasReport = await TsiCacheHelper.HasEnergyReport(SelectedHub.HubId);

                        if (hasReport)
                        {
                            // With a cached report, the report page receives it as
                            // "existingReport" together with loadData true, the hub's friendly
                            // name as title, and the hub id.
                            var existingReport = await TsiCacheHelper.GetTsiUsageReport(SelectedHub.HubId);
                            var reportParam = new Dictionary<string, object>()
                            {
                                { "title", SelectedHub.FriendlyName },
                                { "hubId", SelectedHub.HubId },
                                { "loadData", true},
                                { "existingReport", existingReport }
                            };

                            await NavigationService.NavigateAsync("TsiEnergyUsageReportPage", reportParam);
                        }
                        else
                        {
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
        /// Shows one of two dialogs, depending on whether a report download is already running.
        /// </summary>
        private async Task ShowFirstLoadPopup()
        {
            // The running check is keyed on the string "GetTsiEnergyUsageReport" from nameof, the
            // same name FetchNewTsiReport passes to GetData, so the two names must stay in step
            // for this check to see that download.
            if (!BackgroundDownloadService.IsMethodRunning(nameof(IAPIService.GetTsiEnergyUsageReport)))
            {
                var DialogConfig = new DialogConfig(LanguageResources.LargeDownloadTitle, LanguageResources.FirstDataLoadMessage);

                var buttons = new List<ButtonConfig>();
                // Wait opens the report page with loadData true and no existingReport.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Wait,
                    ButtonStyle = EButtonStyleType.Primary,
                    ButtonAction = async () =>
                    {
                        var reportParam = new Dictionary<string, object>()
                        {
                            { "title", SelectedHub.FriendlyName },
                            { "hubId", SelectedHub.HubId },
                            { "loadData", true}
                        };

                        await NavigationService.NavigateAsync("TsiEnergyUsageReportPage", reportParam);
                    }
                });

                // Come back later starts the background downloads and does not navigate.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.ComeBackLater,
                    ButtonAction = async () =>
                    {
                        await FetchNewTsiReport();
                    }
                });

                // Cancel has no ButtonAction.
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Cancel
                });

                DialogConfig.Buttons = buttons;
                await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(DialogConfig));
            }
            else
            {
                // A download is already running, so only a notice is shown; its single button has
                // no action and starts nothing new.
                var DialogConfig = new DialogConfig(LanguageResources.ReportsLoadingTitle, LanguageResources.TakeMoreTimeReportsMessage);
                var buttons = new List<ButtonConfig>();
                buttons.Add(new ButtonConfig
                {
                    Text = LanguageResources.ComeBackLater,
                    ButtonStyle = EButtonStyleType.Primary
                });

                DialogConfig.Buttons = buttons;

                await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
            }
        }

        /// <summary>
        /// Writes the zone list to LocalMachine under Zones{HubId}, the key FetchNewTsiReport
        /// checks and RemoveHub invalidates. SelectedHub is read when this runs.
        /// </summary>
        private async Task HasDataStored(List<Zone> result)
        {
            await BlobCache.LocalMachine.InsertObject($"Zones{SelectedHub.HubId}", result);            
        }

        /// <summary>
        /// Builds an aggregated report request and hands the zone and report downloads to
        /// BackgroundDownloadService.
        /// </summary>
        private async Task FetchNewTsiReport()
        {
            // The window starts at midnight 28 days back and ends now. For example, at 14:30 it
            // spans 28 whole days plus 14.5 hours, which at the 10-minute interval is 4032 + 87 =
            // 4119 intervals.
            var tsiRequest = new TsiEnergyUsageReportRequestForHub()
            {
                HubId = SelectedHub.HubId,
                StartDate = DateTime.Now.AddDays(-28).Date,
                EndDate = DateTime.Now,
                TsiReportType = TsiReportType.Aggregated,
                Interval = TimeSpan.FromMinutes(10),
                IncludePreviousPeriod = true
            };

            // Akavache's GetObject signals an error when the key is absent, and Catch replaces any
            // error with an empty list, so a missing or unreadable entry is treated the same as an
            // empty one.
            var zoneCache = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedHub.HubId}")
                                .Catch(Observable.Return(new List<Zone>()));

            // Zones are downloaded only when none are cached, and the callback stores them through
            // HasDataStored.
            if (!zoneCache.Any())
            {
                BackgroundDownloadService.GetData(_apiService, SelectedHub.HubId, nameof(IAPIService.GetZonesForHub), async (List<Zone> result) =>
                 {
                     await HasDataStored(result);
                 });
            }

            // The report download is requested whether or not zones were cached. Neither GetData
            // call is awaited, so this method returns without waiting for them.
            BackgroundDownloadService.GetData(_apiService, tsiRequest, nameof(IAPIService.GetTsiEnergyUsageReport), StoreDataAndNotify());
        }

        /// <summary>
        /// Returns the callback for the report download. The message is sent only after the store
        /// has completed.
        /// </summary>
        private Func<TsiEnergyUsageReport, Task> StoreDataAndNotify()
        {
            return async result =>
            {
                // The hub id comes from SelectedHub at the time the callback runs, not from the
                // request that was sent.
                await TsiCacheHelper.StoreUsageReport(result, SelectedHub.HubId);

                WeakReferenceMessenger.Default.Send(new ReportsReadyMessage(SelectedHub.HubId));
            };
        }

        /// <summary>
        /// Opens the rename page with SelectedHub.Clone() and loadFromCache true; a null hub throws
        /// on Clone and the exception is logged.
        /// </summary>
        private async void ExecuteNavigateToRenameHubCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the rename hub button. Hub Id: {SelectedHub?.HubId} Friendly Name: {SelectedHub?.FriendlyName}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var parameters = new Dictionary<string, object>()
                    {
                        { "hub", SelectedHub.Clone() },
                        { "loadFromCache", true }
                    };

                    await NavigationService.NavigateAsync("RenameHubPage", parameters);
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
        /// A synchronous handler that opens the help address in the browser.
        /// </summary>
        private void ExecuteNavigateToHelpCommand(object obj)
        {
            var helpUrl = "https://www.heater-vendor.example/iot/Help";

            Logger.LogEvent($"User has pressed the help button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"Launching HelpUrl in browser.");
                    // The task returned by OpenAsync is not awaited, so the finally below releases
                    // the guard as soon as the call returns.
                    Browser.OpenAsync(new Uri(helpUrl));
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
        /// Fetches the hub's service mode status from the API, builds a HubServiceMode from it and
        /// the local cache, and opens the ServiceMode page with that status under "hubServiceMode".
        /// </summary>
        private async void ExecuteNavigateToServiceModeCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the help button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    using (_dialogs.Loading(LanguageResources.Loading))
                    {
                        Logger.LogEvent($"Calling API to get service mode status. Hub Id: {SelectedHub?.HubId}");

                        var result = await _apiService.GetServiceModeStatus(new HubParameter()
                        {
                            HubId = SelectedHub.HubId
                        });

                        Logger.LogEvent($"Returned from API successfully. Hub Service Mode: {result?.IsEnabled} Hub Id: {SelectedHub?.HubId}");

                        // Three outcomes build this value: enabled, disabled, or a null API
                        // result.
                        HubServiceMode currentHubModeStatus = null;

                        if (result != null)
                        {
                            // When enabled, any cached entry for this hub is the starting point,
                            // so its other fields are kept; HubId, IsEnabled and SecurityCode are
                            // then overwritten with the API values. With no cached entry, a new
                            // object gets only those three values.
                            if (result.IsEnabled)
                            {
                                var currentHubsInServiceMode = await BlobCache.LocalMachine.GetObject<List<HubServiceMode>>("HubsInServiceMode")
                                .Catch(Observable.Return(new List<HubServiceMode>()));

                                currentHubModeStatus = currentHubsInServiceMode.FirstOrDefault(x => x.HubId == SelectedHub.HubId);

                                if (currentHubModeStatus == null)
                                {
                                    currentHubModeStatus = new HubServiceMode();
                                }

                                currentHubModeStatus.HubId = SelectedHub.HubId;
                                currentHubModeStatus.IsEnabled = result.IsEnabled;
                                currentHubModeStatus.SecurityCode = result.SecurityCode;
                            }
                            else
                            {
                                // remove from local storage
                                var currentHubsInServiceMode = await BlobCache.LocalMachine.GetObject<List<HubServiceMode>>("HubsInServiceMode")
                                .Catch(Observable.Return(new List<HubServiceMode>()));

                                // When service mode is off, this hub is removed from the cached
                                // list and the list is saved. The page then gets a status that
                                // only carries the HubId, which it needs to switch service mode on.
                                var updateCache = currentHubsInServiceMode
                                    .Where(x => x.HubId != SelectedHub.HubId)
                                    .ToList();

                                await BlobCache.LocalMachine.InsertObject("HubsInServiceMode", updateCache);
                                currentHubModeStatus = new HubServiceMode() { HubId = SelectedHub.HubId };
                            }
                        }
                        else
                        {
                            // A null result gives a status that carries only the hub id, the same
                            // shape as the disabled case but without touching the cache.
                            currentHubModeStatus = new HubServiceMode()
                            {
                                HubId = SelectedHub.HubId
                            };
                        }

                        var parameters = new Dictionary<string, object>()
                        {
                            { "hubServiceMode", currentHubModeStatus}
                        };

                        await NavigationService.NavigateAsync("ServiceMode", parameters);
                    }
                }
                catch (Exception ex)
                {
                    // Unlike most other handlers, which only log, this one routes the failure
                    // through the base HandleError with the method and class names.
                    HandleError(ex, nameof(ExecuteNavigateToServiceModeCommand), nameof(HubSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Shows a role-specific confirmation dialog whose Yes button performs the removal.
        /// </summary>
        private async void ExecuteDeleteHubCommand(object obj)
        {
            Logger.LogEvent($"User pressed the delete hub button. Is User Primary User: {IsPrimaryUser} Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // A primary user sees DeleteHubDetail, and confirming navigates back before
                    // removing; other users see DeleteHubDetailSecondary, and confirming removes
                    // directly.
                    if (IsPrimaryUser)
                    {
                        var dialogConfig = new DialogConfig(LanguageResources.DeleteHubTitle, LanguageResources.DeleteHubDetail);
                        dialogConfig.Image = "adv";

                        var buttons = new List<ButtonConfig>();
                        // Cancel has no action and only closes the dialog.
                        buttons.Add(new ButtonConfig
                        {
                            Text = LanguageResources.Cancel                            
                        });

                        buttons.Add(new ButtonConfig
                        {
                            Text = LanguageResources.YesDelete,
                            ButtonStyle = EButtonStyleType.Delete,
                            ButtonAction = async () =>
                            {
                                // GoBackAsync is awaited before RemoveHub, so the back navigation
                                // completes before the loading dialog and the API call.
                                await NavigationService.GoBackAsync();
                                // The action clears and restores CanNavigate itself, so the guard
                                // covers the removal whenever the button is pressed, independent
                                // of the outer handler's finally.
                                CanNavigate = false;
                                try
                                {
                                    await RemoveHub();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        });

                        dialogConfig.Buttons = buttons;

                        await _popupService.ShowPopupAsync(new MessageDialog(dialogConfig));
                    }
                    else
                    {
                        var dialogConfig = new DialogConfig(LanguageResources.DeleteHubTitle, LanguageResources.DeleteHubDetailSecondary);
                        dialogConfig.Image = "adv";

                        var buttons = new List<ButtonConfig>();
                        buttons.Add(new ButtonConfig
                        {
                            Text = LanguageResources.Cancel
                        });

                        buttons.Add(new ButtonConfig
                        {
                            Text = LanguageResources.YesDelete,
                            ButtonStyle = EButtonStyleType.Delete,
                            ButtonAction = async () =>
                            {
                                // Same guard handling as the primary path, without the back
                                // navigation.
                                CanNavigate = false;
                                try
                                {
                                    await RemoveHub();
                                }
                                finally
                                {
                                    CanNavigate = true;
                                }
                            }
                        });

                        dialogConfig.Buttons = buttons;

                        await _popupService.ShowPopupAsync(new MessageDialog(dialogConfig));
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
        /// Goes back with loadHubFromCache true, so the previous page receives that flag as a
        /// navigation parameter.
        /// </summary>
        private async void BackToHubsPage(object obj)
        {
            Logger.LogEvent($"User pressed the back button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { "loadHubFromCache", true }
                    };

                    Logger.LogEvent($"Navigating back from HubSettingsPageViewModel");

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
        /// Opens the transfer ownership page with the current hub under the key "hub".
        /// </summary>
        private async void ExecuteNavigateToTransferOwnershipCommand(object obj)
        {
            Logger.LogEvent($"User pressed the transfer ownership button. Hub Id: {SelectedHub?.HubId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { "hub", SelectedHub}
                    };

                    await NavigationService.NavigateAsync("TransferOwnershipPage", param);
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
        /// Calls the remove hub API and returns the user to the Hubs overview page if success
        /// </summary>
        private async Task RemoveHub()
        {
            Logger.LogEvent($"Executing RemoveHub. Hub Id: {SelectedHub?.HubId}");

            try
            {
                // A null hub makes this a no-op, returning before any dialog or API call.
                if (SelectedHub == null)
                    return;

                // The Deleting indicator covers both the API call and every cache update below.
                using(_dialogs.Loading(LanguageResources.Deleting))
                {

                    var hubParam = new HubParameter()
                    {
                        HubId = SelectedHub.HubId
                    };

                    Logger.LogEvent($"Calling API to delete hub. Hub Id: {SelectedHub?.HubId}");

                    // Call the API to delete the Hub.
                    var result = await _apiService.RemoveHub(hubParam);

                    Logger.LogEvent($"Returned from API successfully, Updating local storage. Result: Hub deleted. Hub Id: {SelectedHub?.HubId}");

                    // Any result other than 1 leaves every cache untouched and shows
                    // DeleteHub_Error.
                    switch (result)
                    {
                        // 1 Is the success code from the API
                        case 1:

                            // Hubs is one list for all hubs, so only this hub's entry is filtered
                            // out. For example, cached hubs A, B, C with B selected are written
                            // back as A, C.
                            var hubsCache = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                                .Catch(Observable.Return(new List<Hub>()));

                            if (hubsCache == null)
                            {
                                hubsCache = new List<Hub>();
                            }

                            hubsCache = hubsCache.Where(x => x.HubId != SelectedHub.HubId).ToList();

                            // Update cache for Hubs to remove this hub
                            await BlobCache.LocalMachine.InsertObject("Hubs", hubsCache);

                            // HubUsers is also shared across hubs and is filtered on HubId in the
                            // same way.
                            var usersCache = await BlobCache.LocalMachine.GetObject<List<HubUser>>("HubUsers")
                                .Catch(Observable.Return(new List<HubUser>()));

                            if (usersCache == null)
                            {
                                usersCache = new List<HubUser>();
                            }

                            usersCache = usersCache.Where(x => x.HubId != SelectedHub.HubId).ToList();

                            await BlobCache.LocalMachine.InsertObject("HubUsers", usersCache);

                            await TsiCacheHelper.RemoveHubFromReport(SelectedHub.HubId);

                            // These keys carry the hub id, so the whole entry is dropped rather
                            // than filtered.
                            await BlobCache.LocalMachine.InvalidateObject<List<Zone>>($"Zones{SelectedHub.HubId}");
                            await BlobCache.LocalMachine.InvalidateObject<EnergyUsageReport>($"EnergyUsageReport{SelectedHub.HubId}");

                            // This key is already per hub, yet the list is filtered on HubId and
                            // written back; when every row belongs to this hub, an empty list is
                            // stored under the key instead of the key being removed.
                            var appOverviewCache = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{SelectedHub.HubId}")
                                .Catch(Observable.Return(new List<ApplianceOverview>()));

                            if (appOverviewCache == null)
                            {
                                appOverviewCache = new List<ApplianceOverview>();
                            }

                            appOverviewCache = appOverviewCache.Where(x => x.HubId != SelectedHub.HubId).ToList();

                            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{SelectedHub.HubId}", appOverviewCache);

                            // The whole ApplianceInfo entry is dropped, not just this hub's part
                            // of it.
                            await BlobCache.LocalMachine.InvalidateObject<List<ApplianceInfo>>("ApplianceInfo");

                            Logger.LogEvent($"Local storage updated successfully. Hub and related cache removed. Hub Id: {SelectedHub?.HubId}");

                            // BeginInvokeOnMainThread queues the navigation and returns at once,
                            // so RemoveHub finishes and the loading indicator is disposed without
                            // waiting for the navigation.
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await GoBackToRootOrOverview(string.Empty, false, false);
                            });
                            break;

                        default:

                            Logger.LogEvent($"Returned from API successfully. Result: Hub could not be deleted. Hub Id: {SelectedHub?.HubId}");

                            await ShowSimpleDialogMessage(_dialogMessages.DeleteHub_Error);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the API call or any cache step end here with DeleteHub_Error.
                // Because they are caught here, the dialog button's try/finally, which has no
                // catch, never sees them and only restores the guard.
                HandleError(ex, nameof(RemoveHub), nameof(HubSettingsPageViewModel), _dialogMessages.DeleteHub_Error);
            }
        }
        #endregion        
    }
}
