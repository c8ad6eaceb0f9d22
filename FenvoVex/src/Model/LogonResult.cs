using System.Collections.Generic;

namespace FenvoVex.Model;

/// <summary>
/// Answer to the sign-in sync (RegisterNewUserReturnHubsAndSites): the user, their hubs and the
/// feature toggles.
/// </summary>
public class LogonResult
{
    public User User { get; set; }

    public List<Hub> Hubs { get; set; }

    public List<FeatureToggleGroup> FeatureToggles { get; set; }
}
