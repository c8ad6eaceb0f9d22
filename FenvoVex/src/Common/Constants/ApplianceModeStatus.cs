/*
 * Two-state appliance mode with explicit values; Inactive, being 0, is the default.
 */
namespace FenvoVex.Common.Constants
{
    public enum ApplianceModeStatus
    {
        Inactive = 0x0,
        Active = 0x1
    }
}
