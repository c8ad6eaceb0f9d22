using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.ViewModels.TimeSeriesReports;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using FenvoVex.Views.TimeSeriesReports;
using Xunit;

namespace FenvoVex.Tests;

/// <summary>
/// Create a zone, zone overview and zone-wide modes, zone settings, on hub
/// 0A1B2C3D4E13 (seed appliances 1F2E3D4C5B28, 29, 32 and 33).
/// </summary>
[Collection("phone")]
public class ZoneTests
{
    private const string Email = "zones@example.com";
    private const string HubId = "0A1B2C3D4E13";
    private static readonly Dictionary<string, string> Codes = new()
    {
        ["1F2E3D4C5B28"] = "488084", ["1F2E3D4C5B29"] = "759087", ["1F2E3D4C5B32"] = "672096", ["1F2E3D4C5B33"] = "943099",
    };
    private readonly Phone _phone;

    public ZoneTests(Phone phone)
    {
        _phone = phone;
    }

    private IAPIService Api => _phone.Get<IAPIService>();

    [Fact]
    public async Task CreateZoneRefusesAnEmptyNameThenListsTheZoneOnTheHub()
    {
        var main = await OnHub();
        await _phone.Tap(main, nameof(MainPageViewModel.AddProductZoneCommand));
        var cards = Preferences.Get($"ShowZoneInfoCards{((App)Application.Current).CurrentUserId}", true);
        await _phone.Tap(await _phone.WaitFor<AddZoneAppliance>(), nameof(AddZoneApplianceViewModel.SelectZoneCommand));
        if (cards)
            await _phone.Tap(await _phone.WaitFor<InfoCardPage>(), nameof(InfoCardPageViewModel.NextCommand));
        var page = await _phone.WaitFor<AddZone>();
        var vm = (AddZoneViewModel)page.BindingContext;
        var zonesBefore = (await Api.GetZonesForHub(HubId)).Count;

        await MainThread.InvokeOnMainThreadAsync(() => vm.ZoneDetails.ZoneName = "");
        await _phone.Tap(page, nameof(AddZoneViewModel.NextCommand));
        await _phone.WaitFor<AddZone>(_ => vm.CanNavigate);
        Assert.NotEmpty(vm.ZoneDetails.Errors[nameof(Zone.ZoneName)]);
        Assert.Same(page, await MainThread.InvokeOnMainThreadAsync(() => _phone.Top));
        Assert.Equal(zonesBefore, (await Api.GetZonesForHub(HubId)).Count);

        await MainThread.InvokeOnMainThreadAsync(() => vm.ZoneDetails.ZoneName = "Conservatory");
        await _phone.Tap(page, nameof(AddZoneViewModel.ColorSelectedCommand), "#0D3BA8");
        await _phone.Tap(page, nameof(AddZoneViewModel.IconSelectedCommand), "ic_conservatory");
        await _phone.Tap(page, nameof(AddZoneViewModel.NextCommand));
        var success = await _phone.WaitFor<AddZoneSuccess>();
        Assert.Equal("ic_big_conservatory", ((AddZoneSuccessViewModel)success.BindingContext).Icon);
        var zone = (await Api.GetZonesForHub(HubId)).Single(z => z.ZoneName == "Conservatory");
        Assert.Equal(("Heating", "ic_conservatory", "#0D3BA8"), (zone.ZoneType, zone.Icon, zone.IconColor.ToHex()));

        await _phone.Tap(success, nameof(AddZoneSuccessViewModel.NextCommand));
        var mainVm = (MainPageViewModel)main.BindingContext;
        await _phone.WaitFor<MainPage>(_ => mainVm.Zones?.Any(z => z.ZoneId == zone.ZoneId) == true);
    }

    [Fact]
    public async Task ZoneOverviewSetsManualThroughItsPageAndATimerModeThroughTheContextDialog()
    {
        var (page, vm) = await OpenZone("Den", "1F2E3D4C5B28", "1F2E3D4C5B32");
        Assert.Equal(["Den heater 28", "Den heater 32"], vm.Appliances.Select(a => a.FriendlyName));
        Assert.NotEqual("--", vm.ZoneTemperature);

        await _phone.Tap(page, nameof(ZoneOverviewPageViewModel.SetApplianceModeCommand), "128");
        var manual = await _phone.WaitFor<SelectManualTemperature>();
        await _phone.Tap(manual, nameof(SelectManualTemperatureViewModel.TemperatureChangedCommand), 16);
        await _phone.Tap(manual, nameof(SelectManualTemperatureViewModel.SetTemperatureCommand));
        await JustThisZone();
        await _phone.WaitFor<ZoneOverviewPage>(_ => vm.AllAppliancesInManualMode && vm.Appliances.All(a => a.ModeToDisplay == Mode.Manual && a.SetpointToDisplay == "23"));
        await Reaches(o => o.ApplianceModes == EApplianceModes.Manual && o.ActiveSetPointTemperature == 23, "1F2E3D4C5B28", "1F2E3D4C5B32");
        Assert.NotEqual(EApplianceModes.Manual, (await Api.GetApplianceOverview(HubId, ["1F2E3D4C5B29"])).Single().ApplianceModes);

        await _phone.Tap(page, nameof(ZoneOverviewPageViewModel.SetApplianceModeCommand), "1");
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), LanguageResources.HomeAllDay);
        await JustThisZone();
        await _phone.WaitFor<ZoneOverviewPage>(_ => vm.AllAppliancesInScheduleMode && vm.Appliances.All(a => a.ModeToDisplay == Mode.HomeAllDay));
        await Reaches(o => o.ApplianceModes == EApplianceModes.TimerMode && o.StatusTwo == EStatusTwo.HomeAllDay, "1F2E3D4C5B28", "1F2E3D4C5B32");
        await Home();
    }

    [Fact]
    public async Task ZoneWideOffBoostAndAwayReachTheZonesAppliances()
    {
        string[] den = ["1F2E3D4C5B28", "1F2E3D4C5B32"];
        var (page, vm) = await OpenZone("Den", den);

        // Off: frost protection at 7°, without a settings page.
        await _phone.Tap(page, nameof(ZoneOverviewPageViewModel.SetApplianceModeCommand), "32");
        await JustThisZone();
        await _phone.WaitFor<ZoneOverviewPage>(_ => vm.AllAppliancesInFrostMode);
        await Reaches(o => o.ApplianceModes == EApplianceModes.FrostProtect && o.ActiveSetPointTemperature == 7, den);

        await _phone.Tap(page, nameof(ZoneOverviewPageViewModel.SetApplianceModeCommand), "2");
        var boost = await _phone.WaitFor<SelectBoostModeSettings>();
        await _phone.Tap(boost, nameof(SelectBoostModeSettingsViewModel.TemperatureChangedCommand), 18);
        await _phone.Tap(boost, nameof(SelectBoostModeSettingsViewModel.DurationSelectedCommand), 2);
        await _phone.Tap(boost, nameof(SelectBoostModeSettingsViewModel.ConfirmBoostCommand));
        await JustThisZone();
        await _phone.WaitFor<ZoneOverviewPage>(_ => vm.AllAppliancesInBoostMode && vm.Appliances.All(a => a.ModeToDisplay == Mode.Boost));
        await Reaches(o => o.ApplianceModes.HasFlag(EApplianceModes.Boost) && o.BoostTemperature == 25 && o.BoostDuration is > 115 and <= 120, den);

        // Boost again while the whole zone boosts switches it off at once.
        await _phone.Tap(page, nameof(ZoneOverviewPageViewModel.SetApplianceModeCommand), "2");
        await _phone.WaitFor<ZoneOverviewPage>(_ => vm.AllAppliancesInFrostMode);
        await Reaches(o => o.ApplianceModes == EApplianceModes.FrostProtect, den);

        await _phone.Tap(page, nameof(ZoneOverviewPageViewModel.SetApplianceModeCommand), "4");
        var away = await _phone.WaitFor<SelectAwayModeSettings>();
        await _phone.Tap(away, nameof(SelectAwayModeSettingsViewModel.TemperatureChangedCommand), 3);
        await _phone.Tap(away, nameof(SelectAwayModeSettingsViewModel.ConfirmPeriodCommand));
        await JustThisZone();
        await _phone.WaitFor<ZoneOverviewPage>(_ => vm.AllAppliancesInAwayMode && vm.Appliances.All(a => a.ModeToDisplay == Mode.Away));
        await Reaches(o => o.ApplianceModes.HasFlag(EApplianceModes.Away) && o.AwayTemperature == 10 && o.AwayDateTime > DateTime.Now, den);
        await Home();
    }

    [Fact]
    public async Task ZoneSettingsRenameTheZoneAndOpenItsSchedulesAndEnergyReport()
    {
        var (zonePage, zoneVm) = await OpenZone("Study", "1F2E3D4C5B33");
        var zoneId = zoneVm.SelectedZone.ZoneId;
        await _phone.Tap(zonePage, nameof(ZoneOverviewPageViewModel.ZoneSettingsCommand));
        var settings = await _phone.WaitFor<ZoneSettingsPage>();
        var vm = (ZoneSettingsPageViewModel)settings.BindingContext;

        await _phone.Tap(settings, nameof(ZoneSettingsPageViewModel.RenameZoneCommand));
        var rename = await _phone.WaitFor<AddZone>(p => ((AddZoneViewModel)p.BindingContext).IsEditMode);
        await MainThread.InvokeOnMainThreadAsync(() => ((AddZoneViewModel)rename.BindingContext).ZoneDetails.ZoneName = "Library");
        await _phone.Tap(rename, nameof(AddZoneViewModel.NextCommand));
        await _phone.WaitFor<ZoneSettingsPage>(_ => vm.SelectedZone.ZoneName == "Library");
        Assert.Equal("Library", (await Api.GetZone(HubId, zoneId)).ZoneName);

        await _phone.Tap(settings, nameof(ZoneSettingsPageViewModel.SchedulesCommand));
        var schedules = await _phone.WaitFor<ScheduleSettingsPage>();
        Assert.Equal(zoneId, ((ScheduleSettingsPageViewModel)schedules.BindingContext).SelectedZone.ZoneId);
        await _phone.Tap(schedules, nameof(ScheduleSettingsPageViewModel.BackCommand));
        await _phone.WaitFor<ZoneSettingsPage>();

        await _phone.Tap(settings, nameof(ZoneSettingsPageViewModel.OpenEnergyUsageCommand));
        // The first time, the report is only fetched once the user agrees to wait for it.
        if (await _phone.WaitFor<Element>(e => e is MessageDialogVerticalButtons or TsiEnergyUsageReportPage) is MessageDialogVerticalButtons download)
            await _phone.Choose(download, LanguageResources.Wait);
        var report = await _phone.WaitFor<TsiEnergyUsageReportPage>(p => ((TsiEnergyUsageReportPageViewModel)p.BindingContext).FinishedLoading);
        var reportVm = (TsiEnergyUsageReportPageViewModel)report.BindingContext;
        Assert.Equal(("Library", zoneId), (reportVm.ReportTitle, reportVm.SelectedReportItem.Id));
        await _phone.Tap(report, nameof(TsiEnergyUsageReportPageViewModel.BackCommand));
        await _phone.WaitFor<ZoneSettingsPage>();
        await Home();
    }

    [Fact]
    public async Task DeleteZoneAtOnceWhenEmptyElseAfterMovingItsAppliances()
    {
        var main = await OnHub();
        var mainVm = (MainPageViewModel)main.BindingContext;
        var landing = await ZoneWith("Landing");
        var attic = await ZoneWith("Attic", "1F2E3D4C5B33");

        var (zonePage, zoneVm) = await OpenZone("Box room");
        var boxRoom = zoneVm.SelectedZone.ZoneId;
        Assert.True(zoneVm.HasNoAppliances);
        await DeleteFromSettings(zonePage);
        var deleted = await _phone.WaitFor<DeleteSuccess>();
        Assert.DoesNotContain((await Api.GetZonesForHub(HubId)), z => z.ZoneId == boxRoom);
        await _phone.Tap(deleted, nameof(DeleteSuccessViewModel.CloseCommand));
        await _phone.WaitFor<MainPage>(_ => mainVm.Zones?.Any(z => z.ZoneId == boxRoom) == false);

        (zonePage, _) = await OpenZone("Attic", "1F2E3D4C5B33");
        await DeleteFromSettings(zonePage);
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(d => ((MessageDialogViewModel)d.BindingContext).DialogConfig.Title == LanguageResources.MoveAppliance + "?"),
            LanguageResources.MoveToAnotherZone);
        var select = await _phone.WaitFor<SelectZone>(p => ((SelectZoneViewModel)p.BindingContext).Zones != null);
        var selectVm = (SelectZoneViewModel)select.BindingContext;
        Assert.DoesNotContain(selectVm.Zones, z => z.ZoneId == attic.ZoneId);
        await _phone.Tap(select, nameof(SelectZoneViewModel.ZoneSelectedCommand), selectVm.Zones.Single(z => z.ZoneId == landing.ZoneId));
        var moved = await _phone.WaitFor<MoveApplianceSuccess>();
        var zones = await Api.GetZonesForHub(HubId);
        Assert.DoesNotContain(zones, z => z.ZoneId == attic.ZoneId);
        Assert.Contains(zones.Single(z => z.ZoneId == landing.ZoneId).Appliances, a => a.ApplianceId == "1F2E3D4C5B33");
        await _phone.Tap(moved, nameof(MoveApplianceSuccessViewModel.CloseCommand));
        await _phone.WaitFor<MainPage>(_ => mainVm.Zones?.Any(z => z.ZoneId == attic.ZoneId) == false);
    }

    /// <summary>Zone settings, delete, and the confirmation's delete button.</summary>
    private async Task DeleteFromSettings(ZoneOverviewPage zonePage)
    {
        await _phone.Tap(zonePage, nameof(ZoneOverviewPageViewModel.ZoneSettingsCommand));
        var settings = await _phone.WaitFor<ZoneSettingsPage>();
        await _phone.Tap(settings, nameof(ZoneSettingsPageViewModel.DeleteZoneCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.DeleteZone);
    }

    /// <summary>
    /// Signs in, puts the hub on the account (as AddHubNameViewModel registers it), has it report
    /// online and selects it on the main page.
    /// </summary>
    private async Task<MainPage> OnHub()
    {
        await Home();
        var main = await _phone.SignIn(Email, "Zone Tester");
        await Api.RegisterNewHub(new AddHubRequest
        {
            HubDetails = new Hub
            {
                HubId = HubId, SecurityCode = "992843", FriendlyName = "Zone hub",
                Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London", TimeZoneName = "GMT Standard Time", TimeZoneId = 48,
            },
        });
        // What the hub itself does once it is on the network.
        await _phone.HubOnline(HubId);
        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        await _phone.WaitFor<MainPage>(_ => !vm.IsHubsRefreshing && vm.Hubs?.Any(h => h.HubId == HubId) == true);
        await _phone.Tap(main, nameof(MainPageViewModel.HubSelectedCommand), vm.Hubs.First(h => h.HubId == HubId));
        await _phone.WaitFor<MainPage>(_ => vm.SelectedHub?.HubId == HubId && vm.Zones != null && !vm.IsZonesAndAppliancesRefreshing);
        return main;
    }

    /// <summary>
    /// Makes sure the hub has the heating zone holding these appliances, as the app's pages send
    /// it: the zone as AddZone creates it, a new appliance as the add-appliance flow adds it, one
    /// in another zone as SelectZone moves it.
    /// </summary>
    private async Task<Zone> ZoneWith(string zoneName, params string[] applianceIds)
    {
        var zones = await Api.GetZonesForHub(HubId);
        var zone = zones.FirstOrDefault(z => z.ZoneName == zoneName) ?? await Api.CreateZone(new AddZoneRequest
        {
            ZoneDetails = new AddUpdateZoneRequest { ZoneName = zoneName, ZoneType = "Heating", HubId = HubId, Icon = "ic_sofa", IconColor = "#C81C5D" },
        });
        var onHub = zones.SelectMany(z => z.Appliances).ToList();
        foreach (var id in applianceIds.Where(id => onHub.All(a => a.ApplianceId != id)))
        {
            var added = await Api.AddAppliance(new AddApplianceRequest
            {
                ApplianceId = id, SecurityCode = Codes[id], HubId = HubId, ZoneId = zone.ZoneId, ApplianceFriendlyName = $"{zoneName} heater {id[^2..]}",
            });
            Assert.Equal((int)AddApplianceResultCodes.ApplianceAddedSuccessfully, added.ResultCode);
        }
        var elsewhere = onHub.Where(a => applianceIds.Contains(a.ApplianceId) && a.ZoneId != zone.ZoneId).Select(a => a.ApplianceId).ToList();
        if (elsewhere.Count > 0)
            await Api.UpdateZoneForAppliances(new UpdateZoneForAppliancesRequest { HubId = HubId, NewZoneId = zone.ZoneId, ApplianceIds = elsewhere });
        return zone;
    }

    /// <summary>
    /// Sets the zones up (the named one with these appliances, "Hall" with another), then opens
    /// the zone from the main page as the user does.
    /// </summary>
    private async Task<(ZoneOverviewPage, ZoneOverviewPageViewModel)> OpenZone(string zoneName, params string[] applianceIds)
    {
        var main = await OnHub();
        await ZoneWith("Hall", "1F2E3D4C5B29");
        await ZoneWith(zoneName, applianceIds);
        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshZonesAndAppliancesCommand));
        await _phone.WaitFor<MainPage>(_ => !vm.IsZonesAndAppliancesRefreshing && vm.Zones?.FirstOrDefault(z => z.ZoneName == zoneName)?.Appliances.Count == applianceIds.Length);
        await _phone.Tap(main, nameof(MainPageViewModel.ZoneSelectedCommand), vm.Zones.First(z => z.ZoneName == zoneName));
        var page = await _phone.WaitFor<ZoneOverviewPage>();
        var pageVm = (ZoneOverviewPageViewModel)page.BindingContext;
        await _phone.WaitFor<ZoneOverviewPage>(_ => pageVm.Appliances?.Count == applianceIds.Length && !pageVm.IsRefreshing && pageVm.Appliances.All(a => a.HasTelemetry));
        return (page, pageVm);
    }

    /// <summary>With appliances in other zones, the page asks whether the mode is for all zones.</summary>
    private async Task JustThisZone() => await _phone.Choose(await _phone.WaitFor<MessageDialogVerticalButtons>(), LanguageResources.NoJustThisOne);

    /// <summary>Waits until the server's telemetry for each appliance fits.</summary>
    private async Task Reaches(Func<ApplianceOverview, bool> condition, params string[] applianceIds)
    {
        for (var watch = System.Diagnostics.Stopwatch.StartNew(); ; await Task.Delay(100))
        {
            var overviews = await Api.GetApplianceOverview(HubId, [.. applianceIds]);
            if (overviews.Count == applianceIds.Length && overviews.All(condition))
                return;
            if (watch.ElapsedMilliseconds > 10000)
                throw new TimeoutException($"the server did not reach the state; modes {string.Join(", ", overviews.Select(o => o.ApplianceModes))}");
        }
    }

    /// <summary>Back to the main page through the app's own navigation, when signed in.</summary>
    private async Task Home()
    {
        if (_phone.SignedIn != null && await MainThread.InvokeOnMainThreadAsync(() => _phone.Top) is not MainPage)
        {
            await MainThread.InvokeOnMainThreadAsync(() => _phone.Get<INavigationService>().GoBackToRootAsync(new Dictionary<string, object> { { "selectedTab", 0 } }));
            await _phone.WaitFor<MainPage>();
        }
    }
}
