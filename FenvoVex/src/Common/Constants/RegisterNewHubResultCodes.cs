/*
 * Hub registration outcomes numbered 0 to 5 by order; Error is 0 and the default.
 */
namespace FenvoVex.Common.Constants
{
    public enum RegisterNewHubResultCodes
    {
        Error,
		Successful,
		CouldNotRemoveCurrentPrimaryUser,
		NotRegisteredInIoTHub,
        HubReplaceSuccessfull,
        HubReplaceFailedButNewHubCreated
	}
}
