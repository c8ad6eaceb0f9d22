/*
 * Notification categories with explicit values; General is 0 and the default.
 */
namespace FenvoVex.Common.Constants
{
	public enum NotificationType
	{
		General = 0,
		HubInvitation = 1,
		UserInvitationResponse = 2,
		SiteInvitation = 3
	}
}
