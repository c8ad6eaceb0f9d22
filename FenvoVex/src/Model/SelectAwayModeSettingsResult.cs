using System;

namespace FenvoVex.Model;

/// <summary>
/// What the away settings screen hands back: the away temperature and when away mode ends.
/// </summary>
public class SelectAwayModeSettingsResult
{
    public short Temperature { get; set; }

    public DateTime AwayUntil { get; set; }
}
