namespace FenvoVex.Model;

/// <summary>
/// The user's consent choices from the privacy page (UpdateUserPreferences).
/// </summary>
public class UpdateUserPreferencesRequest
{
    public bool AgreedToMarketing { get; set; }

    public bool AgreedToThirdPartyMarketing { get; set; }

    public bool AgreedToLogging { get; set; }
}
