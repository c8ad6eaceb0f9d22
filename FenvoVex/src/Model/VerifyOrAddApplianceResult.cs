/*
 * Result of verifying or adding an appliance: an integer code plus appliance details, overview and
 * verification info, each of which may be null.
 */
namespace FenvoVex.Model
{
    public class VerifyOrAddApplianceResult
    {
        public int ResultCode { get; set; }
        public Appliance? ApplianceDetails { get; set; }
        public ApplianceOverview? ApplianceOverview { get; set; }
        public ExtraVerificationInfo? ExtraVerificationInfo { get; set; }
    }
}
