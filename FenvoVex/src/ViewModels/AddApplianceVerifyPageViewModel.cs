/*
 * Drives the page where a user identifies an appliance to add, either by scanning a code or by
 * typing its ID and PIN, then checks the pair with the server. Values arrive through
 * ApplyQueryAttributes, from the hub ID and a scanned code, or from manual entry, and
 * ExecuteNextCommand validates them locally before calling VerifyApplianceIdAndCode. The numeric
 * result code picks which dialog to show. On success the details are cached in memory as an
 * AddApplianceRequest for the naming step. The flags ManualEntry, CodeScanned and ShowInstructions
 * choose which part of the page is shown. The CanNavigate flag is cleared while a command runs so
 * that repeated taps are ignored until it finishes.
 */
using System.Text.RegularExpressions;
using System.Windows.Input;
using Acr.UserDialogs;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model.Common;
using FenvoVex.Model;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using IPopupService = FenvoVex.Services.Interfaces.IPopupService;

namespace FenvoVex.ViewModels;

/// <summary>
/// Each command handler checks CanNavigate, clears it, and sets it back in a finally block, so a
/// second tap during an awaited step does nothing.
/// </summary>
public class AddApplianceVerifyPageViewModel : BaseViewModel
{
     /// <summary>
     /// Used only by ExecuteNextCommand to verify the entered ID and PIN.
     /// </summary>
     private readonly IAPIService _apiService;
    
    private readonly DialogMessages _dialogMessages;
    
    /// <summary>
    /// Holds the text exactly as entered or scanned; the ApplianceId getter removes spaces when
    /// reading it.
    /// </summary>
    private string _applianceId;

    /// <summary>
    /// Set from the "hubId" query parameter. It stays null if that parameter was never passed, and
    /// is sent unchanged to the verify call and into the cached request.
    /// </summary>
    private string hubId;

    public AddApplianceVerifyPageViewModel(INavigationService navigationService, IPopupService popupService,
        IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;
        ManualEntryCommand = new Command(ExecuteManualEntryCommand);
        ShowInfoCardsCommand = new Command(ExecuteShowInfoCardsCommand);
        HelpLinkCommand = new Command(ExecuteHelpLinkCommand);
        ScanBarcodeCommand = new Command(ExecuteScanBarcodeCommand);
        NextCommand = new Command(ExecuteNextCommand);
    }

    public string ApplianceId
    {
        // Only spaces are removed, so "0A1B 2C3D 4E5F" reads back as "0A1B2C3D4E5F", and every
        // later check and API call sees the compacted form. Tabs and other whitespace are left in
        // place, which is why callers still apply Trim.
        get => _applianceId?.Replace(" ", string.Empty);
        set
        {
            // The comparison uses the raw stored text, not the space-stripped value the getter
            // returns.
            if (string.Equals(_applianceId, value, StringComparison.Ordinal))
                return;
            SetProperty(ref _applianceId, value);
        }
    }

    private string pin;

    public string Pin
    {
        get => pin;
        set
        {
            if (string.Equals(pin, value, StringComparison.Ordinal))
                return;
            pin = value;
            OnPropertyChanged();
        }
    }

    private bool codeScanned;

    public bool CodeScanned
    {
        get => codeScanned;
        set
        {
            if (codeScanned == value)
                return;
            codeScanned = value;
            OnPropertyChanged();
        }
    }

    private bool manualEntry;

    public bool ManualEntry
    {
        get => manualEntry;
        set
        {
            if (manualEntry == value)
                return;
            manualEntry = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts true, so the page opens on its instructions view; the back command uses this flag to
    /// decide between asking to cancel and returning to the instructions.
    /// </summary>
    private bool showInstructions = true;

    public bool ShowInstructions
    {
        get => showInstructions;
        set
        {
            if (showInstructions == value)
                return;
            showInstructions = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts as the localized "Next" text; nothing in this class changes it.
    /// </summary>
    private string nextButtonText = LanguageResources.Next;

    public string NextButtonText
    {
        get => nextButtonText;
        set
        {
            if (string.Equals(nextButtonText, value, StringComparison.Ordinal))
                return;
            nextButtonText = value;
            OnPropertyChanged();
        }
    }

    #region Commands

    private ICommand manualEntryCommand;

    public ICommand ManualEntryCommand
    {
        get => manualEntryCommand;
        set
        {
            if (Equals(manualEntryCommand, value))
                return;
            manualEntryCommand = value;
            OnPropertyChanged();
        }
    }

    private ICommand showInfoCardsCommand;

    public ICommand ShowInfoCardsCommand
    {
        get => showInfoCardsCommand;
        set
        {
            if (Equals(showInfoCardsCommand, value))
                return;
            showInfoCardsCommand = value;
            OnPropertyChanged();
        }
    }
    
    private ICommand helpLinkCommand;

    public ICommand HelpLinkCommand
    {
        get => helpLinkCommand;
        set
        {
            if (Equals(helpLinkCommand, value))
                return;
            helpLinkCommand = value;
            OnPropertyChanged();
        }
    }

    private ICommand scanBarcodeCommand;

    public ICommand ScanBarcodeCommand
    {
        get => scanBarcodeCommand;
        set
        {
            if (Equals(scanBarcodeCommand, value))
                return;
            scanBarcodeCommand = value;
            OnPropertyChanged();
        }
    }

    private ICommand nextCommand;

    public ICommand NextCommand
    {
        get => nextCommand;
        set
        {
            if (Equals(nextCommand, value))
                return;
            nextCommand = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region NavigatingToFrom
    
    /// <summary>
    /// Reads navigation parameters. A scanned code is parsed straight into ApplianceId and Pin,
    /// which also switches the page to its scanned state.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("hubId"))
            {
                hubId = parameters.GetValue<string>("hubId");
            }

            if (parameters.ContainsKey("qr_code"))
            {
                string code = parameters.GetValue<string>("qr_code");

                ParseQrCode(code);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // Clearing in finally, even after an exception, stops the same hubId or code from
            // being applied again if this method runs later with the same dictionary.
            parameters.Clear();
        }
    }

    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();
        
        // Hides any keyboard left open by the ID or PIN entry before the page is left.
        KeyboardHelper.HideKeyboard();

    }

    /// <summary>
    /// On the first visit for the current user, shows the info cards before the user can work the
    /// page. The preference key includes CurrentUserId, so each user sees them once.
    /// </summary>
    public override async void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        try
        {
            // While the cards are still due, CanNavigate becomes false so commands on this page
            // are ignored. Once the preference is false it becomes true.
            CanNavigate = !Preferences.Get($"ShowApplianceInfoCards{((App.Current) as App).CurrentUserId}", true);

            if (Preferences.Get($"ShowApplianceInfoCards{((App.Current) as App).CurrentUserId}", true))
            {
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    {"cardsList", InfoCardLists.AddZoneApplianceInfoCards}
                };

                Logger.LogEvent("First time user has added appliance - showing Add Appliance info cards");
                await NavigationService.NavigateAsync("InfoCardPage", param);
                // The preference is written only after NavigateAsync returns; if navigation
                // throws, the catch skips this line and the cards are offered again on the next
                // visit.
                Preferences.Set($"ShowApplianceInfoCards{((App.Current) as App).CurrentUserId}", false);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    #endregion

    #region CommandBody

    /// <summary>
    /// Back has two meanings. On the instructions view it asks whether to cancel the whole add
    /// flow; in the manual or scanned view it just returns to the instructions.
    /// </summary>
    public override async void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent("User has pressed the back button.");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                KeyboardHelper.HideKeyboard();

                if (ShowInstructions)
                {
                    var confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel);
                    var confirmCancelButtons = new List<ButtonConfig>();
                    confirmCancelButtons.Add(new ButtonConfig { Text = LanguageResources.No });
                    confirmCancelButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.Yes, ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                        {
                            // The Yes action runs later, when the popup button is pressed, so it
                            // sets its own guard rather than relying on the outer one that the
                            // finally block has already released.
                            CanNavigate = false;

                            try
                            {
                                Logger.LogEvent("User has canceled adding appliance.");
                                // Removes any cached AddApplianceRequest so an abandoned attempt
                                // does not feed a later add flow. It then returns to the root with
                                // tab index 0 selected.
                                await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();
                                Logger.LogEvent("Going back to root");
                                await NavigationService.GoBackToRootAsync(new Dictionary<string, object>
                                {
                                    { "selectedTab", 0 }
                                });
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                        }
                    });
                    confirmCancelDialog.Buttons = confirmCancelButtons;

                    await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
                }
                else
                {
                    Logger.LogEvent("Displaying show instructions.");
                    ManualEntry = false;
                    CodeScanned = false;
                    ShowInstructions = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Runs on every accepted back press, in both branches, so ID and PIN are always
                // blank afterwards.
                ApplianceId = string.Empty;
                Pin = string.Empty;
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Switches to manual entry and clears any earlier values. The command parameter must be the
    /// Entry to focus.
    /// </summary>
    private void ExecuteManualEntryCommand(object obj)
    {
        Logger.LogEvent("User has selected manual entry.");
        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                ManualEntry = true;
                CodeScanned = false;
                ShowInstructions = false;
                ApplianceId = string.Empty;
                Pin = string.Empty;
                // A parameter that is not an Entry throws InvalidCastException here. The catch
                // logs it, but the view flags and cleared fields set above stay in effect.
                var element = (Entry)obj;
                element.Focus();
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
    /// Validates in a fixed order, ID, then PIN, then ID format, and stops at the first failure
    /// with its own dialog. Only then does it call the server and branch on the numeric result
    /// code.
    /// </summary>
    private async void ExecuteNextCommand(object obj)
    {
        Logger.LogEvent("User has selected next button.");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                if (string.IsNullOrWhiteSpace(ApplianceId))
                {
                    Logger.LogEvent("User has not entered an Appliance Id.");
                    await ShowSimpleDialogMessage(_dialogMessages.Add_NoID);
                }
                else if (string.IsNullOrWhiteSpace(Pin))
                {
                    Logger.LogEvent("User has not entered a Pin.");
                    await ShowSimpleDialogMessage(_dialogMessages.Add_NoPin);
                }
                else if (!new Regex("^([0-9A-Fa-f]{2}[0-9A-Fa-f]{2}[0-9A-Fa-f]{4}[0-9A-Fa-f]{4})*$").IsMatch(ApplianceId.Trim()))
                {
                    Logger.LogEvent($"User has not entered a valid GDID. Appliance Id: {ApplianceId}");
                    await ShowSimpleDialogMessage(_dialogMessages.AddApplicance_InvalidApplicanceIdEntered);
                }
                else
                {
                    IProgressDialog loadingDialog = null;

                    try
                    {
                        // Without internet access this returns without a message. The finally
                        // blocks still run, so the dialog (still null) is skipped and CanNavigate
                        // is restored.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            return;
                        }

                        // The loading dialog is disposed in the finally below, so it closes
                        // whatever branch is taken, including exceptions.
                        loadingDialog = _dialogs.Loading(LanguageResources.Verifying, null, null, true, MaskType.Black);

                        Logger.LogEvent($"Calling API to get appliance verification result. Appliance Id: {ApplianceId.Trim()}. Hub Id: {hubId}.");
                        // ID and PIN are trimmed here; the ID has already had spaces removed by
                        // its getter.
                        var apiResult = await _apiService.VerifyApplianceIdAndCode(ApplianceId.Trim(), Pin.Trim(), hubId);

                        switch (apiResult.ResultCode)
                        {
                            // In code 0 the ID is rejected. Extra verification info may give a
                            // more specific reason, and each specific case ends with its own
                            // break, so only one dialog is shown.
                            case 0:

                                if (apiResult.ExtraVerificationInfo is not null)
                                {
                                    if (apiResult.ExtraVerificationInfo.InfoType == EExtraVerificationInfoType.GdidIsHubWhenShouldBeAppliance)
                                    {
                                        Logger.LogEvent($"Appliance is Invalid. ID entered is a hub.  Id: {ApplianceId.Trim()}. Hub Id: {hubId}.");
                                        await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_InvaidApplianceID_IDIsAHubID);
                                        break;
                                    }

                                    // The wrong-app dialog appears only when an alternative app is
                                    // supplied. Without one, control falls through to the generic
                                    // invalid-ID dialog below.
                                    if (apiResult.ExtraVerificationInfo.InfoType == EExtraVerificationInfoType.WongApp &&
                                        apiResult.ExtraVerificationInfo.AlternativeMobileApp is not null)
                                    {
                                        Logger.LogEvent($"Appliance Id and pin are invalid. ID entered is valid for {apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName}. Id: {ApplianceId.Trim()}");
                                        var invalidIdDialog = new DialogConfig(LanguageResources.InvalidID, string.Format(LanguageResources.ItLooksLikeYouAreUsingTheWrongApp, apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName));
                                        invalidIdDialog.Image = "gr_pop_error";
                                        var getAnotherAppButtons = new List<ButtonConfig>
                                        {
                                            new ButtonConfig
                                            {
                                                Text = string.Format(LanguageResources.GetTheApp, apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName),
                                                ButtonStyle = EButtonStyleType.Primary,
                                                ButtonAction = async () => { await Browser.OpenAsync(DevicePlatform.Android == DeviceInfo.Platform ? apiResult.ExtraVerificationInfo.AlternativeMobileApp.PlayUrl : apiResult.ExtraVerificationInfo.AlternativeMobileApp.AppleUrl); }
                                            },
                                            new ButtonConfig{ Text = LanguageResources.OKUppercase }
                                        };
                                        invalidIdDialog.Buttons = getAnotherAppButtons;
                                        await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(invalidIdDialog));
                                        break;
                                    }
                                }

                                // Reached for code 0 when there is no extra info, or when its type
                                // matches neither special case. It offers a compatibility list, a
                                // support page, or trying again.
                                Logger.LogEvent($"Appliance is Invalid. Appliance Id: {ApplianceId.Trim()}. Hub Id: {hubId}.");

                                var invalidApplianceDialog = new DialogConfig(LanguageResources.InvalidID, LanguageResources.InvalidApplianceIDDetail);
                                invalidApplianceDialog.Image = "gr_pop_error";
                                var checkCompatibilityButtons = new List<ButtonConfig>
                                {
                                    new ButtonConfig
                                    {
                                        Text = LanguageResources.CheckCompatililtyList,
                                        ButtonStyle = EButtonStyleType.Primary,
                                        ButtonAction = async () => { await Browser.OpenAsync("https://www.heatingmaker.example/appcontrol/compatibility"); }
                                    },
                                    new ButtonConfig
                                    {
                                        Text = LanguageResources.ContactSupport,
                                        ButtonAction = async () => { await Browser.OpenAsync("https://www.heatingmaker.example/iot/Contact"); }
                                    },
                                    new ButtonConfig { Text = LanguageResources.TryAgain }
                                };
                                invalidApplianceDialog.Buttons = checkCompatibilityButtons;
                                await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(invalidApplianceDialog));
                                break;
                            // Only code 1 continues the flow. It stores the server's appliance
                            // details, not the typed text, plus hubId, under the key
                            // "AddApplianceRequest".
                            case 1:
                                Logger.LogEvent($"Appliance is valid. Appliance Id: {ApplianceId.Trim()}.  Hub Id: {hubId}.");
                                await BlobCache.InMemory.InsertObject("AddApplianceRequest", new AddApplianceRequest
                                {
                                    ApplianceId = apiResult.ApplianceDetails.ApplianceId,
                                    SecurityCode = apiResult.ApplianceDetails.SecurityCode,
                                    ApplianceModel = apiResult.ApplianceDetails.ApplianceModel,
                                    ApplianceType = apiResult.ApplianceDetails.ApplianceType,
                                    HubId = hubId,
                                    CreateAutoZone = (apiResult.ApplianceDetails.ApplianceType == "WaterHeater" || apiResult.ApplianceDetails.ApplianceType == "ASHW Cylinder"),
                                    AutoZoneName = (apiResult.ApplianceDetails.ApplianceType == "WaterHeater" || apiResult.ApplianceDetails.ApplianceType == "ASHW Cylinder") ? LanguageResources.HotWaterUppercase : string.Empty
                                });
                                Logger.LogEvent($"Add appliance details object saved to local storage for use in later pages. Appliance Id: {ApplianceId.Trim()}. Hub Id: {hubId}");

                                Dictionary<string, object> param = new Dictionary<string, object>
                                {
                                    {"loadFromCache", true}
                                };
                                // The loadFromCache flag passed with the relative route tells the
                                // destination to pick up the object just stored.
                                await NavigationService.NavigateAsync("../AddApplianceName", param);

                                break;

                            // Codes 2 and 5 differ only in message text and in the boolean passed
                            // to GoBackToRootOrOverview. Both clear the cached request before
                            // leaving.
                            case 2:
                                Logger.LogEvent($"Appliance already added to a different zone in hub. Appliance Id: {ApplianceId.Trim()}. Hub Id: {hubId}");
                                var applianceAlreadyAddedToADifferentZoneInHubDialog = new DialogConfig(LanguageResources.ApplianceAlreadyAdded, LanguageResources.ApplianceAlreadyAddedDifferentZoneDetail);
                                applianceAlreadyAddedToADifferentZoneInHubDialog.Image = "gr_whatzone";
                                var checkApplianceButtons = new List<ButtonConfig>();
                                checkApplianceButtons.Add(new ButtonConfig
                                {
                                    Text = LanguageResources.CheckApplianceListUppercase,
                                    ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                                    {
                                        await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();
                                        
                                        await GoBackToRootOrOverview(hubId, true);
                                    }
                                });
                                applianceAlreadyAddedToADifferentZoneInHubDialog.Buttons = checkApplianceButtons;
                                await _popupService.ShowPopupAsync(new MessageDialog(applianceAlreadyAddedToADifferentZoneInHubDialog));
                                break;
                            case 5:
                                Logger.LogEvent($"Cylinder already added to a different zone in hub. Appliance Id: {ApplianceId.Trim()}. Hub Id: {hubId}");
                                var cylinderAlreadyAdded = new DialogConfig(LanguageResources.ApplianceAlreadyAdded, LanguageResources.CylinderAlreadyAddedToHubDetail);
                                cylinderAlreadyAdded.Image = "gr_whatzone";
                                var checkApplianceButtons2 = new List<ButtonConfig>();
                                checkApplianceButtons2.Add(new ButtonConfig
                                {
                                    Text = LanguageResources.CheckApplianceListUppercase,
                                    ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                                    {
                                        await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();

                                        await GoBackToRootOrOverview(hubId, false);
                                    }
                                });
                                cylinderAlreadyAdded.Buttons = checkApplianceButtons2;
                                await _popupService.ShowPopupAsync(new MessageDialog(cylinderAlreadyAdded));
                                break;
                            // Codes 3 and 4 share one dialog. Its only action clears ID and PIN
                            // and leaves the user on this page to enter another appliance.
                            case 3:
                            case 4:
                                Logger.LogEvent($"Appliance already added to another hub. Appliance Id: {ApplianceId.Trim()}. Hub Id: {hubId}");
                                var applianceAlreadyStoredDialog = new DialogConfig(LanguageResources.ApplianceAlreadyAdded, LanguageResources.ApplianceAlreadyAddedDifferentHubDetail);
                                applianceAlreadyStoredDialog.Image = "gr_pop_hub";
                                var addAnotherButtons = new List<ButtonConfig>();
                                addAnotherButtons.Add(new ButtonConfig
                                {
                                    Text = LanguageResources.AddAnotherApplianceUppercase,
                                    ButtonStyle = EButtonStyleType.Primary,
                                    ButtonAction = () =>
                                    {
                                        Logger.LogEvent("Clearing Appliance ID and Pin");
                                        ApplianceId = string.Empty;
                                        Pin = string.Empty;
                                        return Task.CompletedTask;
                                    }
                                });
                                applianceAlreadyStoredDialog.Buttons = addAnotherButtons;
                                await _popupService.ShowPopupAsync(new MessageDialog(applianceAlreadyStoredDialog));
                                break;
                            case 6:
                                Logger.LogEvent($"Appliance Id: {ApplianceId.Trim()} is already assigned to someone else and cannot be added.");
                                await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ApplianceLinkedToPropery);
                                break;
                            // Covers every code not handled above, including negative values and
                            // any value above 6.
                            default:
                                await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                                Logger.LogEvent($"Error verifying appliance. Appliance ID: {ApplianceId}. Hub Id: {hubId}. Result from API {apiResult?.ResultCode}");
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Network or parsing failures from the verify call end here. HandleError
                        // receives the same generic message used for unknown result codes.
                        HandleError(ex, nameof(ExecuteNextCommand), nameof(AddApplianceVerifyPageViewModel), _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                    }
                    finally
                    {
                        loadingDialog?.Dispose();
                    }
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Lets the user reopen the same info cards shown on the first visit. Unlike OnNavigatedTo, it
    /// does not touch the preference.
    /// </summary>
    private async void ExecuteShowInfoCardsCommand(object obj)
    {
        Logger.LogEvent("User has selected help button.");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    { "cardsList", InfoCardLists.AddZoneApplianceInfoCards}
                };

                Logger.LogEvent("Navigating to InfoCardPageViewModel Info card type: AddZoneApplianceInfoCards.");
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
    }

    /// <summary>
    /// Opens the QR help page in the system browser.
    /// </summary>
    private void ExecuteHelpLinkCommand(object obj)
    {
        Logger.LogEvent("User has selected help hyperlink.");
        if (CanNavigate)
        {
            CanNavigate = false;
            
            try
            {
                Logger.LogEvent("Launching AddApplianceQRHelp in browser.");
                Browser.OpenAsync("https://www.heatingmaker.example/iot/AddApplianceQRHelp");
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
    /// Checks camera permission before opening the scanner page. Any status other than Granted
    /// leads to a dialog whose Settings button opens this app's system settings, and the scanner is
    /// not opened.
    /// </summary>
    private async void ExecuteScanBarcodeCommand(object obj)
    {
        Logger.LogEvent("User has selected scan barcode button.");
        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                var permissionStatus = await PermissionsExtension.CheckAndRequestCameraPermission();

                if (permissionStatus != PermissionStatus.Granted)
                {
                    Logger.LogEvent("App does not have permission for Camera, asking user for permission.");
                    var enableCameraDialog = new DialogConfig(LanguageResources.PermissionsRequiredTitle, LanguageResources.CameraPermissionsRequiredDetail);
                    var dialogButtons = new List<ButtonConfig>();
                    dialogButtons.Add(new ButtonConfig { Text = LanguageResources.NotNow });
                    dialogButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.Settings,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = () =>
                        {
                            Logger.LogEvent("Opening current app settings.");
                            AppInfo.Current.ShowSettingsUI();
                            return Task.CompletedTask;
                        }
                    });
                    enableCameraDialog.Buttons = dialogButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(enableCameraDialog));
                }
                else
                {
                    Logger.LogEvent("App has permission for Camera granted, navigating to ScanQrCodePageViewModel.");
                    await NavigationService.NavigateAsync("ScanQRCodePage");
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
    /// Splits the scanned text on commas and trims each part: the first part becomes the ID and the
    /// second the PIN. For example, "0A1B2C3D4E5F, 1234" gives ID "0A1B2C3D4E5F" and PIN "1234".
    /// </summary>
    private void ParseQrCode(string code)
    {
        Logger.LogEvent("Parsing QR code - value scanned.");
        try
        {
            // With no comma the whole code becomes the ID and Pin keeps its previous value. Parts
            // after the second are ignored. A null code throws here, and the catch logs it without
            // changing state.
            string[] vals = code.Split(',').Select(sValue => sValue.Trim()).ToArray();
            ApplianceId = vals[0];

            if (vals.Length > 1)
            {
                Pin = vals[1];
            }

            // These flags are set even when the ID is empty, for example from a scanned empty
            // string. ExecuteNextCommand then rejects it as missing.
            CodeScanned = true;
            ManualEntry = false;
            ShowInstructions = false;
            Logger.LogEvent($"Code parsed successfully. Appliance Id: {ApplianceId}");
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    #endregion
}
