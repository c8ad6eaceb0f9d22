/*
 * Wi-Fi band, with Unknown as 0 and therefore the default.
 */
namespace FenvoVex.Common.Constants
{
    public enum EWifiFrequency
    {
        Unknown = 0x0,
        TwoG = 0x1,
        FiveG = 0x2
    }
}
