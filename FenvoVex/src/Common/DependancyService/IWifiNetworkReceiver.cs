/*
 * Abstracts Wi-Fi control: checking state, turning on, opening settings, starting scans.
 */
namespace FenvoVex.Common.DependancyService
{
    public interface IWifiNetworkReceiver
    {
        bool IsWiFiSwitchedOn();

        void TurnOnWiFi();

        bool OpenWiFiSettings();

        bool StartWifiNetworkScan();
    }
}
