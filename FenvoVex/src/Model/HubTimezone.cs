namespace FenvoVex.Model;

/// <summary>
/// One entry of the hub time-zone list (FetchTimezoneDetails). Id is the number a hub stores as
/// TimeZoneId, sent as text; TimeZone is the Windows time-zone id.
/// </summary>
public class HubTimezone
{
    public string Id { get; set; }

    public string DisplayName { get; set; }

    public string TimeZone { get; set; }
}
