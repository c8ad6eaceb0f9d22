/*
 * Current period is 0 and the default; previous period is 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum PeriodType
    {
        Current = 0,
        Previous = 1
    }
}
