/*
 * Bluetooth characteristic property bits; each member is a distinct power of two so they combine,
 * e.g. Read | Notify gives 18.
 */
using System;

namespace FenvoVex.Common.Constants
{
    [Flags]
    public enum BLECharacteristicPropertyType
    {
        Broadcast = 1,
        Read = 2,
        AppleWriteWithoutResponse = 4,
        WriteWithoutResponse = 8,
        Notify = 16,
        Indicate = 32,
        AuthenticatedSignedWrites = 64,
        ExtendedProperties = 128,
        NotifyEncryptionRequired = 256,
        IndicateEncryptionRequired = 512
    }
}
