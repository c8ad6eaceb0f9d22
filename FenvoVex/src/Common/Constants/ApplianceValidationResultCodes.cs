/*
 * Appliance validation outcomes with explicit values.
 */
namespace FenvoVex.Common.Constants
{
    public enum ApplianceValidationResultCodes
    {
        Invalid = 0,
        Valid = 1,
        LinkedToAZoneInCurrentHub = 2,
        LinkedToAZoneInOneOfUsersOtherHubs = 3,
        LinkedToAnotherUsersHub = 4,
        CylinderAlreadyAddedToCurrentHub = 5,
        /// <summary>
        /// Has no explicit value, so it takes 6, one past CylinderAlreadyAddedToCurrentHub.
        /// </summary>
        ApplianceLinkedToPropery
    }
}
