/*
 * Edits a hub's network settings (LAN or Wi-Fi, SSID, and static IP and DNS fields) and hands them
 * to a connecting dialog that writes them to the hub. Settings and a chosen SSID arrive through
 * ApplyQueryAttributes. ExpandSectionCommand switches the connection type, opens the Wi-Fi list,
 * or calls back into the view. NextCommand validates, asks for a Wi-Fi password when needed, and
 * shows the connecting dialog. On success the app pops three pages; otherwise a retry dialog is
 * shown. Every command handler, back included, uses CanNavigate as a re-entry guard: it is cleared
 * on entry and restored in finally.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    public class EditHubNetworkViewModel : BaseViewModel
    {
        readonly DialogMessages _dialogMessages;

        public EditHubNetworkViewModel(INavigationService navigationService, IPopupService popupService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;

            // Each command is built once here; the setters raise change notifications only when a
            // different instance is assigned, so bindings see any replacement.
            HelpCommand = new Command(ExecuteHelpCommand);
            NextCommand = new Command(ExecuteNextCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            ExpandSectionCommand = new Command(ExecuteExpandSectionCommand);
        }

        #region Commands

        ICommand helpCommand;
        public ICommand HelpCommand
        {
            get { return helpCommand; }
            set { if (Equals(helpCommand, value)) return; helpCommand = value; OnPropertyChanged(); }
        }

        ICommand nextCommand;
        public ICommand NextCommand
        {
            get { return nextCommand; }
            set { if (Equals(nextCommand, value)) return; nextCommand = value; OnPropertyChanged(); }
        }

        ICommand closeCommand;
        public ICommand CloseCommand
        {
            get { return closeCommand; }
            set { if (Equals(closeCommand, value)) return; closeCommand = value; OnPropertyChanged(); }
        }

        ICommand expandSectionCommand;
        public ICommand ExpandSectionCommand
        {
            get => expandSectionCommand;
            set { if (Equals(expandSectionCommand, value)) return; expandSectionCommand = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// The view assigns this action. ExpandSectionCommand calls it when the "StaticIP" section
        /// is tapped, and a null value is simply skipped by the null-conditional call.
        /// </summary>
        Action staticIPTitleTappedAction;
        public Action StaticIPTitleTappedAction
        {
            get => staticIPTitleTappedAction;
            set { if (Equals(staticIPTitleTappedAction, value)) return; staticIPTitleTappedAction = value; OnPropertyChanged(); }
        }

        #endregion Commands

        #region Bindable Properties

        /// <summary>
        /// Starts as an empty instance so bindings, the label check and validation have an object
        /// before navigation supplies one.
        /// </summary>
        HubNetworkSettings hubNetworkSettings = new HubNetworkSettings();
        public HubNetworkSettings HubNetworkSettings
        {
            get => hubNetworkSettings;
            set { if (Equals(hubNetworkSettings, value)) return; hubNetworkSettings = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Shows Auto until UpdateStaticIpDisplay finds any static address or DNS field filled in.
        /// </summary>
        string staticIPLabelText = LanguageResources.Auto;
        public string StaticIPLabelText
        {
            get => staticIPLabelText;
            set { if (string.Equals(staticIPLabelText, value, StringComparison.Ordinal)) return; staticIPLabelText = value; OnPropertyChanged(); }
        }

        bool isStaticIPVisible;
        public bool IsStaticIPVisible
        {
            get => isStaticIPVisible;
            set { if (isStaticIPVisible == value) return; isStaticIPVisible = value; OnPropertyChanged(); }
        }

        #endregion Bindable Properties

        #region Overrides

        /// <summary>
        /// Handles two entries: the first arrival with full settings, and a return from the Wi-Fi
        /// list carrying only an SSID. The SSID is written into the current settings object rather
        /// than replacing it, so the other edits are kept.
        /// </summary>
        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                if (parameters.ContainsKey("networkSettings"))
                {
                    var networkSettings = parameters.GetValue<HubNetworkSettings>("networkSettings");
                    HubNetworkSettings = networkSettings;
                    // Recomputed after the settings object is replaced, so the label matches the
                    // incoming static values.
                    UpdateStaticIpDisplay();
                }
                //navigation coming from SSID list page
                if (parameters.ContainsKey("wifiSSID"))
                {
                    var ssid = parameters.GetValue<string>("wifiSSID");
                    HubNetworkSettings.SSID = ssid;
                }
            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
            finally
            {
                // Runs in finally, so the dictionary is emptied whether or not reading a value
                // threw.
                parameters.Clear();
            }
        }

        /// <summary>
        /// A back press tells the previous page to close the BLE connection through the
        /// "closeBLEConnection" flag. A second press while the navigation is awaited is ignored
        /// because CanNavigate is false.
        /// </summary>
        public async override void ExecuteBackCommandAsync(object obj)
        {
            Logger.LogEvent("User has pressed the back button", this);

            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                KeyboardHelper.HideKeyboard();

                var param = new Dictionary<string, object>
                {
                    { "closeBLEConnection", true },
                };

                Logger.LogEvent("Navigating back from EditHubNetworkViewModel", this);
                await NavigationService.GoBackAsync(param);

            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
        #endregion Overrides

        #region Private Methods

        /// <summary>
        /// Opens the info card page with this screen's card list; the guard keeps repeated taps
        /// from stacking pages.
        /// </summary>
        async void ExecuteHelpCommand(object obj)
        {
            Logger.LogEvent("User has pressed the help button", this);
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                var param = new Dictionary<string, object>
                {
                    { "cardsList",  InfoCardLists.EditHubNetworkInfoCards}
                };

                Logger.LogEvent($"Navigating to InfoCardPageViewModel Info card type: {nameof(InfoCardLists.EditHubNetworkInfoCards)}.", this);
                await NavigationService.NavigateAsync("InfoCardPage", param);
            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// obj carries the tapped section name: "ConnectionType", "SSID" or "StaticIP". Any other
        /// value runs no branch but still refreshes the static IP label.
        /// </summary>
        async void ExecuteExpandSectionCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the expand/collapse section button. Section tapped: {obj}", this);
            if (!CanNavigate) return;
            CanNavigate = false;

            try
            {
                if (obj.ToString() == "ConnectionType")
                {
                    DialogConfig contextDialogConfig = new DialogConfig();
                    var dialogItems = new List<ButtonConfig>();

                    dialogItems.Add(new ButtonConfig
                    {
                        Text = LanguageResources.Lan,
                        ButtonAction = () =>
                        {
                            // Picking LAN also clears the SSID and Wi-Fi password, so no Wi-Fi
                            // credentials remain in the settings passed on with an Ethernet setup.
                            HubNetworkSettings.ConnectionType = ConnectionType.Ethernet;
                            HubNetworkSettings.SSID = string.Empty;
                            HubNetworkSettings.WifiPassword = string.Empty;
                            return Task.CompletedTask;
                        }
                    });

                    dialogItems.Add(new ButtonConfig
                    {
                        Text = LanguageResources.WiFi,
                        ButtonAction = () =>
                        {
                            // Picking Wi-Fi leaves any existing SSID and password as they are.
                            HubNetworkSettings.ConnectionType = ConnectionType.Wifi;
                            return Task.CompletedTask;
                        }
                    });
                    contextDialogConfig.Buttons = dialogItems;
                    // The connection type changes only if the user taps one of the two buttons
                    // inside this popup.
                    await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
                }
                else if (obj.ToString() == "SSID")
                {
                    // The flag asks the Wi-Fi list to return the chosen network to this page,
                    // where it is read as "wifiSSID" in ApplyQueryAttributes.
                    var param = new Dictionary<string, object>
                    {
                        { "returnSelectedNetworkToPreviousPage",  true}
                    };
                    await NavigationService.NavigateAsync("WifiList", param);
                }
                else if (obj.ToString() == "StaticIP")
                {
                    StaticIPTitleTappedAction?.Invoke();
                }

                // Runs after every branch, including unknown section names.
                UpdateStaticIpDisplay();
            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        void UpdateStaticIpDisplay()
        {
            bool hasAny =
                !string.IsNullOrWhiteSpace(HubNetworkSettings.StaticIP) ||
                !string.IsNullOrWhiteSpace(HubNetworkSettings.StaticIPGateway) ||
                !string.IsNullOrWhiteSpace(HubNetworkSettings.StaticIPSubnet) ||
                !string.IsNullOrWhiteSpace(HubNetworkSettings.DnsServer1) ||
                !string.IsNullOrWhiteSpace(HubNetworkSettings.DnsServer2);

            StaticIPLabelText = hasAny ? LanguageResources.StaticIP : LanguageResources.Auto;
        }

        async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent("User has pressed the next button", this);
            if (!CanNavigate)
                return;

            CanNavigate = false;

            try
            {
                // Returning here still runs finally, so CanNavigate is restored after a failed
                // validation.
                if (!ValidateFields())
                    return;

                switch (HubNetworkSettings.ConnectionType)
                {
                    case ConnectionType.Wifi:
                        // The popup result is cast to string. A null or empty result counts as
                        // cancel, and the user simply stays on the page without connecting.
                        var entryText = (string)await _popupService.ShowPopupAsync(new EntryDialog(LanguageResources.WifiPassword, string.Empty, LanguageResources.Cancel, LanguageResources.Connect, LanguageResources.Password, true));

                        if (!string.IsNullOrEmpty(entryText))
                        {
                            HubNetworkSettings.WifiPassword = entryText;
                            await ShowConnectingToHub(EConnectToHubDialogType.BLEWriteCharacteristics, HubNetworkSettings);
                        }

                        break;
                    // Ethernet needs no password prompt and goes straight to the connecting
                    // dialog.
                    case ConnectionType.Ethernet:
                        Logger.LogEvent("Navigating to DialogConnectingToHub. Connection Type: Ethernet", this);
                        await ShowConnectingToHub(EConnectToHubDialogType.BLEWriteCharacteristics, HubNetworkSettings);
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Shows the dialog that writes the settings over BLE. A null result ends here with no
        /// navigation. Success closes BLE and pops three pages. Any other result shows a retry
        /// dialog.
        /// </summary>
        async Task ShowConnectingToHub(EConnectToHubDialogType connectToHubDialogType, HubNetworkSettings hubNetworkSettings)
        {
            var result = (ConnectToHubPopupResult)await _popupService.ShowPopupAsync(new DialogConnectingToHub(connectToHubDialogType, hubNetworkSettings));
            if (result != null)
            {
                // Cleared again so taps are blocked while the result is handled. This finally
                // re-enables navigation before the calling command's own finally runs.
                CanNavigate = false;

                try
                {
                    var connectionResult = result.Result;
                    if (connectionResult == EConnectToHubResult.ConnectionSucceeded)
                    {
                        // The close task is not awaited, so navigation starts without waiting for
                        // the BLE connection to finish closing.
                        var closeTask = CloseActiveBleConnectionsIfAny(true);

                        // Each "../" segment goes back one level, so this route returns three
                        // pages up the stack.
                        await NavigationService.NavigateAsync("../../../");
                    }
                    else
                    {
                        var bleCantConnectDialog = new DialogConfig(LanguageResources.CantConnectToHubBLETitle, LanguageResources.CantConnectToHubDetail)
                        {
                            CloseOnBackgroundClick = false,
                            Image = "gr_pop_hub_error"
                        };

                        var buttons = new List<ButtonConfig>();

                        buttons.Add(new ButtonConfig
                        {
                            Text = LanguageResources.TryAgainUppercase,
                            ButtonAction = async () =>
                            {
                                // Try again returns to the previous page with the EditHub page
                                // type, after starting an unawaited BLE close.
                                var param = new Dictionary<string, object>
                                {
                                    { "pageType",  AddEditHubBLEPageType.EditHub},
                                };

                                Logger.LogEvent("Navigating back from EditHubNetworkViewModel", this);

                                var closeTask = CloseActiveBleConnectionsIfAny(true);

                                await NavigationService.GoBackAsync(param);
                            }
                        });

                        bleCantConnectDialog.Buttons = buttons;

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
        /// The SSID is checked only when Wi-Fi is selected and the SSID is empty. In that case the
        /// validation result of the SSID property decides. Every other case counts as a valid SSID.
        /// </summary>
        bool ValidateFields()
        {
            bool ssidValid = false;
            bool staticIPSettingsValid = false;

            if (HubNetworkSettings.ConnectionType == ConnectionType.Wifi && string.IsNullOrEmpty(HubNetworkSettings.SSID))
            {
                Logger.LogEvent("User has not entered a valid ssid: SSID is null", this);
                ssidValid = HubNetworkSettings.ValidateProperty("SSID");
            }
            else
            {
                Logger.LogEvent("User has  entered a valid ssid.", this);
                ssidValid = true;
            }

            // The && chain stops at the first failing field, so fields after it are not validated
            // in that pass. For example, a bad StaticIP skips the gateway, subnet and DNS checks.
            staticIPSettingsValid = HubNetworkSettings.ValidateProperty("StaticIP")
                && HubNetworkSettings.ValidateProperty("StaticIPGateway")
                && HubNetworkSettings.ValidateProperty("StaticIPSubnet")
                && HubNetworkSettings.ValidateProperty("DnsServer1")
                && HubNetworkSettings.ValidateProperty("DnsServer2");

            Logger.LogEvent(staticIPSettingsValid ? "User has entered valid static ip settings" : "User has enter invalid static ip settings", this);

            return ssidValid && staticIPSettingsValid;
        }

        /// <summary>
        /// Asks for confirmation before leaving. The No button has no action and only dismisses the
        /// dialog.
        /// </summary>
        async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button", this);
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                var confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel);
                var confirmCancelButtons = new List<ButtonConfig>();

                confirmCancelButtons.Add(new ButtonConfig { Text = LanguageResources.No });

                confirmCancelButtons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Yes,
                    ButtonStyle = EButtonStyleType.Primary,
                    ButtonAction = async () =>
                    {
                        // Yes starts closing BLE without awaiting it, then goes back with no
                        // parameters, unlike the back button, which passes closeBLEConnection.
                        var closeTask = CloseActiveBleConnectionsIfAny(true);

                        Logger.LogEvent("Navigating back from EditHubNetworkViewModel", this);

                        await NavigationService.GoBackAsync();
                    }
                });

                confirmCancelDialog.Buttons = confirmCancelButtons;
                await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
            }
            catch (Exception ex)
            {
                ex.LogException(this);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        #endregion Private Methods
    }
}
