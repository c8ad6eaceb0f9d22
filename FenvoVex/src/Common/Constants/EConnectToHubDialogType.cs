/*
 * Hub connection dialog kinds with explicit values 0 to 3.
 */
namespace FenvoVex.Common.Constants
{
    public enum EConnectToHubDialogType
    {
        BLEBonding = 0x0,
        CheckIfHubConnected = 0x1,
        BLEWriteCharacteristics = 0x2,
		BLEBondAndRead = 0x3
    }
}
