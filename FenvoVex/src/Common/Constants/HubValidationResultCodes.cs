/*
 * Hub validation outcomes with explicit numbers; Invalid is 0 and Valid 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum HubValidationResultCodes
    {
        Invalid = 0,
        Valid = 1,
        AlreadyRegistered = 2,
        NotRegisteredInIoTHub = 3,
        TenantAccessNotAllowed = 4,
        PendingForLandlordAcceptance = 5,
        NotReleasedByServiceEngineer = 6,
        IoTHubNotOnline = 7,
        AlreadyAssignedToLandlord = 8,
        AlreadyAssignedToServiceUser = 9,
        HubHasBeenReleasedByServiceEngineerAndIsAlreadyConfigured =10,
        ServiceOrLandlordAlreadyHasAccess = 11,
        HubHasLandlordUserAndIsAlreadyConfigured = 12,
        /// <summary>
        /// Values jump from 12 to 20, so 13 to 19 match no member when cast.
        /// </summary>
        HubIsDsmControlled = 20,
        HubLinkedToProperty = 21
    }
}
