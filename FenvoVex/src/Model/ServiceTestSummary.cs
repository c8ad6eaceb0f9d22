namespace FenvoVex.Model;

/// <summary>
/// One line of a service test or appliance detail summary, listed under its Group.
/// </summary>
public class ServiceTestSummary
{
    public string Group { get; set; }

    public string Title { get; set; }

    public string Subtitle { get; set; }

    public string Value { get; set; }
}
