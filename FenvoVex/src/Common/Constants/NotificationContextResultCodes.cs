/*
 * Notification context menu choices with explicit values 0 to 3, Cancel last.
 */
namespace FenvoVex.Common.Constants
{
    public enum NotificationContextResultCodes
    {
		Open = 0x0,
		MarkAsRead = 0x1,
		Delete = 0x2,
		Cancel = 0x3
    }
}
