/*
 * Item kind a delete confirmation page reports: appliance 0 or zone 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum DeleteSuccessPageType
    {
        Appliance,
        Zone
    }
}
