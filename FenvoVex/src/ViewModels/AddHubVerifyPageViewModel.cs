/*
 * Drives the add-hub and replace-hub verify step: the user enters or scans a hub ID and pin, the
 * API checks the pair, and the result code decides what happens next. Each result gets a dialog or
 * a navigation. Some codes first store an AddHubRequest in Akavache's in-memory cache; later
 * steps, or ProceedHubRegistration on this page, read it back. Three flags (ShowInstructions,
 * ManualEntry, CodeScanned) pick which part of the page shows, and every command is gated by the
 * shared CanNavigate flag, so a second tap is ignored while one runs. A per-user preference
 * decides whether the info cards open on first arrival.
 */
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System.Linq;
using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// The view model is filled by ApplyQueryAttributes and OnNavigatedTo, and then driven by its
    /// commands. ExecuteNextCommand is where verification happens. ProceedHubRegistration runs only
    /// from the buttons of the already-set-up dialogs.
    /// </summary>
    public class AddHubVerifyPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Holds the ID text as typed or scanned, which may contain spaces. The public HubId getter
        /// is the only place those spaces are removed.
        /// </summary>
        private string _hubId;

        public AddHubVerifyPageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            // Each command is built once here with its handler. Every handler checks CanNavigate
            // and sets it to false before doing any work.
            ManualEntryCommand = new Command(ExecuteManualEntryCommand);
            ShowInfoCardsCommand = new Command(ExecuteShowInfoCardsCommand);
            HelpLinkCommand = new Command(ExecuteHelpLinkCommand);
            ScanBarcodeCommand = new Command(ExecuteScanBarcodeCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        /// <summary>
        /// Every lookup, comparison, regex check and API call reads the value through this
        /// property, so they all see the ID without spaces.
        /// </summary>
        public string HubId
        {
            // Removes every space, not just the ends, so "12 34 56" comes back as "123456". A null
            // backing field gives null.
            get => _hubId?.Replace(" ", string.Empty);
            set
            {
                // Compares the raw stored text, so changing "1234" to "12 34" still raises a
                // change, even though the getter returns the same value both times.
                if (_hubId == value)
                    return;

                SetProperty(ref _hubId, value);
            }
        }

        string pin;
        public string Pin
        {
            get => pin;
            set
            {
                if (pin == value)
                    return;

                pin = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Starts as the add-hub wording. It is switched to the replace wording only when a
        /// hubToReplace parameter arrives.
        /// </summary>
        string title = LanguageResources.AddHub;
        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                    return;

                title = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// CodeScanned, ManualEntry and ShowInstructions below work as one mode. ParseQrCode, the
        /// manual entry command and the back command each set all three, leaving exactly one true:
        /// scanned, typed, or instructions. The instructions mode is the starting state.
        /// </summary>
        bool codeScanned;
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

        bool manualEntry;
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

        bool showInstructions = true;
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

        string nextButtonText = LanguageResources.Next;
        public string NextButtonText
        {
            get => nextButtonText;
            set
            {
                if (nextButtonText == value)
                    return;

                nextButtonText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A non-null value switches the page to replace mode. It changes the cancel prompt text,
        /// has its name, address and timezone fields copied onto the verified hub, and is stored in
        /// every AddHubRequest this page builds.
        /// </summary>
        Hub hubToReplace;
        public Hub HubToReplace
        {
            get => hubToReplace;
            set
            {
                if (hubToReplace == value)
                    return;

                hubToReplace = value;
                OnPropertyChanged();
            }
        }

        ICommand manualEntryCommand;
        public ICommand ManualEntryCommand
        {
            get => manualEntryCommand;
            set
            {
                if (manualEntryCommand == value)
                    return;

                manualEntryCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand showInfoCardsCommand;
        public ICommand ShowInfoCardsCommand
        {
            get => showInfoCardsCommand;
            set
            {
                if (showInfoCardsCommand == value)
                    return;

                showInfoCardsCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand helpLinkCommand;
        public ICommand HelpLinkCommand
        {
            get => helpLinkCommand;
            set
            {
                if (helpLinkCommand == value)
                    return;

                helpLinkCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand scanBarcodeCommand;
        public ICommand ScanBarcodeCommand
        {
            get => scanBarcodeCommand;
            set
            {
                if (scanBarcodeCommand == value)
                    return;

                scanBarcodeCommand = value;
                OnPropertyChanged();
            }
        }

        ICommand nextCommand;
        public ICommand NextCommand
        {
            get => nextCommand;
            set
            {
                if (nextCommand == value)
                    return;

                nextCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads the per-user info-card preference, then the optional hubToReplace and qr_code
        /// entries. A failure in any step is logged and the remaining steps are skipped.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                // The key is "ShowSiteInfoCards" followed by the current user ID, and it defaults
                // to true. Navigation is therefore blocked while the cards have not yet been shown
                // for this user.
                CanNavigate = !Preferences.Get($"ShowSiteInfoCards{(Application.Current as App).CurrentUserId}", true);
                // When the entry is present, the page is in replace mode, and the title switches
                // before any QR code is parsed.
                if (parameters.ContainsKey("hubToReplace"))
                {
                    HubToReplace = parameters.GetValue<Hub>("hubToReplace");
                    Title = LanguageResources.ReplaceHub;
                }

                if (parameters.ContainsKey("qr_code"))
                {
                    string code = parameters.GetValue<string>("qr_code");
                    // Parsing fills HubId and Pin and moves the page into scanned mode. The user
                    // still has to press Next to verify.
                    ParseQrCode(code);
                }
            }
            catch (Exception ex)
            {
                // A cast failure from GetValue, or a parsing error, ends up here. Any values
                // already set on the view model stay as they are.
                Logger.LogException(ex, this);
            }
            finally
            {
                // Runs even after an exception. A later call with the same dictionary object then
                // finds no hubToReplace or qr_code entry and does not apply them twice.
                parameters.Clear();
            }
        }

        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            // Dismisses any open keyboard from the manual entry field when leaving the page.
            KeyboardHelper.HideKeyboard();
        }

        /// <summary>
        /// Opens the add-hub info cards the first time this user reaches the page, then records
        /// that they were shown. It is async void, so callers do not wait for the card page.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();

            try
            {
                // Same per-user key as in ApplyQueryAttributes. It is read twice, so CanNavigate
                // reflects the value as it was before this visit writes false.
                CanNavigate = !Preferences.Get($"ShowSiteInfoCards{(Application.Current as App).CurrentUserId}", true);
                if (Preferences.Get($"ShowSiteInfoCards{(Application.Current as App).CurrentUserId}", true))
                {
                    var param = new Dictionary<string, object>
                    {
                        ["cardsList"] = InfoCardLists.AddHubInfoCards // send cardsList to popup InfoCardPageView
                    };
                    Logger.LogEvent($"Navigating to InfoCardPageViewModel Info card type: {nameof(InfoCardLists.AddHubInfoCards)}.");
                    await NavigationService.NavigateAsync("InfoCardPage", param); // navigate to InfoCardPageView passing dict param
                    // Written only after the navigation call returns. If that navigation throws,
                    // the catch skips this line and the cards are offered again on the next visit.
                    Preferences.Set($"ShowSiteInfoCards{(Application.Current as App).CurrentUserId}", false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Back acts in two ways. From the instructions it asks whether to cancel the whole flow.
        /// From scanned or manual mode it just returns to the instructions without leaving the
        /// page.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            Logger.LogEvent("User has pressed the back button.");
            // A back press during another command is ignored, and nothing is logged beyond the
            // press itself.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    KeyboardHelper.HideKeyboard();

                    if (ShowInstructions)
                    {
                        // The message depends on HubToReplace: replace mode uses the general
                        // cancel text, and add mode uses the add-hub cancel detail.
                        DialogConfig confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, HubToReplace != null ? LanguageResources.AreYouSureYouWantToCancel : LanguageResources.AreYouSureCancelAddHubDetail);

                        List<ButtonConfig> confirmCancelButtons = new List<ButtonConfig>
                        {
                            new ButtonConfig
                            {
                                Text = LanguageResources.No
                            },
                            new ButtonConfig
                            {
                                Text = LanguageResources.Yes,
                                ButtonStyle = EButtonStyleType.Primary,
                                ButtonAction = async () =>
                                {
                                    // The Yes action runs later, from the dialog, after the outer
                                    // finally may already have reset CanNavigate. It sets the flag
                                    // again for its own duration.
                                    CanNavigate = false;
                                    try
                                    {
                                        Logger.LogEvent("User has canceled adding hub.");

                                        // Drops every AddHubRequest in the in-memory cache,
                                        // including the one stored under "AddHubRequest" by the
                                        // verify step. A later attempt then starts without earlier
                                        // hub details.
                                        await Akavache.BlobCache.InMemory.InvalidateAllObjects<AddHubRequest>();

                                        Logger.LogEvent("Navigating back from AddHubVerifyPageViewModel");
                                        await NavigationService.GoBackAsync();
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                }
                            }
                        };

                        confirmCancelDialog.Buttons = confirmCancelButtons;
                        // The No button has no action, so choosing it only closes the dialog and
                        // the user stays on the page.
                        await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
                    }
                    else
                    {
                        Logger.LogEvent("Displaying instructions.");
                        // Returns to the instructions mode, with all three flags set together as
                        // described at the flag fields.
                        ManualEntry = false;
                        CodeScanned = false;
                        ShowInstructions = true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    // Runs on both paths and after any exception, so the ID and pin are always
                    // cleared whenever back is handled.
                    HubId = string.Empty;
                    Pin = string.Empty;
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Switches to manual mode, clears any scanned values, and focuses the Entry passed as the
        /// command parameter. A parameter that is not an Entry throws at the cast, which is caught
        /// and logged after the flags and fields have already changed.
        /// </summary>
        void ExecuteManualEntryCommand(object obj)
        {
            Logger.LogEvent("User has pressed manual entry button. ");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    ManualEntry = true;
                    CodeScanned = false;
                    ShowInstructions = false;
                    HubId = string.Empty;
                    Pin = string.Empty;
                    ((Entry)obj).Focus();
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
        /// Checks the inputs locally (ID present, pin present, hub not already cached, ID format),
        /// then calls the verify API and branches on its result code. Every early return still
        /// passes through the outer finally, which restores CanNavigate.
        /// </summary>
        async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Hub Id: {HubId}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Uses the space-stripped HubId, so an input made only of spaces counts as
                    // empty.
                    if (string.IsNullOrWhiteSpace(HubId))
                    {
                        Logger.LogEvent("User has not entered an Hub Id.");
                        await ShowSimpleDialogMessage(_dialogMessages.Add_NoID);
                        return;
                    }

                    if (string.IsNullOrWhiteSpace(Pin))
                    {
                        Logger.LogEvent("User has not entered a Pin.");
                        await ShowSimpleDialogMessage(_dialogMessages.Add_NoPin);
                        return;
                    }

                    // A missing or unreadable "Hubs" entry falls back to an empty list, so the
                    // duplicate check simply finds no match.
                    List<Hub> hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>()));

                    // An exact, case-sensitive match against the cached hub IDs. "ab12" and "AB12"
                    // count as different hubs here.
                    if (hubs?.FirstOrDefault(x => x.HubId == HubId) is not null)
                    {
                        Logger.LogEvent($"User already has access to this hub. Hub Id: {HubId}");
                        await ShowSimpleDialogMessage(_dialogMessages.AddHub_AlreadyHaveAccessToHub);
                        return;
                    }

                    // The pattern accepts zero or more whole runs of 12 hex digits. "0A1B2C3D4E5F"
                    // passes, 24 hex digits pass as two runs, and 13 characters fail. An empty
                    // string would also match, but the empty check above has already returned.
                    string guidRegex = "^([0-9A-Fa-f]{2}[0-9A-Fa-f]{2}[0-9A-Fa-f]{4}[0-9A-Fa-f]{4})*$";
                    Regex regex = new Regex(guidRegex);
                    if (!regex.IsMatch(HubId.Trim()))
                    {
                        Logger.LogEvent($"User has not entered a valid GDID. Hub Id: {HubId}");
                        await ShowSimpleDialogMessage(_dialogMessages.AddHub_InvalidHubIdEntered);
                        return;
                    }

                    try
                    {
                        // Without internet access, the method returns with no dialog. The finally
                        // still re-enables navigation.
                        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            return;

                        //display dialog, stop back navigation by user
                        using IProgressDialog dialog = _dialogs.Loading(LanguageResources.Verifying);

                        //call api to check GDID/pin combination
                        Logger.LogEvent($"Calling API to get hub verification result. Hub Id: {HubId}");
                        // Sends the trimmed ID and pin. The loading dialog declared above is
                        // disposed when this inner try block ends, so it stays up through any
                        // awaited popups inside the switch.
                        var apiResult = await _apiService.VerifyHubIdAndCode(HubId.Trim(), Pin.Trim());
                        Logger.LogEvent($"API returned verification result: {apiResult?.ResultCode} Hub Id: {HubId}");

                        // If apiResult is null, the switch value is null. No case matches, so the
                        // default error dialog is shown.
                        switch (apiResult?.ResultCode)
                        {
                            case 0: //invalid
                                // An invalid result is split three ways by ExtraVerificationInfo:
                                // the ID belongs to an appliance, the ID is valid in another app
                                // that the server names, or a generic invalid-ID dialog with
                                // support and retry buttons.
                                if (apiResult.ExtraVerificationInfo != null && apiResult.ExtraVerificationInfo.InfoType == EExtraVerificationInfoType.GdidIsApplianceWhenShouldBeHub)
                                {
                                    Logger.LogEvent($"Hub Id and pin are invalid. ID entered is valid an appliance.  Id: {HubId}");
                                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_InvaidHubID_IDIsAnApplianceID);
                                }
                                else if (apiResult.ExtraVerificationInfo != null && apiResult.ExtraVerificationInfo.InfoType == 0 && apiResult.ExtraVerificationInfo.AlternativeMobileApp is not null)
                                {
                                    // This branch is only reached when InfoType is 0 and an
                                    // alternative app is supplied. That app's display name appears
                                    // in the log, the message and the button text.
                                    Logger.LogEvent($"Hub Id and pin are invalid. ID entered is valid in {apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName}.  Hub Id: {HubId}");
                                    var wrongAppDialog = new DialogConfig(LanguageResources.InvalidID, string.Format(LanguageResources.ItLooksLikeYouAreUsingTheWrongApp, apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName))
                                    {
                                        Image = "gr_pop_error"
                                    };

                                    var wrongAppButtons = new List<ButtonConfig>()
                                {
                                    new ButtonConfig
                                    {
                                        // The store link is chosen by platform: Android opens
                                        // PlayUrl, and every other platform opens AppleUrl.
                                        Text = string.Format(LanguageResources.GetTheApp, apiResult.ExtraVerificationInfo.AlternativeMobileApp.DisplayName),
                                        ButtonStyle = EButtonStyleType.Primary,
                                        ButtonAction = async () => { await Browser.OpenAsync(new Uri(DeviceInfo.Platform == DevicePlatform.Android ?  apiResult.ExtraVerificationInfo.AlternativeMobileApp.PlayUrl : apiResult.ExtraVerificationInfo.AlternativeMobileApp.AppleUrl)); }
                                    },
                                    new ButtonConfig
                                    {
                                        Text = LanguageResources.OKUppercase
                                    }
                                };

                                    wrongAppDialog.Buttons = wrongAppButtons;
                                    await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(wrongAppDialog));
                                }
                                else
                                {
                                    // The fallback for code 0 when no more specific extra info
                                    // applies. Try Again has no action, so it just closes the
                                    // dialog and keeps the entered values.
                                    Logger.LogEvent($"Hub Id and pin are invalid. Hub Id: {HubId}");
                                    var hubOrPinIncorrectDialog = new DialogConfig(LanguageResources.InvalidID, LanguageResources.InvalidHubIDDetail)
                                    {
                                        Image = "gr_pop_error"
                                    };

                                    var hubOrPinIncorrectButtons = new List<ButtonConfig>
                                    {
                                        new ButtonConfig
                                        {
                                            // Opens the support contact page in the system
                                            // browser. The dialog offers this next to a retry
                                            // button.
                                            Text = LanguageResources.ContactSupport,
                                            ButtonAction = async () =>
                                            {
                                                await Browser.OpenAsync(new Uri("https://www.vendor.example/iot/Contact"));
                                            }
                                        },
                                        new ButtonConfig
                                        {
                                            Text = LanguageResources.TryAgain
                                        }
                                    };

                                    hubOrPinIncorrectDialog.Buttons = hubOrPinIncorrectButtons;
                                    await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(hubOrPinIncorrectDialog));
                                }
                                break;

                            case 1: //success
                                Logger.LogEvent($"HubID and pin are valid. Hub Id: {HubId}");
                                // The hub details come straight from the API. In replace mode the
                                // user-facing fields of the old hub are then written onto this
                                // object.
                                Hub hub = apiResult.HubDetails ?? null;

                                // Name, address, coordinates and all three timezone fields carry
                                // over from the old hub. The new hub therefore keeps the old one's
                                // setup when it replaces it.
                                if (HubToReplace is not null)
                                {
                                    hub.FriendlyName = HubToReplace.FriendlyName;
                                    hub.Postcode = HubToReplace.Postcode;
                                    hub.Country = HubToReplace.Country;
                                    hub.AddressLine1 = HubToReplace.AddressLine1;
                                    hub.AddressLine2 = HubToReplace.AddressLine2;
                                    hub.County = HubToReplace.County;
                                    hub.Timezone = HubToReplace.Timezone;
                                    hub.TimeZoneId = HubToReplace.TimeZoneId;
                                    hub.TimeZoneName = HubToReplace.TimeZoneName;
                                    hub.Latitude = HubToReplace.Latitude;
                                    hub.Longitude = HubToReplace.Longitude;
                                }

                                // A plain add, with no ownership transfer. Later steps read the
                                // request from the in-memory cache under the key "AddHubRequest".
                                AddHubRequest hubRequest = new AddHubRequest
                                {
                                    TakeOwnershipFromCurrentPrimaryUser = false,
                                    HubDetails = hub,
                                    HubToReplace = HubToReplace
                                };

                                // This write replaces any earlier request under the same key, so
                                // only the latest verified hub is kept.
                                await BlobCache.InMemory.InsertObject("AddHubRequest", hubRequest);
                                Logger.LogEvent($"Add hub request saved to local storage for use in later pages. Hub Id: {HubId}");

                                await NavigationService.NavigateAsync("AddHubSelectConnection");
                                break;

                            case 2: //hub registered to a primary and being moved to new user
                                Logger.LogEvent($"Hub already registered. Hub Id: {HubId}");
                                // The only result that sets TakeOwnershipFromCurrentPrimaryUser to
                                // true. The take-ownership page is handed the space-stripped HubId
                                // as its "hubId" parameter.
                                AddHubRequest hubTransferRequest = new AddHubRequest
                                {
                                    TakeOwnershipFromCurrentPrimaryUser = true,
                                    HubDetails = apiResult.HubDetails,
                                    HubToReplace = HubToReplace
                                };

                                await BlobCache.InMemory.InsertObject("AddHubRequest", hubTransferRequest);
                                Logger.LogEvent($"Hub details saved to local storage. Hub Id: {HubId}");

                                Dictionary<string, object> parameters = new Dictionary<string, object>
                                {
                                    { "hubId", HubId }
                                };

                                await NavigationService.NavigateAsync("../AddHubTakeOwnership", parameters);

                                break;

                            case 20: //hub controlled by a DSM provider
                                // Names the provider in the message only when the API marks the
                                // hub as DSM controlled and supplies a non-empty name. Otherwise a
                                // fixed DSM message is shown.
                                if (apiResult.ExtraVerificationInfo != null && apiResult.ExtraVerificationInfo.InfoType == EExtraVerificationInfoType.DsmControlled && !string.IsNullOrEmpty(apiResult.ExtraVerificationInfo.DsmName))
                                {
                                    Logger.LogEvent($"Hub is locked to DSM provider - Consumer cannot add.  Id: {HubId} DSM Provider: {apiResult.ExtraVerificationInfo.DsmName}");
                                    var hubLockedToDSMDialog = new DialogConfig(LanguageResources.CannotAddHub, string.Format(LanguageResources.HubIsControlledByNamedDsmProvider, apiResult.ExtraVerificationInfo.DsmName));

                                    var hubLockedToDSMButtons = new List<ButtonConfig>
                                    {
                                        new ButtonConfig
                                        {
                                            Text = LanguageResources.OKUppercase
                                        }
                                    };

                                    hubLockedToDSMDialog.Buttons = hubLockedToDSMButtons;
                                    await _popupService.ShowPopupAsync(new MessageDialog(hubLockedToDSMDialog));
                                }
                                else
                                {
                                    Logger.LogEvent($"Hub is locked to DSM provider - Consumer cannot add.  Id: {HubId}");
                                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_HubIsDsmControlled);
                                }
                                break;

                            case 4: //tenant tying to access
                                Logger.LogEvent($"Tenant access not allowed. Hub Id: {HubId}");
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_TennantAccessNotAllowed);
                                break;

                            case 5: //pending landlord acceptance
                                Logger.LogEvent($"Pending landlord acceptance. Hub Id: {HubId}");
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_WaitingForLandlord);
                                break;

                            case 6: //not assigned by service engineer
                                Logger.LogEvent($"Not released by service engineer. Hub Id: {HubId}");
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_WaitingForServiceEngineer);
                                break;

                            // Codes 8 and 9 share one message and one log line.
                            case 8:
                            case 9: //hub registered to landlord or service engineer
                                Logger.LogEvent($"Appliance assigned to landlord or service engineer. Hub Id: {HubId}");
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_HubAssignedToDifferentLandlordOrServiceUser);
                                break;

                            case 10: //hub already configured, proceed
                                Logger.LogEvent($"Hub already configured by service engineer. Hub Id: {HubId}");
                                // The request is stored before the dialog opens, because both
                                // dialog buttons depend on it. "No" continues the normal flow to
                                // connection selection, and "Yes" calls ProceedHubRegistration,
                                // which reads this cached request.
                                AddHubRequest alreadyConfiguredHubRequest = new AddHubRequest
                                {
                                    TakeOwnershipFromCurrentPrimaryUser = false,
                                    HubDetails = apiResult.HubDetails,
                                    HubToReplace = HubToReplace
                                };

                                await BlobCache.InMemory.InsertObject("AddHubRequest", alreadyConfiguredHubRequest);
                                Logger.LogEvent($"Hub details saved to local storage. Hub Id: {HubId}");

                                var message = new DialogConfig(LanguageResources.HubAlreadySetUp, LanguageResources.HubAlreadySetupByServiceEngineer);

                                var buttons = new List<ButtonConfig>();
                                // Reconfiguring skips registration here and goes to the same
                                // connection-selection page that a code 1 result uses.
                                buttons.Add(new ButtonConfig
                                {
                                    Text = LanguageResources.NoReconfigure,
                                    ButtonAction = async () =>
                                    {
                                        Logger.LogEvent($"User does not want to use existing hub setting, navigate to select connection page. Hub Id: {HubId}");
                                        await NavigationService.NavigateAsync("AddHubSelectConnection");
                                    }
                                });

                                // Keeping the existing settings registers the hub straight from
                                // this page. ProceedHubRegistration then navigates to a success
                                // page or shows an error.
                                buttons.Add(new ButtonConfig
                                {
                                    Text = LanguageResources.YesContinueUppercase,
                                    ButtonStyle = EButtonStyleType.Primary,
                                    ButtonAction = async () =>
                                    {
                                        Logger.LogEvent($"User wants to use existing settings, proceed with hub registration. Hub Id: {HubId}");
                                        await ProceedHubRegistration();
                                    }
                                });

                                message.Buttons = buttons;
                                await _popupService.ShowPopupAsync(new MessageDialog(message));

                                break;

                            case 12: //hub already configured, proceed
                                // A service user is refused at this point. Any other user gets the
                                // same store-then-ask flow as code 10, with landlord wording.
                                if (((Application.Current) as App).UserIsService)
                                {
                                    Logger.LogEvent($"Service Engineer cannot read released hub. Hub Id: {HubId}");
                                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_HubAlreadyReleased);
                                }
                                else
                                {
                                    Logger.LogEvent($"Hub already configured by landlord. Hub Id: {HubId}");
                                    AddHubRequest resumedHubRequest = new AddHubRequest
                                    {
                                        TakeOwnershipFromCurrentPrimaryUser = false,
                                        HubDetails = apiResult.HubDetails,
                                        HubToReplace = HubToReplace
                                    };

                                    await BlobCache.InMemory.InsertObject("AddHubRequest", resumedHubRequest);
                                    Logger.LogEvent($"Hub details saved to local storage. Hub Id: {HubId}");

                                    DialogConfig resumedMessage = new DialogConfig(LanguageResources.HubAlreadySetUp, LanguageResources.HubAlreadySetupByLandlord);

                                    List<ButtonConfig> resumedButtons = new List<ButtonConfig>();
                                    resumedButtons.Add(new ButtonConfig
                                    {
                                        Text = LanguageResources.NoReconfigure,
                                        ButtonAction = async () =>
                                        {
                                            Logger.LogEvent($"User does not want to use existing hub setting, navigate to select connection page. Hub Id: {HubId}");
                                            await NavigationService.NavigateAsync("AddHubSelectConnection");
                                        }
                                    });

                                    resumedButtons.Add(new ButtonConfig
                                    {
                                        Text = LanguageResources.YesContinueUppercase,
                                        ButtonStyle = EButtonStyleType.Primary,
                                        ButtonAction = async () =>
                                        {
                                            Logger.LogEvent($"User wants to use existing settings, proceed with hub registration. Hub Id: {HubId}");
                                            await ProceedHubRegistration();
                                        }
                                    });

                                    resumedMessage.Buttons = resumedButtons;
                                    await _popupService.ShowPopupAsync(new MessageDialog(resumedMessage));
                                }
                                break;

                            case 11: // already have access to this hub
                                Logger.LogEvent($"Service or landlord user already has access. Hub Id: {HubId}");
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_ServiceOrLandlordAlreadyHasAccess);
                                break;
                            case 21: // Hubs cannot be added as they are linked to another property
                                Logger.LogEvent($"Hub Id: {HubId} is already assigned to someone else and cannot be added.");
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_HubLinkedToProperty);
                                break;
                            default:
                                await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                                // This covers any code without a case, such as 3 or 7, as well as
                                // a null result. The raw code is logged for diagnosis.
                                Logger.LogEvent($"Error adding hub: ID: {HubId}. Result from API {apiResult?.ResultCode}");
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception from the API call or the dialogs is passed to the shared
                        // HandleError with the generic add-hub error message.
                        HandleError(e, nameof(ExecuteNextCommand), nameof(AddHubVerifyPageViewModel), _dialogMessages.AddHub_ErrorOccurredAddingHub);
                    }
                }
                finally
                {
                    // Runs on every exit, including the early validation returns, so the page
                    // never stays locked.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the same info cards as the first visit, but on request. It does not change the
        /// per-user preference.
        /// </summary>
        async void ExecuteShowInfoCardsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the show info cards button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>
                    {
                        ["cardsList"] = InfoCardLists.AddHubInfoCards// send cardsList to popup InfoCardPageView
                    };

                    Logger.LogEvent($"Navigating to InfoCardPageViewModel Info card type: {nameof(InfoCardLists.AddHubInfoCards)}.");
                    await NavigationService.NavigateAsync("InfoCardPage", param); // navigate to InfoCardPageView passing dict param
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

        void ExecuteHelpLinkCommand(object obj)
        {
            Logger.LogEvent("User has pressed the help link.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Launching AddHubQRHelp in browser.");
                    // The task that opens the browser is not awaited, so CanNavigate is restored
                    // as soon as the call is made.
                    Browser.OpenAsync(new Uri("https://www.vendor.example/iot/AddHubQRHelp"));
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

        async void ExecuteScanBarcodeCommand(object obj)
        {
            Logger.LogEvent("User has pressed the scan barcode button.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Asks for camera permission if needed, and only opens the scanner page when
                    // it is granted.
                    var cameraResult = await PermissionsExtension.CheckAndRequestCameraPermission();

                    // Any status other than Granted, including Denied or Limited, leads to the
                    // dialog that points the user to the app settings.
                    if (cameraResult != PermissionStatus.Granted)
                    {
                        Logger.LogEvent($"App does not have permission for Camera, asking user for permission.");
                        var enableCameraDialog = new DialogConfig(LanguageResources.PermissionsRequiredTitle, LanguageResources.CameraPermissionsRequiredDetail);

                        var enableCameraButtons = new List<ButtonConfig>
                        {
                            new ButtonConfig
                            {
                                Text = LanguageResources.NotNow
                            },
                            new ButtonConfig
                            {
                                Text = LanguageResources.Settings,
                                ButtonStyle = EButtonStyleType.Primary,
                                ButtonAction = () => {
                                    Logger.LogEvent($"Opening current app settings.");
                                    // Opens the system settings page for this app and returns a
                                    // completed task, because the button action expects a Task.
                                    AppInfo.Current.ShowSettingsUI();
                                    return Task.CompletedTask;
                                }
                            }
                        };

                        enableCameraDialog.Buttons = enableCameraButtons;
                        await _popupService.ShowPopupAsync(new MessageDialog(enableCameraDialog));
                    }
                    else
                    {
                        await NavigationService.NavigateAsync("ScanQRCodePage");
                    }
                }
                finally
                {
                    // There is no catch here. CanNavigate is still reset, and an exception from
                    // the permission check or navigation passes out of the async void method.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Expects "id,pin" text. Each part is trimmed; the first part becomes HubId, the second
        /// becomes Pin, and any further parts are ignored. For example, " AB12 , 9876 ,x" gives
        /// HubId "AB12" and Pin "9876".
        /// </summary>
        void ParseQrCode(string code)
        {
            Logger.LogEvent("Parsing QR code - value scanned.");
            try
            {
                string[] array = (from sValue in code.Split(',') select sValue.Trim()).ToArray();

                HubId = array[0];
                // A code without a comma sets only the ID and leaves any earlier Pin in place.
                if (array.Length > 1)
                {
                    Pin = array[1];
                }

                // Moves to scanned mode only after the values are assigned. A null code throws at
                // Split and is logged, with no mode change.
                CodeScanned = true;
                ManualEntry = false;
                ShowInstructions = false;

                Logger.LogEvent($"Code parsed successfully. Hub Id {HubId}");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Registers the hub described by the cached "AddHubRequest", updates the cached hub list,
        /// and navigates to the replace or add success page. It is only called from the buttons of
        /// the already-set-up dialogs.
        /// </summary>
        async Task ProceedHubRegistration()
        {
            Logger.LogEvent($"Executing ProceedHubRegistration. Hub Id: {HubId}");
            // With no internet access, nothing happens: no dialog and no navigation.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    //display dialog, stop back navigation by user
                    using IProgressDialog dialog = _dialogs.Loading(LanguageResources.Saving);

                    // Reads the request stored by the verify step. If the key is missing,
                    // Akavache's read fails and the catch below handles it with the generic error.
                    AddHubRequest addHubRequest = await BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");

                    // call API after confirming all optional properties required for registering new hub
                    Logger.LogEvent($"Calling API to register new hub: {addHubRequest?.HubDetails?.HubId}");
                    // Reads registrationResult.ResultCode with no null check. A null result throws
                    // and is handled by the catch below.
                    var registrationResult = await _apiService.RegisterNewHub(addHubRequest);

                    switch (registrationResult.ResultCode)
                    {
                        case 0: //invalid
                            await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                            Logger.LogEvent($"Error adding hub: ResultCode {0} returned from API.  HubId: {addHubRequest?.HubDetails?.HubId}");
                            break;

                        case 5: //failed to remove old hub
                            await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredReplacingHub);
                            Logger.LogEvent($"Error adding hub: ResultCode {0} returned from API.  OldHubId: {addHubRequest?.HubToReplace?.HubId}.  NewHubId: {addHubRequest?.HubDetails?.HubId}");
                            break;

                        // A completed registration and a tenant registration waiting for the
                        // landlord share this path. They differ only in whether the replaced hub
                        // is removed and which success page opens.
                        case 1: //successfully added or resumed
                        case 4: // tenant - onboarding pending landlord acceptance

                            User user = await Authentication.GetUserFromCache();
                            // Falls back to an empty list both when the read fails and when it
                            // returns null, so the Add and Remove below always have a list.
                            List<Hub> hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>())) ?? new List<Hub>();

                            // Fills in fields on the returned hub before it is added to the cached
                            // list: connection state, the cached user's email (null if no user is
                            // cached), and the timezone name from the request.
                            registrationResult.HubDetails.ConnectionState = 1;
                            registrationResult.HubDetails.PrimaryUserEmail = user?.EmailAddress;
                            registrationResult.HubDetails.TimeZoneName = addHubRequest?.HubDetails?.TimeZoneName;
                            try
                            {
                                List<HubTimezone> timezones = await BlobCache.LocalMachine.GetObject<List<HubTimezone>>("Timezones").Catch(Observable.Return(new List<HubTimezone>()));
                                // Matches by turning the hub's numeric TimeZoneId into a string
                                // and comparing it with each cached timezone's Id. A missing
                                // "Timezones" entry gives an empty list and no match.
                                HubTimezone hubTimeZone = timezones.FirstOrDefault(x => x.Id == registrationResult.HubDetails.TimeZoneId.ToString());
                                // When a timezone matches, its display name, name and parsed Id
                                // are written onto the request's hub details. When none matches,
                                // the fixed values below are written instead.
                                if (hubTimeZone != null)
                                {
                                    if (addHubRequest?.HubDetails != null)
                                    {
                                        addHubRequest.HubDetails.Timezone = hubTimeZone.DisplayName;
                                        addHubRequest.HubDetails.TimeZoneName = hubTimeZone.TimeZone;
                                        addHubRequest.HubDetails.TimeZoneId = Convert.ToInt32(hubTimeZone.Id);
                                    }
                                }
                                else
                                {
                                    if (addHubRequest?.HubDetails != null)
                                    {
                                        addHubRequest.HubDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                        addHubRequest.HubDetails.TimeZoneName = "GMT Standard Time";
                                        addHubRequest.HubDetails.TimeZoneId = 48;
                                    }
                                }
                            }
                            catch
                            {
                                // Any failure while reading or parsing timezones also falls back
                                // to the same fixed values, so a cache or conversion error does
                                // not stop the registration.
                                if (addHubRequest?.HubDetails != null)
                                {
                                    addHubRequest.HubDetails.Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London";
                                    addHubRequest.HubDetails.TimeZoneName = "GMT Standard Time";
                                    addHubRequest.HubDetails.TimeZoneId = 48;
                                }
                            }

                            //only add the hub to cached list if it is not being replaced through service mode
                            if (addHubRequest?.HubToReplace is null || addHubRequest?.HubToReplace is not null && !addHubRequest.HubToReplace.UserHasAccessThroughServiceMode)
                            {
                                // A hub replaced through service mode is not added. For example,
                                // replacing A with B when the list is [A, C] gives [A, C, B]
                                // normally, and [A, C] when A was reached through service mode.
                                hubs.Add(registrationResult.HubDetails);
                            }

                            // The old hub's cached zones are dropped and the hub is removed from
                            // the list only when this is a replacement and the result is not 4.
                            // Continuing the example, [A, C, B] becomes [C, B], while a tenant
                            // result 4 leaves [A, C, B].
                            if (registrationResult.ResultCode != 4 && addHubRequest?.HubToReplace is not null)
                            {
                                await BlobCache.LocalMachine.InvalidateObject<List<Zone>>($"Zones{addHubRequest.HubToReplace.HubId}");
                                Hub hubToRemove = hubs.FirstOrDefault(x => x.HubId == addHubRequest.HubToReplace.HubId);
                                if (hubToRemove != null)
                                {
                                    hubs.Remove(hubToRemove);
                                }
                            }

                            // Writes the whole list back under "Hubs", which ExecuteNextCommand
                            // also reads for its already-have-access check.
                            await BlobCache.LocalMachine.InsertObject("Hubs", hubs);

                            //navigate to the replace success page only when a hub was replaced
                            if (registrationResult.ResultCode != 4 && addHubRequest?.HubToReplace is not null)
                            {
                                // Uses the same condition as the zone and list cleanup above, so
                                // the replace success page opens exactly when the old hub was
                                // removed.
                                Logger.LogEvent($"Hub replaced successfully.  Old HubID: {addHubRequest.HubToReplace.HubId}.  New HubID: {registrationResult.HubDetails.HubId}");
                                Dictionary<string, object> parameters = new Dictionary<string, object>
                                {
                                    { "oldHubId", addHubRequest.HubToReplace.HubId },
                                    { "newHubId", registrationResult.HubDetails.HubId }
                                };

                                await NavigationService.NavigateAsync("../ReplaceHubSuccess", parameters);
                            }
                            else
                            {
                                Logger.LogEvent($"Hub added successfully.  HubId: {registrationResult.HubDetails?.HubId}");
                                Dictionary<string, object> parameters = new Dictionary<string, object>
                                {
                                    { "hubId", registrationResult.HubDetails.HubId }
                                };

                                // Tenant results and plain adds both land on the add success page,
                                // with the new hub's ID.
                                await NavigationService.NavigateAsync("../AddHubSuccess", parameters);
                            }
                            break;
                        // Results 0, 2, 3 and any other code all show the generic add error and
                        // differ only in what is logged. Result 5 instead shows the
                        // replace-specific error.
                        case 2: // hub has another primary user
                            await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                            Logger.LogEvent($"Error adding hub: ResultCode {2} returned from API. Could not remove current primary user.  HubId: {addHubRequest?.HubDetails?.HubId}");
                            break;

                        case 3: // hub failed to be registered in IoT hub
                            await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                            Logger.LogEvent($"Error adding hub: ResultCode {3} returned from API.  Hub not registered in IoT hub.  HubId: {addHubRequest?.HubDetails?.HubId}");
                            break;

                        default:
                            await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredAddingHub);
                            Logger.LogEvent($"Error adding hub: invalid ResultCode returned from API.  HubId: {addHubRequest?.HubDetails?.HubId}");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Covers a missing cached request, a failed API call, a null result and
                    // navigation errors, all reported through HandleError with the generic add-hub
                    // message.
                    HandleError(ex, nameof(ProceedHubRegistration), nameof(AddHubVerifyPageViewModel), _dialogMessages.AddHub_ErrorOccurredAddingHub);
                }
            }
        }
    }
}
