using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Xunit;

namespace FenvoVex.Tests;

/// <summary>
/// Hubs list and overview, hub settings, replace a hub, the service engineer.
/// Seed hubs 4E06–4E08 and appliances 5B16–5B21 are this area's; each test first gives back to the
/// seed every one of them the owner holds, then sets up what it needs as the app's service sends it.
/// </summary>
[Collection("phone")]
public class HubTests
{
    private const string Owner = "hubowner@hubs.example";
    private const string Engineer = "engineer@fenvovex.example";
    private static readonly Dictionary<string, string> Codes = new()
    {
        ["0A1B2C3D4E06"] = "927466", ["0A1B2C3D4E07"] = "165377", ["0A1B2C3D4E08"] = "303288",
        ["1F2E3D4C5B16"] = "836048", ["1F2E3D4C5B17"] = "207051", ["1F2E3D4C5B18"] = "478054",
        ["1F2E3D4C5B19"] = "749057", ["1F2E3D4C5B20"] = "120060",
    };

    private readonly Phone _phone;

    public HubTests(Phone phone)
    {
        _phone = phone;
    }

    private IAPIService Api => _phone.Get<IAPIService>();

    private static App App => (App)Application.Current;

    [Fact]
    public async Task HubsTabListsBothHubsAndTheOverviewOpensEachZoneKind()
    {
        await OwnerWithCleanHubs();
        await Register("0A1B2C3D4E06", "Home");
        await Register("0A1B2C3D4E07", "Cottage");
        await AddAppliance("0A1B2C3D4E06", "1F2E3D4C5B17", "Lounge");
        await AddAppliance("0A1B2C3D4E06", "1F2E3D4C5B18", "Cylinder");
        await AddAppliance("0A1B2C3D4E06", "1F2E3D4C5B19", "Heat pump");
        var main = await RefreshedMainPage(hubs => hubs.Any(h => h.HubId == "0A1B2C3D4E06") && hubs.Any(h => h.HubId == "0A1B2C3D4E07"));
        var vm = (MainPageViewModel)main.BindingContext;

        await _phone.Tap(main, nameof(MainPageViewModel.HubSelectedCommand), vm.Hubs.First(h => h.HubId == "0A1B2C3D4E06"));
        await _phone.WaitFor<MainPage>(_ => vm.ShowHubOverview && vm.Zones?.Count == 3);
        var zones = await Api.GetZonesForHub("0A1B2C3D4E06");
        foreach (var (applianceId, page) in new[] { ("1F2E3D4C5B17", typeof(ZoneOverviewPage)), ("1F2E3D4C5B18", typeof(HotWaterOverviewPage)), ("1F2E3D4C5B19", typeof(HeatPumpHwcOverviewPage)) })
        {
            var zoneId = zones.Single(z => z.Appliances.Any(a => a.ApplianceId == applianceId)).ZoneId;
            await _phone.Tap(main, nameof(MainPageViewModel.ZoneSelectedCommand), vm.Zones.Single(z => z.ZoneId == zoneId));
            var overview = await _phone.WaitFor<ContentPage>(p => p.GetType() == page);
            await _phone.Tap(overview, nameof(BaseViewModel.BackCommand));
            await _phone.WaitFor<MainPage>();
        }

        // A change made on the server (the owner's other phone) shows after a refresh.
        Assert.True(await Api.RenameHub(new RenameHubRequest { HubId = "0A1B2C3D4E07", NewHubName = "Barn", TimeZoneId = 45 }));
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        await _phone.WaitFor<MainPage>(_ => vm.Hubs.Any(h => h.HubId == "0A1B2C3D4E07" && h.FriendlyName == "Barn"));
    }

    [Fact]
    public async Task HubSettingsShowDetailsRenameRefusesAnEmptyNameAndDeleteAsksFirst()
    {
        await OwnerWithCleanHubs();
        await Register("0A1B2C3D4E08", "Garage");
        var main = await RefreshedMainPage(hubs => hubs.Any(h => h.HubId == "0A1B2C3D4E08"));
        var settings = await OpenSettings(main, "0A1B2C3D4E08");

        await _phone.Tap(settings, nameof(HubSettingsPageViewModel.NavigateToHubDetailsCommand));
        var details = await _phone.WaitFor<HubDetailsPage>(p => ((HubDetailsPageViewModel)p.BindingContext).SelectedHub?.LastTelemDate != null);
        var detailsVm = (HubDetailsPageViewModel)details.BindingContext;
        Assert.Equal("Garage", detailsVm.HubName);
        var telem = await Api.GetLastTelemDate("0A1B2C3D4E08");
        Assert.InRange(detailsVm.SelectedHub.LastTelemDate.Value, telem.Value.AddMinutes(-1), telem.Value);
        Assert.Equal(await MainThread.InvokeOnMainThreadAsync(() => detailsVm.SelectedHub.LastTelemDateString), detailsVm.LastTelemDate);
        await _phone.Tap(details, nameof(HubDetailsPageViewModel.NavigateBackToHubSettingsCommand));

        var rename = await OpenRename(await _phone.WaitFor<HubSettingsPage>());
        var renameVm = (RenameHubPageViewModel)rename.BindingContext;
        await MainThread.InvokeOnMainThreadAsync(() => renameVm.SelectedHub.FriendlyName = "");
        await _phone.Tap(rename, nameof(RenameHubPageViewModel.ButtonTappedCommand));
        await Task.Delay(500);
        Assert.Same(rename, await _phone.WaitFor<RenameHubPage>());
        Assert.NotEmpty(renameVm.SelectedHub.Errors[nameof(Hub.FriendlyName)]);
        Assert.Equal("Garage", (await Api.GetHubs()).Single(h => h.HubId == "0A1B2C3D4E08").FriendlyName);

        await MainThread.InvokeOnMainThreadAsync(() => renameVm.SelectedHub.FriendlyName = "Workshop");
        await _phone.Tap(rename, nameof(RenameHubPageViewModel.OpenPickerCommand), "Timezone");
        var picker = await _phone.WaitFor<DialogSfPicker>(p => ((DialogSfPickerViewModel)p.BindingContext).ListItems?.Count > 1);
        var zone = ((DialogSfPickerViewModel)picker.BindingContext).ListItems.First(z => z.ExtraInfo != renameVm.SelectedHub.TimeZoneName);
        await _phone.Set(picker, nameof(DialogSfPickerViewModel.SelectedListItem), zone);
        await _phone.Tap(picker, nameof(DialogSfPickerViewModel.OKCommand));
        await _phone.WaitFor<RenameHubPage>(_ => renameVm.SelectedHub.TimeZoneName == zone.ExtraInfo);
        await _phone.Tap(rename, nameof(RenameHubPageViewModel.ButtonTappedCommand));
        settings = await _phone.WaitFor<HubSettingsPage>();
        var onServer = (await Api.GetHubs()).Single(h => h.HubId == "0A1B2C3D4E08");
        Assert.Equal(("Workshop", zone.ExtraInfo), (onServer.FriendlyName, onServer.TimeZoneName));
        await _phone.Tap(settings, nameof(HubSettingsPageViewModel.NavigateBackToHubsCommand));
        var vm = (MainPageViewModel)(await _phone.WaitFor<MainPage>(p => ((MainPageViewModel)p.BindingContext).Hubs.Any(h => h.HubId == "0A1B2C3D4E08" && h.FriendlyName == "Workshop"))).BindingContext;

        settings = await OpenSettings(await _phone.WaitFor<MainPage>(), "0A1B2C3D4E08");
        await _phone.Tap(settings, nameof(HubSettingsPageViewModel.DeleteHubCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.YesDelete);
        await _phone.WaitFor<MainPage>(_ => vm.Hubs.All(h => h.HubId != "0A1B2C3D4E08"));
        Assert.DoesNotContain(await Api.GetHubs(), h => h.HubId == "0A1B2C3D4E08");
    }

    [Fact]
    public async Task ReplacingAHubOverLanMovesItsZonesToTheNewHub()
    {
        await OwnerWithCleanHubs();
        await Register("0A1B2C3D4E07", "Cottage");
        await AddAppliance("0A1B2C3D4E07", "1F2E3D4C5B20", "Hall");
        await _phone.HubOnline("0A1B2C3D4E08");
        var main = await RefreshedMainPage(hubs => hubs.Any(h => h.HubId == "0A1B2C3D4E07"));

        await _phone.Tap(await OpenSettings(main, "0A1B2C3D4E07"), nameof(HubSettingsPageViewModel.NavigateToReplaceHubCommand));
        await SetUpNewHubOverLan(await _phone.WaitFor<ReplaceHubPage>(), "0A1B2C3D4E08");
        var success = await _phone.WaitFor<ReplaceHubSuccess>();

        var hubs = await Api.GetHubs();
        Assert.Contains(hubs, h => h.HubId == "0A1B2C3D4E08" && h.RoleName == "Primary" && h.FriendlyName == "Cottage");
        Assert.DoesNotContain(hubs, h => h.HubId == "0A1B2C3D4E07");
        Assert.Contains((await Api.GetZonesForHub("0A1B2C3D4E08")).SelectMany(z => z.Appliances), a => a.ApplianceId == "1F2E3D4C5B20");
        await _phone.Tap(success, nameof(ReplaceHubSuccessViewModel.CloseCommand));
        await _phone.WaitFor<MainPage>(p => ((MainPageViewModel)p.BindingContext).SelectedHub?.HubId == "0A1B2C3D4E08");
    }

    [Fact]
    public async Task AServiceEngineerWhoReplacesAHubInServiceModeIsOfferedToConnectToTheNewOne()
    {
        var pin = await OwnerHubInServiceMode("0A1B2C3D4E06");
        await _phone.HubOnline("0A1B2C3D4E07");
        var main = await TakeControl("0A1B2C3D4E06", pin);

        await _phone.Tap(main, nameof(MainPageViewModel.OpenHubSettingsCommand));
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), LanguageResources.HubSettings);
        await _phone.Tap(await _phone.WaitFor<HubSettingsPage>(), nameof(HubSettingsPageViewModel.NavigateToReplaceHubCommand));
        await SetUpNewHubOverLan(await _phone.WaitFor<ReplaceHubPage>(), "0A1B2C3D4E07");
        await _phone.Tap(await _phone.WaitFor<ReplaceHubSuccess>(), nameof(ReplaceHubSuccessViewModel.CloseCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(d => ((MessageDialogViewModel)d.BindingContext).DialogConfig.Detail == LanguageResources.ContinueInServiceMode), LanguageResources.Yes);

        await _phone.WaitFor<DialogServiceConnectToHub>();
        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.WaitFor<MainPageService>(_ => vm.SelectedHub?.HubId == "0A1B2C3D4E07" && App.CurrentHubInServiceMode, 15000);
        Assert.Contains(await Api.GetHubs(), h => h.HubId == "0A1B2C3D4E07" && h.UserHasAccessThroughServiceMode);
    }

    [Fact]
    public async Task AServiceEngineerTakesControlWithTheOwnersPinAndIsRefusedAWrongOne()
    {
        var pin = await OwnerHubInServiceMode("0A1B2C3D4E06");
        await _phone.SignIn(Engineer, "Enid Engineer");
        var main = await _phone.WaitFor<MainPageService>();

        await _phone.Tap(main, nameof(MainPageViewModel.OpenControlHubCommand));
        var verify = await _phone.WaitFor<ServiceControlHubVerifyPage>();
        await _phone.Set(verify, nameof(ServiceControlHubVerifyPageViewModel.HubId), "0A1B2C3D4E06");
        await _phone.Set(verify, nameof(ServiceControlHubVerifyPageViewModel.Pin), pin == "000000" ? "111111" : "000000");
        await _phone.Tap(verify, nameof(ServiceControlHubVerifyPageViewModel.NextCommand));
        var refused = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(_phone.Get<DialogMessages>().AddHub_ErrorOccurredTryingToControlHub.Detail, ((MessageDialogViewModel)refused.BindingContext).DialogConfig.Detail);
        await _phone.Choose(refused, ((MessageDialogViewModel)refused.BindingContext).DialogConfig.Buttons.Single().Text);

        await _phone.Set(await _phone.WaitFor<ServiceControlHubVerifyPage>(), nameof(ServiceControlHubVerifyPageViewModel.Pin), pin);
        await _phone.Tap(verify, nameof(ServiceControlHubVerifyPageViewModel.NextCommand));
        await _phone.WaitFor<MainPageService>(_ => ((MainPageViewModel)main.BindingContext).SelectedHub?.HubId == "0A1B2C3D4E06" && App.CurrentHubInServiceMode, 15000);
        Assert.Equal(pin, App.CurrentServiceModePin);
    }

    [Fact]
    public async Task AServiceEngineerTestsAHubFromItsMenuAndSeesEachAppliancesDetail()
    {
        var main = await EngineerHolding("0A1B2C3D4E08");
        await AddAppliance("0A1B2C3D4E08", "1F2E3D4C5B16", "Office");
        try
        {
            await OpenEngineerMenu(main, "0A1B2C3D4E08", LanguageResources.TestHubStatus);
            var test = await _phone.WaitFor<ServiceTestHub>();
            var vm = (ServiceTestHubViewModel)test.BindingContext;
            await _phone.Tap(test, nameof(ServiceTestHubViewModel.NextCommand), "Step1");
            await _phone.WaitFor<ServiceTestHub>(_ => vm.TestComplete, 20000);

            var summary = await Api.GetServiceTestSummary("0A1B2C3D4E08", ["1F2E3D4C5B16"]);
            Assert.Equal(summary.Select(s => s.Id), vm.TestSteps.Select(s => s.Id));
            Assert.All(vm.TestSteps, s => Assert.Equal(1, s.Result));
            await _phone.Tap(test, nameof(ServiceTestHubViewModel.ApplianceSelectedCommand), vm.TestSteps.Single(s => s.Id == "1F2E3D4C5B16"));
            var detail = (ServiceTestDetailViewModel)(await _phone.WaitFor<ServiceTestDetail>()).BindingContext;
            var expected = summary.Single(s => s.Id == "1F2E3D4C5B16").TestSummary;
            Assert.Equal(expected.Select(s => s.Group).Distinct(), detail.TestSummary.Select(g => g.Key));
            // The last line is the time of the latest telemetry, which moves on between the two reads.
            Assert.Equal(expected.SkipLast(1).Select(s => (s.Title, s.Value)), detail.TestSummary.SelectMany(g => g).SkipLast(1).Select(s => (s.Title, s.Value)));
            await _phone.Tap(await _phone.WaitFor<ServiceTestDetail>(), nameof(BaseViewModel.BackCommand));
            await _phone.Tap(await _phone.WaitFor<ServiceTestHub>(), nameof(ServiceTestHubViewModel.CloseCommand));
            await _phone.WaitFor<MainPageService>();
        }
        finally
        {
            await Api.ReleaseHub("0A1B2C3D4E08");
        }
    }

    [Fact]
    public async Task AServiceEngineerReleasesAHubFromItsMenu()
    {
        var main = await EngineerHolding("0A1B2C3D4E08");

        await OpenEngineerMenu(main, "0A1B2C3D4E08", LanguageResources.ReleaseHub);
        await _phone.Tap(await _phone.WaitFor<ServiceReleaseHub>(), nameof(ServiceReleaseHubViewModel.ReleaseHubCommand));
        await _phone.Tap(await _phone.WaitFor<ServiceReleaseHubSuccess>(), nameof(ServiceReleaseHubSuccessViewModel.CloseCommand));

        await _phone.WaitFor<MainPageService>(_ => ((MainPageViewModel)main.BindingContext).Hubs.All(h => h.HubId != "0A1B2C3D4E08"));
        Assert.DoesNotContain(await Api.GetHubs(), h => h.HubId == "0A1B2C3D4E08");
    }

    /// <summary>Signs the owner in and gives back every hub of this area the owner holds (released ones too).</summary>
    private async Task OwnerWithCleanHubs()
    {
        await _phone.SignIn(Owner, "Hub Owner");
        foreach (var hubId in Codes.Keys.Where(k => k.StartsWith("0A")))
        {
            var result = await Api.VerifyHubIdAndCode(hubId, Codes[hubId]);
            if (result.ResultCode == 10)
            {
                await Api.RegisterNewHub(new AddHubRequest { HubDetails = result.HubDetails });
            }
            if (result.ResultCode is 10 or 11)
            {
                await Api.RemoveHub(new HubParameter { HubId = hubId });
            }
        }
    }

    /// <summary>The signed-in user registers a hub of this area (as AddHubNameViewModel sends it, with its site) and the hub comes online.</summary>
    private async Task Register(string hubId, string name)
    {
        var hub = new Hub
        {
            HubId = hubId, SecurityCode = Codes[hubId], FriendlyName = name, Postcode = "AB1 2CD", Country = "United Kingdom",
            TimeZoneId = 45, TimeZoneName = "GMT Standard Time", Latitude = 51.5, Longitude = -0.1,
        };
        Assert.Equal(1, (await Api.RegisterNewHub(new AddHubRequest { HubDetails = hub })).ResultCode);
        await _phone.HubOnline(hubId);
    }

    private async Task AddAppliance(string hubId, string applianceId, string name)
    {
        var request = new AddApplianceRequest
        {
            HubId = hubId, ApplianceId = applianceId, SecurityCode = Codes[applianceId], ApplianceFriendlyName = name, CreateAutoZone = true, AutoZoneName = name,
        };
        Assert.Equal(1, (await Api.AddAppliance(request)).ResultCode);
    }

    private async Task<MainPage> RefreshedMainPage(Func<IList<Hub>, bool> listed)
    {
        var main = await _phone.WaitFor<MainPage>();
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        return await _phone.WaitFor<MainPage>(p => ((MainPageViewModel)p.BindingContext).Hubs is { } hubs && listed(hubs));
    }

    private async Task<HubSettingsPage> OpenSettings(MainPage main, string hubId)
    {
        var hub = ((MainPageViewModel)main.BindingContext).Hubs.Single(h => h.HubId == hubId);
        await _phone.Tap(main, nameof(MainPageViewModel.OpenHubSettingsCommand), hub);
        return await _phone.WaitFor<HubSettingsPage>(p => ((HubSettingsPageViewModel)p.BindingContext).SelectedHub?.HubId == hubId);
    }

    private async Task<RenameHubPage> OpenRename(HubSettingsPage settings)
    {
        await _phone.Tap(settings, nameof(HubSettingsPageViewModel.NavigateToRenameHubCommand));
        return await _phone.WaitFor<RenameHubPage>(p => ((RenameHubPageViewModel)p.BindingContext).IsTimezoneSelected);
    }

    /// <summary>From the replace page: the new hub's id and code, the LAN set-up, the name and site steps.</summary>
    private async Task SetUpNewHubOverLan(ReplaceHubPage replace, string newHubId)
    {
        await _phone.Tap(replace, nameof(ReplaceHubPageViewModel.ReplaceHubCommand));
        await _phone.Tap(await _phone.WaitFor<InfoCardPage>(), nameof(InfoCardPageViewModel.SkipCommand));
        var verify = await _phone.WaitFor<AddHubVerifyPage>();
        await _phone.Set(verify, nameof(AddHubVerifyPageViewModel.HubId), newHubId);
        await _phone.Set(verify, nameof(AddHubVerifyPageViewModel.Pin), Codes[newHubId]);
        await _phone.Tap(verify, nameof(AddHubVerifyPageViewModel.NextCommand));
        await _phone.Tap(await _phone.WaitFor<AddHubSelectConnection>(), nameof(AddHubSelectConnectionViewModel.SelectLANCommand));
        var lan = await _phone.WaitFor<AddHubLanPage>();
        foreach (var step in new[] { "Step1", "Step2", "Step3" })
        {
            await _phone.Tap(lan, nameof(AddHubLanPageViewModel.NextCommand), step);
        }
        var name = await _phone.WaitFor<AddHubName>(timeoutMs: 15000);
        await _phone.Tap(name, nameof(AddHubNameViewModel.NextCommand), "Step1");
        await _phone.WaitFor<AddHubName>(p => ((AddHubNameViewModel)p.BindingContext).IsStep2Visible);
        await _phone.Tap(name, nameof(AddHubNameViewModel.NextCommand), "Step2");
    }

    /// <summary>The owner puts a clean hub of this area into service mode; returns the PIN.</summary>
    private async Task<string> OwnerHubInServiceMode(string hubId)
    {
        await OwnerWithCleanHubs();
        await Register(hubId, "Home");
        return (await Api.EnableServiceMode(new HubParameter { HubId = hubId })).SecurityCode;
    }

    private async Task<MainPageService> TakeControl(string hubId, string pin)
    {
        await _phone.SignIn(Engineer, "Enid Engineer");
        var main = await _phone.WaitFor<MainPageService>();
        await _phone.Tap(main, nameof(MainPageViewModel.OpenControlHubCommand));
        var verify = await _phone.WaitFor<ServiceControlHubVerifyPage>();
        await _phone.Set(verify, nameof(ServiceControlHubVerifyPageViewModel.HubId), hubId);
        await _phone.Set(verify, nameof(ServiceControlHubVerifyPageViewModel.Pin), pin);
        await _phone.Tap(verify, nameof(ServiceControlHubVerifyPageViewModel.NextCommand));
        return await _phone.WaitFor<MainPageService>(_ => ((MainPageViewModel)main.BindingContext).SelectedHub?.HubId == hubId && App.CurrentHubInServiceMode, 15000);
    }

    /// <summary>The engineer sets a clean hub of this area up (and so holds it); ends on the engineer's hub list showing it.</summary>
    private async Task<MainPageService> EngineerHolding(string hubId)
    {
        await OwnerWithCleanHubs();
        await _phone.SignIn(Engineer, "Enid Engineer");
        await Register(hubId, "Plant room");
        var main = await _phone.WaitFor<MainPageService>();
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        return await _phone.WaitFor<MainPageService>(p => ((MainPageViewModel)p.BindingContext).Hubs?.Any(h => h.HubId == hubId) == true);
    }

    private async Task OpenEngineerMenu(MainPageService main, string hubId, string item)
    {
        await _phone.Tap(main, nameof(MainPageViewModel.OpenHubSettingsCommand), ((MainPageViewModel)main.BindingContext).Hubs.Single(h => h.HubId == hubId));
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), item);
    }
}
