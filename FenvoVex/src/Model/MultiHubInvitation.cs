using System.Collections.Generic;

namespace FenvoVex.Model;

/// <summary>
/// Invitation of one e-mail address to several hubs (InviteUserToMultipleHubs).
/// </summary>
public class MultiHubInvitation
{
    public string EmailAddress { get; set; }

    public List<string> HubIds { get; set; }
}
