/*
 * Byte-sized frequency values; Weekly is 7 and Monthly 0x1C, which is 28.
 */
namespace FenvoVex.Common.Constants
{
    public enum EFrequency : byte
    {
        Off = 0x0,
        Daily = 0x1,
        Weekly = 0x7,
        Monthly = 0x1C
    }
}
