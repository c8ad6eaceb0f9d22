/*
 * Lists hub connection outcomes; ConnectionFailed, being first, is the default value zero.
 */
namespace FenvoVex.Common.Constants
{
    public enum ConnectToHubResult
    {
        ConnectionFailed,
        ConnectionSucceeded,
        BLEIsNotTurnedOn,
        BLEError,
        BLEScanTimeout,
        BLEConnectionLost,
        BLETimeout,
        BLEStartScanError,
        BLEBondingError
    }
}
