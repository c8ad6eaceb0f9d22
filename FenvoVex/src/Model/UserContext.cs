using Microsoft.Identity.Client;
using Newtonsoft.Json;

namespace FenvoVex.Model;

/// <summary>
/// The signed-in account as the sign-in flows see it, filled from the token claims; also the
/// answer of UpdatePhoneNumber, which sets PhoneNumber.
/// </summary>
public class UserContext
{
    public bool IsLoggedOn { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// The account's object id (claim "oid").
    /// </summary>
    public string UserIdentifier { get; set; }

    public string GivenName { get; set; }

    public string FamilyName { get; set; }

    public string EMailAddress { get; set; }

    public string PhoneNumber { get; set; }

    public string AccessToken { get; set; }

    [JsonIgnore]
    public AuthenticationResult AuthenticationResult { get; set; }
}
