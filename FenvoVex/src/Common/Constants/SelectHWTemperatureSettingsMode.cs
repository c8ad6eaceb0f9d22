/*
 * Hot water temperature setting being chosen, explicit values 0 to 2.
 */
namespace FenvoVex.Common.Constants
{
    public enum SelectHWTemperatureSettingsMode
    {
        Normal = 0x0,
        Boost = 0x1,
        Hygiene = 0x2
    }
}
