using System.Collections.Generic;

namespace FenvoVex.Model;

/// <summary>
/// Moves appliances of a hub to another zone (UpdateZoneForAppliances).
/// </summary>
public class UpdateZoneForAppliancesRequest
{
    public string HubId { get; set; }

    public string NewZoneId { get; set; }

    public List<string> ApplianceIds { get; set; }
}
