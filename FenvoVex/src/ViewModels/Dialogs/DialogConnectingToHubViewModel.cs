using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FenvoVex.BLE;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.BluetoothParameters;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace FenvoVex.ViewModels.Dialogs;

/// <summary>
/// Dialog view model that drives one hub connection flow from start to finish. Every path is meant
/// to end in CloseDialogWithResult, which stops both timers and hands a ConnectToHubPopupResult to
/// ClosePopupAction on the main thread.
/// </summary>
public class DialogConnectingToHubViewModel : ObservableObject
{
    // Events
    public Func<ConnectToHubPopupResult, Task> ClosePopupAction;

    // Private Injected Vars
    private readonly IAPIService _apiService;
    /// <summary>
    /// Resolved from the service provider rather than injected, so the view model can be created
    /// with a parameterless constructor.
    /// </summary>
    private readonly BleService _bleService;

    // Private Vars
    private readonly DeviceTimer inactivityTimer;
    /// <summary>
    /// Rotates the "still connecting" labels while waiting for the hub after new network settings
    /// are written. It is started only after the settings and the initial connection status have
    /// been written.
    /// </summary>
    private readonly DeviceTimer labelTimer;
    private string _progressLabel = " ";
    public string ProgressLabel
    {
        get => _progressLabel;
        set => SetProperty(ref _progressLabel, value);
    }
    private double _progress;
    public double Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }
    /// <summary>
    /// Counts scan timeouts. At 0 the scan is restarted once; at 1 the dialog closes with
    /// BLEScanTimeout. It also decides whether StartScanningAndBonding replays the first-pass
    /// progress steps.
    /// </summary>
    private int _scanTimeoutCount = 0;
    private EConnectToHubDialogType _dialogType = EConnectToHubDialogType.CheckIfHubConnected;
    private AddHubRequest _addHubRequest = new();
    public AddHubRequest AddHubRequest
    {
        get => _addHubRequest;
        set => SetProperty(ref _addHubRequest, value);
    }
    /// <summary>
    /// Counts reconnect attempts after MTU timeouts or "disconnected while" errors during pairing.
    /// It is capped at 3 and reset to 0 on success or on a final failure.
    /// </summary>
    private int _retryCount = 0;

    /// <summary>
    /// Chooses which text ExecuteLabelTimer shows. Values 0 to 3 map to labels, and any other value
    /// leaves the label unchanged.
    /// </summary>
    private int _loopCount = 1;
    private DateTime _timerStartTime = DateTime.Now;
    /// <summary>
    /// Guards against connecting twice, because the adapter can raise DeviceDiscovered several
    /// times for the same device.
    /// </summary>
    private bool _alreadyDiscovered = false;
    /// <summary>
    /// Set in WriteNetworkSettings. While it is null, ClearEventHandlers skips unsubscribing from
    /// it.
    /// </summary>
    private ICharacteristic _connectionStatusCharacteristic;

    /// <summary>
    /// The inactivity timer gives the hub 120 seconds to report a final connection status before
    /// the dialog fails. The label timer fires every 15 seconds.
    /// </summary>
    public DialogConnectingToHubViewModel()
    {
        // Injected Services
        _apiService = App.ServiceProvider.GetRequiredService<IAPIService>();
        _bleService = App.ServiceProvider.GetRequiredService<BleService>();

        // Private Vars
        inactivityTimer = new DeviceTimer(ExecuteInactivityTimeout, TimeSpan.FromSeconds(120));
        labelTimer = new DeviceTimer(ExecuteLabelTimer, TimeSpan.FromSeconds(15));
    }
    
    /// <summary>
    /// Entry point from the dialog. The hub details are read from the in-memory cache under
    /// "AddHubRequest", so a caller must store them there first. If the entry is missing, the
    /// failure ends up in the catch and the dialog closes as ConnectionFailed.
    /// </summary>
    public async Task OnNavigatedTo(EConnectToHubDialogType connectToHubDialogType, HubNetworkSettings? networkSettings = null)
    {
        try
        {
            // GetObject returns an observable; awaiting it takes its last value.
            AddHubRequest = await Akavache.BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");

            Progress = 10;
            await Task.Delay(300);
            
            _dialogType = connectToHubDialogType;
            switch (_dialogType)
            {
                // This case, we don't have network settings - we're looking for the hub on existing network
                case EConnectToHubDialogType.CheckIfHubConnected:
                    await IsHubConnectedToIoTHub();
                    break;

                // Just pair
                case EConnectToHubDialogType.BLEBonding:
                    
                // Pair and read current device settings
                case EConnectToHubDialogType.BLEBondAndRead:
                    // BLEBonding falls through to this case. Both types scan and pair, and the
                    // dialog type is checked again after pairing to decide whether to also read
                    // the settings.
                    await StartScanningAndBonding();
                    break; 

                // Pair, write network settings to device
                case EConnectToHubDialogType.BLEWriteCharacteristics:
                    // A null networkSettings throws inside WriteNetworkSettings, where it is
                    // caught and reported as BLEError.
                    await WriteNetworkSettings(networkSettings);
                    break;

                default:
                    throw new Exception("Invalid dialog type");
            }

        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this, AddHubRequest?.HubDetails?.HubId);
            
            await CloseDialogWithResult(EConnectToHubResult.ConnectionFailed);
        }
    }

    /// <summary>
    /// Asks the cloud API up to 3 times whether the hub is online, waiting 2 seconds after each
    /// negative answer. An exception on one attempt is logged and the loop moves on to the next
    /// attempt.
    /// </summary>
    private async Task IsHubConnectedToIoTHub()
    {
        var connectionSuccessful = false;
        Progress = 25;
        await Task.Delay(300);
        
        for (int x = 0; x < 3; x++)
        {
            try
            {
                // If there's no internet connection, why bother?
                if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    // With no internet the loop stops before its first call, so
                    // connectionSuccessful stays false and the result is ConnectionFailed.
                    break;
                }
                
                Progress = 50;
                await Task.Delay(300);
                
                Logger.LogEvent($"Calling API to check if hub is connected", this);
                connectionSuccessful = await _apiService.IsHubConnectedToCloud(AddHubRequest.HubDetails.HubId);
                
                if (connectionSuccessful)
                {
                    Logger.LogEvent($"Hub is connected to cloud", this);
                    Progress = 100;
                    await Task.Delay(2000);
                    break;
                }
                else
                {
                    Logger.LogEvent($"Hub is NOT connected to cloud", this);
                    await Task.Delay(2000);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        await CloseDialogWithResult(connectionSuccessful ? EConnectToHubResult.ConnectionSucceeded : EConnectToHubResult.ConnectionFailed);
    }

    /// <summary>
    /// Single exit point for every flow. Stopping both timers first keeps a late inactivity timeout
    /// from closing the dialog a second time.
    /// </summary>
    private async Task CloseDialogWithResult(EConnectToHubResult result, ReadWriteBluetoothParamsResult readBluetoothParamsResult = null!)
    {
        inactivityTimer.Stop();
        labelTimer.Stop();
                                
        // Only clear event handlers if we're not checking cloud connectivity.
        // If this is a check, event handlers are already configured to check it anyway.
        if (_dialogType != EConnectToHubDialogType.CheckIfHubConnected)
        {
            ClearEventHandlers();
        }
        
        // On success the BLE link is kept open for the caller's next step. When Bluetooth is off
        // there is nothing to disconnect.
        if (result != EConnectToHubResult.ConnectionSucceeded && result != EConnectToHubResult.BLEIsNotTurnedOn)
        {
            await CloseActiveBleConnectionsIfAny(true);
        }

        Logger.LogEvent($"Navigating back from {nameof(DialogConnectingToHubViewModel)} - connection result: {result}. HubId: {AddHubRequest?.HubDetails?.HubId}", this);

        // The popup is closed on the main thread. If ClosePopupAction is unset, Invoke returns
        // null, and awaiting that null throws inside this lambda.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await ClosePopupAction?.Invoke(new ConnectToHubPopupResult()
            {
                Result = result,
                ReadBluetoothParamsResult = readBluetoothParamsResult
            });
        });
    }

    /// <summary>
    /// Disconnects every device the adapter lists as connected, then clears the cached target
    /// device. Each disconnect is wrapped on its own, so one failure does not stop the rest.
    /// </summary>
    private async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
    {
        try
        {
            var adapter = CrossBluetoothLE.Current?.Adapter;
            // Copied into a list so that disconnecting does not modify the collection while it is
            // being enumerated.
            var connectedDevices = adapter?.ConnectedDevices?.Select(x => x)?.ToList();
            
            if (connectedDevices != null)
            {
                foreach (var device in connectedDevices)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(device.Name))
                        {
                            await adapter.DisconnectDeviceAsync(device);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, this);
                    }
                }
            }

            BLECache.TargetBLEDevice = null;
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
        }
    }

    /// <summary>
    /// Also re-entered after a scan timeout and after retryable pairing errors. In those cases
    /// _scanTimeoutCount is at least 1, which skips the initial progress steps.
    /// </summary>
    private async Task StartScanningAndBonding()
    {
        try
        {
            if (_scanTimeoutCount < 1)
            {
                Progress = 25;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ProgressLabel = LanguageResources.Initializing;
                });
                
                await Task.Delay(300);
            }

            // Handlers are removed before being added so repeated calls never subscribe twice. A
            // double subscription would fire discovery twice for one device.
            _alreadyDiscovered = false;
            CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
            CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;
            CrossBluetoothLE.Current.Adapter.DeviceDiscovered += BleAdapter_DeviceDiscovered;
            CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed += BLEAdapter_ScanTimeoutElapsed;

            if (_scanTimeoutCount < 1)
            {
                Progress = 50;
                
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    ProgressLabel = LanguageResources.Searching;
                });
                
                await Task.Delay(300);
            }
            
            // Attempt to get this device if it's connected or paired already.
            // Some androids are loathe to detect this hub as it's already in pairing mode - but potentially not paired
            // with our app.
            // Another side benefit - saves maybe 30 seconds on iOS because it's recognized right away.
            try
            {
                Logger.LogEvent($"Checking if hub is already connected. HubId: {AddHubRequest?.HubDetails?.HubId}", this);
                var systemDevices = CrossBluetoothLE.Current.Adapter.GetSystemConnectedOrPairedDevices(
                    // NOTE!!! : If you ever touch this, you'll need to prompt the user on iOS that you're searching: https://stackoverflow.com/questions/32281510/how-to-prompt-the-user-to-allow-bluetooth-permission-in-ios8
                    DeviceInfo.Platform == DevicePlatform.iOS
                        ? new[] { new Guid("00005000-0000-1000-8000-00805F9B34FB") }
                        : null);

                // A match hands the device straight to the discovery handler with a null sender
                // and returns without starting a scan.
                foreach (var device in systemDevices)
                {
                    if (device.State != DeviceState.Disconnected &&
                        device.Name == AddHubRequest?.HubDetails?.BluetoothName)
                    {
                        Logger.LogEvent($"Device already connected.  Calling device discovered. HubId: {AddHubRequest?.HubDetails?.HubId}. Current state: {device.State}", this);
                        BleAdapter_DeviceDiscovered(null!, new DeviceEventArgs() { Device = device });
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogEvent($"Failed trying to check if device was already connected. HubId: {AddHubRequest?.HubDetails?.HubId}. Ex: {ex.Message}", this);
            }
            
            
            // Nope - we don't seem to be paired yet - start scanning for up to 30 seconds
            Logger.LogEvent($"Starting scan for 30 seconds. HubId: {AddHubRequest?.HubDetails?.HubId}", this);
            // The argument is 15000 ms, while the log line above says 30 seconds.
            await _bleService.StartScanning(15000);
            
        }
        catch (BluetoothNotSwitchedOnException)
        {
            Logger.LogEvent($"BLE is not turned on. HubId: {AddHubRequest?.HubDetails?.HubId}", this);
            await CloseDialogWithResult(EConnectToHubResult.BLEIsNotTurnedOn);
        }
        catch (Exception ex)
        {
            Logger.LogEvent($"Exception on StartScanningAndBonding. {ex.Message}. HubId: {AddHubRequest?.HubDetails?.HubId}", this);
            Logger.LogException(ex, this);
            await CloseDialogWithResult(EConnectToHubResult.BLEStartScanError);
        }
    }

    /// <summary>
    /// async void event handler, so every exception has to be handled here. Nothing further up can
    /// observe it.
    /// </summary>
    private async void BleAdapter_DeviceDiscovered(object sender, DeviceEventArgs e)
    {
        try
        {
            // Make sure this is our target device
            var deviceName = e?.Device?.Name?.Trim();
            // The name is trimmed before being compared with the expected Bluetooth name.
            // HubDetails is not null-checked here, so a missing HubDetails throws and ends in
            // BLEBondingError.
            if (deviceName == AddHubRequest?.HubDetails.BluetoothName)
            {
                // The BLE adapter can call us multiple times for the same device, so we want to
                // protect even attempting to connect multiple times
                if (!_alreadyDiscovered)
                {
                    _alreadyDiscovered = true;
                    // Stops further discovery and scan-timeout events from arriving while pairing
                    // is in progress.
                    ClearEventHandlers();

                    // This device might have been discovered because we hit scan timeout the first time, and we restarted
                    // a new scan.
                    // Or it might be called because we attempt to reconnect if the device disconnects before bonding
                    // completes.
                    // Either way, most likely haven't been able to bond yet.
                    // We should stop whatever scanning we're doing because we have a target now. Connect to your target =)
                    Logger.LogEvent($"Stop scanning for devices - device found: {e?.Device?.Name}. HubId: {AddHubRequest?.HubDetails?.HubId}", this);
                    await _bleService.StopScanning();
                    
                    Progress = 75;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        ProgressLabel = LanguageResources.HubFound;
                    });

                    await Task.Delay(300);

                    // Timeout 50 seconds - Android will not call us back if we time out (when BLE devices float in reach of
                    // devices that are not bonded), we can only retry.
                    var pairedWithDevice = await _bleService.PairWithDevice(e.Device, AddHubRequest?.HubDetails?.HubId)
                        .TimeoutAfter(System.TimeSpan.FromSeconds(50));
                    
                    if (pairedWithDevice)
                    {
                        Logger.LogEvent($"Paired with BLE Device: {e.Device?.Name}. HubId: {AddHubRequest?.HubDetails?.HubId}", this);

                        // The "end" steps differ depending on the purpose of the dialog.  Really, we're just connecting here,
                        // but depending on the caller, we may be looking to:

                        // 1) Set up a new H100 : They'll want to move onto the next step after check cloud connection result.
                        if (_dialogType == EConnectToHubDialogType.BLEBonding)
                        {
                            // Close the dialog, connection successful!
                            _retryCount = 0;
                            Progress = 100;

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                ProgressLabel = LanguageResources.Connected;
                            });
                            
                            await Task.Delay(1000);
                            await CloseDialogWithResult(EConnectToHubResult.ConnectionSucceeded);
                        }
                        // 2) Update an existing hub: this is "BLEBondAndRead", where they want to read network settings
                        // Next step would be setup network.
                        else
                        {
                            // Set directly rather than on the main thread, unlike the other label
                            // updates in this method.
                            Progress = 85;
                            ProgressLabel = LanguageResources.ReadingCurrentConfig;
                            await Task.Delay(300);
                            
                            // Nothing to write - just report back the success
                            await ReadCharacteristicsAsync();
                        }
                    }
                    else
                    {
                        Logger.LogEvent($"Could not pair with BLE Device: {e.Device?.Name}. HubId: {AddHubRequest?.HubDetails?.HubId}", this);
                        await CloseDialogWithResult(EConnectToHubResult.ConnectionFailed);
                    }
                }
            }
        }
        catch (PeerRemovedBondException ex)
        {
            Logger.LogEvent($"Exception in BleAdapter_DeviceDiscovered {e?.Device?.Name}.  Peer removed bond (ios).  HubId: {AddHubRequest?.HubDetails?.HubId}. Ex:{ex.Message}", this);
            Logger.LogException(ex, this);
            await CloseDialogWithResult(EConnectToHubResult.BLEBondingError);
        }
        catch (Exception ex)
        {
            // Only a disconnect during pairing or an MTU timeout is retried. Each retry starts a
            // fresh scan, and after 3 retries the dialog closes with BLEBondingError.
            if ((ex is MtuTimeoutException || ex.Message.Contains("disconnected while")) && _retryCount < 3)
            {
                Logger.LogEvent($"Device disconnected while trying to connect - attempt {_retryCount} of {3}. HubId: {AddHubRequest?.HubDetails?.HubId}.  Ex message received: {ex.Message}", this);
                _retryCount++;
                await StartScanningAndBonding();
            }
            else
            {
                _retryCount = 0;
                Logger.LogEvent($"Exception in BleAdapter_DeviceDiscovered {e?.Device?.Name}. HubId: {AddHubRequest?.HubDetails?.HubId}. Ex:{ex.Message}", this);
                Logger.LogException(ex, this);
                await CloseDialogWithResult(EConnectToHubResult.BLEBondingError);
            }
        }
        finally
        {
            // Reset on every exit path so that a later scan or retry can handle the device again.
            _alreadyDiscovered = false;
        }
    }

    /// <summary>
    /// Reads the hub's current network settings and returns them with the success result.
    /// </summary>
    private async Task ReadCharacteristicsAsync()
    {
        var readResult = await _bleService.ReadNetworkSettingsAsync();
        
        Progress = 100;
        MainThread.BeginInvokeOnMainThread(() =>
        {
            ProgressLabel = LanguageResources.Connected;
        });
        
        await Task.Delay(1000);
        await CloseDialogWithResult(EConnectToHubResult.ConnectionSucceeded, readResult);
    }

    // On iOS - we don't get a scan timeout, so this code isn't reached.
    // iOS would just keep searching.  We use TimeOutAfter on our PairWithDevice function.
    private async void BLEAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
    {
        try
        {
            // Since Android times out pretty frequently, we want to do some retries, but not too many times.
            if (_scanTimeoutCount < 1)
            {
                // With the count at 0, one restart of the scan is allowed. The second timeout
                // closes the dialog.
                _scanTimeoutCount++;
                await StartScanningAndBonding();
            }
            else
            {
                Logger.LogEvent($"Scan timeout - closing dialog.  Hub ID: {AddHubRequest?.HubDetails?.HubId}.  BLE Identifier: {AddHubRequest?.HubDetails?.BluetoothName}.", this);
                await CloseDialogWithResult(EConnectToHubResult.BLEScanTimeout);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this, AddHubRequest?.HubDetails?.HubId);
        }
    }

    /// <summary>
    /// Connect to hub with new info and wait for bluetooth broadcasts to change, which indicates successful connection
    /// and stopping of the bluetooth broadcasts. (or maybe they don't go away because they're also how you join the existing network afterward.)
    /// </summary>
    /// <param name="networkSettings"></param>
    /// <returns></returns>
    /// <exception cref="CharacteristicFailedWriteException"></exception>
    private async Task WriteNetworkSettings(HubNetworkSettings networkSettings)
    {
        try
        {
            Progress = 50;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                ProgressLabel = LanguageResources.WritingValues;
            });
            await Task.Delay(500);
            
            var paramsToWrite = new List<BluetoothParameter>()
            {
                new SSIDParameter() { SSID = networkSettings.SSID },
                new PasswordParameter() { Password = networkSettings.WifiPassword },
                new StaticIpParameter() { StaticIp = networkSettings.StaticIP },
                new StaticNetmaskParameter() { StaticNetmask = networkSettings.StaticIPSubnet },
                new StaticGatewayParameter() { StaticGateway = networkSettings.StaticIPGateway },
                new DNS1Parameter() { DNS1 = networkSettings.DnsServer1 },
                new DNS2Parameter() { DNS2 = networkSettings.DnsServer2 },
            };
            
            Logger.LogEvent($"Writing network settings. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
            var writeresult = await _bleService.WriteBluetoothParameters(paramsToWrite);
            if (writeresult.FailedParams.Count > 0)
            {
                var details = string.Join(",", writeresult.FailedParams.Select(x => $"ParamId:{x.Key}").ToList());
                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
            }
            
            // To assist with H100's, we've sped up the connection interval between app and hub while bonding and changing network settings.
            // Connection interval is how often the hub & app connect and confirm they're still alive so (ios only).
            // It was on a 1 second interval, maybe a 2-10 seconds.
            // We can't make it update as often when connected - because when the device is just floating around, trying to bond,
            // it really drains the hub battery.
            await _bleService.UpdateConnectionInterval(Plugin.BLE.Abstractions.ConnectionInterval.High);

            // Only characteristics the BLE service already has for the connected device are
            // searched. If this one is absent, the flow cannot tell when the hub has connected, so
            // the dialog ends with BLEError.
            _connectionStatusCharacteristic = _bleService.GetConnectedDevice().Characteristics.FirstOrDefault(x => x.Id == new Guid("00005013-0000-1000-8000-00805F9B34FB"));
            if (_connectionStatusCharacteristic == null)
            {
                Logger.LogEvent($"Connection status characteristic was not discovered - cannot connect. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
                await CloseDialogWithResult(EConnectToHubResult.BLEError);
                return;
            }

            // Removing the handler before adding it keeps it subscribed only once, even if this
            // method runs again.
            _connectionStatusCharacteristic.ValueUpdated -= CommandCharacteritic_ValueUpdated;
            _connectionStatusCharacteristic.ValueUpdated += CommandCharacteritic_ValueUpdated;
            Console.WriteLine("XXX CAN UPDATE: " + _connectionStatusCharacteristic.CanUpdate);
            await _connectionStatusCharacteristic.StartUpdatesAsync();

            // Started before the status write below, so a hub that never reports back still ends
            // the dialog after 120 seconds.
            inactivityTimer.Start();

            // 2000 is the same value the status handler below treats as waiting for new settings.
            var connectionStatus = new ConnectionStatusParameter() { ConnectionStatus = 2000 };
            var connectionStatusWriteresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { connectionStatus });
            if (connectionStatusWriteresult.FailedParams.Count > 0)
            {
                var details = string.Join(",", connectionStatusWriteresult.FailedParams.Select(x => $"ParamId:{x.Key}").ToList());
                throw new CharacteristicFailedWriteException($"{connectionStatusWriteresult.FailedParams.Count} parameters failed to write.  {details}");
            }
            
            Progress = 60;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                ProgressLabel = LanguageResources.RestartingHub;
            });
            await Task.Delay(2000);
            
            Progress = 70;
            
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ProgressLabel = LanguageResources.Connecting;
            });
            // Recorded here, but no code in this class reads it back.
            _timerStartTime = DateTime.Now;
            labelTimer.Start();
            Logger.LogEvent($"Network characterisics written OK. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
            await CloseDialogWithResult(EConnectToHubResult.BLEError);
        }
    }

    /// <summary>
    /// Update when the hub has rebooted - when rebooted, the changes have been accepted and the hub is on our new
    /// connection settings.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void CommandCharacteritic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
    {
        // Runs on the main thread. Each notification stops updates, reads the status parameter
        // explicitly, and then restarts updates unless the status shows the flow is finished.
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            try
            {
                var updatedValue = e.Characteristic.Value;
                Console.WriteLine("@@Updated value: " + BitConverter.ToString(updatedValue));

                // Updates are paused while the explicit read is in progress. They are restarted in
                // every case except 0 and the exception path.
                await _connectionStatusCharacteristic.StopUpdatesAsync();
                
                var read = await _bleService.ReadBluetoothParameters(new List<BluetoothParameter>() { new ConnectionStatusParameter() });
                // If the read is null or has no status parameter, updates are not restarted, and
                // only the inactivity timeout can end the dialog.
                if (read != null)
                {
                    var result = read.BluetoothParameters.OfType<ConnectionStatusParameter>().FirstOrDefault();
                    if (result != null)
                    {
                        var value = result.ConnectionStatus;
                        
                        Console.WriteLine($"@@Value: {value}");
                        Logger.LogEvent($"Connection status read from hub. Value: {value}. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
                        
                        switch (value)
                        {
                            // HardwareConnectionStatus.WaitingForNewSettings
                            case 2000:
                                // Stopping the label timer here means the rotating labels stop
                                // after the first status of 2000 or 400.
                                labelTimer.Stop();
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    ProgressLabel = LanguageResources.Connecting;
                                });
                                Logger.LogEvent($"Connection status indicates hub is still connecting: {value}. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
                                await _connectionStatusCharacteristic.StartUpdatesAsync();
                                break;
                            
                            // HardwareConnectionStatus.ConnectedToInternet
                            case 400:
                                labelTimer.Stop();
                                
                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Progress = 80;
                                    ProgressLabel = LanguageResources.Activating;
                                });
                                Logger.LogEvent($"Connection status indicates hub is connected to internet: {value}. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
                                await _connectionStatusCharacteristic.StartUpdatesAsync();
                                break;
                            
                            // HardwareConnectionStatus.StatusSending
                            case 0:
                                // Status 0 is the final success. The inactivity timer is stopped
                                // first so it cannot fire during the 1 second delay before
                                // closing.
                                inactivityTimer.Stop();
                                labelTimer.Stop();
                                await _connectionStatusCharacteristic.StopUpdatesAsync();

                                MainThread.BeginInvokeOnMainThread(() =>
                                {
                                    Progress = 100;
                                    ProgressLabel = LanguageResources.Connected;
                                });
                                
                                await Task.Delay(1000);
                                Logger.LogEvent($"Connection status indicates hub is connected successfully - finishing connection: {value}. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
                                await CloseDialogWithResult(EConnectToHubResult.ConnectionSucceeded);
                                break;

                            // Not sure?  Keep waiting.
                            default:
                                Logger.LogEvent($"Connection status: {value}. Wait for a bit for hub to connect. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
                                await _connectionStatusCharacteristic.StartUpdatesAsync();
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                inactivityTimer.Stop();
                Logger.LogEvent($"Something went wrong checking connection status. ex: {ex.Message}. Failing connection. HubId: {AddHubRequest?.HubDetails?.HubId}.", this);
                await CloseDialogWithResult(EConnectToHubResult.ConnectionFailed);
            }
        });
    }

    /// <summary>
    /// Called by the inactivity timer. The 1 second delay comes before the failure close.
    /// </summary>
    private async void ExecuteInactivityTimeout()
    {
        try
        {
            await Task.Delay(1000);
            await CloseDialogWithResult(EConnectToHubResult.ConnectionFailed);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    /// <summary>
    /// Unsubscribes every handler this class attaches. Errors are swallowed because this runs
    /// during teardown.
    /// </summary>
    private void ClearEventHandlers()
    {
        try
        {
            if (_connectionStatusCharacteristic != null)
            {
                _connectionStatusCharacteristic.ValueUpdated -= CommandCharacteritic_ValueUpdated;
            }
        
            if (CrossBluetoothLE.Current.Adapter != null)
            {
                CrossBluetoothLE.Current.Adapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
            }
        
            if (CrossBluetoothLE.Current.Adapter != null)
            {
                CrossBluetoothLE.Current.Adapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;
            }
        }
        catch
        {
            // NOTHING -- just trying to clean up.
        }
    }

    /// <summary>
    /// The label is set directly, not through MainThread.
    /// </summary>
    private void ExecuteLabelTimer()
    {
        // _loopCount starts at 1 and nothing in this class changes it, so each tick shows the same
        // StillConnecting text.
        switch (_loopCount)
        {
            case 0:
                ProgressLabel = LanguageResources.Connecting;
                break;
            case 1:
                ProgressLabel = LanguageResources.StillConnecting;
                break;
            case 2:
                ProgressLabel = LanguageResources.PleaseWait;
                break;
            case 3:
                ProgressLabel = LanguageResources.ShouldntTakeLong;
                break;
        }
    }
}
