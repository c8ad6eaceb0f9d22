using System;
using FenvoVex.Common.Constants;

namespace FenvoVex.Model.TimeSeriesReports;

/// <summary>
/// Asks for a hub's energy readings from StartDate to EndDate, in steps of Interval, optionally
/// with the period of the same length before it (GetTsiEnergyReportDataForHub).
/// </summary>
public class TsiEnergyUsageReportRequestForHub
{
    public string HubId { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public TsiReportType TsiReportType { get; set; }

    public TimeSpan Interval { get; set; }

    public bool IncludePreviousPeriod { get; set; }
}
