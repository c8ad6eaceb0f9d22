/*
 * Report list row kind: zone 0 or appliance 1, by order.
 */
namespace FenvoVex.Common.Constants
{
    public enum EReportListItemType
    {
        Zone,
        Appliance
    }
}
