namespace FenvoVex.Model;

/// <summary>
/// Body of UpdateMarketingPreferences. Nothing in the app calls that method or fills this request,
/// so it carries no fields; the privacy page sends its choices with UpdateUserPreferencesRequest.
/// </summary>
public class UpdateMarketingPreferencesRequest
{
}
