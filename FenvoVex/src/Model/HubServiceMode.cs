using System;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

/// <summary>
/// Service-mode state of a hub: while enabled, a service engineer can take control of the hub
/// with SecurityCode. Service mode lasts 24 hours from CreatedOn (UTC).
/// </summary>
public class HubServiceMode : ValidatableBase
{
    private string _hubId;
    public string HubId
    {
        get => _hubId;
        set => SetProperty(ref _hubId, value);
    }

    private bool _isEnabled;
    public bool IsEnabled
    {
        get => _isEnabled;
        set => SetProperty(ref _isEnabled, value);
    }

    private string _securityCode;
    public string SecurityCode
    {
        get => _securityCode;
        set => SetProperty(ref _securityCode, value);
    }

    private DateTime _createdOn;
    public DateTime CreatedOn
    {
        get => _createdOn;
        set => SetProperty(ref _createdOn, value);
    }
}
