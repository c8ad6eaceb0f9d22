/*
 * Country picker shown automatically, 0, or manually, 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum eSelectCountryMode
    {
        AutoPopup = 0x0,
        ManualPopup = 0x1
    }
}
