namespace FenvoVex.Model;

/// <summary>
/// What the boost settings screen hands back: the boost temperature and its duration in minutes.
/// </summary>
public class SelectBoostModeSettingsResult
{
    public short Temperature { get; set; }

    public short Duration { get; set; }
}
