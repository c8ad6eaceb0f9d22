/*
 * Step of a characteristic read or write that failed, numbered 0 to 2.
 */
namespace FenvoVex.Common.Constants
{
	public enum EFailedBLEReadWriteType
	{
		CharacteristicNotDiscovered,
		CharacteristicFailedRead,
		CharacteristicFailedWrite
	}
}
