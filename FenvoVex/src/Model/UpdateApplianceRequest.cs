namespace FenvoVex.Model;

/// <summary>
/// Appliance details sent inside <see cref="ApplianceParameter"/> to UpdateAppliance.
/// </summary>
public class UpdateApplianceRequest
{
    public string ApplianceId { get; set; }

    public string FriendlyName { get; set; }

    public string ZoneId { get; set; }
}
