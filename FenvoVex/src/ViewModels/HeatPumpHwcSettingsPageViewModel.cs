/*
 * Backs the settings page for a heat pump hot water appliance. It receives the selected appliance,
 * hub id and appliance overview as query attributes, turns the overview into display values, and
 * exposes commands that open other pages, open help, load the schedule or delete the appliance.
 * _hubId, SelectedAppliance and ApplianceOverview are only set in ApplyQueryAttributes, so that
 * call has to happen before the commands have data to work with. Each command handler checks and
 * clears the shared CanNavigate flag and sets it back in a finally block, so repeated taps are
 * ignored while an action runs. Loading the schedule and deleting the appliance call the API
 * service, then update the Akavache LocalMachine cache before navigating on.
 */
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// Apart from the API service and dialog texts passed to the constructor, all state comes from
    /// navigation query attributes.
    /// </summary>
    public class HeatPumpHwcSettingsPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Used for the timer mode lookup in OpenEditSchedule and the zone deletion in
        /// RemoveAppliance.
        /// </summary>
        private readonly IAPIService _apiService;

        private ICommand _navigateToHelpCommand;
        /// <summary>
        /// Like every property below, the setter returns early when the value is unchanged, so
        /// bindings get no change notice for a repeated assignment.
        /// </summary>
        public ICommand NavigateToHelpCommand
        {
            get => _navigateToHelpCommand;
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

        private ICommand _deleteApplianceCommand;
        public ICommand DeleteApplianceCommand
        {
            get => _deleteApplianceCommand;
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

        private ICommand _helpCommand;
        public ICommand HelpCommand
        {
            get => _helpCommand;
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

        private ICommand _changeHygieneSettingsCommand;
        public ICommand ChangeHygieneSettingsCommand
        {
            get => _changeHygieneSettingsCommand;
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

        private ICommand _renameApplianceCommand;
        public ICommand RenameApplianceCommand
        {
            get => _renameApplianceCommand;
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

        private ICommand _scheduleCommand;
        public ICommand ScheduleCommand
        {
            get => _scheduleCommand;
            set
            {
                if (Equals(_scheduleCommand, value))
                {
                    return;
                }

                _scheduleCommand = value;
                OnPropertyChanged(nameof(ScheduleCommand));
            }
        }

        private ICommand _navigateToApplianceDetailsCommand;
        public ICommand NavigateToApplianceDetailsCommand
        {
            get => _navigateToApplianceDetailsCommand;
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

        /// <summary>
        /// Holds the appliance the page acts on. Log lines read it with ?., but the request
        /// building, the Clone call and the cache filters use it directly, so a null value there
        /// raises an exception that the enclosing catch handles.
        /// </summary>
        private Appliance _selectedAppliance;
        public Appliance SelectedAppliance
        {
            get => _selectedAppliance;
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

        private ApplianceOverview _applianceOverview;
        public ApplianceOverview ApplianceOverview
        {
            get => _applianceOverview;
            set
            {
                // The equality check comes before SetProperty, so an equal overview is ignored
                // before SetProperty runs.
                if (Equals(_applianceOverview, value))
                {
                    return;
                }

                SetProperty(ref _applianceOverview, value);
            }
        }

        /// <summary>
        /// Supplies the texts for the schedule and delete error messages.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set only from the "hubId" query attribute. It goes into every API request, the per-hub
        /// cache keys and most navigation parameters, and stays null if that key never arrives.
        /// </summary>
        private string _hubId;

        /// <summary>
        /// Defaults to false and is only changed by LoadDisplay, so it stays false until an
        /// overview has been received.
        /// </summary>
        private bool _applianceSettingsCanBeEdited;
        public bool ApplianceSettingsCanBeEdited
        {
            get => _applianceSettingsCanBeEdited;
            set
            {
                if (_applianceSettingsCanBeEdited == value)
                {
                    return;
                }
                _applianceSettingsCanBeEdited = value;
                OnPropertyChanged(nameof(ApplianceSettingsCanBeEdited));
            }
        }

        private string _hygieneFrequency;
        /// <summary>
        /// Holds display text rather than a number. LoadDisplay fills it from the overview's
        /// numeric frequency, and the setter compares strings ordinally.
        /// </summary>
        public string HygieneFrequency
        {
            get => _hygieneFrequency;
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
        /// The field initializer runs before the constructor body and reads the app's current hub
        /// once. When that hub is in service mode the value starts false, and nothing else in this
        /// class changes it.
        /// </summary>
        private bool _canDelete = !((App)App.Current).CurrentHubInServiceMode;
        public bool CanDelete
        {
            get => _canDelete;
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
        /// Each command is wired to its handler here, once per instance. None of them has a
        /// can-execute predicate, so blocking a second tap relies on CanNavigate inside the
        /// handlers.
        /// </summary>
        public HeatPumpHwcSettingsPageViewModel(INavigationService navigationService, IPopupService popupService,
                                                IAPIService apiService, DialogMessages dialogMessages)
            : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            NavigateToHelpCommand = new Command(ExecuteNavigateToHelpCommand);
            DeleteApplianceCommand = new Command(ExecuteDeleteApplianceCommand);
            ChangeHygieneSettingsCommand = new Command(ExecuteChangeHygieneSettingsCommand);
            RenameApplianceCommand = new Command(ExecuteRenameApplianceCommand);
            HelpCommand = new Command(ExecuteHelpCommand);
            ScheduleCommand = new Command(ExecuteScheduleCommand);
            NavigateToApplianceDetailsCommand = new Command(ExecuteNavigateToApplianceDetailsCommand);
        }

        /// <summary>
        /// Reads up to three known keys independently, so any subset may be present. Keys that are
        /// missing leave the current values unchanged.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                // "selectedAppliance" and "hubId" are read before "applianceOverview", so the log
                // line inside LoadDisplay already has the hub and appliance ids when all three
                // arrive together.
                if (parameters.ContainsKey("selectedAppliance"))
                {
                    SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");
                }
                if (parameters.ContainsKey("hubId"))
                {
                    _hubId = parameters.GetValue<string>("hubId");
                }
                if (parameters.ContainsKey("applianceOverview"))
                {
                    ApplianceOverview = parameters.GetValue<ApplianceOverview>("applianceOverview");
                    // The display is rebuilt only when an overview arrives. Receiving just a new
                    // appliance or hub id leaves HygieneFrequency and ApplianceSettingsCanBeEdited
                    // as they were.
                    LoadDisplay();
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException(Ex, this);
            }
            finally
            {
                // The dictionary is emptied whether or not reading succeeded, so a later call with
                // the same dictionary finds none of these keys and changes nothing.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Public, so it can run without the CanNavigate guard. ExecuteScheduleCommand wraps it in
        /// that guard. Every failure inside the try, including no network, ends in the
        /// CouldNotLoadSchedule dialog instead of propagating.
        /// </summary>
        public async System.Threading.Tasks.Task OpenEditSchedule()
        {
            Logger.LogEvent($"Executing {nameof(OpenEditSchedule)}. Hub Id: {_hubId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            try
            {
                // Throwing here sends the no-connection case into the same catch as API failures,
                // so the user sees one message for both.
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    throw new Exception("No internet, so we cannot load the schedule");

                // The loading indicator stays up through the API call, the cache write and the
                // navigation, and is disposed when the using block ends.
                using (var progressDialog = _dialogs.Loading(FenvoVex.Resx.LanguageResources.Loading))
                {
                    var parameter = new GetHeatPumpHwcTimerModeDetailsRequest()
                    {
                        HubId = _hubId,
                        ApplianceId = SelectedAppliance.ApplianceId
                    };

                    Logger.LogEvent("Calling API to get timer mode details from appliance. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);
                    var scheduleDetails = await _apiService.ApiGetTimerModeDetailsForHeatPumpHwcAppliance(parameter);

                    Logger.LogEvent("Timer mode details returned - updating cache. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

                    //Save in storage
                    Logger.LogEvent("Saving timer mode details to local storage. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);
                    // The key is built from the appliance id, so appliance 42 is stored under
                    // "HPHWCSchedule42". Each appliance keeps its own entry, and a new load
                    // overwrites the old one.
                    await BlobCache.LocalMachine.InsertObject($"HPHWCSchedule{SelectedAppliance.ApplianceId}", scheduleDetails);

                    // currentDay is DayOfWeek cast to int, so Sunday gives 0 and Saturday gives 6.
                    // The schedule page gets the fetched details directly and does not have to
                    // read them from the cache.
                    var param = new Dictionary<string, object>
                    {
                        { "scheduleDetails", scheduleDetails},
                        { "hubId", _hubId },
                        { "applianceId",SelectedAppliance.ApplianceId },
                        { "currentDay", (int)DateTime.Now.DayOfWeek }
                    };

                    await NavigationService.NavigateAsync("HeatPumpHwcSchedule", param, true);
                }
            }
            catch (Exception Ex)
            {
                Logger.LogException(Ex, this);
                await ShowSimpleDialogMessage(_dialogMessages.CouldNotLoadSchedule);
            }
        }
        
        /// <summary>
        /// Returns the current appliance with refreshAppliance set to true to the previous page.
        /// Navigation errors are logged and CanNavigate is set back so the user can try again.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            Logger.LogEvent("User has pressed the back button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>
                        {
                            { "selectedAppliance", SelectedAppliance },
                            { "refreshAppliance", true}
                        };

                    Logger.LogEvent("Navigating back from HeatPumpHwcSettingsPageViewModel");
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception Ex)
                {
                    Logger.LogException(Ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Sends the result of SelectedAppliance.Clone() rather than SelectedAppliance itself. A
        /// null appliance makes that call throw, and the exception is logged in the catch below.
        /// </summary>
        private async void ExecuteRenameApplianceCommand(object obj)
        {
            Logger.LogEvent("User has pressed the rename appliance button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>
                        {
                            { "hubId", _hubId },
                            { "selectedAppliance", SelectedAppliance.Clone()}
                        };

                    await NavigationService.NavigateAsync("RenameAppliance", param, true);
                }
                catch (Exception Ex)
                {
                    Logger.LogException(Ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Only builds and shows the confirmation popup. The actual deletion runs from the confirm
        /// button's action.
        /// </summary>
        private async void ExecuteDeleteApplianceCommand(object obj)
        {
            Logger.LogEvent("User has pressed the delete appliance button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DialogConfig deleteApplianceDialog = new DialogConfig(FenvoVex.Resx.LanguageResources.DeleteApplianceTitle,
                                                                          FenvoVex.Resx.LanguageResources.DeleteApplianceDetail);
                    List<ButtonConfig> deleteApplianceButtons = new List<ButtonConfig>();
                    // The Cancel button has no action, so choosing it deletes nothing.
                    deleteApplianceButtons.Add(new ButtonConfig { Text = FenvoVex.Resx.LanguageResources.Cancel });
                    deleteApplianceButtons.Add(new ButtonConfig
                    {
                        Text = FenvoVex.Resx.LanguageResources.YesDelete,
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

                    await _popupService.ShowPopupAsync(new MessageDialog(deleteApplianceDialog));
                }
                catch (Exception Ex)
                {
                    Logger.LogException(Ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the appliance help page in the system browser. CanNavigate is released in the
        /// finally block right after the open call starts, and the inner catch logs exceptions
        /// raised while starting it.
        /// </summary>
        private void ExecuteHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the help button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Logger.LogEvent("Launching ApplianceHelp in browser.");
                        Browser.OpenAsync(new Uri("https://www.vendor.example/iot/ApplianceHelp"));
                    }
                    catch (Exception Ex)
                    {
                        Logger.LogException(Ex, this);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Passes the overview field as it stands, which is null if no "applianceOverview"
        /// attribute has been received.
        /// </summary>
        private async void ExecuteChangeHygieneSettingsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the change hygiene settings button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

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

                    await NavigationService.NavigateAsync("HeatPumpHwcHygieneSettings", param, true);
                }
                catch (Exception Ex)
                {
                    Logger.LogException(Ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteNavigateToApplianceDetailsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the navigate to appliance details button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);
            
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A missing or unreadable "ApplianceInfo" entry falls back to an empty list
                    // through Catch, so the lookup below yields null instead of throwing.
                    var applianceList = await BlobCache.LocalMachine.GetObject<List<ApplianceInfo>>("ApplianceInfo").Catch(System.Reactive.Linq.Observable.Return(new List<ApplianceInfo>()));
                    // When no cached entry has the same ApplianceId, applianceInfo is null and the
                    // details page receives a null "applianceInfo" value.
                    var applianceInfo = applianceList?.FirstOrDefault(x => x.ApplianceId == this.SelectedAppliance.ApplianceId);

                    var param = new Dictionary<string, object>
                        {
                            { "hubId", _hubId },
                            { "appliance", this.SelectedAppliance },
                            { "applianceInfo", applianceInfo }
                        };

                    await NavigationService.NavigateAsync("ApplianceDetailsPage", param, true);
                }
                catch (Exception Ex)
                {
                    Logger.LogException(Ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the same help address as ExecuteHelpCommand, with the same guard and logging
        /// behaviour. Only the log text differs.
        /// </summary>
        private void ExecuteNavigateToHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the navigate to help button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        Logger.LogEvent("Launching ReportHelpUrl in browser.");
                        Browser.OpenAsync(new Uri("https://www.vendor.example/iot/ApplianceHelp"));
                    }
                    catch (Exception Ex)
                    {
                        Logger.LogException(Ex, this);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Called from ApplyQueryAttributes after a new overview is set. It turns the overview into
        /// the frequency text and the edit flag, and logs rather than rethrows any failure.
        /// </summary>
        private void LoadDisplay()
        {
            try
            {
                if (_applianceOverview != null)
                {
                    // Maps the numeric frequency to text: null gives an empty string, 0 gives
                    // "Off", 1 gives "Daily", and any other value is placed into the xDays format.
                    // For example, 7 becomes xDays with 7 in it, and a negative value takes the
                    // same default branch.
                    switch (_applianceOverview.HygieneFrequency)
                    {
                        case null:
                            HygieneFrequency = string.Empty;
                            break;
                        case 0:
                            HygieneFrequency = FenvoVex.Resx.LanguageResources.Off;
                            break;
                        case 1:
                            HygieneFrequency = FenvoVex.Resx.LanguageResources.Daily;
                            break;
                        default:
                            HygieneFrequency = string.Format(FenvoVex.Resx.LanguageResources.xDays, _applianceOverview.HygieneFrequency);
                            break;
                    }

                    Logger.LogEvent($"Executing {nameof(LoadDisplay)}. Hygiene Frequency: {HygieneFrequency} Hub Id: {_hubId} Appliance Id: {SelectedAppliance?.ApplianceId}");

                    // Editing is allowed in every displayed mode except Standalone, Shutdown and
                    // SafeMode.
                    ApplianceSettingsCanBeEdited = _applianceOverview.ModeToDisplay != Mode.Standalone
                                                && _applianceOverview.ModeToDisplay != Mode.Shutdown
                                                && _applianceOverview.ModeToDisplay != Mode.SafeMode;
                }
                else
                {
                    // With no overview, editing is turned off even if an earlier overview had
                    // allowed it.
                    ApplianceSettingsCanBeEdited = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Deletes the appliance's zone through the API, then removes the appliance from three
        /// cached lists, then opens the success page. Any exception, including one partway through
        /// the cache updates after the cloud delete succeeded, goes to HandleError with the
        /// DeleteAppliance_Error message.
        /// </summary>
        private async Task RemoveAppliance()
        {
            Logger.LogEvent($"Executing {nameof(RemoveAppliance)}. Hub Id: {_hubId} Appliance Id: {SelectedAppliance?.ApplianceId}");
            try
            {
                // A missing appliance ends the method quietly, with no API call and no message.
                if (SelectedAppliance == null)
                    return;

                using (var progressDialog = _dialogs.Loading(FenvoVex.Resx.LanguageResources.Deleting))
                {
                    // Deletion is requested by zone, not by appliance id, so the appliance's
                    // ZoneId must be set for the right zone to be removed.
                    var parameter = new ZoneParameter()
                    {
                        HubId = _hubId,
                        ZoneId = SelectedAppliance.ZoneId
                    };

                    Logger.LogEvent("Calling API to delete HPHWC appliance. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);
                    // If this call throws, none of the cache steps below run and the cached lists
                    // are left unchanged.
                    await _apiService.DeleteZone(parameter);
                    
                    Logger.LogEvent("Appliance removed from cloud - updating cache. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

                    //Update cache to remove zone and appliance occurences
                    var zones = await BlobCache.LocalMachine.GetObject<List<Zone>>("Zones" + this._hubId).Catch(System.Reactive.Linq.Observable.Return(new List<Zone>()));
                    if (zones == null)
                        zones = new List<Zone>();
                    // Zones are filtered by ZoneId, while the telemetry and info lists below are
                    // filtered by ApplianceId.
                    zones = zones.Where(x => x.ZoneId != SelectedAppliance.ZoneId).ToList();
                    await BlobCache.LocalMachine.InsertObject("Zones" + this._hubId, zones);

                    var applianceTelemetry = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>("ApplianceTelemetry" + this._hubId).Catch(System.Reactive.Linq.Observable.Return(new List<ApplianceOverview>()));
                    if (applianceTelemetry == null)
                        applianceTelemetry = new List<ApplianceOverview>();
                    applianceTelemetry = applianceTelemetry.Where(x => x.ApplianceId != SelectedAppliance.ApplianceId).ToList();
                    await BlobCache.LocalMachine.InsertObject("ApplianceTelemetry" + this._hubId, applianceTelemetry);

                    // Unlike the two per-hub keys above, "ApplianceInfo" is a single key with no
                    // hub suffix, so this filter acts on the shared list for all hubs.
                    var applianceList = await BlobCache.LocalMachine.GetObject<List<ApplianceInfo>>("ApplianceInfo").Catch(System.Reactive.Linq.Observable.Return(new List<ApplianceInfo>()));
                    if (applianceList == null)
                        applianceList = new List<ApplianceInfo>();
                    applianceList = applianceList.Where(x => x.ApplianceId != SelectedAppliance.ApplianceId).ToList();
                    await BlobCache.LocalMachine.InsertObject("ApplianceInfo", applianceList);

                    Logger.LogEvent("Local storage update successfully. HPHWC appliance related cache removed. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);
                    // The friendly name is read before navigating so the success page can name the
                    // deleted appliance. DeleteSuccessPageType.Appliance selects the appliance
                    // form of that page.
                    var param = new Dictionary<string, object>
                        {
                            { "itemName", SelectedAppliance.FriendlyName },
                            { "hubId", _hubId },
                            { "deleteSuccessMode", DeleteSuccessPageType.Appliance}
                        };

                    await NavigationService.NavigateAsync("DeleteSuccess", param, true);
                }
            }
            catch (Exception Ex)
            {
                HandleError(Ex, nameof(RemoveAppliance), nameof(HeatPumpHwcSettingsPageViewModel), _dialogMessages.DeleteAppliance_Error);
            }
        }

        /// <summary>
        /// Adds the CanNavigate guard around OpenEditSchedule. Because that method handles its own
        /// failures, this catch only sees exceptions raised outside its try block, such as from its
        /// first log call or from showing its error dialog.
        /// </summary>
        private async void ExecuteScheduleCommand(object obj)
        {
            Logger.LogEvent("User has pressed the schedule button. Hub Id: " + _hubId + " Appliance Id: " + SelectedAppliance?.ApplianceId);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await OpenEditSchedule();
                }
                catch (Exception Ex)
                {
                    Logger.LogException(Ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
