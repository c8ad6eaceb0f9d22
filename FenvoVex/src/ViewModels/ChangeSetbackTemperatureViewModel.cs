/*
 * Lets the user pick a setback temperature for one appliance and save it. Navigation supplies the
 * appliance overview and hub id, which seed Value. The save command, and the save button of the
 * close dialog, both run SaveChanges. SaveChanges updates the cached telemetry list for the hub,
 * sends the new value to the API, then navigates back carrying the updated overview. Closing with
 * an unsaved change first asks whether to discard or save. Both commands use the base CanNavigate
 * flag, so a second tap while one is running does nothing.
 */
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using StatusDisplay = FenvoVex.Common.Constants.EStatus;

namespace FenvoVex.ViewModels;
public class ChangeSetbackTemperatureViewModel : BaseViewModel
{
    private readonly IAPIService _apiService;

    private readonly DialogMessages _dialogMessages;
    /// <summary>
    /// Overview received on navigation. Its SetbackTemperature is the saved value that Value is
    /// compared against to detect changes, and it is passed back to the previous page after a save.
    /// </summary>
    private ApplianceOverview _applianceOverview;
    /// <summary>
    /// Hub id from navigation. It forms the cache key ApplianceTelemetry{_hubId} and goes into the
    /// API request.
    /// </summary>
    private string _hubId;
    public ChangeSetbackTemperatureViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages)
        : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;
        CloseCommand = new Command(ExecuteCloseCommand);
        SaveCommand = new Command(ExecuteSaveCommand);
        // Bounds exposed for binding. Only the lower bound of 8 is applied again, when the request
        // is built in SaveChanges.
        Maximum = 19;
        Minimum = 8;
    }

    #region Properties 

    public ICommand CloseCommand
    {
        get => _CloseCommand;
        set
        {
            if (Equals(_CloseCommand, value)) return;
            _CloseCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    private ICommand _CloseCommand;
    public ICommand SaveCommand
    {
        get => _SaveCommand;
        set
        {
            if (Equals(_SaveCommand, value)) return;
            _SaveCommand = value;
            OnPropertyChanged(nameof(SaveCommand));
        }
    }

    private ICommand _SaveCommand;

    public int Minimum
    {
        get => _Minimum;
        set {
            if (_Minimum == value) return;
            _Minimum = value;
            OnPropertyChanged(nameof(Minimum));
        }
    }
    private int _Minimum;


    public int Maximum
    {
        get => _Maximum;
        set {
            if (_Maximum == value) return;
            _Maximum = value;
            OnPropertyChanged(nameof(Maximum));
        }
    }
    private int _Maximum;

    /// <summary>
    /// The temperature being edited. A difference from _applianceOverview.SetbackTemperature counts
    /// as an unsaved change.
    /// </summary>
    public int Value
    {
        get => _Value;
        set {
            if (_Value == value) return;
            _Value = value;
            OnPropertyChanged(nameof(Value));
        }
    }
    private int _Value;
    #endregion

    #region Overrides

    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            if (parameters.ContainsKey("applianceOverview"))
            {
                _applianceOverview = parameters.GetValue<ApplianceOverview>("applianceOverview");
                // A missing setback temperature starts the editor at 8. Because the stored value
                // stays null, null != 8 holds, and closing without touching anything still reports
                // unsaved changes.
                Value = (int)(_applianceOverview.SetbackTemperature ?? 8);
            }

            if (parameters.ContainsKey("hubId"))
            {
                _hubId = parameters.GetValue<string>("hubId");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Cleared even after a failure, so a later call with the same dictionary finds none of
            // these keys.
            parameters.Clear();
        }
    }

    #endregion

    #region Private methods
    /// <summary>
    /// When Value differs from the stored temperature, shows a dialog whose two buttons either go
    /// back with nothing saved or run SaveChanges. Otherwise it goes back at once.
    /// </summary>
    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed close button. Hub Id: {_applianceOverview?.HubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}", this);
        // CanNavigate is cleared for the run and restored in finally, so repeated taps are ignored
        // until this run ends, even when it throws.
        if (CanNavigate)
        {
        
            CanNavigate = false;
            try
            {
                // Example: stored 10 and Value 12 opens the dialog. Stored 12 and Value 12 goes
                // straight back without parameters.
                if (_applianceOverview?.SetbackTemperature != Value)
                {
                    //Are you sure
                    DialogConfig changesDialog = new DialogConfig(LanguageResources.UnsavedChanges,
                        LanguageResources.UnsavedChangesDetail);

                    List<ButtonConfig> changesButtons = new List<ButtonConfig>
                    {
                        new ()
                        {
                            Text = LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                                {
                                Logger.LogEvent($"User has canceled setting temperature. Hub Id: {_applianceOverview?.HubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}", this);   
                                Logger.LogEvent("Navigating back from ChangeSetbackTemperatureViewModel", this);
                                // Discarding goes back without parameters, so the previous page
                                // receives no updated overview.
                                await NavigationService.GoBackAsync();
                                }
                        },
                        new ()
                        {
                            Text = LanguageResources.SaveChanges,
                            ButtonStyle = EButtonStyleType.Primary,
                            ButtonAction = async () =>
                            {
                                    // Failures on this path are logged and shown in an error
                                    // dialog, as with the save command.
                                    try
                                    {
                                        await SaveChanges();
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.LogException(ex, this);
                                        await ShowSimpleDialogMessage(_dialogMessages.ErrorOccurredUpdatingSetbackTemperature);
                                    }
                            }
                        }
                    };
                    changesDialog.Buttons = changesButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(changesDialog));
                }
                else
                {
                     Logger.LogEvent("Navigating back from ChangeSetbackTemperatureViewModel", this);
                     await NavigationService.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
       
    }

    /// <summary>
    /// Errors from SaveChanges, API failures included, are logged and shown in a dialog. The page
    /// then stays open, because going back happens only at the end of SaveChanges.
    /// </summary>
    private async void ExecuteSaveCommand(object obj)
    {
        Logger.LogEvent($"User has pressed save button. Hub Id: {_applianceOverview?.HubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}", this);
        if (CanNavigate)
        {
            
            CanNavigate = false;
            try
            {
                try
                {
                    await SaveChanges();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorOccurredUpdatingSetbackTemperature);
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

    }

    /// <summary>
    /// Persists Value only when it differs from the stored temperature, and in every completed run
    /// ends by going back with the overview. Any exception escapes to the caller, which shows the
    /// error dialog.
    /// </summary>
    private async Task SaveChanges()
    {
        if (_applianceOverview?.SetbackTemperature != Value)
        {
            // The loading dialog is disposed when the block ends, including when a step inside
            // throws.
            using (var dialog = _dialogs.Loading(LanguageResources.Saving))
            {
                //Call Api.
                //Send Appliance Overview ID to Api.
                Logger.LogEvent($"Calling API to update setback temp for appliance. Hub Id: {_applianceOverview?.HubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId} Previous Temp: {_applianceOverview?.SetbackTemperatureString} New Temp: {Value}",this);
                
                //Update local store.
                var telemetryList = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}").Catch(Observable.Return(new List<ApplianceOverview>()));
                // If the cache read failed, telemetryList is an empty list from the Catch
                // fallback. Then no entry is updated, and an empty list is written back under the
                // key.
                var applianceOverview = telemetryList.FirstOrDefault(x => x.ApplianceId == _applianceOverview.ApplianceId);
                if (applianceOverview != null)
                {
                    // SetbackEnabled is copied unchanged from the overview; only the temperature
                    // is edited here.
                    applianceOverview.SetbackEnabled = _applianceOverview?.SetbackEnabled;
                    applianceOverview.SetbackTemperature = (byte)Value;
                }
                // The cache is written before the API call. If the call throws, the cached entry
                // already holds the new temperature while _applianceOverview keeps the old one.
                await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", telemetryList);
                
                
                // Status is Active only when SetbackEnabled is true; null and false both send
                // Inactive. Temperature is raised to at least 8: Value 5 sends 8 and Value 12
                // sends 12, while the cached entry above got the unraised value.
                await _apiService.ApiSetSetbackTemperature(new SetApplianceSetbackTemperatureRequest()
                {
                    HubId = _hubId,
                    ApplianceIds = new List<string> {_applianceOverview?.ApplianceId},
                    Status = _applianceOverview?.SetbackEnabled?? false ? StatusDisplay.Active : StatusDisplay.Inactive,
                    Temperature = Value<8? (byte)8: (byte)Value,       
                });
                Logger.LogEvent($"API returned ok - assume appliance updated. . Hub Id: {_applianceOverview?.HubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId} Previous Temp: {_applianceOverview?.SetbackTemperatureString} New Temp: {Value}",this);
                if (_applianceOverview != null)
                {
                    // Changed only after the API call returns, so the overview passed back holds
                    // the saved temperature.
                    _applianceOverview.SetbackTemperature = (byte)Value;
                }
            }

        }

        // Built even when nothing changed, so the previous page gets an applianceOverview key
        // whenever SaveChanges completes.
        var parameters = new Dictionary<string, object>() { { "applianceOverview", _applianceOverview } };
        Logger.LogEvent("Navigating back from ChangeSetbackTemperatureViewModel", this);
        await NavigationService.GoBackAsync(parameters);
    }

    #endregion
}
