/*
 * Collects advanced network settings for adding a hub and sends them to the hub: SSID, static IP,
 * gateway, subnet and DNS servers. On navigation, ApplyQueryAttributes can restore an
 * AddHubRequest from the Akavache in-memory cache, pick the page title from its connection type
 * and refresh the static IP summary label. Next validates the settings and, for Wifi, asks for a
 * password before opening the connecting dialog. On success it moves on to "AddHubName"; on
 * failure it shows a retry dialog that navigates back. The back, help, expand and next handlers
 * share the base CanNavigate flag: each clears it before working and restores it in finally, so
 * repeated taps are ignored while one runs.
 */
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System.Windows.Input;
using Akavache;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace FenvoVex.ViewModels
{
    public class AddHubAdvancedViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private ICommand helpCommand;
        private ICommand nextCommand;
        private ICommand expandSectionCommand;
        /// <summary>
        /// This class never assigns this action; when it is null, the expand handler skips it
        /// through the null-conditional invoke.
        /// </summary>
        private Action staticIPTitleTappedAction;
        /// <summary>
        /// Starts as an empty request so ConnectionType and the HubDetails lookups in log lines
        /// have an object to read before any cache load; loadFromCache replaces the whole instance.
        /// </summary>
        private AddHubRequest addHubRequest = new AddHubRequest();
        private bool isStaticIPVisible;
        /// <summary>
        /// Holds what the user edits, and is the object handed to the connecting dialog. Restoring
        /// from the cache replaces AddHubRequest but leaves this instance as it is.
        /// </summary>
        private HubNetworkSettings hubNetworkSettings = new HubNetworkSettings();
        private string title;
        /// <summary>
        /// Starts as Auto, the same text UpdateStaticIpDisplay produces when all five static fields
        /// are blank.
        /// </summary>
        private string staticIPLabelText = LanguageResources.Auto;
        /// <summary>
        /// Only when this is true does ValidateFields check the SSID at all.
        /// </summary>
        private bool allowSsidEntry;


        /// <summary>
        /// Each command is created once here. The property setters below raise change notifications
        /// only when the value actually differs.
        /// </summary>
        public AddHubAdvancedViewModel(INavigationService navigationService, IPopupService popupService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            HelpCommand = new Command(ExecuteHelpCommand);
            NextCommand = new Command(ExecuteNextCommand);
            ExpandSectionCommand = new Command(ExecuteExpandSectionCommand);
        }

        public ICommand HelpCommand
        {
            get => helpCommand;
            set
            {
                // Same guard as the other setters: assigning the same instance raises no
                // PropertyChanged, which keeps bindings from refreshing for nothing.
                if (Equals(helpCommand, value))
                    return;
                helpCommand = value;
                OnPropertyChanged();
            }
        }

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

        public ICommand ExpandSectionCommand
        {
            get => expandSectionCommand;
            set
            {
                if (Equals(expandSectionCommand, value))
                    return;
                expandSectionCommand = value;
                OnPropertyChanged();
            }
        }

        public Action StaticIPTitleTappedAction
        {
            get => staticIPTitleTappedAction;
            set
            {
                if (Equals(staticIPTitleTappedAction, value))
                    return;
                staticIPTitleTappedAction = value;
                OnPropertyChanged();
            }
        }

        public AddHubRequest AddHubRequest
        {
            get => addHubRequest;
            set
            {
                if (Equals(addHubRequest, value))
                    return;
                addHubRequest = value;
                OnPropertyChanged();
            }
        }

        public bool IsStaticIPVisible
        {
            get => isStaticIPVisible;
            set
            {
                if (isStaticIPVisible == value)
                    return;
                isStaticIPVisible = value;
                OnPropertyChanged();
            }
        }

        public HubNetworkSettings HubNetworkSettings
        {
            get => hubNetworkSettings;
            set
            {
                if (Equals(hubNetworkSettings, value))
                    return;
                hubNetworkSettings = value;
                OnPropertyChanged();
            }
        }

        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison, so a change that differs only in letter case still counts
                // and notifies.
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                OnPropertyChanged();
            }
        }

        public string StaticIPLabelText
        {
            get => staticIPLabelText;
            set
            {
                if (string.Equals(staticIPLabelText, value, StringComparison.Ordinal))
                    return;
                staticIPLabelText = value;
                OnPropertyChanged();
            }
        }

        public bool AllowSSIDEntry
        {
            get => allowSsidEntry;
            set
            {
                if (allowSsidEntry == value)
                    return;
                allowSsidEntry = value;
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// This is async void, so callers cannot await it. Properties fill in only after the cache
        /// read completes, and any exception escaping the try would go unobserved. The finally
        /// clears the dictionary after base processing, so the keys handled here are not left in
        /// it.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("allowSSIDEntry"))
                {
                    AllowSSIDEntry = parameters.GetValue<bool>("allowSSIDEntry");
                }
                if (parameters.ContainsKey("loadFromCache") && parameters.GetValue<bool>("loadFromCache"))
                {
                    // Akavache's GetObject throws KeyNotFoundException when the key is absent. The
                    // catch below logs it, Title stays unset and the wifiSSID step is skipped.
                    AddHubRequest AddHubRequestCache = await BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");
                    AddHubRequest = AddHubRequestCache;

                    // Any type other than Wifi, Ethernet included, gets the LAN title.
                    switch (AddHubRequest.ConnectionType)
                    {
                        case ConnectionType.Wifi:
                            Logger.LogEvent($"Hub connection type: Wifi. Hub Id: {AddHubRequest?.HubDetails?.HubId} ", this);
                            Title = LanguageResources.WifiSettings;
                            break;
                        default:
                            Logger.LogEvent($"Hub connection type: LAN. Hub Id: {AddHubRequest?.HubDetails?.HubId} ", this);
                            Title = LanguageResources.LanSettings;
                            break;
                    }

                    // Recomputes the label from the current HubNetworkSettings fields, which the
                    // cache load itself does not touch.
                    UpdateStaticIpDisplay();
                }
                // This runs after the cache load, and it writes straight into the existing
                // HubNetworkSettings.
                if (parameters.ContainsKey("wifiSSID"))
                {
                    var wifiSSID = parameters.GetValue<string>("wifiSSID");

                    HubNetworkSettings.SSID = wifiSSID;
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, this);
            }
            finally
            {
                parameters.Clear();
            }
        }

        /// <summary>
        /// For Ethernet, going back passes closeBLEConnection=true. For every other type the
        /// parameter dictionary stays null.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            Logger.LogEvent($"User pressed Next button. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    KeyboardHelper.HideKeyboard();
                    Dictionary<string, object> param = null;

                    // If AddHubRequest is null, the null-conditional gives null, which is not
                    // Ethernet, so param stays null.
                    if (AddHubRequest?.ConnectionType == ConnectionType.Ethernet)
                        param = new Dictionary<string, object>
                        {
                            {"closeBLEConnection", true }
                        };

                    Logger.LogEvent($"Navigating back from AddHubAdvancedViewModel, Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);
                    await NavigationService.GoBackAsync(param);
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
        /// Always opens InfoCardPage with the HelpAdvancedLanInfoCards list, whatever the
        /// connection type.
        /// </summary>
        private async void ExecuteHelpCommand(object obj)
        {
            Logger.LogEvent($"User pressed the help button. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>()
                    {
                        { "cardsList", InfoCardLists.HelpAdvancedLanInfoCards }
                    };
                    Logger.LogEvent($"Navigating to InfoCardPageViewModel Info card type: HelpAdvancedLanInfoCards. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);
                    await NavigationService.NavigateAsync("InfoCardPage", param, true);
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
        /// A null obj makes ToString throw NullReferenceException, which is caught and logged. Only
        /// "StaticIP" invokes the tap action, but the label is recomputed for any argument that
        /// gets past ToString.
        /// </summary>
        private void ExecuteExpandSectionCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    switch (obj.ToString())
                    {
                        case "StaticIP":
                            Logger.LogEvent($"User has pressed on expand/collapse StaticIP settings. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);
                            StaticIPTitleTappedAction?.Invoke();
                            break;
                        default:
                            break;
                    }
                    UpdateStaticIpDisplay();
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

        private void UpdateStaticIpDisplay()
        {
            Logger.LogEvent($"Executing UpdateStaticIpDisplay. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

            StaticIPLabelText =
                string.IsNullOrWhiteSpace(HubNetworkSettings.StaticIP) &&
                string.IsNullOrWhiteSpace(HubNetworkSettings.StaticIPGateway) &&
                string.IsNullOrWhiteSpace(HubNetworkSettings.StaticIPSubnet) &&
                string.IsNullOrWhiteSpace(HubNetworkSettings.DnsServer1) &&
                string.IsNullOrWhiteSpace(HubNetworkSettings.DnsServer2)
                ? LanguageResources.Auto
                : LanguageResources.StaticIP;
        }

        /// <summary>
        /// Validation runs first. A failure is only logged, and the user stays on the page. When
        /// validation passes, the switch handles Wifi and Ethernet only; any other connection type
        /// leaves the method without doing anything.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User pressed Next button. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ValidateFields())
                    {
                        switch (AddHubRequest.ConnectionType)
                        {
                            case ConnectionType.Wifi:
                                Logger.LogEvent($"Hub connection type: WiFi. Prompting for WiFi password. HubId: {AddHubRequest?.HubDetails?.HubId}", this);

                                // The popup result is cast to string, which is legal when it is
                                // null. A null or empty result skips connecting, so the user stays
                                // here with no password stored.
                                string entryText = (string)(await _popupService.ShowPopupAsync(new EntryDialog(LanguageResources.WifiPassword, string.Empty, LanguageResources.Cancel, LanguageResources.Connect,
                                    LanguageResources.Password, true, false, false)));
                                if (!string.IsNullOrEmpty(entryText))
                                {
                                    HubNetworkSettings.WifiPassword = entryText;

                                    Logger.LogEvent($"User entered WiFi password. Starting to send to hub. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

                                    // ShowConnectingToHub sets CanNavigate false again and then
                                    // true in its own finally. This method's finally restores it
                                    // once more afterwards.
                                    await ShowConnectingToHub(EConnectToHubDialogType.BLEWriteCharacteristics, HubNetworkSettings);
                                }

                                break;
                            case ConnectionType.Ethernet:
                                Logger.LogEvent($"Hub connection type: LAN. Starting connection to hub. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

                                await ShowConnectingToHub(EConnectToHubDialogType.BLEWriteCharacteristics, HubNetworkSettings);
                                break;
                        }
                    }
                    else
                    {
                        Logger.LogEvent($"Validation failed. HubId: {AddHubRequest?.HubDetails?.HubId}", this);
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
        /// A null popup result does nothing. Any result that is not a ConnectToHubPopupResult makes
        /// the cast throw, and that exception propagates to ExecuteNextCommand's catch.
        /// </summary>
        private async Task ShowConnectingToHub(EConnectToHubDialogType connectToHubDialogType, HubNetworkSettings hubNetworkSettings)
        {
            var connectionResult = (ConnectToHubPopupResult)await _popupService.ShowPopupAsync(new DialogConnectingToHub(connectToHubDialogType, hubNetworkSettings));

            if (connectionResult != null)
            {
                CanNavigate = false;
                try
                {
                    if (connectionResult.Result == EConnectToHubResult.ConnectionSucceeded)
                    {
                        Logger.LogEvent($"Connection to hub was successful. Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

                        var param = new Dictionary<string, object>()
                        {
                                { "loadFromCache", true }
                        };

                        // The close task is not awaited, so closing BLE connections runs alongside
                        // the navigation to AddHubName.
                        Task closeTask = CloseActiveBleConnectionsIfAny(true);

                        // loadFromCache=true is the same flag ApplyQueryAttributes looks for on
                        // this page.
                        await NavigationService.NavigateAsync("AddHubName", param, true);
                    }
                    else
                    {
                        // Any result other than ConnectionSucceeded lands here and is logged
                        // through the result's ToString.
                        Logger.LogEvent($"Connection to hub was unsuccessful. connectionResult: {connectionResult} Hub Id: {AddHubRequest?.HubDetails?.HubId}", this);

                        DialogConfig bleCantConnectDialog =
                            new DialogConfig(LanguageResources.CantConnectToHubBLETitle,
                                LanguageResources.CantConnectToHubDetail);
                        bleCantConnectDialog.CloseOnBackgroundClick = false;
                        bleCantConnectDialog.Image = "gr_pop_hub_error";
                        // There is a single button. Its action starts closing BLE connections
                        // without awaiting and picks the pageType from the connection type. It
                        // then navigates relatively: Wifi goes "../../" with AddHubWifi, and
                        // anything else goes "../" with AddHubLan.
                        bleCantConnectDialog.Buttons = new List<ButtonConfig>()
                        {
                                new ButtonConfig()
                                {
                                    Text = LanguageResources.TryAgainUppercase,
                                    ButtonStyle = EButtonStyleType.Primary,
                                    ButtonAction = async () =>
                                    {
                                        Task closeTask = CloseActiveBleConnectionsIfAny(true);

                                        // This is computed before the switch, so non-Wifi types,
                                        // Ethernet included, map to AddHubLan.
                                        var param = new Dictionary<string, object>
                                        {
                                            { "pageType", AddHubRequest.ConnectionType  == ConnectionType.Wifi ? AddEditHubBLEPageType.AddHubWifi : AddEditHubBLEPageType.AddHubLan }
                                        };

                                        switch (AddHubRequest.ConnectionType)
                                        {
                                            case ConnectionType.Wifi:
                                                Logger.LogEvent($"Cant connect to hub. Going back to BLE start. Hub Id: {AddHubRequest?.HubDetails?.HubId} Connection Type: Wifi", this);

                                                await NavigationService.NavigateAsync("../../", param, true);
                                                break;
                                            default:
                                                Logger.LogEvent($"Cant connect to hub. Going back to BLE start. Hub Id: {AddHubRequest?.HubDetails?.HubId} Connection Type: {AddHubRequest?.ConnectionType}", this);
                                                await NavigationService.NavigateAsync("../", param, true);
                                                break;
                                        }
                                    }
                                }
                        };

                        // This is awaited, so CanNavigate stays false until the dialog closes, and
                        // then the finally restores it.
                        await _popupService.ShowPopupAsync(new MessageDialog(bleCantConnectDialog));
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The SSID is validated only when entry is allowed and the SSID is null or empty;
        /// otherwise it passes. A non-empty SSID is therefore never run through ValidateProperty
        /// here.
        /// </summary>
        private bool ValidateFields()
        {
            Logger.LogEvent($"Executing ValidateFields. HubId: {AddHubRequest?.HubDetails?.HubId}", this);

            var ssidResult = false;
            if (AllowSSIDEntry && string.IsNullOrEmpty(HubNetworkSettings.SSID))
            {
                ssidResult = HubNetworkSettings.ValidateProperty(nameof(HubNetworkSettings.SSID));
            }
            else
            {
                ssidResult = true;
            }

            // This is evaluated even when the SSID check failed. The && chain short-circuits,
            // though: if StaticIP fails, the gateway, subnet and DNS fields are not validated on
            // this call.
            var ipResult =
                HubNetworkSettings.ValidateProperty(nameof(HubNetworkSettings.StaticIP)) &&
                HubNetworkSettings.ValidateProperty(nameof(HubNetworkSettings.StaticIPGateway)) &&
                HubNetworkSettings.ValidateProperty(nameof(HubNetworkSettings.StaticIPSubnet)) &&
                HubNetworkSettings.ValidateProperty(nameof(HubNetworkSettings.DnsServer1)) &&
                HubNetworkSettings.ValidateProperty(nameof(HubNetworkSettings.DnsServer2));

            // Both parts must pass. For example, a valid SSID with a failing subnet returns false,
            // and ExecuteNextCommand then only logs the failure.
            return ssidResult && ipResult;
        }
    }
}
