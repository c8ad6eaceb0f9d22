/*
 * Runs one step of adding a hub, chosen by the "connectToHubDialogType" navigation parameter. The
 * step is one of: asking the API whether the hub reached the cloud; scanning for the hub over
 * Bluetooth LE and pairing with it, optionally reading its network settings; or writing network
 * settings to the hub and then polling a status characteristic until the hub reports an outcome.
 * OnNavigatedTo loads the add-hub request from the in-memory Akavache cache and dispatches to the
 * step. Scanning is event driven, so the DeviceDiscovered and ScanTimeoutElapsed handlers carry
 * the flow on and detach themselves once they act. Network settings pass between steps under the
 * cache key "HubBLENetworkSettings", the adapter and target device are shared through BLECache,
 * and outcomes are reported by navigating back with a "connectionResult" parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using FenvoVex.BLE;
using FenvoVex.BLE.Events;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// View model that handles the communication with the Hub to do one step of the add hub process
    /// </summary>
    public class DialogConnectingToHubViewModel : BaseViewModel
    {
        /// <summary>
        /// Exception text thrown when PairWithSelectedDevice returns false. The discovery handler's
        /// own catch turns it into BLEBondingError.
        /// </summary>
        private const string COULD_NOT_PAIR_ERROR = "Could not pair with device";

        /// <summary>
        /// Table of known characteristics. MapWithLocalBleCharacterictics fills each entry's
        /// DiscoveredCharacteristic, and the read and write methods index it by
        /// BleCharaceracteristics values or by the literal index 11. An entry is only filled while
        /// still null, so a mapping made earlier on this instance is kept.
        /// </summary>
        private readonly BLEConfiguration _bleConfig = new BLEConfiguration();
        private readonly IAPIService _apiService;

        /// <summary>
        /// Percentage bound by the view. Each stage sets a fixed value rather than adding to it, so
        /// stages can run in any order without overflowing 100.
        /// </summary>
        private double _Progress;

        public double Progress
        {
            get => _Progress;
            set => SetProperty(ref _Progress, value);
        }

        private string _ProgressLabel;
        public string ProgressLabel
        {
            get => _ProgressLabel;
            set => SetProperty(ref _ProgressLabel, value);
        }

        /// <summary>
        /// Both objects start non-null so bindings and null-conditional logging work before
        /// OnNavigatedTo replaces them from the cache.
        /// </summary>
        private AddHubRequest _AddHubRequest = new AddHubRequest();
        private HubNetworkSettings _HubNetworkSettings = new HubNetworkSettings();
        /// <summary>
        /// Set only when the hub's name matches during a scan. The scan-timeout handler treats null
        /// here as "hub not found".
        /// </summary>
        public IDevice BLEDevice { get; set; }

        /// <summary>
        /// Gets or sets information for add hub request.
        /// </summary>
        public AddHubRequest AddHubRequest
        {
            get => _AddHubRequest;
            set => SetProperty(ref _AddHubRequest, value);
        }

        /// <summary>
        /// Gets or sets hub network settings.
        /// </summary>
        public HubNetworkSettings HubNetworkSettings
        {
            get => _HubNetworkSettings;
            set => SetProperty(ref _HubNetworkSettings, value);
        }

        /// <summary>
        /// Start of the two-minute window allowed for status polling. WriteCharacteristicsToHub
        /// resets it just before polling begins, so time spent writing does not count.
        /// </summary>
        private DateTime _TimerStartTime = DateTime.Now;
        /// <summary>
        /// Counts status 302 replies during polling. The first two only change the label; the third
        /// ends polling with an error.
        /// </summary>
        private int _ErrorCount = 0;
        /// <summary>
        /// Incremented on every poll and never reset. UpdateProgressLabelForLongRunningConnect uses
        /// it to pick the rotating label.
        /// </summary>
        private int _LoopCount = 0;
        /// <summary>
        /// Overwritten from the navigation parameter. Checked again after pairing to decide whether
        /// the hub's settings must be read as well.
        /// </summary>
        private ConnectToHubDialogType _DialogType = ConnectToHubDialogType.CheckIfHubConnected;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogConnectingToHubViewModel"/> class.
        /// </summary>
        /// <param name="navigationService">navigation service to handle navigation between screens.</param>
        /// <param name="apiService">API Service.</param>
        public DialogConnectingToHubViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            // Used only for the cloud-status check in IsHubConnectedToIoTHub.
            _apiService = apiService;
        }

        /// <summary>
        /// Called on the view when it is navigating to this view model.
        /// </summary>
        /// <param name="parameters">Navigation parameters.</param>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Called on the view when it has navigated to this view model.
        /// </summary>
        /// <param name="parameters">Navigation parameters.</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Any exception from loading the cache or from a step is caught here, logged with the
            // hub id when known, and reported as ConnectionFailed.
            try
            {
                // The request was stored under "AddHubRequest" by an earlier screen. If the key is
                // missing, the observable faults and control goes to the catch below.
                AddHubRequest = await BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");

                Progress = 10d;

                await Task.Delay(300);

                // Without this parameter no step runs and nothing closes the dialog.
                if (parameters.ContainsKey("connectToHubDialogType"))
                {
                    _DialogType = parameters.GetValue<ConnectToHubDialogType>("connectToHubDialogType");

                    switch (_DialogType)
                    {
                        case ConnectToHubDialogType.CheckIfHubConnected:
                            await IsHubConnectedToIoTHub();
                            break;
                        case ConnectToHubDialogType.BLEBonding:
                            //StartScanning
                            await StartScanningAndBonding();
                            break;
                        case ConnectToHubDialogType.BLEWriteCharacteristics:
                            // Writing needs settings already stored by an earlier step. There is
                            // no fallback, so a missing key ends in ConnectionFailed.
                            HubNetworkSettings = await BlobCache.InMemory.GetObject<HubNetworkSettings>("HubBLENetworkSettings");

                            //Continue With Bonding and save BLE Characteristics
                            await StartWritingCharacteristics();
                            break;
                        case ConnectToHubDialogType.BLEBondAndRead:
                            // Read mode tolerates a missing cache entry and starts from empty
                            // settings, because ReadAllCharacteristicsFromHub fills them from the
                            // hub and stores them back.
                            HubNetworkSettings = await BlobCache.InMemory.GetObject<HubNetworkSettings>("HubBLENetworkSettings").Catch(Observable.Return(new HubNetworkSettings()));

                            //Continue With Bonding and read BLE Characteristics
                            await StartScanningAndBonding();
                            break;
                        default:
                            // An unrecognised enum value is thrown into the catch below and
                            // reported as ConnectionFailed.
                            throw new Exception("Invalid dialog type");
                    }
                }
            }
            catch (Exception e)
            {
                Common.Utils.Logger.LogException(e, "OnNavigatedTo", typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);
                await CloseDialogWithResult(ConnectToHubResult.ConnectionFailed);
            }
        }

        /// <summary>
        /// Makes up to three API checks. A check stops the loop early when it succeeds, and the
        /// loop also stops when the device has no internet. Each failed check, or one that throws
        /// (logged and counted as a failed attempt), is followed by a 2 s pause. Example: false,
        /// false, true gives ConnectionSucceeded after about 4 s of pauses plus the call times.
        /// </summary>
        private async Task IsHubConnectedToIoTHub()
        {
            bool connectionSuccessfull = false;

            Progress = 25d;

            await Task.Delay(300);

            for (int retryCount = 0; retryCount < 3; retryCount++)
            {
                try
                {
                    // With no internet, connectionSuccessfull stays false and the result is
                    // ServerConnectionFailed without any API call.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        break;
                    }

                    Progress = 50d;

                    await Task.Delay(300);

                    //if the hub was scanned, we know the hub is alive and there is internet so check the cloud status
                    Logger.LogEvent($"Calling API to check if hub is connected", nameof(IsHubConnectedToIoTHub), typeof(DialogConnectingToHubViewModel).ToString());

                    connectionSuccessfull = await _apiService.IsHubConnectedToCloud(AddHubRequest.HubDetails.HubId);

                    if (connectionSuccessfull)
                    {
                        Logger.LogEvent($"Hub is connected to cloud", nameof(IsHubConnectedToIoTHub), typeof(DialogConnectingToHubViewModel).ToString());
                        Progress = 100d;
                        // Holds the dialog at 100% for 2 s so the finished state is visible before
                        // navigating back.
                        await Task.Delay(2000);
                        break;
                    }

                    Logger.LogEvent($"Hub is NOT connected to cloud", nameof(IsHubConnectedToIoTHub), typeof(DialogConnectingToHubViewModel).ToString());

                    await Task.Delay(2000);
                }
                catch (Exception e)
                {
                    Common.Utils.Logger.LogException(e, nameof(IsHubConnectedToIoTHub), typeof(DialogConnectingToHubViewModel).ToString());
                }
            }


            // The only exit of this method, so each outcome of the loop ends in navigation.
            await CloseDialogWithResult(connectionSuccessfull ? ConnectToHubResult.ConnectionSucceeded : ConnectToHubResult.ServerConnectionFailed);
        }

        /// <summary>
        /// For every result other than success or Bluetooth being off, open BLE connections are
        /// closed before leaving. Navigation is posted to the main thread because callers include
        /// event handlers and the polling timer's background task. BeginInvokeOnMainThread returns
        /// at once, so awaiting this method does not wait for the navigation to finish.
        /// </summary>
        private async Task CloseDialogWithResult(ConnectToHubResult result)
        {
            if (result != ConnectToHubResult.ConnectionSucceeded && result != ConnectToHubResult.BLEIsNotTurnedOn)
            {
                await CloseActiveBleConnectionsIfAny();
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                NavigationParameters parameters = new NavigationParameters();
                parameters.Add("connectionResult", result);

                await NavigationService.GoBackAsync(parameters);
            });
        }

        /// <summary>
        /// Goes back without a connectionResult parameter, so the previous page receives no
        /// outcome.
        /// </summary>
        private void CloseDialogWithoutResult()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.GoBackAsync();
            });
        }

        /// <summary>
        /// Start Scanning for BLE Devices
        /// </summary>
        private async Task StartScanningAndBonding()
        {
            // Prepares the adapter, makes sure the radio is on, and starts a 5 s scan. The method
            // returns as soon as scanning starts, and the discovery and timeout handlers decide
            // the result. Failures before that become BLEStartScanError, and a radio that stays
            // off becomes BLEIsNotTurnedOn.
            try
            {
                Progress = 25d;

                ProgressLabel = Resx.LanguageResources.Initializing;
                await Task.Delay(300);

                // An adapter already cached from an earlier step gets a 5 s pause before reuse. A
                // first-time adapter is resolved from DependencyService without that pause.
                if (BLECache.BLEAdapter != null)
                {
                    await Task.Delay(5000);
                }

                if (BLECache.BLEAdapter == null)
                {
                    BLECache.BLEAdapter = DependencyService.Get<IAdapter>();
                }

                // Drops connections left from earlier steps so the hub can be found and connected
                // afresh.
                await CloseActiveBleConnectionsIfAny(false);

                // On iOS the adapter can report Unknown just after creation, so its status gets
                // one second to settle before the power check.
                if (Device.RuntimePlatform == Device.iOS && BLECache.BLEAdapter.Status == BLEAdapterStatus.Unknown)
                {
                    await Task.Delay(1000);
                }

                bool adapterPoweredOn = false;

                if (BLECache.BLEAdapter.Status == BLEAdapterStatus.PoweredOn)
                {
                    adapterPoweredOn = true;
                }
                else
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (BLECache.BLEAdapter.CanControlAdapterState())
                    {
                        try
                        {
                            // After the switch request the status is checked again 1 s later. A
                            // thrown error is only logged and leaves adapterPoweredOn false.
                            BLECache.BLEAdapter.SetAdapterState(true);

                            await Task.Delay(1000);

                            if (BLECache.BLEAdapter.Status == BLEAdapterStatus.PoweredOn)
                            {
                                adapterPoweredOn = true;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.LogEvent($"Could not set adapter BLE state: {e.Message}", nameof(StartScanningAndBonding), typeof(DialogConnectingToHubViewModel).ToString());
                        }
                    }
                }

                if (adapterPoweredOn)
                {
                    Progress = 50d;

                    ProgressLabel = Resx.LanguageResources.Searching;
                    await Task.Delay(300);

                    // The status is rechecked after the 300 ms pause. If the radio went off in
                    // between, the thrown exception is reported as BLEStartScanError.
                    if (BLECache.BLEAdapter.Status == BLEAdapterStatus.PoweredOn)
                    {
                        // A 5 second timeout, after which BLEAdapter_ScanTimeoutElapsed runs
                        // unless the hub was found first.
                        BLECache.BLEAdapter.ScanTimeout = new System.TimeSpan(0, 0, 5);

                        Logger.LogEvent("Start scanning for devices.", nameof(StartScanningAndBonding), typeof(DialogConnectingToHubViewModel).ToString());
                        BLECache.BLEAdapter.StartScanningForDevices();

                        // Both handlers remove themselves through UnregisterEvents once they act,
                        // so a later scan on the shared adapter does not call into this instance
                        // again.
                        BLECache.BLEAdapter.DeviceDiscovered += BleAdapter_DeviceDiscovered;
                        BLECache.BLEAdapter.ScanTimeoutElapsed += BLEAdapter_ScanTimeoutElapsed;
                    }
                    else
                    {
                        throw new Exception("Could not start scanning - BLE Adapter is not powered on");
                    }
                }
                else
                {
                    await CloseDialogWithResult(ConnectToHubResult.BLEIsNotTurnedOn);
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, nameof(StartScanningAndBonding), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);

                await CloseDialogWithResult(ConnectToHubResult.BLEStartScanError);
            }
            finally
            {
                // Runs on every path. On success that is when scanning starts, not when pairing
                // ends.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Handler for Device discovered event
        /// If the hub is found, it is paired and, depending on the dialog type, its configuration is read
        /// </summary>
        private async void BleAdapter_DeviceDiscovered(object sender, DeviceDiscoveredEventArgs e)
        {
            // Runs for every advertised device. Only a device whose trimmed name equals
            // HubDetails.BluetoothName exactly, case included, is acted on; the others are only
            // logged. Any failure, including a pairing or read failure thrown below, is caught
            // here and reported as BLEBondingError.
            try
            {
                Logger.LogEvent("Discovered BLE Device: " + e.Device.Name, nameof(BleAdapter_DeviceDiscovered), typeof(DialogConnectingToHubViewModel).ToString());

                if (e?.Device?.Name != null && e.Device.Name?.Trim() == AddHubRequest.HubDetails.BluetoothName)
                {
                    Logger.LogEvent("Stop scanning for devices - device found", nameof(BleAdapter_DeviceDiscovered), typeof(DialogConnectingToHubViewModel).ToString());

                    // Stopping the scan and detaching the handlers before the long pairing work
                    // keeps other discoveries and the timeout handler from closing the dialog
                    // meanwhile.
                    BLECache.BLEAdapter.StopScanningForDevices();
                    UnregisterEvents();

                    Progress = 75d;
                    ProgressLabel = Resx.LanguageResources.HubFound;
                    await Task.Delay(300);

                    //Set Device
                    BLEDevice = e.Device;

                    //Pair with selected device
                    if (await PairWithSelectedDevice())
                    {
                        Logger.LogEvent("Paired with BLE Device: " + e.Device.Name, nameof(BleAdapter_DeviceDiscovered), typeof(DialogConnectingToHubViewModel).ToString());

                        // Bonding mode ends once pairing succeeds. The bond-and-read mode also
                        // reads the hub's current network settings before reporting success.
                        if (_DialogType == ConnectToHubDialogType.BLEBonding)
                        {
                            Progress = 100d;
                            await Task.Delay(1000);

                            await CloseDialogWithResult(ConnectToHubResult.ConnectionSucceeded);

                            return;
                        }
                        else
                        {
                            Progress = 85d;
                            ProgressLabel = Resx.LanguageResources.ReadingCurrentConfig;
                            await Task.Delay(300);

                            if (await ReadAllCharacteristicsFromHub())
                            {
                                Progress = 100d;
                                await Task.Delay(1000);

                                await CloseDialogWithResult(ConnectToHubResult.ConnectionSucceeded);

                                return;
                            }
                            else
                            {
                                throw new Exception("Could not read values from device");
                            }
                        }
                    }
                    else
                    {
                        Logger.LogEvent("Could not pair with device: " + e.Device.Name, nameof(BleAdapter_DeviceDiscovered), typeof(DialogConnectingToHubViewModel).ToString());
                        throw new Exception(COULD_NOT_PAIR_ERROR);
                    }
                }
            }
            catch (Exception ioEx)
            {
                // Logged before UnregisterEvents so the device name of the failing discovery is
                // recorded with the error.
                Logger.LogEvent($"Exception in {nameof(BleAdapter_DeviceDiscovered)} " + e.Device.Name + " " + ioEx.Message, nameof(BleAdapter_DeviceDiscovered), typeof(DialogConnectingToHubViewModel).ToString());
                Logger.LogException(ioEx, nameof(BleAdapter_DeviceDiscovered), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId + " " + e?.Device?.Name);

                UnregisterEvents();

                await CloseDialogWithResult(ConnectToHubResult.BLEBondingError);
            }
        }

        private async Task<bool> PairWithSelectedDevice()
        {
            // Returns true only when a characteristic whose Uuid contains "5012" was read
            // successfully. Being connected or paired alone leaves the result false. The stages
            // run in order: connect, look for the device among connected devices, fetch services,
            // bond on Android, then read the test characteristic. A failure at an earlier stage
            // skips the later ones.
            bool paired = false;
            bool result = false;

            Logger.LogEvent("Connecting to BLE device: " + BLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
            BLECache.BLEAdapter.ConnectToDevice(BLEDevice);
            await Task.Delay(5000);
            // Diagnostic logging only. The loop below just numbers the connected devices in the
            // log.
            Logger.LogEvent("Number of Connected devices: " + BLECache.BLEAdapter.ConnectedDevices.Count(), nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
            int devicei = 0;
            foreach (var connectedcDevice in BLECache.BLEAdapter.ConnectedDevices)
            {
                Logger.LogEvent("Connected device: " + devicei + ": " + connectedcDevice.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                devicei++;
            }

            // Matched by Id rather than name, so another connected device with the same name is
            // not picked up.
            IDevice targetBLEDevice = BLECache.BLEAdapter.ConnectedDevices.FirstOrDefault(x => x.Id == BLEDevice.Id);

            // The first connect plus three retries, each followed by 5 s, allow up to about 20 s
            // for the device to appear as connected.
            if (targetBLEDevice == null)
            {
                //Try connecting a few times
                for (var retry = 0; retry < 3; retry++)
                {
                    BLECache.BLEAdapter.ConnectToDevice(BLEDevice);

                    await Task.Delay(5000);

                    targetBLEDevice = BLECache.BLEAdapter.ConnectedDevices.FirstOrDefault(x => x.Id == BLEDevice.Id);

                    if (targetBLEDevice != null)
                    {
                        break;
                    }
                    else
                    {
                        Logger.LogEvent("Target Device null - device didnt connect.  Retry attempt: " + (retry + 1), nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                    }
                }
            }


            if (targetBLEDevice != null)
            {
                // Stored in the shared cache because MapWithLocalBleCharacterictics and the write
                // and poll code read the target device from there.
                BLECache.TargetBLEDevice = targetBLEDevice;

                Logger.LogEvent("Will be using BLE PASSCODE from hub details", nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                BLECache.TargetBLEDevicePin = AddHubRequest.HubDetails.SecurityCode;

                //Wait until we could fetch the services
                IEnumerable<IService> services2 = null;

                // Up to three attempts to list services. An empty list retries at once, and a
                // thrown error is logged before the next try. If all three fail, services2 stays
                // null or empty and the result stays false.
                for (var retry = 0; retry < 3; retry++)
                {
                    try
                    {
                        services2 = await BLECache.TargetBLEDevice.GetServicesNativeAsync();

                        if (services2.Count() > 0)
                        {
                            Logger.LogEvent("Services found: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());

                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogEvent("Services did not return:" + targetBLEDevice?.Name + "  Retrying.  Retry count: " + (retry + 1), nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                        Logger.LogException(e, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);
                    }
                }

                // Only Android checks and creates a bond here. Other platforms count as paired and
                // rely on the characteristic read below to prove the link.
                if (Device.RuntimePlatform == Device.Android)
                {
                    if (BLECache.TargetBLEDevice.PairingStatus == BLEPairingStatus.Paired)
                    {
                        Logger.LogEvent("Device already paired.  Will return true - device is connected: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());

                        paired = true;
                    }
                    else
                    {
                        Logger.LogEvent("Trying to create bond: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());

                        // After CreateBond, the status is checked three times: 1 s later, then
                        // after each failed check a further 10 s. The worst case is about 31 s
                        // before giving up with paired false.
                        BLECache.TargetBLEDevice.CreateBond();

                        await Task.Delay(1000);

                        for (var retry = 0; retry < 3; retry++)
                        {
                            if (BLECache.TargetBLEDevice.PairingStatus == BLEPairingStatus.Paired)
                            {
                                Logger.LogEvent("Device paired " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                                paired = true;
                                break;
                            }
                            else
                            {
                                Logger.LogEvent("Not paired - trying again in 10 seconds: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                                await Task.Delay(System.TimeSpan.FromSeconds(10));
                            }
                        }
                    }
                }
                else
                {
                    paired = true;
                }


                if (paired)
                {
                    Logger.LogEvent("Trying to get services from device: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());

                    try
                    {

                        if (services2 != null)
                        {
                            foreach (IService service in services2)
                            {
                                Logger.LogEvent("Trying to get characteristics from service: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                                IList<ICharacteristic> bleCharacteristics = null;

                                // Each service gets up to three attempts to list its
                                // characteristics and read the test one. The break after a
                                // successful read leaves only this retry loop, so later services
                                // are still visited, and result stays true once set.
                                for (var retry = 0; retry < 3; retry++)
                                {
                                    try
                                    {
                                        bleCharacteristics = await service.GetCharacteristicsNativeAsync();

                                        if (bleCharacteristics.Count() > 0)
                                        {
                                            Logger.LogEvent("Characteristics found: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());

                                            //verify a characteristic is available
                                            var bleCharacteristic = bleCharacteristics.FirstOrDefault(x => x.Uuid.Contains("5012"));

                                            if (bleCharacteristic != null)
                                            {
                                                //try to read a value.  if this fails we need to create another bond
                                                Logger.LogEvent("Trying to read connection characteristic to verify BLE connection: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                                                // The read timeout is 10 s on Android and 35 s on
                                                // every other platform. The value read is discarded,
                                                // because only success matters.
                                                await bleCharacteristic.ReadNativeAsync(Device.RuntimePlatform == Device.Android ? 10000 : 35000);
                                                Logger.LogEvent("Characteristic read.  Device is connected: " + targetBLEDevice?.Name, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                                                result = true;

                                                break;
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logger.LogEvent("Characteristics did not return:" + targetBLEDevice?.Name + "  Retrying.  Retry count: " + (retry + 1), nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());
                                        Logger.LogException(e, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);

                                        //On iOS Reading can freeze
                                        if (Device.RuntimePlatform == Device.iOS)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogEvent("COULD NOT CONNECT: " + targetBLEDevice?.Name + " :" + ex.Message, nameof(PairWithSelectedDevice), typeof(DialogConnectingToHubViewModel).ToString());

                        // The caller's catch in BleAdapter_DeviceDiscovered reports this as
                        // BLEBondingError.
                        throw ex;
                    }
                }

            }

            return result;
        }

        private async Task<bool> ReadAllCharacteristicsFromHub()
        {
            // Maps characteristics, then reads the settings one at a time with 200 ms gaps and 5 s
            // timeouts, and stores the result under "HubBLENetworkSettings" for the next step. The
            // Wi-Fi and proxy passwords are set to empty rather than read. A failed read throws to
            // the caller, except the two flag reads, which have fallbacks. As a result the method
            // either returns true or throws.
            bool result = false;

            await MapWithLocalBleCharacterictics();

            //SSID
            await Task.Delay(200);
            var ssidResult = await _bleConfig.BleCharacteristics[BleCharaceracteristics.SSID].DiscoveredCharacteristic.ReadNativeAsync(5000);
            string ssid = ByteArrayHelper.StringFromBytes(ssidResult);
            // An empty SSID means Ethernet, and then SSID keeps whatever value the cached settings
            // held.
            HubNetworkSettings.ConnectionType = string.IsNullOrEmpty(ssid) ? ConnectionType.Ethernet : ConnectionType.Wifi;

            if (HubNetworkSettings.ConnectionType == ConnectionType.Wifi)
            {
                await Task.Delay(200);

                HubNetworkSettings.SSID = ssid;

                await Task.Delay(200);
                HubNetworkSettings.WifiPassword = string.Empty;
            }

            await Task.Delay(200);

            //Static Ip
            var statiIpResult = await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticIP].DiscoveredCharacteristic.ReadNativeAsync(5000);

            // IP characteristics are byte-order converted with ToLittleEndian before
            // ReadIpFromByteArray formats them. The same pair of calls is used for netmask,
            // gateway, DNS and proxy below.
            string staticIp = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(statiIpResult));

            byte dhcpEnabled = 0;

            try
            {
                var dhcpIpResult = await _bleConfig.BleCharacteristics[BleCharaceracteristics.DHCPStaticIP].DiscoveredCharacteristic.ReadNativeAsync(5000);

                // Only the first byte is used. An empty reply throws here and falls into the
                // fallback below.
                dhcpEnabled = dhcpIpResult[0];
            }
            catch (Exception e)
            {
                Logger.LogEvent("COULD NOT GET VALUE FROM DHCP CHARACTERISTIC: " + e.Message, nameof(ReadAllCharacteristicsFromHub), typeof(DialogConnectingToHubViewModel).ToString());

                // Fallback example: staticIp "" gives 0 and the static fields are skipped, while
                // any non-empty address gives 1.
                dhcpEnabled = (byte)(string.IsNullOrEmpty(staticIp) ? 0 : 1);
            }

            // Only a flag of exactly 1 copies the static IP, subnet, gateway and both DNS servers.
            // Any other byte leaves those settings as they were.
            if (dhcpEnabled.Equals(1))
            {
                await Task.Delay(200);

                HubNetworkSettings.StaticIP = staticIp;

                await Task.Delay(200);

                HubNetworkSettings.StaticIPSubnet = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticNetmask].DiscoveredCharacteristic.ReadNativeAsync(5000)));

                await Task.Delay(200);

                HubNetworkSettings.StaticIPGateway = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticGateway].DiscoveredCharacteristic.ReadNativeAsync(5000)));

                await Task.Delay(200);

                HubNetworkSettings.DnsServer1 = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_1].DiscoveredCharacteristic.ReadNativeAsync(5000)));

                await Task.Delay(200);

                HubNetworkSettings.DnsServer2 = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(await _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_2].DiscoveredCharacteristic.ReadNativeAsync(5000)));
            }

            //Proxy
            var proxyResult = await _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyServer].DiscoveredCharacteristic.ReadNativeAsync(5000);

            string proxyAddress = ByteArrayHelper.ReadIpFromByteArray(ByteArrayHelper.ToLittleEndian(proxyResult));

            byte manualProxyEnabled = 0;

            try
            {
                var dhcpManualProxyResult = await _bleConfig.BleCharacteristics[BleCharaceracteristics.DHCPManualProxy].DiscoveredCharacteristic.ReadNativeAsync(5000);

                manualProxyEnabled = dhcpManualProxyResult[0];
            }
            catch (Exception e)
            {
                Logger.LogEvent("COULD NOT GET VALUE FROM PROXY CHARACTERISTIC: " + e.Message, nameof(ReadAllCharacteristicsFromHub), typeof(DialogConnectingToHubViewModel).ToString());

                // Same fallback as for DHCP: a non-empty proxy address makes manualProxyEnabled 1.
                manualProxyEnabled = (byte)(string.IsNullOrEmpty(proxyAddress) ? 0 : 1);
            }

            // Port and username are read only when the flag is exactly 1. The port bytes go
            // through ToLittleEndian and UInt16StringFromBytes.
            if (manualProxyEnabled.Equals(1))
            {
                await Task.Delay(200);
                HubNetworkSettings.ProxyAddress = proxyAddress;

                await Task.Delay(200);
                HubNetworkSettings.ProxyPort = ByteArrayHelper.UInt16StringFromBytes(ByteArrayHelper.ToLittleEndian(await _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyPort].DiscoveredCharacteristic.ReadNativeAsync(5000)));

                await Task.Delay(200);
                HubNetworkSettings.ProxyUsername = ByteArrayHelper.StringFromBytes(await _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyUsername].DiscoveredCharacteristic.ReadNativeAsync(5000));

                await Task.Delay(200);
                HubNetworkSettings.ProxyPassword = string.Empty;
            }

            await Task.Delay(200);

            // BLEWriteCharacteristics loads these settings from this key in a later step.
            await BlobCache.InMemory.InsertObject("HubBLENetworkSettings", HubNetworkSettings);

            result = true;

            return result;
        }

        private async void BLEAdapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            // Because a found hub detaches this handler first, it normally runs only when the 5 s
            // scan ends without a match. The BLEDevice check also keeps it from closing the dialog
            // if a hub was already picked.
            try
            {
                if (BLECache.BLEAdapter.IsScanning)
                {
                    BLECache.BLEAdapter.StopScanningForDevices();
                }

                // Detached even when the hub was found, so the shared adapter keeps no reference
                // to this instance.
                UnregisterEvents();

                if (BLEDevice == null)
                {
                    Logger.LogEvent("Scan timeout - closing dialog", nameof(BLEAdapter_ScanTimeoutElapsed), typeof(DialogConnectingToHubViewModel).ToString());

                    await CloseDialogWithResult(ConnectToHubResult.BLEScanTimeout);
                }
            }
            catch (Exception ioEx)
            {
                Logger.LogException(ioEx, nameof(BLEAdapter_ScanTimeoutElapsed), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);
            }
        }

        private void UnregisterEvents()
        {
            // Called from both handlers and their error paths. Removing a handler that is not
            // attached does nothing, and any exception here is ignored so it cannot replace the
            // result being reported.
            try
            {
                BLECache.BLEAdapter.DeviceDiscovered -= BleAdapter_DeviceDiscovered;
                BLECache.BLEAdapter.ScanTimeoutElapsed -= BLEAdapter_ScanTimeoutElapsed;
            }
            catch
            {
            }
        }

        private async Task StartWritingCharacteristics()
        {
            // Maps the hub's characteristics to the local table, then writes the settings. Any
            // failure is reported as BLEError. On success this returns once polling has been
            // scheduled, and the outcome is reported later by the polling loop.
            try
            {
                Progress = 25d;
                await Task.Delay(300);

                //Initialize BLE Characteristic Objects with discovered values
                await MapWithLocalBleCharacterictics();

                Progress = 35d;
                await Task.Delay(300);

                //Write Values
                await WriteCharacteristicsToHub();
            }
            catch (Exception ioEx)
            {
                Logger.LogException(ioEx, nameof(StartWritingCharacteristics), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);

                await CloseDialogWithResult(ConnectToHubResult.BLEError);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        private async Task MapWithLocalBleCharacterictics()
        {
            // Each discovered characteristic is matched first by its full Guid and then by
            // Guid16Bit, case-insensitively. Entries must have distinct Guid and Guid16Bit
            // strings, or SingleOrDefault throws.
            if (BLECache.BLEAdapter == null)
            {
                BLECache.BLEAdapter = DependencyService.Get<IAdapter>();
            }

            if (BLECache.TargetBLEDevice == null)
            {
                // Without a target device there is nothing to map. The write path reports this as
                // BLEError.
                throw new Exception("BLE Error - Target device is null");
            }

            var services = await BLECache.TargetBLEDevice.GetServicesNativeAsync();

            foreach (var service in services)
            {
                var bleCharacteristics = await service.GetCharacteristicsNativeAsync();

                if (bleCharacteristics != null)
                {
                    foreach (var bleCharacteristic in bleCharacteristics)
                    {
                        var foundCharacteristic = _bleConfig.BleCharacteristics.Where(c => string.Equals(c.Guid.ToString(), bleCharacteristic.Uuid.ToString(), StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

                        if (foundCharacteristic == null)
                        {
                            foundCharacteristic = _bleConfig.BleCharacteristics.Where(c => string.Equals(c.Guid16Bit.ToString(), bleCharacteristic.Uuid.ToString(), StringComparison.OrdinalIgnoreCase)).SingleOrDefault();
                        }

                        if (foundCharacteristic != null && foundCharacteristic.DiscoveredCharacteristic == null)
                        {
                            // The first match wins, so an entry already mapped is not overwritten
                            // by a later service's characteristic.
                            foundCharacteristic.DiscoveredCharacteristic = bleCharacteristic;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Write characteristics to hub
        /// </summary>
        private async Task WriteCharacteristicsToHub()
        {
            // The device must still be connected, and every setting must be non-null because each
            // one is trimmed before conversion. The eleven values are then written in fixed order
            // with 200 ms between them.
            if (BLECache.TargetBLEDevice.State != BLEDeviceState.Connected)
            {
                throw new Exception("BLE Device is not connected");
            }

            Progress = 50d;
            ProgressLabel = Resx.LanguageResources.WritingValues;

            //SSID
            _bleConfig.BleCharacteristics[BleCharaceracteristics.SSID].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForString(HubNetworkSettings.SSID.Trim()));

            await Task.Delay(200);
            //Wifi Password
            _bleConfig.BleCharacteristics[BleCharaceracteristics.Password].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForString(HubNetworkSettings.WifiPassword.Trim()));

            await Task.Delay(200);
            //Static IP
            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticIP].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForIPAddress(HubNetworkSettings.StaticIP.Trim()));

            await Task.Delay(200);
            //Network mask
            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticNetmask].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForIPAddress(HubNetworkSettings.StaticIPSubnet.Trim()));

            await Task.Delay(200);
            //Static Gateway
            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticGateway].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForIPAddress(HubNetworkSettings.StaticIPGateway.Trim()));

            await Task.Delay(200);
            //Static DNS 1
            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_1].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForIPAddress(HubNetworkSettings.DnsServer1.Trim()));

            await Task.Delay(200);
            //Static DNS 2
            _bleConfig.BleCharacteristics[BleCharaceracteristics.StaticDNS_2].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForIPAddress(HubNetworkSettings.DnsServer2.Trim()));

            await Task.Delay(200);
            //Proxy Server
            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyServer].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForIPAddress(HubNetworkSettings.ProxyAddress.Trim()));

            await Task.Delay(200);
            //Proxy Port
            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyPort].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForU16Int(HubNetworkSettings.ProxyPort.Trim()));

            await Task.Delay(200);
            //Proxy Username
            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyUsername].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForString(HubNetworkSettings.ProxyUsername.Trim()));

            await Task.Delay(200);
            //Proxy Password
            _bleConfig.BleCharacteristics[BleCharaceracteristics.ProxyPassword].DiscoveredCharacteristic.Write(ByteArrayHelper.GetByteArrayForString(HubNetworkSettings.ProxyPassword.Trim()));

            //wait a little bit if the connection status characteristic is not available yet
            if (_bleConfig.BleCharacteristics[11].DiscoveredCharacteristic == null)
            {
                await Task.Delay(3000);
            }

            if (_bleConfig.BleCharacteristics[11].DiscoveredCharacteristic != null)
            {
                Progress = 60d;
                ProgressLabel = Resx.LanguageResources.RestartingHub;

                // 2000 is written as a UInt16 through the same ToLittleEndian conversion that
                // ReadConnectionCharacteristicFromHub reverses. A poll that still reads 2000 means
                // the hub has not posted a new status yet.
                const ushort INITIAL_CONNECT_STATUS = 2000;
                byte[] ZeroByte = ByteArrayHelper.ToLittleEndian(BitConverter.GetBytes(INITIAL_CONNECT_STATUS));

                await Task.Delay(300);
                _bleConfig.BleCharacteristics[11].DiscoveredCharacteristic.Write(ZeroByte);

                // A 6 s wait and then a 2 s wait with updated labels come before the first poll is
                // scheduled.
                await Task.Delay(6000);

                Progress = 70d;
                ProgressLabel = Resx.LanguageResources.Connecting;

                await Task.Delay(2000);

                // The two-minute window and the 302 counter restart here. _LoopCount is not reset.
                _TimerStartTime = DateTime.Now;
                _ErrorCount = 0;

                InitializeReccursiveReadOfCharacteristicsFromHub();
            }
            else
            {
                throw new Exception("BLE Write error - ConnectionStatus characteristic is null");
            }
        }

        private void InitializeReccursiveReadOfCharacteristicsFromHub()
        {
            // A one-shot 10 s timer (the callback returns false) starts the read on a background
            // task. Only when that read asks to continue is the next timer scheduled. This spaces
            // reads about 10 s apart, plus read time, and never runs two at once.
            Device.StartTimer(TimeSpan.FromSeconds(10), () =>
            {
                Task.Factory.StartNew((Func<Task>)(async () =>
                {
                    // Exceptions during the read are caught inside
                    // ReadConnectionCharacteristicFromHub, so this awaited call returns a bool
                    // either way.
                    bool continueReccursion = await ReadConnectionCharacteristicFromHub();

                    if (continueReccursion)
                    {
                        InitializeReccursiveReadOfCharacteristicsFromHub();
                    }
                }));

                return false;
            });
        }

        /// <summary>
        /// Reads the connection status characteristic from the hub
        /// </summary>
        private async Task<bool> ReadConnectionCharacteristicFromHub()
        {
            // Returns whether polling should continue. The order of checks is: past two minutes
            // gives BLETimeout, then not connected gives BLEConnectionLost, and only then is the
            // status read. At about 10 s per poll, roughly twelve polls fit in the window.
            try
            {
                _LoopCount++;

                if (DateTime.Now.Subtract(_TimerStartTime).TotalMinutes > 2)
                {
                    //BLE should not take this long, close with timeout error
                    await CloseDialogWithResult(ConnectToHubResult.BLETimeout);

                    return false;
                }
                else if (BLECache.TargetBLEDevice.State != BLEDeviceState.Connected)
                {
                    await CloseDialogWithResult(ConnectToHubResult.BLEConnectionLost);

                    return false;
                }
                else
                {
                    var connectionValue = await _bleConfig.BleCharacteristics[11].DiscoveredCharacteristic.ReadNativeAsync(5000);

                    var reversedValue = ByteArrayHelper.ToLittleEndian(connectionValue);

                    // The two bytes are byte-order converted and then decoded at offset 0,
                    // mirroring how 2000 was written.
                    ushort valueInt = BitConverter.ToUInt16(reversedValue, 0);

                    // Any value other than the initial 2000 is handed to the status-code switch,
                    // which also decides whether polling goes on.
                    if (valueInt != 2000)
                    {
                        return await ProcessConnectionStatusResultFromHub(valueInt);
                    }
                    else
                    {
                        UpdateProgressLabelForLongRunningConnect();

                        return true;
                    }
                }
            }
            catch (Exception ioEx)
            {
                Logger.LogException(ioEx, nameof(ReadConnectionCharacteristicFromHub), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);

                //Reading values can fail sometimes on Android
                UpdateProgressLabelForLongRunningConnect();

                // A failed read keeps polling. Repeated failures therefore end only through the
                // two-minute timeout or a lost connection.
                return true;
            }
        }

        private void UpdateProgressLabelForLongRunningConnect()
        {
            // Rotates the label by poll count: 1 Connecting, 2 StillConnecting, 3 PleaseWait, 4
            // ShouldntTakeLong, repeating at 6 to 9 and 10 to 12. Count 5 and any count above 12
            // leave the label unchanged.
            if (_LoopCount == 1 || _LoopCount == 6 || _LoopCount == 10)
            {
                ProgressLabel = Resx.LanguageResources.Connecting;
            }

            if (_LoopCount == 2 || _LoopCount == 7 || _LoopCount == 11)
            {
                ProgressLabel = Resx.LanguageResources.StillConnecting;
            }

            if (_LoopCount == 3 || _LoopCount == 8 || _LoopCount == 12)
            {
                ProgressLabel = Resx.LanguageResources.PleaseWait;
            }

            if (_LoopCount == 4 || _LoopCount == 9)
            {
                ProgressLabel = Resx.LanguageResources.ShouldntTakeLong;
            }
        }

        private async Task<bool> ProcessConnectionStatusResultFromHub(int statusCode)
        {
            // Continues by default, and each case may stop the loop. Connected ends with success,
            // several listed codes end with BLEError at once, 302 is tolerated twice, Stale
            // retries, and any unlisted code is an error.
            bool showError = false;
            bool continueReadLoop = true;

            switch (statusCode)
            {
                case (int)BleStatusCodes.BleConnecting:
                    Progress = 80d;
                    ProgressLabel = Resx.LanguageResources.Activating;
                    // Blocks the polling task's thread for 1 s, so the next timer starts at least
                    // that much later.
                    Task.Delay(1000).Wait();
                    break;
                case (int)BleStatusCodes.BleConnected:
                    Progress = 100d;
                    ProgressLabel = Resx.LanguageResources.Connected;
                    // Keeps the 100% state on screen for 2 s before the success navigation below.
                    Task.Delay(2000).Wait();
                    continueReadLoop = false;
                    showError = false;
                    break;
                case (int)BleStatusCodes.BleNetworkConnectFailedIncorrectPassword:
                case (int)BleStatusCodes.BleNetworkConnectFailedWifiApNotFound:
                case (int)BleStatusCodes.BleNetworkConnectFailedDhcp:
                case (int)BleStatusCodes.BleInternetConnectFailedServerConnectionBlocked:
                case (int)BleStatusCodes.BleInternetConnectFailedProxyAuthRequired:
                    continueReadLoop = false;
                    showError = true;
                    break;
                case (int)BleStatusCodes.BleNetworkConnecting:            // = 101,
                case (int)BleStatusCodes.BleNetworkConnectingSearch:      // = 102,
                case (int)BleStatusCodes.BleCloudConnecting:              // = 301,
                case (int)BleStatusCodes.BleInternetTestingConnectionLost: // = 303,
                    continueReadLoop = false;
                    showError = true;
                    break;
                case (int)BleStatusCodes.BleInternetTestingConnectionLost72: // = 302,
                    // Example: the first 302 shows StillConnecting, the second ShouldntTakeLong,
                    // and the third stops with BLEError.
                    _ErrorCount++;

                    if (_ErrorCount == 1)
                    {
                        ProgressLabel = Resx.LanguageResources.StillConnecting;
                    }

                    if (_ErrorCount == 2)
                    {
                        ProgressLabel = Resx.LanguageResources.ShouldntTakeLong;
                    }

                    if (_ErrorCount > 2)
                    {
                        continueReadLoop = false;
                        showError = true;
                    }

                    break;
                case (int)BleStatusCodes.Stale:
                    //try again
                    break;
                default:
                    continueReadLoop = false;
                    showError = true;
                    break;
            }

            if (!continueReadLoop)
            {
                if (showError)
                {
                    // The status code is logged as an exception so the failing value is recorded
                    // before BLEError is reported.
                    Logger.LogException(new Exception(string.Format("BLE Error - Status Code {0} returned from hub.", statusCode)), nameof(ReadConnectionCharacteristicFromHub), typeof(DialogConnectingToHubViewModel).ToString(), AddHubRequest?.HubDetails?.HubId);
                    await CloseDialogWithResult(ConnectToHubResult.BLEError);
                }
                else
                {
                    await CloseDialogWithResult(ConnectToHubResult.ConnectionSucceeded);
                }
            }

            // Returned to the timer loop, where true schedules the next read.
            return continueReadLoop;
        }
    }
}
