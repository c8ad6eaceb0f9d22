/*
 * Ownership transfer outcomes; Unsuccessful is 0, so a default value reads as failure.
 */
namespace FenvoVex.Common.Constants
{
    public enum TransferOwnershipResultCodes
    {
        Unsuccessful = 0x0,
        Successful = 0x1,
        NotPrimaryUser = 0x2,
        ToUserDoesNotExist = 0x3
    }
}
