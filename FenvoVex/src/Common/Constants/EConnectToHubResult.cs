/*
 * Hub connection outcomes with explicit values 0 to 8; ConnectionFailed is 0, so an unset value
 * reads as failure.
 */
namespace FenvoVex.Common.Constants
{
    public enum EConnectToHubResult
    {
		ConnectionFailed = 0x0,
        ConnectionSucceeded = 0x1,
        BLEIsNotTurnedOn = 0x2,
		BLEError = 0x3,
		BLEScanTimeout = 0x4,
		BLEConnectionLost = 0x5,
		BLETimeout = 0x6,
		BLEStartScanError = 0x7,
		BLEBondingError = 0x8
	}
}
