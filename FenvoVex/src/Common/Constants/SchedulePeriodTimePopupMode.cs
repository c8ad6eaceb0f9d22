/*
 * Schedule period popup opened to add, 0, or edit, 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum SchedulePeriodTimePopupMode
    {
        Add = 0x0,
        Edit = 0x1
    }
}
