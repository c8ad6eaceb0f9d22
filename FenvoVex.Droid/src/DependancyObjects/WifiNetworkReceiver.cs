/*
 * Implements the Android side of a Wi-Fi dependency service: it reports whether Wi-Fi is on, can
 * switch it on or open the system settings, and runs network scans. A scan is started on a
 * background thread and answered later by a lazily registered broadcast receiver. The receiver
 * turns the manager's scan results into WifiInformation objects and publishes them through
 * MessagingCenter as a WifiNetworksMessage. Failure paths also publish a message, empty where
 * nothing could be read, so subscribers hear back even when a scan cannot start.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Net.Wifi;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Model;
using Xamarin.Forms;
using static Android.Provider.Settings;
using Application = Android.App.Application;
using Thread = System.Threading.Thread;

namespace FenvoVex.Droid.DependancyObjects
{
    public class WifiNetworkReceiver : 
        Common.DependancyService.IWifiNetworkReceiver
    {
        /// <summary>
        /// Shared by the outer class and the nested receiver. It is read from MainActivity.Instance
        /// when the type is first initialised, so that instance must exist before any member here
        /// is used.
        /// </summary>
        private static WifiManager _wifiManager =
            (WifiManager) MainActivity.Instance.GetSystemService
                (Context.WifiService);

        /// <summary>
        /// Created and registered once, on the first scan thread, and then reused by later scans.
        /// </summary>
        private WifiReceiver _wifiReceiver;

        public bool IsWiFiSwitchedOn()
        {
            // Defaults to false, so any exception while reading the state reports Wi-Fi as off.
            var onOrNot = false;
            try
            {
                onOrNot = _wifiManager.IsWifiEnabled;
            }
            catch (Exception e)
            {
                Logger.LogException(e,
                    "IsWiFiSwitchedOn", typeof(WifiNetworkReceiver).ToString(), "");
            }

            return onOrNot;

        }

        public void TurnOnWiFi()
        {
            try
            {
                // Failures are only logged; the caller gets no result.
                _wifiManager.SetWifiEnabled(true);
            }
            catch (Exception e)
            {
                Logger.LogException(e,
                    "TurnOnWiFi", typeof(WifiNetworkReceiver).ToString(), "");
            }
        }

        public bool OpenWiFiSettings()
        {
            try
            {
                // Returns false instead of throwing when the settings screen cannot be launched.
                Intent intent = new Intent(ActionWifiSettings);
                MainActivity.Instance.StartActivity(intent);
                return  true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool StartWifiNetworkScan()
        {
            try
            {
                // When Wi-Fi is off, an empty message is published and false is returned without
                // starting a thread.
                if (_wifiManager.IsWifiEnabled)
                {
                    // The scan runs on a new thread, so true is returned as soon as the thread
                    // starts; the real results arrive later through the receiver.
                    new Thread(() =>
                    {
                        try
                        {
                            if (_wifiReceiver == null)
                            {
                                _wifiReceiver = new WifiReceiver();
                                MainActivity.Instance.RegisterReceiver
                                (_wifiReceiver,
                                    new IntentFilter(WifiManager
                                        .ScanResultsAvailableAction));
                            }

                            Logger.LogEvent
                            ("Starting network scan",
                                "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString());
                            
                            // If the system refuses to start a scan, ScanFailure is called
                            // directly, so subscribers get the previously available results
                            // instead of waiting for a broadcast.
                            if(! _wifiManager.StartScan())
                                _wifiReceiver.ScanFailure();

                        }
                        catch (Exception e)
                        {
                            // Exceptions on the worker thread cannot reach the outer catch, so the
                            // empty reply is sent here.
                            SendEmptyList();
                            Logger.LogEvent
                            ("Error starting network scan: "+ e.Message,
                                "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString());
                            Logger.LogException(e, 
                                "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString(), "");
                        }
                    }).Start();

                }
                else
                {
                    SendEmptyList();
                    return false;
                }

            }
            catch (Exception e)
            {
                SendEmptyList();
                Logger.LogException(e, 
                    "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString(), "");
                Logger.LogEvent
                ("Error starting network scan: "+ e.Message,
                    "StartWifiNetworkScan", typeof(WifiNetworkReceiver).ToString());
                return false;
            }

            return true;

        }

        void SendEmptyList()
        {
            Xamarin.Forms.MessagingCenter.Send(
                new WifiNetworksMessage(),
                MessageCenterTypes.WifiNetworksMessage);
        }

        private class WifiReceiver : BroadcastReceiver
        {
            public override void OnReceive(Context context, Intent intent)
            {
               
                try
                {
                    // The extra defaults to false, so a broadcast without it is treated as a
                    // failed scan.
                    bool success = intent.GetBooleanExtra("resultsUpdated", false);
                    if (success)
                    {
                        ScanSuccess();
                    }
                    else
                    {
                        // Scan failure handling
                        ScanFailure();
                    }
                }
                catch (Exception e)
                {
                    // On an error the receiver publishes an empty list so subscribers are not left
                    // waiting.
                    SendResultsToForms(new List<ScanResult>());
                    Logger.LogException(e, 
                        "OnReceive", typeof(WifiNetworkReceiver).ToString(), "");
                    Logger.LogEvent
                    ("Error getting network scan results: "+ e.Message,
                        "OnReceive", typeof(WifiNetworkReceiver).ToString());
                }

            }

            private void ScanSuccess()
            {
                Logger.LogEvent
                ("Scan Success",
                    "ScanFailure", typeof(WifiNetworkReceiver).ToString());

                var results = _wifiManager.ScanResults;
                SendResultsToForms(results);
            }

            public void ScanFailure()
            {
                Logger.LogEvent
                ("Scan failure",
                    "ScanFailure", typeof(WifiNetworkReceiver).ToString());
                // Even after a failure, ScanResults is read and published, passing on whatever
                // results the manager still holds.
                var results = _wifiManager.ScanResults;
                SendResultsToForms(results);
            }

            private void SendResultsToForms(IList<ScanResult> scanwifinetworks)
            {

                var wifiNetworks = new List<WifiInformation>();
                try
                {
                    // The connection info is read once and compared against every result.
                    WifiInfo currentWifiInfo = _wifiManager.ConnectionInfo;
                    foreach (ScanResult scanWifiObj in scanwifinetworks)
                    {
                        // IsConnected compares trimmed, lower-cased names, and the connected SSID
                        // also loses its surrounding double quotes: a connected "Home" in quotes
                        // becomes home and matches a scanned HOME.
                        var wifiInformation = new WifiInformation
                        {
                            
                            WifiSsid = scanWifiObj.Ssid,
                            Frequency = scanWifiObj.Frequency,
                            SignalStrength = scanWifiObj.Level,
                            IsConnected = 
                                currentWifiInfo.SSID.Trim().Trim('"')
                                    .ToLower() == 
                                         scanWifiObj.Ssid.Trim().ToLower()
                        };


                        wifiNetworks.Add(wifiInformation);
                    }
                }
                catch (Exception e)
                {
                    // An exception stops the loop, but networks converted before it are still
                    // published below.
                    Logger.LogException(e, 
                        "SendResultsToForms", typeof(WifiNetworkReceiver).ToString(), "");
                    Logger.LogEvent
                    ("Error parsing network scan results: "+ e.Message,
                        "SendResultsToForms", typeof(WifiNetworkReceiver).ToString());
                }

                Xamarin.Forms.MessagingCenter.Send(
                    new WifiNetworksMessage
                    {
                        WifiNetworks = wifiNetworks
                    }, 
                    MessageCenterTypes.WifiNetworksMessage);
            }
        }
    }
}
