/*
 * Invitation outcomes; Unsuccessful is 0, so a default value reads as failure.
 */
namespace FenvoVex.Common.Constants
{
    public enum HubInvitationResult
    {
        Unsuccessful = 0x0,
        Successful = 0x1,
        UserAlreadyInvited = 0x2,
        UserAlreadyHasAccess = 0x3,
        UserTriedToInviteSelf = 0x4
    }
}
