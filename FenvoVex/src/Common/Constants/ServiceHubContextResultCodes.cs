/*
 * Service hub context menu choices with explicit values 0 to 3, Cancel last.
 */
namespace FenvoVex.Common.Constants
{
    public enum ServiceHubContextResultCodes
    {
        HubSettings = 0x0,
        ReleaseHub = 0x1,
        TestHub = 0x2,
        Cancel = 0x3
    }
}
