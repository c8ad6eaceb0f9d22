/*
 * Describes a Wi-Fi network and classifies its band from Frequency; the support flags combine that
 * band with the current device platform.
 */
using FenvoVex.Common.Constants;
using Microsoft.Maui.Devices;

namespace FenvoVex.Model
{
    public class WifiInformation
    {
        public string WifiSsid { get; set; }

        public int Frequency { get; set; }

        public int SignalStrength { get; set; }

        public bool IsConnected { get; set; }

        public EWifiFrequency WifiFrequency => GetWifiFrequency();

        /// <summary>
        /// On iOS this is always true; elsewhere only the TwoG band passes.
        /// </summary>
        public bool IsFrequencySupported => WifiFrequency == EWifiFrequency.TwoG || DeviceInfo.Current.Platform == DevicePlatform.iOS;

        public bool IsFrequencyDisplaySupported => DeviceInfo.Current.Platform != DevicePlatform.iOS;

        /// <summary>
        /// 2437 gives TwoG and 5180 gives FiveG. Zero, or any value outside 2000–2999 and
        /// 5000–5999, gives Unknown.
        /// </summary>
        public EWifiFrequency GetWifiFrequency()
        {
            if (Frequency >= 2000 && Frequency < 3000)
            {
                return EWifiFrequency.TwoG;
            }
            else if (Frequency >= 5000 && Frequency < 6000)
            {
                return EWifiFrequency.FiveG;
            }
            else
            {
                return EWifiFrequency.Unknown;
            }
        }
    }
}
