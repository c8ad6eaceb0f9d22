using System.Linq;
using FenvoVex.Common.Validation;
using Newtonsoft.Json;

namespace FenvoVex.Model;

/// <summary>
/// One user's access to one hub (GetAllUsersForHubs; sent back to RemoveUserFromHub). The users
/// list shows RoleType and CanDelete, which the page works out after loading.
/// </summary>
public class HubUser : ValidatableBase
{
    public string HubId { get; set; }

    public string HubFriendlyName { get; set; }

    /// <summary>
    /// Empty for an invitation that has not been accepted yet.
    /// </summary>
    public string UserId { get; set; }

    private string _fullName;
    public string FullName
    {
        get => _fullName;
        set
        {
            if (SetProperty(ref _fullName, value))
                OnPropertyChanged(nameof(Initials));
        }
    }

    public string LastName { get; set; }

    public string Email { get; set; }

    public string PhoneNumber { get; set; }

    /// <summary>
    /// "Primary" for the hub's owner, "Secondary" for a user it was shared with.
    /// </summary>
    public string RoleName { get; set; }

    public bool IsPendingInvitation { get; set; }

    private string _roleType;
    /// <summary>
    /// Role text shown in the list (owner, user, invitation sent).
    /// </summary>
    public string RoleType
    {
        get => _roleType;
        set => SetProperty(ref _roleType, value);
    }

    private bool _canDelete;
    public bool CanDelete
    {
        get => _canDelete;
        set => SetProperty(ref _canDelete, value);
    }

    /// <summary>
    /// First letters of the first and last words of FullName, e.g. "Ann B. Cole" gives "AC".
    /// </summary>
    [JsonIgnore]
    public string Initials
    {
        get
        {
            var words = (FullName ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return string.Empty;

            var initials = words[0].Substring(0, 1);
            if (words.Length > 1)
                initials += words.Last().Substring(0, 1);

            return initials.ToUpperInvariant();
        }
    }
}
