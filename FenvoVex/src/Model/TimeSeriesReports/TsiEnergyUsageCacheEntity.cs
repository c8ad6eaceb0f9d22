/*
 * Wraps a dictionary mapping string keys to lists of usage report data.
 */
using System.Collections.Generic;

namespace FenvoVex.Model.TimeSeriesReports
{
    public class TsiEnergyUsageCacheEntity
    {
        public IDictionary<string, List<TsiEnergyUsageReportData>> ApplianceTelemetryData { get; set; }
    }
}
