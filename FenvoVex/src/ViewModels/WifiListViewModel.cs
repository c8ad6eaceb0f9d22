/*
 * Lists nearby Wi-Fi networks and lets the user pick one, either to send its SSID back to the
 * previous page or to type a password and hand the network to a hub through a BLE connection
 * dialog. On navigation in, the view model registers for WifiNetworksMessage and asks
 * WifiNetworkReceiver to start a scan. The list is filled later, when UpdateWifiNetworks receives
 * a message. IsRefreshing keeps a second scan from starting while one is pending, and the
 * inherited CanNavigate flag stops repeated taps from running two commands at once.
 * ReturnSelectedNetworkToPreviousPage, read from the query parameters, decides which of the two
 * flows the selection, manual-entry and back commands follow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using static FenvoVex.Common.Constants.MessengerTypes;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace FenvoVex.ViewModels;

public class WifiListViewModel : BaseViewModel
{
    /// <summary>
    /// Fixed height of one list row, used to size the list: five networks give a ListHeight of 5 *
    /// 68 = 340.
    /// </summary>
    private const int RowHeight = 68;

    /// <summary>
    /// Injected message set; only its UnsupportedWifiFrequency entry is used, for networks whose
    /// frequency is not supported.
    /// </summary>
    private readonly Common.Constants.DialogMessages _dialogMessages;

    #region properties
    /// <summary>
    /// Filled by UpdateSubtitle from WifiNetworkReceiver.IsWiFiSwitchedOn; on Android it picks the
    /// subtitle text, its colour and whether the settings link shows.
    /// </summary>
    private bool _isWiFiEnabled = false;
    public bool IsWiFiEnabled
    {
        get => _isWiFiEnabled;
        set
        {
            if (_isWiFiEnabled == value) return;
            _isWiFiEnabled = value;
            OnPropertyChanged(nameof(IsWiFiEnabled));
        }
    }

    private string _subtitle;
    public string Subtitle
    {
        get => _subtitle;
        set
        {
            if (string.Equals(_subtitle, value, StringComparison.Ordinal)) return;
            _subtitle = value;
            OnPropertyChanged(nameof(Subtitle));
        }
    }

    private string _subtitleColor;
    public string SubtitleColor
    {
        get => _subtitleColor;
        set
        {
            if (string.Equals(_subtitleColor, value, StringComparison.Ordinal)) return;
            _subtitleColor = value;
            OnPropertyChanged(nameof(SubtitleColor));
        }
    }

    /// <summary>
    /// True from the moment GetNetworks starts a scan until UpdateWifiNetworks handles a result,
    /// the scan fails to start, or the page is left. While it is true, GetNetworks and the refresh
    /// command do nothing, so only one scan is pending at a time.
    /// </summary>
    private bool _isRefreshing;
    public bool IsRefreshing
    {
        get => _isRefreshing;
        set
        {
            if (_isRefreshing == value) return;
            _isRefreshing = value;
            OnPropertyChanged(nameof(IsRefreshing));
        }
    }

    /// <summary>
    /// Guards SubscribeToMessages, because WeakReferenceMessenger throws if the same recipient
    /// registers for the same message type twice.
    /// </summary>
    private bool _isRegisteredForEvents = false;
    public bool IsRegisteredForEvents
    {
        get => _isRegisteredForEvents;
        set
        {
            if (_isRegisteredForEvents == value) return;
            _isRegisteredForEvents = value;
            OnPropertyChanged(nameof(IsRegisteredForEvents));
        }
    }

    private ICommand _refreshCommand;
    public ICommand RefreshCommand
    {
        get => _refreshCommand;
        set
        {
            if (Equals(_refreshCommand, value)) return;
            _refreshCommand = value;
            OnPropertyChanged(nameof(RefreshCommand));
        }
    }

    private ICommand _openContextCommand;
    public ICommand OpenContextCommand
    {
        get => _openContextCommand;
        set
        {
            if (Equals(_openContextCommand, value)) return;
            _openContextCommand = value;
            OnPropertyChanged(nameof(OpenContextCommand));
        }
    }

    private ICommand _openWiFiSettingsCommand;
    public ICommand OpenWiFiSettingsCommand
    {
        get => _openWiFiSettingsCommand;
        set
        {
            if (Equals(_openWiFiSettingsCommand, value)) return;
            _openWiFiSettingsCommand = value;
            OnPropertyChanged(nameof(OpenWiFiSettingsCommand));
        }
    }

    private ICommand _networkSelectedCommand;
    public ICommand NetworkSelectedCommand
    {
        get => _networkSelectedCommand;
        set
        {
            if (Equals(_networkSelectedCommand, value)) return;
            _networkSelectedCommand = value;
            OnPropertyChanged(nameof(NetworkSelectedCommand));
        }
    }

    private ICommand _skipToManualEnterCommand;
    public ICommand SkipToManualEnterCommand
    {
        get => _skipToManualEnterCommand;
        set
        {
            if (Equals(_skipToManualEnterCommand, value)) return;
            _skipToManualEnterCommand = value;
            OnPropertyChanged(nameof(SkipToManualEnterCommand));
        }
    }

    private ObservableCollection<WifiInformation> _wiFiNetworks;
    public ObservableCollection<WifiInformation> WiFiNetworks
    {
        get => _wiFiNetworks;
        set
        {
            if (Equals(_wiFiNetworks, value)) return;
            _wiFiNetworks = value;
            OnPropertyChanged(nameof(WiFiNetworks));
        }
    }

    /// <summary>
    /// Bound height for the list, always recalculated as network count times RowHeight whenever the
    /// collection is replaced.
    /// </summary>
    private int _listHeight;
    public int ListHeight
    {
        get => _listHeight;
        set
        {
            if (_listHeight == value) return;
            _listHeight = value;
            OnPropertyChanged(nameof(ListHeight));
        }
    }

    private WifiInformation _selectedNetwork;
    public WifiInformation SelectedNetwork
    {
        get => _selectedNetwork;
        set
        {
            if (Equals(_selectedNetwork, value)) return;
            _selectedNetwork = value;
            OnPropertyChanged(nameof(SelectedNetwork));
        }
    }

    /// <summary>
    /// Chooses the flow: when true, the selected or typed SSID goes back to the previous page. When
    /// false, selection opens the password and hub connection flow, and back navigation asks the
    /// previous page to close the BLE connection.
    /// </summary>
    private bool _returnSelectedNetworkToPreviousPage;
    public bool ReturnSelectedNetworkToPreviousPage
    {
        get => _returnSelectedNetworkToPreviousPage;
        set
        {
            if (_returnSelectedNetworkToPreviousPage == value) return;
            _returnSelectedNetworkToPreviousPage = value;
            OnPropertyChanged(nameof(ReturnSelectedNetworkToPreviousPage));
        }
    }

    /// <summary>
    /// On iOS always true; on Android true only while Wi-Fi is off.
    /// </summary>
    private bool _showSettingsLink;
    public bool ShowSettingsLink
    {
        get => _showSettingsLink;
        set
        {
            if (_showSettingsLink == value) return;
            _showSettingsLink = value;
            OnPropertyChanged(nameof(ShowSettingsLink));
        }
    }
    #endregion

    #region methods
    /// <summary>
    /// Wraps each handler in a MAUI Command with no CanExecute; the handlers use CanNavigate
    /// instead to block overlapping runs.
    /// </summary>
    public WifiListViewModel(INavigationService navigationService, IPopupService popupService, Common.Constants.DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;

        OpenContextCommand = new Command(ExecuteOpenContextCommand);
        OpenWiFiSettingsCommand = new Command(ExecuteOpenWiFiSettingsCommand);
        RefreshCommand = new Command(ExecuteRefreshCommand);
        NetworkSelectedCommand = new Command(ExecuteNetworkSelectedCommand);
        SkipToManualEnterCommand = new Command(ExecuteSkipToManualEnterCommand);
    }

    /// <summary>
    /// Declared async void, so every failure is caught and logged here instead of reaching the
    /// caller.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            // Refreshes the Wi-Fi state and subtitle before the parameters are read, and clears
            // any leftover refreshing state.
            await UpdateSubtitle();
            IsRefreshing = false;

            // Blocks the navigation commands until the parameters are read; the finally block
            // always re-enables them.
            CanNavigate = false;

            // If the key is absent, the flag keeps whatever value it already had.
            if (parameters.ContainsKey("returnSelectedNetworkToPreviousPage"))
            {
                ReturnSelectedNetworkToPreviousPage = parameters.GetValue<bool>("returnSelectedNetworkToPreviousPage");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            CanNavigate = true;
            // The dictionary is emptied after use, whether or not reading it succeeded.
            parameters.Clear();
        }
    }

    /// <summary>
    /// Registers for scan results before starting the scan, so a result message sent as soon as the
    /// scan starts still has a listener.
    /// </summary>
    public override async void OnNavigatedTo()
    {
        base.OnNavigatedTo();

        try
        {
            SubscribeToMessages();
            await GetNetworks();
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Clearing IsRefreshing here lets the next visit start a fresh scan even if a result never
    /// arrived. Unsubscribing stops this instance from handling scan results while it is off
    /// screen.
    /// </summary>
    public override void OnNavigatedFrom()
    {
        base.OnNavigatedFrom();

        IsRefreshing = false;
        UnsubscribeFromMessages();
    }

    /// <summary>
    /// Re-subscribes first, which does nothing if already registered, because OnNavigatedFrom may
    /// have removed the subscription. A tap while a scan is pending is ignored.
    /// </summary>
    public async void ExecuteRefreshCommand(object obj)
    {
        Logger.LogEvent("User has pressed the refresh button.");
        try
        {
            if (!IsRefreshing)
            {
                SubscribeToMessages();
                await GetNetworks();
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// The log line records whether the previous page will be asked to close the BLE connection,
    /// the inverse of ReturnSelectedNetworkToPreviousPage.
    /// </summary>
    public override async void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent($"User has pressed the back button. Close BLE connection: {!ReturnSelectedNetworkToPreviousPage}");

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var param = new Dictionary<string, object>();
                // An empty dictionary is passed when the selection flow is returning a value, so
                // the BLE connection stays open for the previous page.
                if (!ReturnSelectedNetworkToPreviousPage)
                    param = new Dictionary<string, object> { { "closeBLEConnection", true } };

                Logger.LogEvent("Navigating back from WifiListViewModel");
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
    /// CanNavigate is held only for the synchronous call to open the system Wi-Fi settings.
    /// </summary>
    private void ExecuteOpenWiFiSettingsCommand(object obj)
    {
        Logger.LogEvent("User has pressed the open wifi settings button");

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                WifiNetworkReceiver.OpenWiFiSettings();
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
    /// If obj is not a WifiInformation, SelectedNetwork becomes null and the frequency check
    /// throws. The catch only logs it, and the finally re-enables navigation.
    /// </summary>
    private async void ExecuteNetworkSelectedCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                SelectedNetwork = obj as WifiInformation;

                if (!SelectedNetwork.IsFrequencySupported)
                {
                    Logger.LogEvent("Unsupported frequency attempted");
                    // Navigation is re-enabled before the warning dialog is awaited; the finally
                    // block sets it again after the return.
                    CanNavigate = true;
                    await ShowSimpleDialogMessage(_dialogMessages.UnsupportedWifiFrequency);
                    return;
                }

                Logger.LogEvent($"User has selected a network. With frequency: {SelectedNetwork?.Frequency}");

                // In return mode only the SSID is passed back and no password is asked for.
                if (ReturnSelectedNetworkToPreviousPage)
                {
                    var param = new Dictionary<string, object> { { "wifiSSID", SelectedNetwork.WifiSsid } };
                    Logger.LogEvent("Navigating back from WifiListViewModel");
                    await NavigationService.GoBackAsync(param);
                }
                else
                {
                    // A cancelled or empty password entry returns null or an empty string, and
                    // then nothing further happens.
                    var entryText = (string)await _popupService.ShowPopupAsync(new EntryDialog(LanguageResources.WifiPassword, string.Empty, LanguageResources.Cancel, LanguageResources.Connect, LanguageResources.Password));

                    if (!string.IsNullOrEmpty(entryText))
                    {
                        var hubNetworkSettings = new HubNetworkSettings
                        {
                            SSID = SelectedNetwork.WifiSsid,
                            WifiPassword = entryText
                        };

                        await ShowConnectingToHub(EConnectToHubDialogType.BLEWriteCharacteristics, hubNetworkSettings);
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
    /// Same frequency check as network selection, then a context dialog with two actions. Both
    /// button actions read SelectedNetwork when pressed, not when the dialog is built. CanNavigate
    /// is released only after the context popup's task completes.
    /// </summary>
    private async void ExecuteOpenContextCommand(object obj)
    {
        Logger.LogEvent("User has pressed the open context button.");

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                SelectedNetwork = obj as WifiInformation;

                if (!SelectedNetwork.IsFrequencySupported)
                {
                    Logger.LogEvent("Unsupported frequency attempted");
                    CanNavigate = true;
                    await ShowSimpleDialogMessage(_dialogMessages.UnsupportedWifiFrequency);
                    return;
                }

                var contextDialogConfig = new DialogConfig();
                var dialogItems = new List<ButtonConfig>();
                dialogItems.Add(new ButtonConfig()
                {
                    Text = LanguageResources.Connect,
                    ButtonStyle = EButtonStyleType.Primary,
                    ButtonAction = async () =>
                    {
                        // Same password prompt and hub connection path as
                        // ExecuteNetworkSelectedCommand's non-return branch.
                        var entryText = (string)await _popupService.ShowPopupAsync(new EntryDialog(LanguageResources.WifiPassword, string.Empty, LanguageResources.Cancel, LanguageResources.Connect, LanguageResources.Password));
                        if (!string.IsNullOrEmpty(entryText))
                        {
                            var hubNetworkSettings = new HubNetworkSettings
                            {
                                SSID = SelectedNetwork.WifiSsid,
                                WifiPassword = entryText
                            };
                            await ShowConnectingToHub(EConnectToHubDialogType.BLEWriteCharacteristics, hubNetworkSettings);
                        }
                    }
                });

                dialogItems.Add(new ButtonConfig()
                {
                    Text = LanguageResources.AdvancedSettings,
                    ButtonAction = async () =>
                    {
                        // Opens the advanced hub page with cached data and the chosen SSID filled
                        // in.
                        var param = new Dictionary<string, object> { 
                            { "loadFromCache", true }, 
                            { "wifiSSID", SelectedNetwork.WifiSsid } 
                        };
                        await NavigationService.NavigateAsync("AddHubAdvanced", param, true);
                    }
                });

                contextDialogConfig.Buttons = dialogItems;

                await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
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
    /// In return mode the user types an SSID that is sent back like a selected one. Otherwise the
    /// advanced hub page opens with SSID entry allowed instead of a preset network.
    /// </summary>
    private async void ExecuteSkipToManualEnterCommand(object obj)
    {
        Logger.LogEvent("User has pressed the skip to manual enter button.");

        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                if (ReturnSelectedNetworkToPreviousPage)
                {
                    var entryText = (string)await _popupService.ShowPopupAsync(new EntryDialog(LanguageResources.WifiName, string.Empty, LanguageResources.Cancel, LanguageResources.OKUppercase, LanguageResources.WifiName, false, true));

                    // An empty or cancelled entry leaves the page where it is.
                    if (!string.IsNullOrEmpty(entryText))
                    {
                        var param = new Dictionary<string, object> { { "wifiSSID", entryText } };
                        Logger.LogEvent("Navigating back from WifiListViewModel");
                        await NavigationService.GoBackAsync(param);
                    }
                }
                else
                {
                    var param = new Dictionary<string, object> { 
                        { "loadFromCache", true }, 
                        { "allowSSIDEntry", true } 
                    };
                    await NavigationService.NavigateAsync("AddHubAdvanced", param, true);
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

    #region utils
    /// <summary>
    /// Starts a scan but does not wait for its results; these arrive through UpdateWifiNetworks,
    /// which clears IsRefreshing. Every exception is caught here, and only its message is logged,
    /// so callers never see a failed start.
    /// </summary>
    private async Task GetNetworks()
    {
        Logger.LogEvent("Executing GetNetworks.");

        try
        {
            if (!IsRefreshing)
            {
                IsRefreshing = true;

                if (DeviceInfo.Platform == DevicePlatform.iOS) // let WiFi settings updated, need to wait 1sec.
                {
                    // The delay runs before UpdateSubtitle, so the Wi-Fi state it reads has a
                    // second to update.
                    await Task.Delay(1000);
                }

                await UpdateSubtitle();

                var startResult = await WifiNetworkReceiver.StartWifiNetworkScan();

                // A false start result would otherwise leave IsRefreshing true with no message
                // coming to clear it.
                if (!startResult)
                {
                    IsRefreshing = false;
                    // Caught by the catch below, which clears IsRefreshing again and logs this
                    // text.
                    throw new Exception("Could not start scanning for wifi networks - result was false");
                }
            }
        }
        catch (Exception ex)
        {
            IsRefreshing = false;
            Logger.LogEvent(ex.Message);
        }
    }

    /// <summary>
    /// On iOS the subtitle, its grey colour and the settings link are the same whatever
    /// IsWiFiEnabled returns. On Android, Wi-Fi on gives the select-a-network prompt in grey with
    /// no link, and Wi-Fi off gives the disabled text in red with the link.
    /// </summary>
    private async Task UpdateSubtitle()
    {
        Logger.LogEvent("Executing UpdateSubtitle.");
        IsWiFiEnabled = await WifiNetworkReceiver.IsWiFiSwitchedOn();

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            Subtitle = LanguageResources.WiFiIsDisablediOS;
            SubtitleColor = "#FF70717D";
            ShowSettingsLink = true;
        }
        else
        {
            ShowSettingsLink = !IsWiFiEnabled;
            Subtitle = IsWiFiEnabled ? LanguageResources.PleaseSelectAWifiNetworkFromTheList : LanguageResources.WiFiIsDisabledAndroid;
            SubtitleColor = IsWiFiEnabled ? "#FF70717D" : "#FFC81C5D";
        }
    }

    /// <summary>
    /// Registration errors are logged and swallowed; IsRegisteredForEvents stays false in that
    /// case, so the next call tries again.
    /// </summary>
    private void SubscribeToMessages()
    {
        Logger.LogEvent("Executing SubscribeToMessages.");
        try
        {
            if (!IsRegisteredForEvents)
            {
                WeakReferenceMessenger.Default.Register<WifiNetworksMessage>(this, UpdateWifiNetworks);
                IsRegisteredForEvents = true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Unregisters without checking the flag, so it is safe to call when nothing was registered.
    /// </summary>
    private void UnsubscribeFromMessages()
    {
        Logger.LogEvent("Executing UnsubscribeFromMessages.");
        try
        {
            WeakReferenceMessenger.Default.Unregister<WifiNetworksMessage>(this);
            IsRegisteredForEvents = false;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// The parameter named sender is the incoming message and receiver is this instance. A new
    /// collection replaces the old one instead of being edited in place. A null Value gives an
    /// empty list and a ListHeight of 0, and three networks give 3 * 68 = 204.
    /// </summary>
    private void UpdateWifiNetworks(object receiver, WifiNetworksMessage sender)
    {
        Logger.LogEvent("Executing UpdateWifiNetworks.");

        try
        {
            try
            {
                if (sender.Value != null)
                {
                    WiFiNetworks = new ObservableCollection<WifiInformation>(sender.Value);
                }
                else
                {
                    WiFiNetworks = new ObservableCollection<WifiInformation>();
                }

                ListHeight = WiFiNetworks.Count * RowHeight;

                Logger.LogEvent($"Wifi networks updated successfully. Number of wifi networks: {WiFiNetworks?.Count}");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
        finally
        {
            // The outer finally clears IsRefreshing even when building the list fails, so the
            // refresh command works again.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Shows the hub connection popup for the given network and acts on its result; a null result
    /// ends the method with no further action.
    /// </summary>
    private async Task ShowConnectingToHub(EConnectToHubDialogType connectToHubDialogType, HubNetworkSettings hubNetworkSettings)
    {
        var result = (ConnectToHubPopupResult)await _popupService.ShowPopupAsync(new DialogConnectingToHub(connectToHubDialogType, hubNetworkSettings));

        if (result != null)
        {
            var connectionResult = result.Result;

            if (connectionResult == EConnectToHubResult.ConnectionSucceeded)
            {
                // On success, CloseActiveBleConnectionsIfAny is started and the app navigates to
                // the hub naming page with cached data, without waiting for the close to finish.
                var param = new Dictionary<string, object> { { "loadFromCache", true } };
                var closeTask = CloseActiveBleConnectionsIfAny();
                await NavigationService.NavigateAsync("AddHubName", param, true);
            }
            else
            {
                // On failure, a non-dismissable error dialog appears whose only button starts
                // closing BLE connections and goes back with no parameters.
                var bleCantConnectDialog = new DialogConfig(LanguageResources.CantConnectToHubBLETitle, LanguageResources.CantConnectToHubDetail)
                {
                    CloseOnBackgroundClick = false
                };

                bleCantConnectDialog.Image = "gr_pop_hub_error";

                var buttons = new List<ButtonConfig>();
                buttons.Add(new ButtonConfig()
                {
                    Text = LanguageResources.TryAgainUppercase,
                    ButtonStyle = EButtonStyleType.Primary,
                    ButtonAction = async () =>
                    {
                        Logger.LogEvent("Navigating back from WifiListViewModel");
                        var closeTask = CloseActiveBleConnectionsIfAny();
                        await NavigationService.GoBackAsync(null);
                    }
                });

                bleCantConnectDialog.Buttons = buttons;

                await _popupService.ShowPopupAsync(new MessageDialog(bleCantConnectDialog));
            }
        }
    }
    #endregion
    #endregion
}
