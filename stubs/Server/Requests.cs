// Stand-in for the FenvoVex cloud API's request shapes: the bodies the app's APIService sends (Newtonsoft, PascalCase).
using System.Text;
using System.Text.Json;

namespace FenvoVex.Server;

public class HubParameter
{
    public string HubId { get; set; }
    public string SecurityCode { get; set; }
}

public class HubDto
{
    public string HubId { get; set; }
    public string SecurityCode { get; set; }
    public string FriendlyName { get; set; }
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string Postcode { get; set; }
    public string Country { get; set; }
    public string County { get; set; }
    public int? TimeZoneId { get; set; }
    public string TimeZoneName { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
}

public class AddHubRequest
{
    public HubDto HubDetails { get; set; }
    public bool TakeOwnershipFromCurrentPrimaryUser { get; set; }
    public int ConnectionType { get; set; }
    public HubDto HubToReplace { get; set; }
}

public class RenameHubRequest
{
    public string HubId { get; set; }
    public string NewHubName { get; set; }
    public int? TimeZoneId { get; set; }
}

public class HubUserDto
{
    public string UserId { get; set; }
    public string HubId { get; set; }
    public string Email { get; set; }
    public bool IsPendingInvitation { get; set; }
}

public class MultiHubInvitation
{
    public List<string> HubIds { get; set; }
    public string EmailAddress { get; set; }
}

public class HubInvitationResponse
{
    public string HubId { get; set; }
    public string SecondaryUserId { get; set; }
    public bool InvitationAccepted { get; set; }
}

public class TransferOwnershipRequest
{
    public string HubId { get; set; }
    public string ToUserId { get; set; }
}

public class UpdateApplianceRequest
{
    public string ApplianceId { get; set; }
    public string FriendlyName { get; set; }
    public string ZoneId { get; set; }
}

public class ApplianceParameter
{
    public string ApplianceId { get; set; }
    public string HubId { get; set; }
    public string SecurityCode { get; set; }
    public UpdateApplianceRequest ApplianceDetails { get; set; }
}

public class AddApplianceRequest
{
    public string ApplianceId { get; set; }
    public string SecurityCode { get; set; }
    public string HubId { get; set; }
    public string ZoneId { get; set; }
    public string ApplianceFriendlyName { get; set; }
    public bool CreateAutoZone { get; set; }
    public string AutoZoneName { get; set; }
}

public class ZoneParameter
{
    public string HubId { get; set; }
    public string ZoneId { get; set; }
}

public class AddUpdateZoneRequest
{
    public string ZoneName { get; set; }
    public string ZoneId { get; set; }
    public string ZoneType { get; set; }
    public string HubId { get; set; }
    public string Icon { get; set; }
    public string IconColor { get; set; }
}

public class AddZoneRequest
{
    public AddUpdateZoneRequest ZoneDetails { get; set; }
}

public class UpdateZoneForAppliancesRequest
{
    public string NewZoneId { get; set; }
    public string HubId { get; set; }
    public List<string> ApplianceIds { get; set; }
}

/// <summary>HubApplianceRequest and the requests derived from it (SetApplianceMode..., SetEcoStart, SetSetbackTemperature ...).</summary>
public class HubApplianceRequest
{
    public string HubId { get; set; }
    public string ApplianceId { get; set; }
    public List<string> ApplianceIds { get; set; }
    public ModeSettings Settings { get; set; }
    public bool Enable { get; set; }
    public int Status { get; set; }
    public int Temperature { get; set; }
    public int TimerMode { get; set; }
    public string FromApplianceId { get; set; }
}

public class TimerModeDetails
{
    public string HubId { get; set; }
    public string ApplianceId { get; set; }
    public int? TimerMode { get; set; }
    public List<Period> TimerPeriods { get; set; }
}

public class TimerModeRequest
{
    public string HubId { get; set; }
    public List<string> ApplianceIds { get; set; }
    public TimerModeDetails TimerModeSettings { get; set; }
}

public class HpTimerModeDetails
{
    public string ApplianceId { get; set; }
    public List<HpPeriod> TimerPeriods { get; set; }
}

public class HpTimerModeRequest
{
    public string HubId { get; set; }
    public List<string> ApplianceIds { get; set; }
    public HpTimerModeDetails TimerModeSettings { get; set; }
}

public class TsiReportRequest
{
    public string HubId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int TsiReportType { get; set; }
    public TimeSpan Interval { get; set; }
    public bool IncludePreviousPeriod { get; set; }
}

public class ProfilePeriodDto
{
    public int DayOfWeek { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public int Temperature { get; set; }
}

public class ProfileDto
{
    public Guid Id { get; set; }
    public string ProfileName { get; set; }
    public List<ProfilePeriodDto> UserHeatingProfilePeriods { get; set; }
}

public class AddEditProfileRequest
{
    public ProfileDto UserHeatingProfile { get; set; }
}

public class RenameProfileRequest
{
    public Guid ProfileId { get; set; }
    public string ProfileName { get; set; }
}

public class ApplyProfileToTimerRequest
{
    public string HubId { get; set; }
    public List<string> ListOfApplianceIds { get; set; }
    public int TimerMode { get; set; }
    public Guid ProfileId { get; set; }
}

public class EditProfileRequest
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Country { get; set; }
}

/// <summary>UpdateUserPreferencesRequest and UpdateMarketingPreferencesRequest: only the flags sent are changed.</summary>
public class PreferencesRequest
{
    public bool? AgreedToMarketing { get; set; }
    public bool? AgreedToThirdPartyMarketing { get; set; }
    public bool? AgreedToLogging { get; set; }
}

public class RegisterNotificationRequest
{
    public string RegistrationId { get; set; }
    public string PnsHandle { get; set; }
}

public class SimOnline
{
    public string ConnectionType { get; set; }
    public string Ssid { get; set; }
}

/// <summary>The claims of the bearer token: an unsigned three-part JWT whose payload is read, not verified.</summary>
public class Claims
{
    public string Oid { get; set; }
    public string GivenName { get; set; }
    public string FamilyName { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string Role { get; set; }

    /// <summary>The claims of "Bearer header.payload.signature", or null when the token is missing, malformed, expired or has no oid.</summary>
    public static Claims Read(string authorization)
    {
        if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }
        var parts = authorization[7..].Trim().Split('.');
        if (parts.Length != 3)
        {
            return null;
        }
        try
        {
            var b64 = parts[1].Replace('-', '+').Replace('_', '/');
            b64 = b64.PadRight(b64.Length + (4 - b64.Length % 4) % 4, '=');
            using var doc = JsonDocument.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
            var p = doc.RootElement;
            string Str(string name) => p.TryGetProperty(name, out var v)
                ? v.ValueKind == JsonValueKind.Array ? v.EnumerateArray().Select(x => x.ToString()).FirstOrDefault() : v.ToString()
                : null;
            if (p.TryGetProperty("exp", out var exp) && exp.TryGetInt64(out var e) && DateTimeOffset.FromUnixTimeSeconds(e) < DateTimeOffset.UtcNow)
            {
                return null;
            }
            var c = new Claims
            {
                Oid = Str("oid"),
                GivenName = Str("given_name"),
                FamilyName = Str("family_name"),
                Name = Str("name"),
                Email = Str("emails") ?? Str("email"),
                Role = Str("extension_UserRole"),
            };
            return string.IsNullOrEmpty(c.Oid) ? null : c;
        }
        catch (Exception ex) when (ex is FormatException or JsonException)
        {
            return null;
        }
    }
}
