/*
 * Result of verifying or adding a hub: an integer code plus hub details and verification info,
 * both of which may be null.
 */
namespace FenvoVex.Model;

public class VerifyOrAddHubResult
{
    public int ResultCode { get; set; }
    public Hub? HubDetails { get; set; }
    public ExtraVerificationInfo? ExtraVerificationInfo { get; set; }
}
