/*
 * Notification popup choices; Delete and Cancel share numbers with the context menu codes.
 */
namespace FenvoVex.Common.Constants
{
    public enum NotificationPopupResult
    {
        AcceptInvite = 0x0,
        RejectInvite = 0x1,
        Delete = 0x2,
        Cancel = 0x3
    }
}
