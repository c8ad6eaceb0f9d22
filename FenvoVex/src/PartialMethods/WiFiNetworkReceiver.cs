using CommunityToolkit.Mvvm.Messaging;
using Android.Content;
using Android.Net.Wifi;
using FenvoVex.Model;
using System.Linq;
using Android.Provider;
using static FenvoVex.Common.Constants.MessengerTypes;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Runtime;
using Microsoft.Maui.Controls;
using System.Threading.Tasks;

namespace FenvoVex.PartialMethods
{
    /// <summary>
    /// Wraps the Android Wi-Fi manager. Scan outcomes always reach the screens as a
    /// WifiNetworksMessage, and any failure or Wi-Fi being off sends an empty list.
    /// </summary>
    public static class WifiNetworkReceiver
    {

        /// <summary>
        /// Initialised on first use of this class, so MainActivity.Instance must already be set by
        /// then or the type fails to load.
        /// </summary>
        private static readonly WifiManager _wifiManager = (WifiManager)MainActivity.Instance.GetSystemService(Context.WifiService);
        /// <summary>
        /// Created and registered at most once, on the first scan, so later scans reuse the same
        /// broadcast registration.
        /// </summary>
        private static WifiReceiver _wifiReceiver;

        //This method checks to see if the WiFi is switched on
        public async static Task<bool> IsWiFiSwitchedOn()
        {
            bool value = false;

            try
            {
                Logger.LogEvent("Checking if WiFi is Enabled: " + value, "IsWiFiSwitchedOn", typeof(WifiNetworkReceiver).ToString(), "");
                value = _wifiManager.IsWifiEnabled;
                Logger.LogEvent("Is WiFi Enabled: " + value, "IsWiFiSwitchedOn", typeof(WifiNetworkReceiver).ToString(), "");
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "IsWiFiSwitchedOn", typeof(WifiNetworkReceiver).ToString(), "");
            }

            // The value is already known, so this completes synchronously. It returns false if
            // reading the state threw.
            return await Task.FromResult(value);
        }

        public static void TurnOnWiFi()
        {
            try
            {
                Logger.LogEvent("Trying to turn on WiFi", "TurnOnWiFi", typeof(WifiNetworkReceiver).ToString(), "");
                // The boolean result is discarded, so callers need IsWiFiSwitchedOn to learn
                // whether Wi-Fi actually came on.
                _wifiManager.SetWifiEnabled(true);
                Logger.LogEvent("Finished trying to turn on WiFi", "TurnOnWiFi", typeof(WifiNetworkReceiver).ToString(), "");
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, "TurnOnWiFi", typeof(WifiNetworkReceiver).ToString(), "");
            }
        }

        /// <summary>
        /// Returns true once the settings screen has been started, and false if starting it throws.
        /// Nothing is logged on failure.
        /// </summary>
        public static bool OpenWiFiSettings()
        {
            try
            {
                Logger.LogEvent("Trying to open WiFi settings", "OpenWiFiSettings", typeof(WifiNetworkReceiver).ToString(), "");

                Intent intent = new Intent(Android.Provider.Settings.ActionWifiSettings);
                MainActivity activity = MainActivity.Instance;
                activity.StartActivity(intent);

                Logger.LogEvent("Finished trying to open WiFi settings", "OpenWiFiSettings", typeof(WifiNetworkReceiver).ToString(), "");
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// True only means the scan was handed to a background thread. The networks arrive later
        /// through WifiReceiver as a WifiNetworksMessage.
        /// </summary>
        public async static Task<bool> StartWifiNetworkScan()
        {
            try
            {
                if (_wifiManager.IsWifiEnabled)
                {
                    // Errors on this thread cannot change the returned value, so the thread sends
                    // the empty list itself.
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            if (_wifiReceiver == null)
                            {
                                _wifiReceiver = new WifiReceiver();
                                // OnReceive then fires once for each completed scan broadcast.
                                MainActivity.Instance.RegisterReceiver(_wifiReceiver, new IntentFilter(WifiManager.ScanResultsAvailableAction));
                            }

                            Logger.LogEvent("Starting network scan", "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString(), "");
                            bool success = _wifiManager.StartScan();
                            if (!success)
                            {
                                //This means we could not perform the scan. This happens if the scan is done too quickly. An unsuccessful
                                //scan means we're using stale results to populate the full list
                                _wifiReceiver.ScanFailure();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            SendEmptyList();

                            Logger.LogEvent("Error starting network scan: " + ex.Message, "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString(), "");
                            Logger.LogException(ex, "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString(), "");
                        }
                    });

                    thread.Start();
                }
                else
                {
                    SendEmptyList();
                    return await Task.FromResult(false);
                }

            }
            catch (System.Exception ex)
            {
                SendEmptyList();

                Logger.LogException(ex, "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString(), "");
                Logger.LogEvent("Error starting network scan: " + ex.Message, "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString(), "");

                return await Task.FromResult(false);
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Lets a screen waiting for networks still get a reply when no scan could run.
        /// </summary>
        private static void SendEmptyList()
        {
            //Send the list back to the form
            WeakReferenceMessenger.Default.Send(new WifiNetworksMessage(new List<WifiInformation>()));
        }

        /// <summary>
        /// Success and failure both read the same cached ScanResults. Only the log line differs.
        /// </summary>
        public class WifiReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
                try
                {
                    //A network scan has completed. ResultsUpdated may be true (the result of the network scan is the latest information
                    //that the platform knows about), or false (a network scan was not able to be performed and the result of the scan is 
                    //the list of access points that was most recently found).
                    bool ResultsUpdated = intent.GetBooleanExtra(WifiManager.ExtraResultsUpdated, false);
                    // A missing extra counts as false, so stale results are still sent.
                    if (ResultsUpdated)
                        ScanSuccess();
                    else
                        ScanFailure();
                }
                catch (System.Exception ex)
                {
                    SendResultsToForms(new List<ScanResult>());

                    Logger.LogException(ex, this, "", "OnReceive");
                    Logger.LogEvent("Error getting network scan results: " + ex.Message, this, "", "OnReceive");
                }
            }

            /// <summary>
            /// Public so StartWifiNetworkScan can send cached results at once when StartScan is
            /// refused, without waiting for a broadcast.
            /// </summary>
            public void ScanFailure()
            {
                Logger.LogEvent("Scan failure", this, "", "ScanFailure");

                //Get the scan results of the wi-fi that have been scanned already
                IList<ScanResult> scanwifinetworks = _wifiManager.ScanResults;

                SendResultsToForms(scanwifinetworks);
            }

            private void ScanSuccess()
            {
                Logger.LogEvent("Scan Success", this, "", "ScanSuccess");

                //Get the scan results of the wi-fi that have been scanned already
                IList<ScanResult> scanwifinetworks = _wifiManager.ScanResults;

                SendResultsToForms(scanwifinetworks);
            }

            /// <summary>
            /// Networks with a null or empty SSID are dropped. Duplicates are judged on WifiSsid
            /// and WifiFrequency, and the first one found is kept with its SignalStrength.
            /// </summary>
            private void SendResultsToForms(IList<ScanResult> scanwifinetworks)
            {
                List<WifiInformation> networks = new List<WifiInformation>();

                try
                {
                    //Iterate through the ScanResults and add them to the list
                    foreach (ScanResult scannearbywifi in scanwifinetworks)
                    {
                        //Create an object to store the network properties
                        WifiInformation wifiInformation = new WifiInformation();

                        //Set the access point's SSID
                        wifiInformation.WifiSsid = scannearbywifi.Ssid;

                        //Set the access point's frequency
                        wifiInformation.Frequency = scannearbywifi.Frequency;

                        // Level is in dBm, so -45 is a stronger signal than -80.
                        wifiInformation.SignalStrength = scannearbywifi.Level;

                        if (!string.IsNullOrEmpty(wifiInformation.WifiSsid))
                        {
                            //Verify if the access point is not already in the network list
                            bool alreadyexists = networks.Any(x => x.WifiSsid == wifiInformation.WifiSsid && x.WifiFrequency == wifiInformation.WifiFrequency);

                            if (!alreadyexists)
                                networks.Add(wifiInformation);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // The list built before the error is still sent, so screens can receive a
                    // partial list.
                    Logger.LogException(ex, this, "", "SendResultsToForms");
                    Logger.LogEvent("Error parsing network scan results: " + ex.Message, this, "", "SendResultsToForms");
                }

                //Send the list back to the form
                WeakReferenceMessenger.Default.Send(new WifiNetworksMessage(networks));
            }
        }
    }
}
