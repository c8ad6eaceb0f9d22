namespace FenvoVex.Model;

/// <summary>
/// Makes another user of the hub its owner (TransferOwnership).
/// </summary>
public class TransferOwnershipRequest
{
    public string HubId { get; set; }

    public string ToUserId { get; set; }
}
