/*
 * Pairing states numbered by order, so Unavailiable is 0 and the default.
 */
namespace FenvoVex.Common.Constants
{
	public enum BLEPairingStatus
    {
		Unavailiable,
		NotPaired,
		Paired
	}
}
