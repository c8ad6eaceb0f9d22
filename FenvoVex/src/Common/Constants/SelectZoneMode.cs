/*
 * Zone selection purpose, values 0 to 3; CopyScheduleTo is the default.
 */
namespace FenvoVex.Common.Constants
{
    public enum SelectZoneMode
    {
        CopyScheduleTo = 0x0,
        MoveSingleAppliance = 0x1,
        MoveMultipleAppliances = 0x2,
        DeleteZone = 0x3
    }
}
