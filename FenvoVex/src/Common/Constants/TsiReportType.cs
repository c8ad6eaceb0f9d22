/*
 * Report data form: Raw 0 or Aggregated 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum TsiReportType
    {
        Raw = 0x0,
        Aggregated = 0x1
    }
}
