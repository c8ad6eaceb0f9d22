// Stand-in for the FenvoVex cloud's database: the state the replacement server keeps, its seed and its persistence.
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FenvoVex.Server;

/// <summary>An error the API answers with a bare HTTP status code (401, 403, 404, 409, 504 ...).</summary>
public class ApiError(int status, string message = null) : Exception(message ?? $"HTTP {status}")
{
    public int Status { get; } = status;
}

/// <summary>seed.json: only what exists before anyone uses the app.</summary>
public class Seed
{
    public string MinimumAppVersion { get; set; }
    public List<string> ServiceUserEmails { get; set; } = new();
    public List<FeatureToggle> FeatureToggles { get; set; } = new();
    public List<Partner> Partners { get; set; } = new();
    public List<SeedHub> Hubs { get; set; } = new();
    public List<SeedAppliance> Appliances { get; set; } = new();
}

public class SeedHub
{
    public string HubId { get; set; }
    public string SecurityCode { get; set; }
    public string BluetoothName { get; set; }
    public string FirmwareVersion { get; set; }
}

public class SeedAppliance
{
    public string ApplianceId { get; set; }
    public string SecurityCode { get; set; }
    public string ApplianceType { get; set; }
    public string ApplianceModel { get; set; }
    public string UiVersion { get; set; }
    public string CcVersion { get; set; }
    public double RatedPowerKw { get; set; }
    public int? Capacity { get; set; }
}

public class FeatureToggle
{
    public string Name { get; set; }
    public string Description { get; set; }
    public bool IsVisible { get; set; }
}

public class Partner
{
    public int Id { get; set; }
    public string DisplayName { get; set; }
    public string Description { get; set; }
    public string LinkText { get; set; }
    public string LinkValue { get; set; }
    public string ImageUrl { get; set; }
}

public class UserRec
{
    public string Id { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public string Country { get; set; }
    public string UserRole { get; set; }
    public int IsActive { get; set; } = 1;
    public bool TermsAccepted { get; set; }
    public bool AgreedToLogging { get; set; } = true;
    public bool AgreedToMarketing { get; set; }
    public bool AgreedToThirdPartyMarketing { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? LastAppUse { get; set; }
    [JsonIgnore] public bool IsService => UserRole == "Service";
}

public class Member
{
    public string UserId { get; set; }
    public string Role { get; set; }
    public DateTime Since { get; set; }
}

public class ZoneRec
{
    public string ZoneId { get; set; }
    public string ZoneName { get; set; }
    public string ZoneType { get; set; }
    public string Icon { get; set; }
    public string IconColor { get; set; }
}

public class HubRec
{
    public string HubId { get; set; }
    public string FriendlyName { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string Postcode { get; set; }
    public string Country { get; set; }
    public string County { get; set; }
    public string TimeZoneName { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public DateTime? InstallationDate { get; set; }
    public bool Configured { get; set; }
    public List<Member> Members { get; set; } = new();
    public string ServiceHolderId { get; set; }
    public bool Released { get; set; }
    public bool ServiceModeEnabled { get; set; }
    public string ServiceModePin { get; set; }
    public DateTime ServiceModeCreatedOn { get; set; }
    public List<string> ServiceModeUserIds { get; set; } = new();
    public bool Connected { get; set; }
    public string ConnectionType { get; set; }
    public string Ssid { get; set; }
    public DateTime? LastOnline { get; set; }
    public List<ZoneRec> Zones { get; set; } = new();
    [JsonIgnore] public string PrimaryId => Members.FirstOrDefault(m => m.Role == "Primary")?.UserId;
    [JsonIgnore] public bool ServiceModeActive => ServiceModeEnabled && ServiceModeCreatedOn.AddHours(24) > DateTime.UtcNow;
}

public class Period
{
    public int DayOfWeek { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public int Temperature { get; set; }
}

public class HpPeriod
{
    public int DayOfWeek { get; set; }
    public int StartTime { get; set; }
    public int Mode { get; set; }
}

public class ApplianceRec
{
    public string ApplianceId { get; set; }
    public string HubId { get; set; }
    public string ZoneId { get; set; }
    public string FriendlyName { get; set; }
    public string ApplianceType { get; set; }
    public string ApplianceModel { get; set; }
    public DateTime InstallationDate { get; set; }
    public int Modes { get; set; }
    public int StatusTwo { get; set; }
    public int ManualTemp { get; set; }
    public int BoostTemp { get; set; }
    public DateTime? BoostEnd { get; set; }
    public int AwayTemp { get; set; }
    public DateTime? AwayUntil { get; set; }
    public int? OverrideTemp { get; set; }
    public DateTime? OverrideUntil { get; set; }
    public bool SetbackEnabled { get; set; }
    public int SetbackTemp { get; set; }
    public bool EcoStart { get; set; }
    public bool OpenWindow { get; set; }
    public bool Locked { get; set; }
    public int NormalTemp { get; set; }
    public int HygieneTemp { get; set; }
    public int HygieneFrequency { get; set; }
    public DateTime? HolidayEnd { get; set; }
    public Dictionary<int, List<Period>> Schedules { get; set; } = new();
    public List<HpPeriod> HpSchedule { get; set; } = new();
    public DateTime ReadingsStart { get; set; }
    public List<double> Readings { get; set; } = new();
}

public class Invitation
{
    public string HubId { get; set; }
    public string Email { get; set; }
    public string InvitedBy { get; set; }
    public DateTime CreatedOn { get; set; }
}

public class NotificationRec
{
    public string Id { get; set; }
    public string Email { get; set; }
    public string HubId { get; set; }
    public string HubName { get; set; }
    public int NotificationType { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public string SenderFirstName { get; set; }
    public string SenderLastName { get; set; }
    public DateTime CreatedOn { get; set; }
    public bool IsRead { get; set; }
}

public class ProfileRec
{
    public Guid Id { get; set; }
    public string UserId { get; set; }
    public string ProfileName { get; set; }
    public List<Period> Periods { get; set; } = new();
}

public class PushRegistration
{
    public string RegistrationId { get; set; }
    public string PnsHandle { get; set; }
    public string UserId { get; set; }
    public DateTime CreatedOn { get; set; }
}

public class State
{
    public Dictionary<string, UserRec> Users { get; set; } = new();
    public Dictionary<string, HubRec> Hubs { get; set; } = new();
    public Dictionary<string, ApplianceRec> Appliances { get; set; } = new();
    public List<Invitation> Invitations { get; set; } = new();
    public List<NotificationRec> Notifications { get; set; } = new();
    public List<ProfileRec> Profiles { get; set; } = new();
    public List<PushRegistration> PushRegistrations { get; set; } = new();
}

/// <summary>Loads the seed and the state file, saves the state after every change, and finds things in it.</summary>
public class Store
{
    public static readonly JsonSerializerOptions Json = new()
    {
        PropertyNamingPolicy = null,
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    static readonly JsonSerializerOptions FileJson = new(Json) { WriteIndented = true };

    readonly string _statePath;
    public Seed Seed { get; }
    public State S { get; }

    public Store(string seedPath, string statePath, bool reset)
    {
        _statePath = statePath;
        Seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(seedPath), Json);
        if (reset && File.Exists(statePath))
        {
            File.Delete(statePath);
        }
        S = File.Exists(statePath) ? JsonSerializer.Deserialize<State>(File.ReadAllText(statePath), Json) : new State();
    }

    public void Save()
    {
        var tmp = _statePath + ".tmp";
        File.WriteAllText(tmp, JsonSerializer.Serialize(S, FileJson));
        File.Move(tmp, _statePath, true);
    }

    public SeedHub SeedHub(string id) => Seed.Hubs.FirstOrDefault(h => string.Equals(h.HubId, id?.Trim(), StringComparison.OrdinalIgnoreCase));

    public SeedAppliance SeedAppliance(string id) => Seed.Appliances.FirstOrDefault(a => string.Equals(a.ApplianceId, id?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>The hub's record (created on first use for a hub of the seed), or null for an unknown id.</summary>
    public HubRec FindHub(string id)
    {
        var seed = SeedHub(id);
        if (seed == null)
        {
            return null;
        }
        if (!S.Hubs.TryGetValue(seed.HubId, out var hub))
        {
            hub = new HubRec { HubId = seed.HubId };
            S.Hubs[seed.HubId] = hub;
        }
        return hub;
    }

    public UserRec FindUser(string id) => id != null && S.Users.TryGetValue(id, out var u) ? u : null;

    public UserRec FindUserByEmail(string email) => S.Users.Values.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public IEnumerable<ApplianceRec> AppliancesOf(HubRec hub) => S.Appliances.Values.Where(a => a.HubId == hub.HubId);

    /// <summary>How the user reaches the hub: Primary, Secondary, Holder (the service engineer who set it up and has not released it), Service (through service mode), or null.</summary>
    public string Role(HubRec hub, UserRec user)
    {
        var m = hub.Members.FirstOrDefault(x => x.UserId == user.Id);
        if (m != null)
        {
            return m.Role;
        }
        if (hub.ServiceHolderId == user.Id)
        {
            return "Holder";
        }
        return hub.ServiceModeActive && hub.ServiceModeUserIds.Contains(user.Id) ? "Service" : null;
    }

    /// <summary>The hub the user may use: 404 when it is unknown, 403 when the user has no access.</summary>
    public HubRec HubFor(UserRec user, string hubId, bool admin = false)
    {
        var hub = FindHub(hubId) ?? throw new ApiError(404, "Hub not found");
        var role = Role(hub, user) ?? throw new ApiError(403, "No access to hub");
        if (admin && role == "Secondary")
        {
            throw new ApiError(403, "Only the hub's owner may do this");
        }
        return hub;
    }

    public ZoneRec ZoneFor(HubRec hub, string zoneId) => hub.Zones.FirstOrDefault(z => z.ZoneId == zoneId) ?? throw new ApiError(404, "Zone not found");

    public ApplianceRec ApplianceFor(HubRec hub, string applianceId) =>
        S.Appliances.TryGetValue(applianceId ?? "", out var a) && a.HubId == hub.HubId ? a : throw new ApiError(404, "Appliance not found");

    public void Notify(string email, HubRec hub, int type, string title, string content, UserRec sender)
    {
        if (string.IsNullOrWhiteSpace(email))
        {
            return;
        }
        S.Notifications.Add(new NotificationRec
        {
            Id = Guid.NewGuid().ToString(),
            Email = email.Trim().ToLowerInvariant(),
            HubId = hub?.HubId,
            HubName = hub?.FriendlyName,
            NotificationType = type,
            Title = title,
            Content = content,
            SenderFirstName = sender?.FirstName,
            SenderLastName = sender?.LastName,
            CreatedOn = DateTime.UtcNow,
        });
    }

    /// <summary>Takes every user, invitation, zone and appliance off the hub; its network link stays as it is.</summary>
    public void ResetHub(HubRec hub)
    {
        foreach (var a in AppliancesOf(hub).ToList())
        {
            S.Appliances.Remove(a.ApplianceId);
        }
        S.Invitations.RemoveAll(i => i.HubId == hub.HubId);
        S.Hubs[hub.HubId] = new HubRec
        {
            HubId = hub.HubId,
            Connected = hub.Connected,
            ConnectionType = hub.ConnectionType,
            Ssid = hub.Ssid,
            LastOnline = hub.LastOnline,
        };
    }
}
