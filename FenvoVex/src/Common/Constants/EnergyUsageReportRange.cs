/*
 * Report time ranges 0 to 4 by order; CustomRange is last, at 4.
 */
namespace FenvoVex.Common.Constants
{
    public enum EnergyUsageReportRange
    {
        Last24Hours,
        Last7Days,
        Last28Days,
        LastYear,
        CustomRange
    }
}
