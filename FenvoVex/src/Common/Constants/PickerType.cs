/*
 * Picker list kinds numbered 0 to 3 by declaration order.
 */
namespace FenvoVex.Common.Constants
{
    public enum PickerType
    {
        Country,
        Timezone,
        HygieneFrequency,
        HygieneFrequencyHeatPumpHwc
    }
}
