/*
 * Outcome codes for adding an appliance; values jump from 3 to 12, so 4 to 11 have no name.
 */
namespace FenvoVex.Common.Constants
{
    public enum AddApplianceResultCodes
    {
        Invalid = 0,
        ApplianceAddedSuccessfully = 1,
        UnableToReadStatusFrame = 2,
        CouldNotAddAppliance = 3,
		IncorrectLanKeys = 12,
		NoResponseFromApplianceOrHub = 13,
		HubNotOnline = 14,
	}
}
