using System.Collections.Generic;

namespace FenvoVex.Model;

/// <summary>
/// Service test outcome for the hub or one appliance (GetServiceTestSummary); Id is the hub or
/// appliance id. Error marks a failed test.
/// </summary>
public class ServiceTestResult
{
    public string Id { get; set; }

    public bool Error { get; set; }

    public IEnumerable<ServiceTestSummary> TestSummary { get; set; } = new List<ServiceTestSummary>();
}
