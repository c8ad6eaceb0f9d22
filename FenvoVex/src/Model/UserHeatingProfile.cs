using System;
using System.Collections.Generic;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

/// <summary>
/// A user's named weekly heating profile (GetProfiles). A new profile has Id Guid.Empty until the
/// server gives it one. ProfileName is shown in lists and can be renamed in place.
/// </summary>
public class UserHeatingProfile : ValidatableBase
{
    public Guid Id { get; set; }

    private string _profileName;
    public string ProfileName
    {
        get => _profileName;
        set => SetProperty(ref _profileName, value);
    }

    public List<UserHeatingProfilePeriod> UserHeatingProfilePeriods { get; set; } = new List<UserHeatingProfilePeriod>();
}
