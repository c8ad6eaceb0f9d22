/*
 * Appliance selection purpose; CopyScheduleTo, at 0, is the only member.
 */
namespace FenvoVex.Common.Constants
{
    public enum SelectApplianceMode
    {
        CopyScheduleTo = 0x0
    }
}
