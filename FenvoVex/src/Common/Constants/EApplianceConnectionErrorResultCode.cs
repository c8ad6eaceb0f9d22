/*
 * Choices from the appliance connection error dialog, numbered 0 to 5; Cancel is the default.
 */
namespace FenvoVex.Common.Constants
{
    public enum EApplianceConnectionErrorResultCode
    {
        Cancel = 0x0,
        GoToHubsPage = 0x1,
        TryAgain = 0x2,
        Help = 0x3,
        SkipToAdvancedLan = 0x4,
        ChangeConnectionMode = 0x5
    }
}
