/*
 * Three page kinds, numbered 0 to 2 by order: adding a hub over LAN or Wi-Fi, or editing one.
 */
namespace FenvoVex.Common.Constants
{
	public enum AddEditHubBLEPageType
    {
		AddHubLan,
		AddHubWifi,
		EditHub
	}
}
