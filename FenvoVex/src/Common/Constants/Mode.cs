/*
 * Mode names numbered 0 to 18 by order, unrelated to the EApplianceModes bit values; None is the
 * default.
 */
namespace FenvoVex.Common.Constants
{
    public enum Mode
    {
        None,
        Timer,
        Boost,
        Holiday,
        Away,
        Normal,
        Hygiene,
        Mixed,
        Advance,
        Eco,
        Frost,
        Manual,
        Standby,
        HomeAllDay,
        OutAllDay,
        UserTimer,
        Standalone,
        Shutdown,
        SafeMode
    }
}
