/*
 * Bluetooth adapter states numbered 0 to 5 by declaration order, so reordering changes values.
 */
namespace FenvoVex.Common.Constants
{
	public enum BLEAdapterStatus
    {
		Unknown,
		Resetting,
		Unsupported,
		Unauthorized,
		PoweredOff,
		PoweredOn
	}
}
