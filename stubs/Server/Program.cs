// Stand-in for the FenvoVex cloud API (not reachable here): every route APIService calls, over state kept in memory and in a state file.
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using FenvoVex.Server;
using Microsoft.AspNetCore.Mvc;

var reset = args.Contains("--reset");
var root = typeof(Store).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "ContentRoot")?.Value;
var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args.Where(a => a != "--reset").ToArray(),
    ContentRootPath = Directory.Exists(root) ? root : AppContext.BaseDirectory,
});
builder.WebHost.UseUrls($"http://127.0.0.1:{builder.Configuration.GetValue("Server:Port", 5080)}");
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = null;
    o.SerializerOptions.PropertyNameCaseInsensitive = true;
    o.SerializerOptions.NumberHandling = Store.Json.NumberHandling;
    o.SerializerOptions.DefaultIgnoreCondition = Store.Json.DefaultIgnoreCondition;
});
string FileSetting(string key, string fallback) => Path.Combine(builder.Environment.ContentRootPath, builder.Configuration[$"Server:{key}"] ?? fallback);
var store = new Store(FileSetting("SeedFile", "seed.json"), FileSetting("StateFile", "state.json"), reset);
Sim.Store = store;
var S = store.S;
var app = builder.Build();

// Every request runs alone; /api routes (but the two guest ones) need a bearer token with an oid; the state is saved after each request.
var gate = new SemaphoreSlim(1, 1);
string[] guestRoutes = ["/api/Identity/GetMinimumAppVersionByMobileAppName", "/api/Notification/UnregisterFromNotificationsByRegistrationId"];
app.Use(async (c, next) =>
{
    var path = c.Request.Path.Value ?? "";
    if (path.StartsWith("/api/", StringComparison.OrdinalIgnoreCase) && !guestRoutes.Contains(path, StringComparer.OrdinalIgnoreCase))
    {
        var claims = Claims.Read(c.Request.Headers.Authorization.ToString());
        if (claims == null)
        {
            c.Response.StatusCode = 401;
            return;
        }
        c.Items["claims"] = claims;
    }
    await gate.WaitAsync();
    try
    {
        await next(c);
    }
    catch (ApiError e) when (!c.Response.HasStarted)
    {
        c.Response.StatusCode = e.Status;
        await c.Response.WriteAsync(e.Message);
    }
    finally
    {
        store.Save();
        gate.Release();
    }
});

Claims ClaimsOf(HttpContext c) => (Claims)c.Items["claims"];
UserRec Me(HttpContext c) => store.FindUser(ClaimsOf(c).Oid) ?? throw new ApiError(401, "No such user; register first");
bool CodeOk(string expected, string given) => string.Equals(expected?.Trim(), given?.Trim(), StringComparison.OrdinalIgnoreCase);
string FullName(UserRec u) => $"{u.FirstName} {u.LastName}".Trim();

#region Views (the app's Model shapes)

object UserView(UserRec u) => new
{
    u.Id, u.FirstName, u.LastName, FullName = FullName(u), EmailAddress = u.Email, u.PhoneNumber, u.Country, u.UserRole,
    u.IsActive, u.TermsAccepted, NoDbRecord = false, u.AgreedToLogging, u.AgreedToMarketing, u.AgreedToThirdPartyMarketing,
};

DateTime? LastTelem(HubRec h)
{
    var now = DateTime.UtcNow;
    return h.Connected ? new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMinute, DateTimeKind.Utc) : h.LastOnline;
}

IEnumerable<ZoneRec> VisibleZones(HubRec h) =>
    h.Zones.Where(z => z.ZoneType != Sim.WaterHeater || store.AppliancesOf(h).Any(a => a.ZoneId == z.ZoneId));

object HubView(HubRec h, UserRec u, bool withCode = false)
{
    var role = store.Role(h, u);
    var seed = store.SeedHub(h.HubId);
    var tz = Sim.Zones.FirstOrDefault(z => z.WindowsId == h.TimeZoneName);
    var mine = S.Hubs.Values.Where(x => store.Role(x, u) != null)
        .OrderBy(x => x.Members.FirstOrDefault(m => m.UserId == u.Id)?.Since ?? DateTime.MaxValue).ThenBy(x => x.HubId).FirstOrDefault();
    return new
    {
        h.HubId,
        SecurityCode = withCode || role is "Primary" or "Secondary" or "Holder" ? seed.SecurityCode : null,
        seed.BluetoothName,
        NumberOfZones = VisibleZones(h).Count(),
        NumberOfAppliances = store.AppliancesOf(h).Count(),
        ConnectionState = h.Connected ? 1 : h.LastOnline != null ? 0 : -2,
        h.FriendlyName, seed.FirmwareVersion, h.InstallationDate, LastTelemDate = LastTelem(h),
        h.AddressLine1, h.AddressLine2, h.Postcode, h.Country, h.County,
        TimeZoneId = tz.WindowsId != null ? tz.Id : (int?)null, Timezone = tz.DisplayName, h.TimeZoneName, h.Latitude, h.Longitude,
        RoleName = role == "Holder" ? "Primary" : role,
        IsDefault = role != null && mine == h,
        PrimaryUserEmail = store.FindUser(h.PrimaryId ?? h.ServiceHolderId)?.Email,
        UserHasAccessThroughServiceMode = role == "Service",
        ServiceModeCode = role == "Service" ? h.ServiceModePin : null,
    };
}

List<object> HubsOf(UserRec u) => S.Hubs.Values.Where(h => store.Role(h, u) != null).OrderBy(h => h.FriendlyName).Select(h => HubView(h, u)).ToList();

object ApplianceView(ApplianceRec a, HubRec h) => new
{
    a.ApplianceId, a.ApplianceType, a.ApplianceModel, a.ZoneId, a.FriendlyName,
    ZoneName = h.Zones.FirstOrDefault(z => z.ZoneId == a.ZoneId)?.ZoneName,
    InstallationDate = (DateTime?)a.InstallationDate,
    FirmwareVersion = store.SeedAppliance(a.ApplianceId)?.CcVersion,
    HasTelemetry = h.Connected,
};

object ZoneView(HubRec h, ZoneRec z) => new
{
    z.ZoneId, z.ZoneName, h.HubId, z.ZoneType, z.Icon, z.IconColor,
    Appliances = store.AppliancesOf(h).Where(a => a.ZoneId == z.ZoneId).OrderBy(a => a.FriendlyName).Select(a => ApplianceView(a, h)).ToList(),
};

List<object> ZonesOf(HubRec h) => h.Zones.Select(z => ZoneView(h, z)).ToList();

object ServiceModeView(HubRec h) => new
{
    h.HubId, IsEnabled = h.ServiceModeActive, SecurityCode = h.ServiceModeActive ? h.ServiceModePin : null,
    CreatedOn = h.ServiceModeActive ? h.ServiceModeCreatedOn : DateTime.MinValue,
};

string ModeName(ApplianceRec a)
{
    string[] names = ["Boost", "Away", "Eco", "Frost", "Manual", "Advance", "Timer", "Holiday", "Hygiene", "Normal", "Standby"];
    int[] flags = [Sim.Boost, Sim.Away, Sim.Eco, Sim.Frost, Sim.Manual, Sim.Advance, Sim.Timer, Sim.Holiday, Sim.Hygiene, Sim.Normal, Sim.Standby];
    var i = Array.FindIndex(flags, f => (a.Modes & f) != 0);
    return i < 0 ? "None" : names[i] == "Timer" ? new[] { "User timer", "Home all day", "Out all day" }[a.StatusTwo] : names[i];
}

List<object> TestSummary(ApplianceRec a, HubRec h)
{
    Sim.Expire(a, DateTime.UtcNow);
    var seed = store.SeedAppliance(a.ApplianceId);
    var sp = Sim.SetPointAt(a, h, DateTime.UtcNow);
    var telem = LastTelem(h);
    object Item(string group, string title, object value) => new { Group = group, Title = title, Value = value?.ToString() ?? "-" };
    return
    [
        Item("Appliance", "Type", a.ApplianceType), Item("Appliance", "Model", a.ApplianceModel),
        Item("Appliance", "UI version", seed?.UiVersion), Item("Appliance", "CC version", seed?.CcVersion),
        Item("Status", "Mode", ModeName(a)), Item("Status", "Set point", sp is 0 or 255 ? "-" : $"{sp}°"),
        Item("Communication", "Hub connected", h.Connected ? "Yes" : "No"),
        Item("Communication", "Last telemetry", telem != null ? Sim.Local(h, telem.Value).ToString("yyyy-MM-dd HH:mm") : null),
    ];
}

#endregion

#region Identity

var identity = app.MapGroup("/api/Identity");

identity.MapGet("/RegisterNewUserReturnHubsAndSites", (HttpContext c) =>
{
    var cl = ClaimsOf(c);
    var u = store.FindUser(cl.Oid);
    if (u == null)
    {
        var name = (cl.Name ?? "").Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        u = new UserRec
        {
            Id = cl.Oid,
            FirstName = cl.GivenName ?? name.ElementAtOrDefault(0),
            LastName = cl.FamilyName ?? name.ElementAtOrDefault(1),
            Email = cl.Email,
            CreatedOn = DateTime.UtcNow,
        };
        S.Users[u.Id] = u;
    }
    var service = cl.Role == "Service" || store.Seed.ServiceUserEmails.Any(e => string.Equals(e, u.Email, StringComparison.OrdinalIgnoreCase));
    u.UserRole = service ? "Service" : "User";
    return new { User = UserView(u), Hubs = HubsOf(u), FeatureToggles = store.Seed.FeatureToggles };
});

identity.MapGet("/GetUserContext", (HttpContext c) =>
{
    var u = store.FindUser(ClaimsOf(c).Oid);
    return u != null ? UserView(u) : new { Id = ClaimsOf(c).Oid, IsActive = 1, NoDbRecord = true };
});

identity.MapPost("/AcceptTermsAndConditions", (HttpContext c) => { Me(c).TermsAccepted = true; return Results.Ok(); });

identity.MapPost("/AddOrUpdateMobileAppUserRecord", (HttpContext c) => { Me(c).LastAppUse = DateTime.UtcNow; return Results.Ok(); });

identity.MapPost("/EditProfile", (HttpContext c, EditProfileRequest r) =>
{
    var u = Me(c);
    (u.FirstName, u.LastName, u.Country) = (r.FirstName?.Trim() ?? u.FirstName, r.LastName?.Trim() ?? u.LastName, r.Country ?? u.Country);
    return Results.Ok();
});

identity.MapPost("/UpdatePhoneNumber", (HttpContext c, [FromBody] string phoneNumber) =>
{
    var u = Me(c);
    u.PhoneNumber = phoneNumber;
    return new
    {
        IsLoggedOn = true, Name = FullName(u), UserIdentifier = u.Id, u.PhoneNumber, GivenName = u.FirstName, FamilyName = u.LastName, EMailAddress = u.Email,
    };
});

IResult Preferences(HttpContext c, PreferencesRequest r)
{
    var u = Me(c);
    u.AgreedToMarketing = r.AgreedToMarketing ?? u.AgreedToMarketing;
    u.AgreedToThirdPartyMarketing = r.AgreedToThirdPartyMarketing ?? u.AgreedToThirdPartyMarketing;
    u.AgreedToLogging = r.AgreedToLogging ?? u.AgreedToLogging;
    return Results.Ok();
}

identity.MapPost("/UpdateUserPreferences", Preferences);
identity.MapPost("/UpdateMarketingPreferences", Preferences);

identity.MapPost("/DeleteUser", (HttpContext c) =>
{
    var u = Me(c);
    foreach (var h in S.Hubs.Values.ToList())
    {
        var role = store.Role(h, u);
        if (role is "Primary" or "Holder")
        {
            foreach (var m in h.Members.Where(m => m.UserId != u.Id).Select(m => store.FindUser(m.UserId)).Where(x => x != null))
            {
                store.Notify(m.Email, h, 0, "Hub removed", $"{FullName(u)} has removed the hub {h.FriendlyName}.", u);
            }
            store.ResetHub(h);
        }
        else
        {
            h.Members.RemoveAll(m => m.UserId == u.Id);
            h.ServiceModeUserIds.Remove(u.Id);
        }
    }
    var email = u.Email?.ToLowerInvariant();
    S.Invitations.RemoveAll(i => i.InvitedBy == u.Id || i.Email == email);
    S.Notifications.RemoveAll(n => n.Email == email);
    S.Profiles.RemoveAll(p => p.UserId == u.Id);
    S.PushRegistrations.RemoveAll(p => p.UserId == u.Id);
    S.Users.Remove(u.Id);
    return 0; // DeleteAccountResult.Successfull
});

identity.MapGet("/GetMinimumAppVersionByMobileAppName", () => Results.Json(store.Seed.MinimumAppVersion ?? ""));

identity.MapGet("/GetPartners", (HttpContext c) => { Me(c); return store.Seed.Partners; });

app.MapGet("/api/FeatureToggles/GetFeatureToggles", (HttpContext c) => { Me(c); return store.Seed.FeatureToggles; });

#endregion

#region Hubs

var hubs = app.MapGroup("/api/Hubs");

foreach (var route in new[] { "GetUserHubs", "GetUserHubsWithoutCheckingConnectionState", "GetServiceUserHubs", "GetServiceUserHubsWithoutCheckingConnectionState" })
{
    hubs.MapGet("/" + route, (HttpContext c) => HubsOf(Me(c)));
}

hubs.MapPost("/VerifyHubIdAndCode", object (HttpContext c, HubParameter p) =>
{
    var u = Me(c);
    var hub = store.FindHub(p.HubId);
    if (hub == null)
    {
        // EExtraVerificationInfoType.GdidIsApplianceWhenShouldBeHub
        return new { ResultCode = 0, ExtraVerificationInfo = store.SeedAppliance(p.HubId) != null ? new { InfoType = 2 } : null };
    }
    if (!CodeOk(store.SeedHub(hub.HubId).SecurityCode, p.SecurityCode))
    {
        return new { ResultCode = 0, ExtraVerificationInfo = (object)null };
    }
    // HubValidationResultCodes: 1 valid, 2 owned (take ownership), 6 not released by its engineer, 9 held by another engineer,
    // 10 released by its engineer and configured, 11 already has access, 12 owned or released (refused to service users).
    var code = store.Role(hub, u) is "Primary" or "Secondary" or "Holder" ? 11
        : hub.ServiceHolderId != null ? (u.IsService ? 9 : 6)
        : hub.PrimaryId != null ? (u.IsService ? 12 : 2)
        : hub.Released ? (u.IsService ? 12 : 10)
        : 1;
    return new { ResultCode = code, HubDetails = code is 1 or 2 or 10 ? HubView(hub, u, true) : null };
});

hubs.MapPost("/DCNewHubRegistration", (HttpContext c, AddHubRequest r) =>
{
    var u = Me(c);
    var d = r.HubDetails ?? throw new ApiError(400, "HubDetails missing");
    var hub = store.FindHub(d.HubId);
    if (hub == null || !CodeOk(store.SeedHub(hub.HubId).SecurityCode, d.SecurityCode) || (hub.ServiceHolderId != null && hub.ServiceHolderId != u.Id))
    {
        return new { ResultCode = 0, HubDetails = (object)null }; // RegisterNewHubResultCodes.Error
    }
    var primary = hub.PrimaryId;
    if (primary != null && primary != u.Id)
    {
        if (!r.TakeOwnershipFromCurrentPrimaryUser || u.IsService)
        {
            return new { ResultCode = 2, HubDetails = (object)null }; // CouldNotRemoveCurrentPrimaryUser
        }
        foreach (var m in hub.Members.Select(m => store.FindUser(m.UserId)).Where(x => x != null))
        {
            store.Notify(m.Email, hub, 0, "Hub access removed", $"{FullName(u)} has taken ownership of the hub {hub.FriendlyName}.", u);
        }
        hub.Members.Clear();
        hub.ServiceModeEnabled = false;
        hub.ServiceModeUserIds.Clear();
        S.Invitations.RemoveAll(i => i.HubId == hub.HubId);
    }
    var replaceFailed = false;
    var since = DateTime.UtcNow;
    var old = d.HubId != r.HubToReplace?.HubId ? store.FindHub(r.HubToReplace?.HubId) : null;
    if (old != null && store.Role(old, u) is "Primary" or "Holder" or "Service")
    {
        since = old.Members.FirstOrDefault(m => m.UserId == u.Id)?.Since ?? since;
        // Replacing a hub: its zones, appliances, users, invitations and service mode move to the new hub; the old one is reset.
        (hub.ServiceModeEnabled, hub.ServiceModePin, hub.ServiceModeCreatedOn, hub.ServiceModeUserIds) = (old.ServiceModeEnabled, old.ServiceModePin, old.ServiceModeCreatedOn, old.ServiceModeUserIds);
        hub.Zones.AddRange(old.Zones);
        foreach (var a in store.AppliancesOf(old).ToList())
        {
            a.HubId = hub.HubId;
        }
        hub.Members.AddRange(old.Members.Where(m => m.UserId != u.Id && hub.Members.All(x => x.UserId != m.UserId)));
        S.Invitations.Where(i => i.HubId == old.HubId).ToList().ForEach(i => i.HubId = hub.HubId);
        old.Zones.Clear();
        store.ResetHub(old);
    }
    else
    {
        replaceFailed = r.HubToReplace?.HubId != null && r.HubToReplace.HubId != d.HubId;
    }
    hub.FriendlyName = d.FriendlyName?.Trim() ?? hub.FriendlyName ?? hub.HubId;
    (hub.AddressLine1, hub.AddressLine2, hub.Postcode) = (d.AddressLine1 ?? hub.AddressLine1, d.AddressLine2 ?? hub.AddressLine2, d.Postcode ?? hub.Postcode);
    (hub.Country, hub.County, hub.Latitude, hub.Longitude) = (d.Country ?? hub.Country, d.County ?? hub.County, d.Latitude ?? hub.Latitude, d.Longitude ?? hub.Longitude);
    hub.TimeZoneName = Sim.Zones.Any(z => z.WindowsId == d.TimeZoneName) ? d.TimeZoneName
        : Sim.Zones.FirstOrDefault(z => z.Id == d.TimeZoneId).WindowsId ?? hub.TimeZoneName ?? "GMT Standard Time";
    hub.InstallationDate ??= Sim.InstalledSince(DateTime.UtcNow);
    hub.Configured = true;
    hub.Released = false;
    if (u.IsService)
    {
        // An engineer who replaces an owner's hub in service mode keeps service access to it; the owner stays its owner.
        hub.ServiceHolderId = hub.PrimaryId == null ? u.Id : null;
    }
    else
    {
        hub.ServiceHolderId = null;
        hub.Members.RemoveAll(m => m.UserId == u.Id);
        hub.Members.Insert(0, new Member { UserId = u.Id, Role = "Primary", Since = since });
    }
    return new { ResultCode = replaceFailed ? 5 : 1, HubDetails = (object)HubView(hub, u, true) };
});

hubs.MapPost("/DCEnableRemoteControlForServiceEngineer", (HttpContext c, HubParameter p) =>
{
    var u = Me(c);
    var hub = store.FindHub(p.HubId);
    // EnableRemoteControlResultCodes: 0 OK, 1 invalid user type, 2 unauthorised (wrong PIN, service mode off or expired), 3 hub has no user.
    var code = !u.IsService ? 1
        : hub == null || !hub.ServiceModeActive || !CodeOk(hub.ServiceModePin, p.SecurityCode) ? 2
        : hub.PrimaryId == null ? 3
        : 0;
    if (code == 0 && !hub.ServiceModeUserIds.Contains(u.Id))
    {
        hub.ServiceModeUserIds.Add(u.Id);
    }
    return new { ResultCode = code, HubDetails = code == 0 ? HubView(hub, u) : null };
});

hubs.MapGet("/GetAllUsersForHubs", (HttpContext c) =>
{
    var u = Me(c);
    var list = new List<object>();
    foreach (var h in S.Hubs.Values.Where(h => store.Role(h, u) is "Primary" or "Secondary" or "Holder"))
    {
        var users = h.Members.Select(m => (m.Role, User: store.FindUser(m.UserId))).ToList();
        if (h.ServiceHolderId != null)
        {
            users.Add(("Primary", store.FindUser(h.ServiceHolderId)));
        }
        list.AddRange(users.Where(x => x.User != null).Select(x => (object)new
        {
            UserId = x.User.Id, h.HubId, HubFriendlyName = h.FriendlyName, Email = x.User.Email, x.User.FirstName, x.User.LastName,
            FullName = FullName(x.User), x.User.PhoneNumber, RoleName = x.Role, IsPendingInvitation = false,
        }));
        list.AddRange(S.Invitations.Where(i => i.HubId == h.HubId).Select(i => (object)new
        {
            UserId = store.FindUserByEmail(i.Email)?.Id, h.HubId, HubFriendlyName = h.FriendlyName, i.Email, FullName = i.Email,
            RoleName = "Secondary", IsPendingInvitation = true,
        }));
    }
    return list;
});

hubs.MapGet("/IsHubConnectedToCloud", (string hubId) => (store.FindHub(hubId) ?? throw new ApiError(404, "Hub not found")).Connected);

hubs.MapGet("/FetchTimezoneDetails", (HttpContext c) =>
{
    Me(c);
    return Sim.Zones.Select(z => new { Id = z.Id.ToString(), z.DisplayName, TimeZone = z.WindowsId });
});

hubs.MapGet("/GetLastTelemDateForHub", (HttpContext c, string hubId) => Results.Json(LastTelem(store.HubFor(Me(c), hubId))));

hubs.MapPost("/RemoveUserFromHub", (HttpContext c, HubUserDto p) =>
{
    var u = Me(c);
    var hub = store.HubFor(u, p.HubId);
    var admin = store.Role(hub, u) is "Primary" or "Holder";
    if (p.IsPendingInvitation)
    {
        if (!admin)
        {
            throw new ApiError(403, "Only the hub's owner may do this");
        }
        var email = p.Email?.Trim().ToLowerInvariant();
        S.Notifications.RemoveAll(n => n.Email == email && n.HubId == hub.HubId && n.NotificationType == 1);
        return S.Invitations.RemoveAll(i => i.HubId == hub.HubId && i.Email == email) > 0;
    }
    var target = p.UserId ?? store.FindUserByEmail(p.Email)?.Id;
    if (target != u.Id && !admin)
    {
        throw new ApiError(403, "Only the hub's owner may do this");
    }
    if (hub.Members.RemoveAll(m => m.UserId == target && m.Role == "Secondary") == 0)
    {
        return false;
    }
    if (target != u.Id && store.FindUser(target) is { } removed)
    {
        store.Notify(removed.Email, hub, 0, "Hub access removed", $"{FullName(u)} has removed your access to the hub {hub.FriendlyName}.", u);
    }
    return true;
});

hubs.MapPost("/InviteUserToMultipleHubs", (HttpContext c, MultiHubInvitation p) =>
{
    var u = Me(c);
    var email = p.EmailAddress?.Trim().ToLowerInvariant();
    if (string.IsNullOrEmpty(email) || !email.Contains('@') || email == u.Email?.ToLowerInvariant())
    {
        throw new ApiError(400, "Invalid e-mail address");
    }
    var targets = (p.HubIds ?? []).Select(id => store.HubFor(u, id, admin: true)).ToList();
    var invitee = store.FindUserByEmail(email);
    foreach (var hub in targets.Where(h => (invitee == null || store.Role(h, invitee) == null) && !S.Invitations.Any(i => i.HubId == h.HubId && i.Email == email)))
    {
        S.Invitations.Add(new Invitation { HubId = hub.HubId, Email = email, InvitedBy = u.Id, CreatedOn = DateTime.UtcNow });
        store.Notify(email, hub, 1, "Hub invitation", $"{FullName(u)} has invited you to use the hub {hub.FriendlyName}.", u);
    }
    return Results.Ok();
});

hubs.MapPost("/AcceptRejectInvitationToHub", (HttpContext c, HubInvitationResponse p) =>
{
    // 1 OK, 2 the invitation no longer exists, 3 the user already has access.
    var u = Me(c);
    var hub = store.FindHub(p.HubId);
    var email = u.Email?.ToLowerInvariant();
    var invitation = hub == null ? null : S.Invitations.FirstOrDefault(i => i.HubId == hub.HubId && i.Email == email);
    if (invitation == null)
    {
        return hub != null && store.Role(hub, u) != null ? 3 : 2;
    }
    S.Invitations.Remove(invitation);
    if (store.Role(hub, u) != null)
    {
        return 3;
    }
    if (p.InvitationAccepted)
    {
        hub.Members.Add(new Member { UserId = u.Id, Role = "Secondary", Since = DateTime.UtcNow });
    }
    if (store.FindUser(invitation.InvitedBy) is { } inviter)
    {
        var verb = p.InvitationAccepted ? "accepted" : "declined";
        store.Notify(inviter.Email, hub, 2, $"Invitation {verb}", $"{FullName(u)} has {verb} your invitation to the hub {hub.FriendlyName}.", u);
    }
    return 1;
});

hubs.MapPost("/RemoveHubMapping", (HttpContext c, HubParameter p) =>
{
    var u = Me(c);
    var hub = store.HubFor(u, p.HubId);
    switch (store.Role(hub, u))
    {
        case "Primary" or "Holder":
            foreach (var m in hub.Members.Where(m => m.UserId != u.Id).Select(m => store.FindUser(m.UserId)).Where(x => x != null))
            {
                store.Notify(m.Email, hub, 0, "Hub removed", $"{FullName(u)} has removed the hub {hub.FriendlyName}.", u);
            }
            store.ResetHub(hub);
            break;
        case "Secondary":
            hub.Members.RemoveAll(m => m.UserId == u.Id);
            break;
        default:
            hub.ServiceModeUserIds.Remove(u.Id);
            break;
    }
    return 1;
});

hubs.MapPost("/RenameHub", (HttpContext c, RenameHubRequest r) =>
{
    var hub = store.HubFor(Me(c), r.HubId, admin: true);
    if (string.IsNullOrWhiteSpace(r.NewHubName))
    {
        return false;
    }
    hub.FriendlyName = r.NewHubName.Trim();
    hub.TimeZoneName = Sim.Zones.FirstOrDefault(z => z.Id == r.TimeZoneId).WindowsId ?? hub.TimeZoneName;
    return true;
});

hubs.MapPost("/TransferOwnership", (HttpContext c, TransferOwnershipRequest r) =>
{
    // TransferOwnershipResultCodes: 1 successful, 2 not the primary user, 3 the new owner is not a user of the hub.
    var u = Me(c);
    var hub = store.HubFor(u, r.HubId);
    if (store.Role(hub, u) != "Primary")
    {
        return 2;
    }
    var to = hub.Members.FirstOrDefault(m => m.UserId == r.ToUserId && m.Role == "Secondary");
    if (to == null)
    {
        return 3;
    }
    hub.Members.First(m => m.UserId == u.Id).Role = "Secondary";
    to.Role = "Primary";
    if (store.FindUser(to.UserId) is { } owner)
    {
        store.Notify(owner.Email, hub, 0, "Hub ownership", $"{FullName(u)} has made you the owner of the hub {hub.FriendlyName}.", u);
    }
    return 1;
});

hubs.MapPost("/EnableServiceModeForHub", (HttpContext c, HubParameter p) =>
{
    var hub = store.HubFor(Me(c), p.HubId, admin: true);
    (hub.ServiceModeEnabled, hub.ServiceModePin, hub.ServiceModeCreatedOn) = (true, RandomNumberGenerator.GetInt32(100000, 1000000).ToString(), DateTime.UtcNow);
    hub.ServiceModeUserIds.Clear();
    return ServiceModeView(hub);
});

hubs.MapPost("/DisableServiceModeForHub", (HttpContext c, HubParameter p) =>
{
    var hub = store.HubFor(Me(c), p.HubId, admin: true);
    (hub.ServiceModeEnabled, hub.ServiceModePin) = (false, null);
    hub.ServiceModeUserIds.Clear();
    return true;
});

hubs.MapPost("/GetServiceModeStatusForHub", (HttpContext c, HubParameter p) => ServiceModeView(store.HubFor(Me(c), p.HubId)));

hubs.MapPost("/ReleaseHub", (HttpContext c, [FromBody] string hubId) =>
{
    var u = Me(c);
    var hub = store.HubFor(u, hubId);
    switch (store.Role(hub, u))
    {
        case "Holder":
            (hub.ServiceHolderId, hub.Released) = (null, true);
            break;
        case "Service":
            hub.ServiceModeUserIds.Remove(u.Id);
            break;
        default:
            throw new ApiError(403, "Only the service engineer holding the hub may release it");
    }
    return Results.Ok();
});

#endregion

#region Zones and appliances

var zones = app.MapGroup("/api/Zones");

zones.MapGet("/GetZonesAndAppliancesForHubId", (HttpContext c, string hubId) => ZonesOf(store.HubFor(Me(c), hubId)));

zones.MapPost("/GetZone", (HttpContext c, ZoneParameter p) =>
{
    var hub = store.HubFor(Me(c), p.HubId);
    return ZoneView(hub, store.ZoneFor(hub, p.ZoneId));
});

zones.MapPost("/CreateNewZone", (HttpContext c, AddZoneRequest r) =>
{
    var d = r.ZoneDetails ?? throw new ApiError(400, "ZoneDetails missing");
    var hub = store.HubFor(Me(c), d.HubId);
    if (string.IsNullOrWhiteSpace(d.ZoneName))
    {
        throw new ApiError(400, "ZoneName missing");
    }
    var zone = new ZoneRec { ZoneId = Guid.NewGuid().ToString(), ZoneName = d.ZoneName.Trim(), ZoneType = d.ZoneType ?? "Heating", Icon = d.Icon, IconColor = d.IconColor };
    hub.Zones.Add(zone);
    return ZoneView(hub, zone);
});

zones.MapPost("/UpdateZone", (HttpContext c, AddUpdateZoneRequest d) =>
{
    var zone = store.ZoneFor(store.HubFor(Me(c), d.HubId), d.ZoneId);
    (zone.ZoneName, zone.Icon, zone.IconColor) = (d.ZoneName?.Trim() ?? zone.ZoneName, d.Icon ?? zone.Icon, d.IconColor ?? zone.IconColor);
    return Results.Ok();
});

zones.MapPost("/DeleteZone", (HttpContext c, ZoneParameter p) =>
{
    var hub = store.HubFor(Me(c), p.HubId);
    var zone = store.ZoneFor(hub, p.ZoneId);
    foreach (var a in store.AppliancesOf(hub).Where(a => a.ZoneId == zone.ZoneId).ToList())
    {
        S.Appliances.Remove(a.ApplianceId);
    }
    hub.Zones.Remove(zone);
    return Results.Ok();
});

zones.MapPost("/UpdateZoneForAppliances", (HttpContext c, UpdateZoneForAppliancesRequest r) =>
{
    var hub = store.HubFor(Me(c), r.HubId);
    var zone = store.ZoneFor(hub, r.NewZoneId);
    (r.ApplianceIds ?? []).Select(id => store.ApplianceFor(hub, id)).ToList().ForEach(a => a.ZoneId = zone.ZoneId);
    return Results.Ok();
});

var appliances = app.MapGroup("/api/Appliances");

// ApplianceValidationResultCodes: 0 invalid, 1 valid, 2 in a zone of this hub, 3 in another hub of the user, 4 in another user's hub, 5 a cylinder is already on this hub.
(int Code, SeedAppliance Seed) VerifyAppliance(UserRec u, HubRec hub, string applianceId, string securityCode)
{
    var seed = store.SeedAppliance(applianceId);
    if (seed == null || !CodeOk(seed.SecurityCode, securityCode))
    {
        return (0, seed);
    }
    if (S.Appliances.TryGetValue(seed.ApplianceId, out var existing))
    {
        return (existing.HubId == hub.HubId ? (Sim.IsCylinder(seed.ApplianceType) ? 5 : 2) : store.Role(S.Hubs[existing.HubId], u) != null ? 3 : 4, seed);
    }
    return (Sim.IsCylinder(seed.ApplianceType) && store.AppliancesOf(hub).Any(a => a.ApplianceType == seed.ApplianceType) ? 5 : 1, seed);
}

appliances.MapPost("/VerifyApplianceIdAndCode", (HttpContext c, ApplianceParameter p) =>
{
    var u = Me(c);
    var hub = store.HubFor(u, p.HubId);
    var (code, seed) = VerifyAppliance(u, hub, p.ApplianceId, p.SecurityCode);
    return new
    {
        ResultCode = code,
        ApplianceDetails = code == 1 ? new { seed.ApplianceId, seed.SecurityCode, seed.ApplianceType, seed.ApplianceModel } : null,
        // EExtraVerificationInfoType.GdidIsHubWhenShouldBeAppliance
        ExtraVerificationInfo = code == 0 && store.SeedHub(p.ApplianceId) != null ? new { InfoType = 1 } : null,
    };
});

appliances.MapPost("/AddAppliance", (HttpContext c, AddApplianceRequest r) =>
{
    // AddApplianceResultCodes: 0 invalid, 1 added, 3 could not add (already added), 14 hub not online.
    var u = Me(c);
    var hub = store.HubFor(u, r.HubId);
    var (code, seed) = VerifyAppliance(u, hub, r.ApplianceId, r.SecurityCode);
    if (code != 1 || !hub.Connected)
    {
        return new { ResultCode = code == 0 ? 0 : code != 1 ? 3 : 14, ApplianceDetails = (object)null, ApplianceOverview = (object)null };
    }
    var zone = string.IsNullOrEmpty(r.ZoneId) ? null : store.ZoneFor(hub, r.ZoneId);
    var name = string.IsNullOrWhiteSpace(r.ApplianceFriendlyName) ? seed.ApplianceModel : r.ApplianceFriendlyName.Trim();
    if (zone == null)
    {
        var cylinder = Sim.IsCylinder(seed.ApplianceType);
        zone = new ZoneRec
        {
            ZoneId = Guid.NewGuid().ToString(),
            ZoneName = string.IsNullOrWhiteSpace(r.AutoZoneName) ? name : r.AutoZoneName.Trim(),
            ZoneType = cylinder ? Sim.WaterHeater : "Heating",
            Icon = cylinder ? "ic_cylinder" : "ic_sofa",
            IconColor = "#B62A54",
        };
        hub.Zones.Add(zone);
    }
    var a = Sim.NewAppliance(seed, hub, zone.ZoneId, name);
    S.Appliances[a.ApplianceId] = a;
    return new { ResultCode = 1, ApplianceDetails = ApplianceView(a, hub), ApplianceOverview = Sim.Overview(a, hub) };
});

appliances.MapPost("/DeleteAppliance", (HttpContext c, ApplianceParameter p) =>
{
    var hub = store.HubFor(Me(c), p.HubId);
    S.Appliances.Remove(store.ApplianceFor(hub, p.ApplianceId ?? p.ApplianceDetails?.ApplianceId).ApplianceId);
    return Results.Ok();
});

appliances.MapPost("/UpdateAppliance", (HttpContext c, ApplianceParameter p) =>
{
    var hub = store.HubFor(Me(c), p.HubId);
    var d = p.ApplianceDetails ?? new UpdateApplianceRequest();
    var a = store.ApplianceFor(hub, d.ApplianceId ?? p.ApplianceId);
    if (!string.IsNullOrEmpty(d.ZoneId) && d.ZoneId != a.ZoneId)
    {
        a.ZoneId = store.ZoneFor(hub, d.ZoneId).ZoneId;
    }
    a.FriendlyName = string.IsNullOrWhiteSpace(d.FriendlyName) ? a.FriendlyName : d.FriendlyName.Trim();
    return Results.Ok();
});

#endregion

#region Remote control (what the hub is told to do, recorded in the appliances' state)

var remote = app.MapGroup("/api/RemoteControl");

// The appliances a command is for; the hub must be online to pass it on (else 504, which the app reports as "hub did not respond").
(HubRec Hub, List<ApplianceRec> Apps) Targets(HttpContext c, string hubId, IEnumerable<string> ids, bool online = true)
{
    var hub = store.HubFor(Me(c), hubId);
    var apps = (ids ?? []).Distinct().Select(id => store.ApplianceFor(hub, id)).ToList();
    if (online && !hub.Connected)
    {
        throw new ApiError(504, "The hub did not respond");
    }
    apps.ForEach(a => Sim.Extend(a, hub));
    return (hub, apps);
}

remote.MapPost("/GetApplianceOverview", (HttpContext c, HubApplianceRequest r) =>
{
    var hub = store.HubFor(Me(c), r.HubId);
    var ids = r.ApplianceIds?.Count > 0 ? r.ApplianceIds : store.AppliancesOf(hub).Select(a => a.ApplianceId).ToList();
    return !hub.Connected ? [] : ids.Where(id => S.Appliances.TryGetValue(id, out var a) && a.HubId == hub.HubId).Select(id => Sim.Overview(S.Appliances[id], hub)).ToList();
});

remote.MapPost("/GetApplianceInfo", (HttpContext c, HubApplianceRequest r) =>
{
    var (hub, apps) = Targets(c, r.HubId, [r.ApplianceId], online: false);
    var seed = store.SeedAppliance(apps[0].ApplianceId);
    return new
    {
        apps[0].ApplianceId, LastTelemDate = LastTelem(hub), UIVersion = seed?.UiVersion, CCVersion = seed?.CcVersion,
        ServerTime = Sim.Local(hub, DateTime.UtcNow).ToString("yyyy-MM-dd HH:mm:ss"), TestSummary = TestSummary(apps[0], hub),
    };
});

remote.MapPost("/GetServiceTestSummary", (HttpContext c, HubApplianceRequest r) =>
{
    var hub = store.HubFor(Me(c), r.HubId);
    object Item(string title, object value) => new { Group = "Hub", Title = title, Value = value?.ToString() ?? "-" };
    var results = new List<object>
    {
        new
        {
            Id = hub.HubId, Error = !hub.Connected,
            TestSummary = new[]
            {
                Item("Cloud connection", hub.Connected ? "Online" : "Offline"), Item("Connection type", hub.ConnectionType),
                Item("Network", hub.Ssid), Item("Firmware", store.SeedHub(hub.HubId).FirmwareVersion),
                Item("Appliances", store.AppliancesOf(hub).Count()),
            },
        },
    };
    foreach (var id in r.ApplianceIds ?? [])
    {
        var a = S.Appliances.GetValueOrDefault(id);
        results.Add(a?.HubId == hub.HubId
            ? new { Id = id, Error = !hub.Connected, TestSummary = TestSummary(a, hub).ToArray() }
            : new { Id = id, Error = true, TestSummary = new[] { (object)new { Group = "Appliance", Title = "Paired with hub", Value = "No" } } });
    }
    return results;
});

foreach (var route in new[] { "SetApplianceMode", "SetApplianceModeHwc", "SetApplianceModeHeatPumpHwc" })
{
    remote.MapPost("/" + route, (HttpContext c, HubApplianceRequest r) =>
    {
        var settings = r.Settings ?? throw new ApiError(400, "Settings missing");
        var (hub, apps) = Targets(c, r.HubId, r.ApplianceIds);
        apps.ForEach(a => Sim.ApplyMode(a, hub, settings));
        return true;
    });
}

remote.MapPost("/SetBoostTemperatureHwc", (HttpContext c, HubApplianceRequest r) =>
{
    Targets(c, r.HubId, r.ApplianceIds).Apps.ForEach(a => a.BoostTemp = r.Settings?.Temperature > 0 ? r.Settings.Temperature : a.BoostTemp);
    return true;
});

remote.MapPost("/SetNormalTemperatureHwc", (HttpContext c, HubApplianceRequest r) =>
{
    Targets(c, r.HubId, r.ApplianceIds).Apps.ForEach(a => a.NormalTemp = r.Settings?.Temperature > 0 ? r.Settings.Temperature : a.NormalTemp);
    return true;
});

foreach (var route in new[] { "SetHygieneSettingsHwc", "SetHygieneSettingsHeatPumpHwc" })
{
    remote.MapPost("/" + route, (HttpContext c, HubApplianceRequest r) =>
    {
        Targets(c, r.HubId, r.ApplianceIds).Apps.ForEach(a =>
        {
            a.HygieneTemp = r.Settings?.Temperature > 0 ? r.Settings.Temperature : a.HygieneTemp;
            a.HygieneFrequency = r.Settings?.Frequency ?? a.HygieneFrequency;
        });
        return true;
    });
}

remote.MapPost("/SetApplianceSetpointTemperature", (HttpContext c, HubApplianceRequest r) =>
{
    var (hub, apps) = Targets(c, r.HubId, r.ApplianceIds);
    apps.ForEach(a => Sim.SetSetPoint(a, hub, r.Temperature));
    return true;
});

remote.MapPost("/SetOpenWindowDetection", (HttpContext c, HubApplianceRequest r) =>
{
    Targets(c, r.HubId, r.ApplianceIds).Apps.ForEach(a => a.OpenWindow = r.Enable);
    return Results.Ok();
});

remote.MapPost("/SetEcoStart", (HttpContext c, HubApplianceRequest r) =>
{
    Targets(c, r.HubId, r.ApplianceIds).Apps.ForEach(a => a.EcoStart = r.Enable);
    return Results.Ok();
});

remote.MapPost("/SetSetbackTemperature", (HttpContext c, HubApplianceRequest r) =>
{
    // EStatus: 0 inactive, 1 active.
    Targets(c, r.HubId, r.ApplianceIds).Apps.ForEach(a => (a.SetbackEnabled, a.SetbackTemp) = (r.Status == 1, r.Temperature > 0 ? r.Temperature : a.SetbackTemp));
    return Results.Ok();
});

object TimerDetails(HubRec hub, ApplianceRec a, int timerMode) => new
{
    hub.HubId, a.ApplianceId, TimerMode = timerMode,
    TimerPeriods = (a.Schedules.GetValueOrDefault(timerMode) ?? []).OrderBy(p => p.DayOfWeek).ThenBy(p => p.StartTime).ToList(),
};

remote.MapPost("/GetTimerModeDetailsForAppliance", (HttpContext c, HubApplianceRequest r) =>
{
    var (hub, apps) = Targets(c, r.HubId, [r.ApplianceId]);
    return TimerDetails(hub, apps[0], r.TimerMode);
});

remote.MapPost("/ApiGetTimerModeDetailsForHeatPumpHwcAppliance", (HttpContext c, HubApplianceRequest r) =>
{
    var (hub, apps) = Targets(c, r.HubId, [r.ApplianceId]);
    return new { hub.HubId, apps[0].ApplianceId, TimerPeriods = apps[0].HpSchedule.OrderBy(p => p.DayOfWeek).ThenBy(p => p.StartTime).ToList() };
});

List<Period> CleanPeriods(IEnumerable<Period> periods) =>
    (periods ?? []).Select(p => new Period { DayOfWeek = p.DayOfWeek, StartTime = p.StartTime, EndTime = p.EndTime, Temperature = p.Temperature }).ToList();

remote.MapPost("/SetTimerMode", (HttpContext c, TimerModeRequest r) =>
{
    var d = r.TimerModeSettings ?? throw new ApiError(400, "TimerModeSettings missing");
    var (_, apps) = Targets(c, r.HubId ?? d.HubId, r.ApplianceIds?.Count > 0 ? r.ApplianceIds : [d.ApplianceId]);
    apps.ForEach(a => a.Schedules[d.TimerMode ?? a.StatusTwo] = CleanPeriods(d.TimerPeriods));
    return Results.Ok();
});

remote.MapPost("/CopyScheduleToAppliances", (HttpContext c, HubApplianceRequest r) =>
{
    // ECopyScheduleResultCode: 0 successful, 2 could not send the schedule to the appliances (hub offline).
    var (hub, apps) = Targets(c, r.HubId, r.ApplianceIds, online: false);
    var from = store.ApplianceFor(hub, r.FromApplianceId);
    if (hub.Connected)
    {
        apps.ForEach(a => a.Schedules[r.TimerMode] = CleanPeriods(from.Schedules.GetValueOrDefault(r.TimerMode)));
    }
    return new { ApplianceTimerModeDetails = TimerDetails(hub, from, r.TimerMode), ResultCode = hub.Connected ? 0 : 2 };
});

remote.MapPost("/UpdateHeatPumpHwcSchedulePeriods", (HttpContext c, HpTimerModeRequest r) =>
{
    var d = r.TimerModeSettings ?? throw new ApiError(400, "TimerModeSettings missing");
    var (_, apps) = Targets(c, r.HubId, r.ApplianceIds?.Count > 0 ? r.ApplianceIds : [d.ApplianceId]);
    apps.ForEach(a => a.HpSchedule = (d.TimerPeriods ?? []).Select(p => new HpPeriod { DayOfWeek = p.DayOfWeek, StartTime = p.StartTime, Mode = p.Mode }).ToList());
    return Results.Ok();
});

#endregion

#region Reports

var reports = app.MapGroup("/api/Reports");

reports.MapPost("/GetEnergyUsageReportData", (HttpContext c, HubParameter p) =>
{
    var hub = store.HubFor(Me(c), p.HubId);
    return Sim.ClassicReport(hub, ZonesOf(hub));
});

reports.MapPost("/GetTsiEnergyReportDataForHub", (HttpContext c, TsiReportRequest r) =>
{
    var u = Me(c);
    var hub = store.HubFor(u, r.HubId);
    var (start, end) = (Sim.ToUtc(hub, r.StartDate), Sim.ToUtc(hub, r.EndDate));
    if (r.IncludePreviousPeriod)
    {
        start -= end - start;
    }
    return new
    {
        hub.HubId, Hub = HubView(hub, u), ZonesAndAppliances = ZonesOf(hub),
        ApplianceTelemetryData = Sim.TsiData(hub, start, end, r.TsiReportType == 0, r.Interval),
    };
});

#endregion

#region Notifications

var notifications = app.MapGroup("/api/Notification");

IEnumerable<NotificationRec> MyNotifications(UserRec u) => S.Notifications.Where(n => n.Email == u.Email?.ToLowerInvariant());

notifications.MapGet("/GetNotifications", (HttpContext c) => MyNotifications(Me(c)).OrderByDescending(n => n.CreatedOn).Select(n => new
{
    n.Id, n.HubId, n.HubName, n.NotificationType, n.Title, n.Content, n.SenderFirstName, n.SenderLastName,
    CreatedOn = DateTime.SpecifyKind(n.CreatedOn, DateTimeKind.Utc), n.IsRead, IsSystem = n.SenderFirstName == null,
}).ToList());

notifications.MapGet("/GetUnreadInAppNotificationCount", (HttpContext c) => MyNotifications(Me(c)).Count(n => !n.IsRead));

notifications.MapPost("/GetUnreadInAppNotificationCountFromDate", (HttpContext c, [FromBody] DateTime from) =>
    MyNotifications(Me(c)).Count(n => !n.IsRead && n.CreatedOn >= from.ToUniversalTime()));

notifications.MapPost("/MarkNotificationAsRead", (HttpContext c, [FromBody] string id) =>
{
    (MyNotifications(Me(c)).FirstOrDefault(n => n.Id == id) ?? throw new ApiError(404, "Notification not found")).IsRead = true;
    return Results.Ok();
});

notifications.MapPost("/DeleteInAppNotification", (HttpContext c, [FromBody] string id) =>
{
    var mine = MyNotifications(Me(c)).ToHashSet();
    S.Notifications.RemoveAll(n => mine.Contains(n) && n.Id == id);
    return Results.Ok();
});

notifications.MapPost("/DeleteInAppNotifications", (HttpContext c, [FromBody] List<string> ids) =>
{
    var mine = MyNotifications(Me(c)).ToHashSet();
    S.Notifications.RemoveAll(n => mine.Contains(n) && ids.Contains(n.Id));
    return Results.Ok();
});

notifications.MapPost("/RegisterForNotificationsAndGetRegistrationId", (HttpContext c, RegisterNotificationRequest r) =>
{
    var u = Me(c);
    var reg = S.PushRegistrations.FirstOrDefault(x => x.RegistrationId == r.RegistrationId && x.UserId == u.Id);
    if (reg == null)
    {
        reg = new PushRegistration { RegistrationId = Guid.NewGuid().ToString(), UserId = u.Id, CreatedOn = DateTime.UtcNow };
        S.PushRegistrations.Add(reg);
    }
    reg.PnsHandle = r.PnsHandle;
    S.PushRegistrations.RemoveAll(x => x != reg && x.PnsHandle == r.PnsHandle);
    return Results.Json(reg.RegistrationId);
});

notifications.MapPost("/UnregisterFromNotificationsByRegistrationId", ([FromBody] string pnsHandle) =>
{
    S.PushRegistrations.RemoveAll(x => x.PnsHandle == pnsHandle);
    return Results.Ok();
});

#endregion

#region Heating profiles

var profiles = app.MapGroup("/api/UserHeatingProfile");

ProfileRec MyProfile(UserRec u, Guid id) => S.Profiles.FirstOrDefault(p => p.Id == id && p.UserId == u.Id);

profiles.MapGet("/GetProfiles", (HttpContext c) =>
{
    var u = Me(c);
    return S.Profiles.Where(p => p.UserId == u.Id).OrderBy(p => p.ProfileName).Select(p => new
    {
        p.Id, p.ProfileName,
        UserHeatingProfilePeriods = p.Periods.Select(x => new { UserHeatingProfileId = p.Id, x.DayOfWeek, x.StartTime, x.EndTime, x.Temperature }).ToList(),
    }).ToList();
});

profiles.MapPost("/AddOrUpdateProfilePeriodsWithAddEditProfileRequest", (HttpContext c, AddEditProfileRequest r) =>
{
    var u = Me(c);
    var d = r.UserHeatingProfile ?? throw new ApiError(400, "UserHeatingProfile missing");
    var p = MyProfile(u, d.Id);
    if (p == null)
    {
        p = new ProfileRec { Id = Guid.NewGuid(), UserId = u.Id };
        S.Profiles.Add(p);
    }
    p.ProfileName = d.ProfileName?.Trim() ?? p.ProfileName;
    p.Periods = (d.UserHeatingProfilePeriods ?? [])
        .Select(x => new Period { DayOfWeek = x.DayOfWeek, StartTime = x.StartTime, EndTime = x.EndTime, Temperature = x.Temperature }).ToList();
    return p.Id;
});

profiles.MapPost("/RenameProfile", (HttpContext c, RenameProfileRequest r) =>
{
    var p = MyProfile(Me(c), r.ProfileId);
    if (p == null || string.IsNullOrWhiteSpace(r.ProfileName))
    {
        return false;
    }
    p.ProfileName = r.ProfileName.Trim();
    return true;
});

profiles.MapPost("/DeleteProfile", (HttpContext c, [FromBody] Guid id) =>
{
    var u = Me(c);
    S.Profiles.RemoveAll(p => p.Id == id && p.UserId == u.Id);
    return Results.Ok();
});

profiles.MapPost("/ApplyProfileToTimer", (HttpContext c, ApplyProfileToTimerRequest r) =>
{
    // ApplyProfileToTimerResult: 0 successful, 1 the profile does not exist, 2 error (hub offline).
    var p = MyProfile(Me(c), r.ProfileId);
    if (p == null)
    {
        return 1;
    }
    var (hub, apps) = Targets(c, r.HubId, r.ListOfApplianceIds, online: false);
    if (!hub.Connected)
    {
        return 2;
    }
    apps.ForEach(a => a.Schedules[r.TimerMode] = CleanPeriods(p.Periods));
    return 0;
});

#endregion

#region The simulated hub's side

// A simulated hub that has its network settings says it is online (optional body: {"connectionType": "...", "ssid": "..."}).
app.MapPost("/sim/hubs/{hubId}/online", async (string hubId, HttpRequest req) =>
{
    var hub = store.FindHub(hubId) ?? throw new ApiError(404, "Hub not found");
    var text = await new StreamReader(req.Body).ReadToEndAsync();
    var body = string.IsNullOrWhiteSpace(text) ? new SimOnline() : JsonSerializer.Deserialize<SimOnline>(text, Store.Json);
    (hub.Connected, hub.LastOnline) = (true, DateTime.UtcNow);
    (hub.ConnectionType, hub.Ssid) = (body.ConnectionType ?? hub.ConnectionType, body.Ssid ?? hub.Ssid);
    return Results.Ok();
});

// A simulated hub that loses its connection.
app.MapPost("/sim/hubs/{hubId}/offline", (string hubId) =>
{
    var hub = store.FindHub(hubId) ?? throw new ApiError(404, "Hub not found");
    (hub.Connected, hub.LastOnline) = (false, DateTime.UtcNow);
    return Results.Ok();
});

// Someone locks (or, with ?locked=false, unlocks) an appliance's keypad; its telemetry reports LockStatus 2.
app.MapPost("/sim/appliances/{applianceId}/lock", (string applianceId, bool? locked) =>
{
    (S.Appliances.GetValueOrDefault(applianceId) ?? throw new ApiError(404, "Appliance not found")).Locked = locked ?? true;
    return Results.Ok();
});

#endregion

app.Run();
