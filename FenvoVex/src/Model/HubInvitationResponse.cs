/*
 * Holds the result of a secondary user's response to a hub invitation.
 */
namespace FenvoVex.Model;
public class HubInvitationResponse
{
    public string? HubId { get; set; }
    public string? SecondaryUserId { get; set; }
    public bool InvitationAccepted { get; set; }
}
