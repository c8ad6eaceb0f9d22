/*
 * Hub status values 0 to 4 by order; Unknown is the default.
 */
namespace FenvoVex.Common.Constants
{
    public enum HubConnectionStatus
    {
        Unknown,
        Offline,
        Online,
        NoAppliances,
        Issue
    }
}
