/*
 * Lets the user rename an appliance and saves the new name both to the server and to the locally
 * cached zone list of a hub. Navigation parameters supply the hub id and the appliance, and the
 * appliance type picks which instruction text is shown. The next command validates the name,
 * checks the hub's cached zones for another appliance already using it, calls the API, rewrites
 * the cache and navigates back with the renamed appliance. Both commands share the base class
 * CanNavigate flag, so a second tap while one is running is ignored.
 */
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using System.ComponentModel.DataAnnotations;
using System.Reactive.Linq;
using System.Windows.Input;

namespace FenvoVex.ViewModels;

public class RenameApplianceViewModel : BaseViewModel {
    /// <summary>
    /// Used only to send the rename request to the server.
    /// </summary>
    readonly IAPIService _apiService;
    private readonly DialogMessages _dialogMessages;

    public RenameApplianceViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService) {
        _dialogMessages = dialogMessages;
        _apiService = apiService;

        CloseCommand = new Command(ExecuteCloseCommand);
        NextCommand = new Command(ExecuteNextCommand);
    }

    ICommand closeCommand;
    public ICommand CloseCommand {
        get => closeCommand;
        set {
            if (Equals(closeCommand, value))
                return;

            closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    ICommand nextCommand;
    public ICommand NextCommand {
        get => nextCommand;
        set {
            if (Equals(nextCommand, value))
                return;

            nextCommand = value;
            OnPropertyChanged(nameof(NextCommand));
        }
    }

    /// <summary>
    /// Starts as an empty Appliance so bindings and logging have an object before
    /// ApplyQueryAttributes replaces it.
    /// </summary>
    Appliance _SelectedAppliance = new Appliance();
    public Appliance SelectedAppliance {
        get => _SelectedAppliance;
        set {
            if (Equals(_SelectedAppliance, value))
                return;

            _SelectedAppliance = value;
            OnPropertyChanged(nameof(SelectedAppliance));
        }
    }

    /// <summary>
    /// Default wording, replaced by the cylinder wording for water heater and cylinder types.
    /// </summary>
    string _Instructions = LanguageResources.NameYourApplianceInstructions;
    public string Instructions {
        get => _Instructions;
        set {
            if (string.Equals(_Instructions, value, StringComparison.Ordinal))
                return;

            _Instructions = value;
            OnPropertyChanged(nameof(Instructions));
        }
    }

    string __HubId;

    /// <summary>
    /// The hub id forms the cache key, so a hub id of "H1" reads and writes the key "ZonesH1".
    /// </summary>
    string _HubId {
        get => __HubId;
        set {
            if (string.Equals(__HubId, value, StringComparison.Ordinal))
                return;

            __HubId = value;
            OnPropertyChanged(nameof(_HubId));
        }
    }

    /// <summary>
    /// Each parameter is optional, and a missing key keeps the previous value; any error while
    /// reading them is logged and not rethrown.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters) {
        base.ApplyQueryAttributes(parameters);

        try {
            if (parameters.ContainsKey("hubId")) {
                this._HubId = parameters.GetValue<string>("hubId");
            }

            if (parameters.ContainsKey("selectedAppliance")) {
                this.SelectedAppliance = parameters.GetValue<Appliance>("selectedAppliance");

                // Only the exact, case-sensitive types "WaterHeater" and "ASHW Cylinder" get the
                // cylinder text; any other type, including null, gets the default.
                Instructions = (SelectedAppliance.ApplianceType == "WaterHeater" || SelectedAppliance.ApplianceType == "ASHW Cylinder")
                    ? LanguageResources.NameYourApplianceInstructionsCylinder
                    : LanguageResources.NameYourApplianceInstructions;
            }
        }
        catch (Exception ex) {
            Logger.LogException(ex);
        }
        finally {
            // Clearing in finally consumes the parameters, so a later call with the same
            // dictionary finds no keys and leaves the current values alone.
            parameters.Clear();
        }
    }

    private async void ExecuteCloseCommand(object obj) {
        Logger.LogEvent($"User has pressed the close button. Appliance Name: {SelectedAppliance?.FriendlyName} Hub Id: {_HubId} Appliance Id: {SelectedAppliance?.ApplianceId}");

        // CanNavigate blocks a second run while this one awaits, and the finally block restores it
        // even when the dialog throws.
        if (CanNavigate) {
            CanNavigate = false;

            try {
                KeyboardHelper.HideKeyboard();
                // The log message and method name are passed to the base class confirmation
                // dialog, which decides what happens next.
                await ShowSimpleCancelConfirmationDialogMessage("Navigating back from RenameApplianceViewModel", nameof(ExecuteCloseCommand));
            }
            catch (Exception ex) {
                Logger.LogException(ex);
            }
            finally {
                CanNavigate = true;
            }
        }
    }

    private async void ExecuteNextCommand(object obj) {
        Logger.LogEvent($"User has pressed the next button. Appliance Name: {SelectedAppliance?.FriendlyName} Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {_HubId}");


        if (CanNavigate) {
            CanNavigate = false;

            try {
                // When the name fails validation, nothing is saved, shown or navigated here.
                if (SelectedAppliance.ValidateProperty(nameof(SelectedAppliance.FriendlyName))) {
                    // Any error reading the cache, such as a missing key, yields an empty list, so
                    // the duplicate check then has nothing to compare against.
                    var hubsZones = await Akavache.JsonSerializationMixin.GetObject<List<Zone>>(BlobCache.LocalMachine, $"Zones{_HubId}").Catch(Observable.Return<List<Zone>>(new List<Zone>())).GetAwaiter();

                    if (hubsZones == null) {
                        hubsZones = new List<Zone>();
                    }

                    var appliances = hubsZones.SelectMany(x => x.Appliances).ToList();
                    // Names are trimmed and compared ignoring case, and the appliance's own entry
                    // is skipped so keeping its current name is allowed; " Boiler " on another
                    // appliance id counts as a clash with "boiler".
                    var existingAppliance = appliances.Any(x => x.FriendlyName != null && x.FriendlyName.Trim().Equals(SelectedAppliance.FriendlyName.Trim(), StringComparison.OrdinalIgnoreCase) && x.ApplianceId != SelectedAppliance.ApplianceId);

                    if (existingAppliance) {
                        await ShowSimpleDialogMessage(_dialogMessages.ApplianceNameAlreadyExists);
                    }
                    else {
                        // The loading dialog stays open through the API call, cache write and
                        // navigation, and is disposed when the block exits or throws.
                        using (var progressDialog = _dialogs.Loading(LanguageResources.Saving)) {
                            var request = new ApplianceParameter() {
                                HubId = this._HubId,
                                ApplianceId = SelectedAppliance.ApplianceId,
                                ApplianceDetails = new UpdateApplianceRequest() {
                                    ApplianceId = SelectedAppliance.ApplianceId,
                                    FriendlyName = SelectedAppliance.FriendlyName,
                                    ZoneId = SelectedAppliance.ZoneId
                                }
                            };

                            Logger.LogEvent($"Calling API to update appliance. New Appliance Name: {request.ApplianceDetails?.FriendlyName} Appliance Name: {SelectedAppliance?.FriendlyName} Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {_HubId}");

                            // The server update comes before the cache write, so if it throws, the
                            // catch block reports the error and the cached zones are left
                            // unchanged.
                            await _apiService.UpdateAppliance(request);

                            Logger.LogEvent($"Successfully returned from API. New Appliance Name: {request.ApplianceDetails?.FriendlyName} Appliance Name: {SelectedAppliance?.FriendlyName} Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {_HubId}");

                            // When the appliance is not among the cached zones, the appliance
                            // passed into this screen is used instead, so the save still completes.
                            var appliance = appliances.FirstOrDefault(x => x.ApplianceId == SelectedAppliance.ApplianceId) ?? SelectedAppliance;

                            if (appliance != null) {
                                // The cached instance lives inside hubsZones, so renaming it here
                                // changes the list written below; when the fallback is used, the
                                // cached list is written back unchanged.
                                appliance.FriendlyName = SelectedAppliance.FriendlyName;
                            }

                            // The whole zone list is written back under the same key it was read
                            // from.
                            await Akavache.JsonSerializationMixin.InsertObject(BlobCache.LocalMachine, $"Zones{_HubId}", hubsZones).GetAwaiter();

                            Logger.LogEvent($"Local storage updated successfully. New Appliance Name: {request.ApplianceDetails?.FriendlyName} Appliance Name: {SelectedAppliance?.FriendlyName} Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {_HubId}");

                            // The appliance handed back is the cached instance with the new name
                            // applied, or the one passed into this screen when it is not cached.
                            var args = new Dictionary<string, Object>() {
                                { "selectedAppliance", appliance }
                            };

                            Logger.LogEvent("Navigating back from RenameApplianceViewModel");
                            // The appliance is handed to the previous page under the same
                            // "selectedAppliance" key this screen reads.
                            await NavigationService.GoBackAsync(args);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Errors from the cache, the API or navigation all end here with the rename error
                // message.
                HandleError(ex, nameof(ExecuteNextCommand), nameof(RenameApplianceViewModel), _dialogMessages.ErrorOccurredRenamingAppliance);
            }
            finally {
                CanNavigate = true;
            }
        }
    }
}
