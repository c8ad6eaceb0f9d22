namespace FenvoVex.Common.Constants
{
    /// <summary>
    /// Result code of answering a hub invitation (AcceptRejectInvitationToHub).
    /// </summary>
    public enum WithInviteResult
    {
        Ok = 1,
        InviteNotFound = 2,
        UserAlreadyHasAccess = 3
    }
}
