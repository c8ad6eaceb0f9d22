namespace FenvoVex.Model;

/// <summary>
/// New name and time zone for a hub (RenameHub).
/// </summary>
public class RenameHubRequest
{
    public string HubId { get; set; }

    public string NewHubName { get; set; }

    public int? TimeZoneId { get; set; }
}
