using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using Xunit;

namespace FenvoVex.Tests;

/// <summary>
/// The app's own API service, through the real Client, against the replacement server.
/// </summary>
[Collection("phone")]
public class ApiTests
{
    private readonly Phone _phone;

    public ApiTests(Phone phone)
    {
        _phone = phone;
    }

    private IAPIService Api => _phone.Get<IAPIService>();

    private async Task<Hub> AddHub(string hubId, string code)
    {
        var verified = await Api.VerifyHubIdAndCode(hubId, code);
        verified.HubDetails.FriendlyName = "Home " + hubId[^2..];
        verified.HubDetails.SecurityCode = code;
        var added = await Api.RegisterNewHub(new AddHubRequest { HubDetails = verified.HubDetails });
        return added.HubDetails;
    }

    [Fact]
    public async Task AddingAHubNeedsItsCode()
    {
        await _phone.SignIn("api.hubs@example.com", "Api Hubs");

        Assert.Equal((int)HubValidationResultCodes.Invalid, (await Api.VerifyHubIdAndCode("0A1B2C3D4E17", "000000")).ResultCode);
        var verified = await Api.VerifyHubIdAndCode("0A1B2C3D4E17", Seed.HubCode("0A1B2C3D4E17"));
        Assert.Equal((int)HubValidationResultCodes.Valid, verified.ResultCode);

        await AddHub("0A1B2C3D4E17", Seed.HubCode("0A1B2C3D4E17"));
        Assert.Contains(await Api.GetHubs(), h => h.HubId == "0A1B2C3D4E17");
    }

    [Fact]
    public async Task AFailedCallEndsInTheExceptionItsStatusMeans()
    {
        await _phone.SignIn("api.errors@example.com", "Api Errors");
        var hub = await AddHub("0A1B2C3D4E14", Seed.HubCode("0A1B2C3D4E14"));

        await Assert.ThrowsAsync<NoAccessException>(() => Api.GetZonesForHub("0A1B2C3D4E19"));
        await Assert.ThrowsAsync<ItemNoLongerExistsException>(() => Api.GetZonesForHub("0A1B2C3D4E99"));
        await Assert.ThrowsAsync<DeviceDidNotReplyException>(() => Api.ApiSetEcoStart(new SetApplianceRequest { HubId = hub.HubId, ApplianceIds = [], Enable = true }));
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => Api.CreateZone(new AddZoneRequest()));
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, refused.StatusCode);
    }

    [Fact]
    public async Task ACreatedZoneIsListedAndAnApplianceTakesTheModeSetForIt()
    {
        await _phone.SignIn("api.zones@example.com", "Api Zones");
        var hub = await AddHub("0A1B2C3D4E18", Seed.HubCode("0A1B2C3D4E18"));

        var zone = await Api.CreateZone(new AddZoneRequest { ZoneDetails = new AddUpdateZoneRequest { HubId = hub.HubId, ZoneName = "Lounge", ZoneType = "Heating" } });
        Assert.Contains(await Api.GetZonesForHub(hub.HubId), z => z.ZoneId == zone.ZoneId && z.ZoneName == "Lounge");

        await _phone.HubOnline(hub.HubId);
        var added = await Api.AddAppliance(new AddApplianceRequest { HubId = hub.HubId, ZoneId = zone.ZoneId, ApplianceId = "1F2E3D4C5B52", SecurityCode = Seed.ApplianceCode("1F2E3D4C5B52"), ApplianceFriendlyName = "Lounge heater" });
        Assert.Equal((int)AddApplianceResultCodes.ApplianceAddedSuccessfully, added.ResultCode);

        var request = new SetApplianceModeRequest { HubId = hub.HubId, ApplianceIds = new List<string> { "1F2E3D4C5B52" }, Settings = new ApplianceModeSettings { ApplianceModes = EApplianceModes.FrostProtect, Status = ApplianceModeStatus.Active } };
        Assert.True(await Api.SetModeForAppliances(request));
        var overview = await Api.GetApplianceOverview(hub.HubId, new List<string> { "1F2E3D4C5B52" });
        Assert.Equal(EApplianceModes.FrostProtect, overview.Single().ApplianceModes);
    }

    [Fact]
    public async Task AnInvitedUserFindsTheInvitationAndGetsTheHubOnAccepting()
    {
        await _phone.SignIn("api.guest@example.com", "Api Guest");
        await _phone.SignIn("api.owner@example.com", "Api Owner");
        var hub = await AddHub("0A1B2C3D4E19", Seed.HubCode("0A1B2C3D4E19"));
        await Api.InviteUserToMultipleHubs(new MultiHubInvitation { EmailAddress = "api.guest@example.com", HubIds = new List<string> { hub.HubId } });

        await _phone.SignIn("api.guest@example.com", "Api Guest");
        var invitation = (await Api.GetNotifications()).Single(n => n.HubId == hub.HubId);
        Assert.Equal((int)WithInviteResult.Ok, await Api.RespondToHubInvite(new HubInvitationResponse { HubId = invitation.HubId, InvitationAccepted = true }));
        Assert.Contains(await Api.GetHubs(), h => h.HubId == hub.HubId);
    }
}
