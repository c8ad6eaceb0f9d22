using System.ComponentModel.DataAnnotations;
using FenvoVex.Common.Validation;
using Newtonsoft.Json;

namespace FenvoVex.Model;

/// <summary>
/// The signed-in user as the API returns it (GetUserContext, and inside LogonResult). The profile
/// and privacy pages bind and edit it, so its editable properties notify.
/// </summary>
public class User : ValidatableBase
{
    public string Id { get; set; }

    private string _firstName;
    [Required]
    public string FirstName
    {
        get => _firstName;
        set
        {
            if (SetProperty(ref _firstName, value))
                OnPropertyChanged(nameof(FullName));
        }
    }

    private string _lastName;
    [Required]
    public string LastName
    {
        get => _lastName;
        set
        {
            if (SetProperty(ref _lastName, value))
                OnPropertyChanged(nameof(FullName));
        }
    }

    /// <summary>
    /// First and last name with a space between, built from the parts so it follows a profile edit.
    /// </summary>
    [JsonIgnore]
    public string FullName => $"{FirstName} {LastName}".Trim();

    public string EmailAddress { get; set; }

    public string PhoneNumber { get; set; }

    /// <summary>
    /// "Service" for a service engineer; anything else is a householder.
    /// </summary>
    public string UserRole { get; set; }

    /// <summary>
    /// Account state as a <see cref="Common.Constants.UserStatus"/> number.
    /// </summary>
    public int IsActive { get; set; }

    public bool TermsAccepted { get; set; }

    /// <summary>
    /// True when the sign-in account has no user record on the server.
    /// </summary>
    public bool NoDbRecord { get; set; }

    private bool _agreedToLogging;
    public bool AgreedToLogging
    {
        get => _agreedToLogging;
        set => SetProperty(ref _agreedToLogging, value);
    }

    private bool _agreedToMarketing;
    public bool AgreedToMarketing
    {
        get => _agreedToMarketing;
        set => SetProperty(ref _agreedToMarketing, value);
    }

    private bool _agreedToThirdPartyMarketing;
    public bool AgreedToThirdPartyMarketing
    {
        get => _agreedToThirdPartyMarketing;
        set => SetProperty(ref _agreedToThirdPartyMarketing, value);
    }

    /// <summary>
    /// A separate copy with the same values and no listeners, for spotting what the user changed.
    /// </summary>
    public User Clone() => JsonConvert.DeserializeObject<User>(JsonConvert.SerializeObject(this));
}
