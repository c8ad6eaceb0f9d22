/*
 * Kinds of extra verification message, numbered 0 to 3 by order.
 */
namespace FenvoVex.Common.Constants
{
    public enum EExtraVerificationInfoType
    {
        WongApp,
        GdidIsHubWhenShouldBeAppliance,
        GdidIsApplianceWhenShouldBeHub,
        DsmControlled
    }

}
