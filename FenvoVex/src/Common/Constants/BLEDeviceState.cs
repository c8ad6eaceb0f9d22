/*
 * Connection states 0 to 2; Disconnected, being 0, is the default value.
 */
namespace FenvoVex.Common.Constants
{
	public enum BLEDeviceState
    {
		Disconnected,
		Connecting,
		Connected
	}
}
