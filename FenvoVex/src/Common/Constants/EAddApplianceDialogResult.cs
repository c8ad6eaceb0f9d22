/*
 * Add-appliance dialog outcomes; ValidationErrorOccurred is 0, so a default value reads as that
 * error.
 */
namespace FenvoVex.Common.Constants
{
    public enum EAddApplianceDialogResult
    {
        ValidationErrorOccurred,
        ApplianceAddedSuccessfully,
        ConnectionToHubApplianceError
    }
}
