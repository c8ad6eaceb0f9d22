/*
 * Runs a Bluetooth hub-connection wizard page with three steps, each shown or hidden by a bound
 * visibility flag. Step 0 asks for location permission, step 1 is the before-you-begin step, and
 * step 2 starts the Bluetooth check. ApplyQueryAttributes reads the hub id and page type from the
 * navigation parameters, then sets the title and text. It may also move the page to step 0.
 * NextCommand moves through the steps, and from step 2 it checks Bluetooth permission and adapter
 * state. It then shows a connecting popup whose result picks the next page or an error dialog.
 * Each command clears the inherited CanNavigate flag while it runs, so taps made during an
 * operation are ignored.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Devices;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// View model for the hub Bluetooth page; the page type passed in navigation decides which flow
    /// it serves after a successful connection.
    /// </summary>
    public class AddEditHubBLEViewModel : BaseViewModel
    {
        /// <summary>
        /// Source of the canned messages passed to ShowSimpleDialogMessage for Bluetooth failures.
        /// </summary>
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Used to check whether a device is still connected before closing, and to turn read
        /// Bluetooth parameters into network settings for the edit flow.
        /// </summary>
        private readonly BleService _bleService;

        /// <summary>
        /// Set from the "hubId" parameter and used only in log text; stays null if the parameter
        /// never arrives.
        /// </summary>
        private string _hubId;
        /// <summary>
        /// Becomes true once CheckBluetooth subscribes BluetoothStateChanged, so OnNavigatedFrom
        /// knows it has a handler to remove.
        /// </summary>
        private bool _clearHandlers;

        #region Commands

        private ICommand _closeCommand;
        /// <summary>
        /// Bound by the view; the setter raises a change only when a different command instance is
        /// assigned.
        /// </summary>
        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value)) return;
                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        private ICommand _nextCommand;
        public ICommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value)) return;
                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        private ICommand _myLightIsNotBlueCommand;
        public ICommand MyLightIsNotBlueCommand
        {
            get => _myLightIsNotBlueCommand;
            set
            {
                if (Equals(_myLightIsNotBlueCommand, value)) return;
                _myLightIsNotBlueCommand = value;
                OnPropertyChanged(nameof(MyLightIsNotBlueCommand));
            }
        }

        #endregion

        /// <summary>
        /// The three commands are created once here; back handling comes from the base class
        /// through the overridden ExecuteBackCommandAsync.
        /// </summary>
        public AddEditHubBLEViewModel(
            INavigationService navigationService,
            IPopupService popupService,
            DialogMessages dialogMessages,
            BleService bleService)
            : base(navigationService, popupService)
        {
            _bleService = bleService;
            _dialogMessages = dialogMessages;
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            MyLightIsNotBlueCommand = new Command(ExecuteMyLightIsNotBlueCommand);
        }

        #region Properties

        /// <summary>
        /// Defaults to AddHubLan until a "pageType" parameter arrives. It decides the title, the
        /// back button, the confirm text on close, the connection dialog type and the page opened
        /// after a successful connection.
        /// </summary>
        private AddEditHubBLEPageType _pageType = AddEditHubBLEPageType.AddHubLan;
        
        /// <summary>
        /// Hidden by default; ApplyQueryAttributes and the step changes decide when the view shows
        /// a back button.
        /// </summary>
        private bool _isBackVisible;
        public bool IsBackVisible 
        {
            get => _isBackVisible;
            set
            {
                if (_isBackVisible == value) return;
                _isBackVisible = value;
                OnPropertyChanged(nameof(IsBackVisible));
            }
        }

        /// <summary>
        /// Step 0 is the location-permission step; it starts hidden and is shown only when
        /// ApplyQueryAttributes finds permission not granted.
        /// </summary>
        private bool _isStep0Visible;
        public bool IsStep0Visible
        {
            get => _isStep0Visible;
            set
            {
                if (_isStep0Visible == value) return;
                _isStep0Visible = value;
                OnPropertyChanged(nameof(IsStep0Visible));
            }
        }

        /// <summary>
        /// Step 1 is the first visible step by default; every step change in this class sets the
        /// flags together so one step shows at a time.
        /// </summary>
        private bool _isStep1Visible = true;
        public bool IsStep1Visible
        {
            get => _isStep1Visible;
            set
            {
                if (_isStep1Visible == value) return;
                _isStep1Visible = value;
                OnPropertyChanged(nameof(IsStep1Visible));
            }
        }

        /// <summary>
        /// Step 2 is the step whose Next button starts the Bluetooth check.
        /// </summary>
        private bool _isStep2Visible;
        public bool IsStep2Visible
        {
            get => _isStep2Visible;
            set
            {
                if (_isStep2Visible == value) return;
                _isStep2Visible = value;
                OnPropertyChanged(nameof(IsStep2Visible));
            }
        }

        /// <summary>
        /// The default title matches the default AddHubLan page type, so the page reads right
        /// before parameters arrive.
        /// </summary>
        private string _title = LanguageResources.BTConnection;
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        
        /// <summary>
        /// Detail text of step 1; the Wi-Fi flow swaps in its own text, and other flows use this
        /// default.
        /// </summary>
        private string _step1Detail = LanguageResources.BLEDefaultBeforeYouBeginDetail;
        public string Step1Detail
        {
            get => _step1Detail;
            set
            {
                if (string.Equals(_step1Detail, value, StringComparison.Ordinal)) return;
                _step1Detail = value;
                OnPropertyChanged(nameof(Step1Detail));
            }
        }

        #endregion

        /// <summary>
        /// Runs as async void, so the caller does not wait for the permission prompt below.
        /// Exceptions are logged here rather than thrown, and the step flags may change after the
        /// page is already showing.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                // A missing "hubId" leaves the previous value, which is null on a new instance.
                if (parameters.ContainsKey("hubId"))
                {
                    _hubId = parameters.GetValue<string>("hubId");
                }

                if (parameters.ContainsKey("pageType"))
                {
                    _pageType = parameters.GetValue<AddEditHubBLEPageType>("pageType");

                    // Location permission is only checked on Android and on iOS 13 or later; other
                    // platforms stay on step 1.
                    if (DeviceInfo.Platform == DevicePlatform.Android || (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version >= new Version(13, 0)))
                    {
                        // This call may prompt the user, and any status other than Granted counts
                        // as not enabled.
                        bool appLocationServicesEnabled = await PermissionsExtension.CheckAndRequestLocationPermission() == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted;

                        // When permission is missing, the wizard starts at step 0 so NextCommand
                        // can ask for it again.
                        if (!appLocationServicesEnabled)
                        {
                            IsStep0Visible = true;
                            IsStep1Visible = false;
                            IsStep2Visible = false;
                        }
                    }

                    // Only the page type chooses the texts below. Wi-Fi and LAN adding show a back
                    // button; any other type, such as editing, hides it.
                    switch (_pageType)
                    {
                        case AddEditHubBLEPageType.AddHubWifi:
                            Title = LanguageResources.WiFiSetup;
                            Step1Detail = LanguageResources.BLEWifiBeforeYouBeginDetail;
                            IsBackVisible = true;
                            break;
                        case AddEditHubBLEPageType.AddHubLan:
                            Title = LanguageResources.BTConnection;
                            Step1Detail = LanguageResources.BLEDefaultBeforeYouBeginDetail;
                            IsBackVisible = true;
                            break;
                        default:
                            Title = LanguageResources.HubConnection;
                            Step1Detail = LanguageResources.BLEDefaultBeforeYouBeginDetail;
                            IsBackVisible = false;
                            break;
                    }
                }

                // A true "closeBLEConnection" flag drops any open Bluetooth connection on arrival;
                // a missing key or false leaves it open.
                if (parameters.ContainsKey("closeBLEConnection") && parameters.GetValue<bool>("closeBLEConnection"))
                {
                    await CloseActiveBleConnectionsIfAny(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Cleared in finally, even after an exception, so later reads of this dictionary
                // find no values to apply again.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Removes the Bluetooth state handler only if CheckBluetooth added it; any error while
        /// detaching is swallowed so leaving the page is never blocked.
        /// </summary>
        public override void OnNavigatedFrom()
        {
            base.OnNavigatedFrom();
            try
            {
                if (_clearHandlers)
                {
                    if (CrossBluetoothLE.Current.Adapter != null)
                    {
                        CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// From step 2 the back action returns to step 1 inside the page; from step 0 or 1 it
        /// leaves the page. In edit mode step 1 hides the back button again, as
        /// ApplyQueryAttributes set it on arrival.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before any await so a second tap is ignored until finally sets it back.
                CanNavigate = false;

                try
                {
                    if (IsStep2Visible)
                    {
                        IsStep2Visible = false;
                        IsStep1Visible = true;

                        if (_pageType == AddEditHubBLEPageType.EditHub)
                        {
                            IsBackVisible = false;
                        }
                    }
                    else
                    {
                        Logger.LogEvent("Navigating back from AddEditHubBLEViewModel", this);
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
        /// Opens the info card page with the help cards for a light that is not blue, guarded by
        /// CanNavigate like the other commands.
        /// </summary>
        private async void ExecuteMyLightIsNotBlueCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new Dictionary<string, object>
                    {
                        {"cardsList", InfoCardLists.HelpBLELightIsNotBlue}
                    };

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
        /// Asks for confirmation before leaving. On Yes it drops any connected device and discards
        /// cached AddHubRequest objects. Edit mode then goes back one page; the add flows return to
        /// the root with tab 0 selected. Choosing No only closes the dialog.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Edit mode uses the generic cancel text and a single-step back; the add flows
                    // use the add-hub text and return to the root.
                    if (_pageType == AddEditHubBLEPageType.EditHub)
                    {
                        var confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel);
                        var confirmCancelButtons = new List<ButtonConfig>
                        {
                            new ButtonConfig {Text = LanguageResources.No },
                            new ButtonConfig
                            {
                                Text = LanguageResources.Yes,
                                ButtonStyle = EButtonStyleType.Primary,
                                ButtonAction = async () =>
                                {
                                    // Disconnects only when the service reports a connected
                                    // device.
                                    if (_bleService.IsADeviceConnected())
                                    {
                                        await CloseActiveBleConnectionsIfAny(true);
                                    }
                                    // Drops every AddHubRequest held in Akavache's in-memory
                                    // cache, so the abandoned setup data is gone.
                                    await Akavache.BlobCache.InMemory.InvalidateAllObjects<AddHubRequest>();
                                    Logger.LogEvent("Navigating back from AddEditHubBLEViewModel", this);
                                    await NavigationService.GoBackAsync();
                                }
                            }
                        };

                        confirmCancelDialog.Buttons = confirmCancelButtons;
                        await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
                    }
                    else
                    {
                        var confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureCancelAddHubDetail);
                        var confirmCancelButtons = new List<ButtonConfig>
                        {
                            new ButtonConfig {Text = LanguageResources.No },
                            new ButtonConfig
                            {
                                Text = LanguageResources.Yes,
                                ButtonStyle = EButtonStyleType.Primary,
                                ButtonAction = async () =>
                                {
                                    // Same disconnect check as the edit branch.
                                    if (_bleService.IsADeviceConnected())
                                    {
                                        await CloseActiveBleConnectionsIfAny(true);
                                    }
                                    await Akavache.BlobCache.InMemory.InvalidateAllObjects<AddHubRequest>();
                                    Logger.LogEvent("Going back to root", this);
                                    // The "selectedTab" value 0 is passed to the root page along
                                    // with the return.
                                    await NavigationService.GoBackToRootAsync(new Dictionary<string, object>() { { "selectedTab", 0 } });
                                }
                            }
                        };

                        confirmCancelDialog.Buttons = confirmCancelButtons;
                        await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
                    }
                }
                finally
                {
                    // Restored once the popup call returns, whichever button was chosen.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Advances the wizard by the step name passed from the view: "Step0", "Step1" or "Step2".
        /// Any other string changes nothing. A null parameter throws in ToString, and the catch
        /// logs it.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    string commandParam = obj.ToString();

                    if (commandParam == "Step0")
                    {
                        // On Android and iOS 13 or later, moving past step 0 needs both the
                        // device-wide location service and the app permission; other platforms go
                        // straight to step 1.
                        if (DeviceInfo.Platform == DevicePlatform.Android || (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version >= new Version(13, 0)))
                        {
                            // When device-wide location is off, the else branch asks the platform
                            // to enable it and the page stays on step 0, so the user taps Next
                            // again afterwards.
                            if (PartialMethods.LocationService.IsGlobalLocationServiceEnabled())
                            {
                                bool permissionOk = false;
                                // This call may show the system permission prompt again.
                                var permissionStatus = await PermissionsExtension.CheckAndRequestLocationPermission();

                                if (permissionStatus == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
                                {
                                    permissionOk = true;
                                }

                                if (permissionOk)
                                {
                                    IsStep0Visible = false;
                                    IsStep1Visible = true;
                                    IsStep2Visible = false;
                                    IsBackVisible = true;
                                }
                                else
                                {
                                    // A denied permission keeps step 0 visible and offers a
                                    // shortcut to the app's settings page.
                                    var bleDialogConfig = new DialogConfig(LanguageResources.EnableLocationServicesTitle, LanguageResources.EnableLocationServicesDetail);
                                    // The dialog only closes through one of its buttons, not by
                                    // tapping outside it.
                                    bleDialogConfig.CloseOnBackgroundClick = false;
                                    var bleButtons = new List<ButtonConfig>
                                    {
                                        new ButtonConfig { Text = LanguageResources.NotNow },
                                        new ButtonConfig
                                        {
                                            Text = LanguageResources.Settings,
                                            ButtonStyle = EButtonStyleType.Primary,
                                            ButtonAction = () =>
                                            {
                                                // ButtonAction expects a task, so the synchronous
                                                // settings call returns a completed one.
                                                Microsoft.Maui.ApplicationModel.AppInfo.Current.ShowSettingsUI();
                                                return Task.CompletedTask;
                                            }
                                        }
                                    };
                                    bleDialogConfig.Buttons = bleButtons;
                                    await _popupService.ShowPopupAsync(new MessageDialog(bleDialogConfig));
                                }
                            }
                            else
                            {
                                PartialMethods.LocationService.EnableLocationService();
                            }
                        }
                        else
                        {
                            IsStep0Visible = false;
                            IsStep1Visible = true;
                            IsStep2Visible = false;
                            IsBackVisible = true;
                        }
                    }
                    else if (commandParam == "Step1")
                    {
                        // Step 1 only switches the visible step; nothing is checked here.
                        IsStep0Visible = false;
                        IsStep1Visible = false;
                        IsStep2Visible = true;
                        IsBackVisible = true;
                    }
                    else if (commandParam == "Step2")
                    {
                        // Step 2 hands over to CheckBluetooth, which holds the connection flow;
                        // CanNavigate stays false until it finishes.
                        await CheckBluetooth();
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
        /// A denied Bluetooth permission is treated like Bluetooth being off. When permission is
        /// granted, On starts the connection and Off shows the enable message. Any other state
        /// subscribes to state changes, so a later On or Off continues the flow.
        /// </summary>
        private async Task CheckBluetooth()
        {
            if (await PartialMethods.BluetoothExtension.RequestPermissionAsync() == Microsoft.Maui.ApplicationModel.PermissionStatus.Granted)
            {
                // Waits here while the adapter still reports Unknown, so the state tested below is
                // never Unknown.
                var state = await GetBluetoothState(CrossBluetoothLE.Current);

                if (state == BluetoothState.Off)
                {
                    Logger.LogEvent("Bluetooth is off.  Hub ID: " + _hubId + ".", this);
                    await BluetoothIsOff();
                }
                else if (state == BluetoothState.On)
                {
                    Logger.LogEvent("Bluetooth is on.  Hub ID: " + _hubId + ".", this);
                    await BluetoothIsOn();
                }
                else
                {
                    // Removing before adding keeps a single subscription when Next is tapped
                    // several times.
                    CrossBluetoothLE.Current.StateChanged -= BluetoothStateChanged;
                    CrossBluetoothLE.Current.StateChanged += BluetoothStateChanged;
                    _clearHandlers = true;
                }
            }
            else
            {
                Logger.LogEvent("Permission for bluetooth is denied.  Appliance ID: " + _hubId + ".", this);
                await BluetoothIsOff();
            }
        }

        /// <summary>
        /// Stays subscribed after it runs, so each later switch to On starts the connection popup
        /// again until OnNavigatedFrom removes it. States other than On and Off are ignored.
        /// </summary>
        private async void BluetoothStateChanged(object sender, BluetoothStateChangedArgs e)
        {
            switch (e.NewState)
            {
                case BluetoothState.Off:
                    Logger.LogEvent("Bluetooth is off.  Hub ID: " + _hubId + ".", this);
                    await BluetoothIsOff();
                    break;
                case BluetoothState.On:
                    Logger.LogEvent("Bluetooth is on.  Hub ID: " + _hubId + ".", this);
                    await BluetoothIsOn();
                    break;
            }
        }

        /// <summary>
        /// Returns the adapter state at once when it is known. When the state is Unknown, it waits
        /// for the first StateChanged event and returns that event's new state. For example,
        /// Unknown followed by an event with NewState On returns On. The task stays pending until
        /// such an event arrives.
        /// </summary>
        private Task<BluetoothState> GetBluetoothState(IBluetoothLE ble)
        {
            var tcs = new TaskCompletionSource<BluetoothState>();

            if (ble.State != BluetoothState.Unknown)
            {
                tcs.SetResult(ble.State);
            }
            else
            {
                EventHandler<BluetoothStateChangedArgs> handler = null;
                handler = (o, e) =>
                {
                    // The handler removes itself before completing, so a second event cannot call
                    // SetResult on an already completed source, which would throw.
                    CrossBluetoothLE.Current.StateChanged -= handler;
                    tcs.SetResult(e.NewState);
                };
                CrossBluetoothLE.Current.StateChanged += handler;
            }

            return tcs.Task;
        }

        /// <summary>
        /// Shows the connecting popup and acts on its result. Edit mode asks the popup to bond and
        /// read the hub's parameters; the add flows only bond. Each failure result maps to its own
        /// message dialog.
        /// </summary>
        private async Task BluetoothIsOn()
        {
            try
            {
                var connectionType = _pageType == AddEditHubBLEPageType.EditHub ? EConnectToHubDialogType.BLEBondAndRead : EConnectToHubDialogType.BLEBonding;
                var param = new Dictionary<string, object> { { "connectToHubDialogType", connectionType } };

                // The popup returns an object that is cast to the result type; a null result skips
                // all handling below.
                var connectionResult = (ConnectToHubPopupResult)await _popupService.ShowPopupAsync(new DialogConnectingToHub(connectionType));

                if (connectionResult != null)
                {
                    try
                    {
                        // Blocks navigation while the result is handled. When called from the
                        // state-change handler, no command has already set this guard.
                        CanNavigate = false;

                        switch (connectionResult.Result)
                        {
                            case EConnectToHubResult.ConnectionSucceeded:

                                // On success the Wi-Fi flow opens the network list, and the LAN
                                // flow opens the advanced page with "loadFromCache" set to true.
                                if (_pageType == AddEditHubBLEPageType.AddHubWifi)
                                {
                                    await NavigationService.NavigateAsync("WifiList");
                                }
                                else if (_pageType == AddEditHubBLEPageType.AddHubLan)
                                {
                                    var loadFromCacheParam = new Dictionary<string, object> { { "loadFromCache", true } };
                                    await NavigationService.NavigateAsync("AddHubAdvanced", loadFromCacheParam);
                                }
                                else
                                {
                                    // The edit flow only moves on when parameters were read. They
                                    // are mapped to network settings and passed on; without them
                                    // the page stays where it is.
                                    if (connectionResult.ReadBluetoothParamsResult != null)
                                    {
                                        var bluetoothParams = connectionResult.ReadBluetoothParamsResult;
                                        var networkSettings = _bleService.MapNetworkSettings(bluetoothParams);
                                        var navParams = new Dictionary<string, object>() { { "networkSettings", networkSettings } };

                                        await NavigationService.NavigateAsync("EditHubNetwork", navParams);
                                    }
                                }
                                break;
                            case EConnectToHubResult.BLEIsNotTurnedOn:
                                await ShowSimpleDialogMessage(_dialogMessages.BLEPleaseEnableBluetooth);
                                break;
                            case EConnectToHubResult.BLEScanTimeout:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLETimeout);
                                break;
                            case EConnectToHubResult.BLEStartScanError:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLEStartScanError);
                                break;
                            case EConnectToHubResult.BLEBondingError:

                                // A nullable cast, so a popup closed without a choice gives no
                                // value and nothing happens.
                                var result = (EApplianceConnectionErrorResultCode?)await _popupService.ShowPopupAsync(new DialogHubBleConnectionError());

                                if (result.HasValue)
                                {
                                    switch (result.Value)
                                    {
                                        // Help is the only choice acted on; any other code just
                                        // closes the dialog.
                                        case EApplianceConnectionErrorResultCode.Help:
                                            // Opens the hub support help page in the system
                                            // browser.
                                            await Browser.OpenAsync("https://www.heater-support.example/iot/Help");
                                            break;
                                    }
                                }

                                break;
                            // Any result not listed above, including new enum values, gets the
                            // generic Bluetooth error message.
                            default:
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorBLE);
                                break;
                        }
                    }
                    finally
                    {
                        CanNavigate = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Logs the state and asks the user to enable Bluetooth. It is also used when the Bluetooth
        /// permission is denied. Errors from the dialog are logged, not thrown.
        /// </summary>
        private async Task BluetoothIsOff()
        {
            try
            {
                Logger.LogEvent("Bluetooth is off. HubId: " + _hubId + ".", this);
                await ShowSimpleDialogMessage(_dialogMessages.BLEPleaseEnableBluetooth);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }
    }
}
