using System.Net.Http;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Xunit;

namespace FenvoVex.Tests;

/// <summary>
/// Add an appliance, its overview, its settings, boost / away / manual pages, on
/// hub 0A1B2C3D4E03 (seed appliances 1F2E3D4C5B02, 03 and 08).
/// </summary>
[Collection("phone")]
public class ApplianceTests
{
    private const string Email = "appliances@example.com";
    private const string HubId = "0A1B2C3D4E03";
    private readonly Phone _phone;

    public ApplianceTests(Phone phone)
    {
        _phone = phone;
    }

    private IAPIService Api => _phone.Get<IAPIService>();

    [Fact]
    public async Task AddApplianceRefusesAWrongCodeThenAddsItToANewZone()
    {
        var main = await OnHub();
        await _phone.Tap(main, nameof(MainPageViewModel.AddProductZoneCommand));
        await _phone.Tap(await _phone.WaitFor<AddZoneAppliance>(), nameof(AddZoneApplianceViewModel.SelectApplianceCommand));
        if (Preferences.Get($"ShowApplianceInfoCards{((App)Application.Current).CurrentUserId}", true))
            await _phone.Tap(await _phone.WaitFor<InfoCardPage>(), nameof(InfoCardPageViewModel.SkipCommand));
        var verify = await _phone.WaitFor<AddApplianceVerifyPage>(p => p.BindingContext.CanNavigate);
        await _phone.Tap(verify, nameof(AddApplianceVerifyPageViewModel.ManualEntryCommand));
        await _phone.Set(verify, nameof(AddApplianceVerifyPageViewModel.ApplianceId), "1F2E3D4C5B02");
        await _phone.Set(verify, nameof(AddApplianceVerifyPageViewModel.Pin), "000000");
        await _phone.Tap(verify, nameof(AddApplianceVerifyPageViewModel.NextCommand));

        var invalid = await _phone.WaitFor<MessageDialogVerticalButtons>();
        var config = ((MessageDialogViewModel)invalid.BindingContext).DialogConfig;
        Assert.Equal(LanguageResources.InvalidID, config.Title);
        await _phone.Choose(invalid, LanguageResources.TryAgain);
        await _phone.Set(await _phone.WaitFor<AddApplianceVerifyPage>(), nameof(AddApplianceVerifyPageViewModel.Pin), "222222");
        await _phone.Tap(verify, nameof(AddApplianceVerifyPageViewModel.NextCommand));

        var name = await _phone.WaitFor<AddApplianceName>();
        var nameVm = (AddApplianceNameViewModel)name.BindingContext;
        await MainThread.InvokeOnMainThreadAsync(() => nameVm.AddApplianceRequest.ApplianceFriendlyName = "Study heater");
        await _phone.Tap(name, nameof(AddApplianceNameViewModel.NextCommand), "Step1");
        await _phone.WaitFor<AddApplianceName>(_ => nameVm.IsStep2Visible);
        await _phone.Tap(name, nameof(AddApplianceNameViewModel.AddAZoneCommand));
        if (Preferences.Get($"ShowZoneInfoCards{((App)Application.Current).CurrentUserId}", true))
            await _phone.Tap(await _phone.WaitFor<InfoCardPage>(), nameof(InfoCardPageViewModel.SkipCommand));
        var addZone = await _phone.WaitFor<AddZone>(p => p.BindingContext is AddZoneViewModel { CanNavigate: true });
        await MainThread.InvokeOnMainThreadAsync(() => ((AddZoneViewModel)addZone.BindingContext).ZoneDetails.ZoneName = "Study");
        await _phone.Tap(addZone, nameof(AddZoneViewModel.NextCommand));
        await _phone.Tap(await _phone.WaitFor<AddZoneSuccess>(), nameof(AddZoneSuccessViewModel.NextCommand));

        name = await _phone.WaitFor<AddApplianceName>(_ => nameVm.AvailableZones?.Any(z => z.ZoneName == "Study") == true);
        await _phone.Tap(name, nameof(AddApplianceNameViewModel.ZoneSelectedCommand), nameVm.AvailableZones.Single(z => z.ZoneName == "Study"));
        var success = await _phone.WaitFor<AddApplianceSuccess>(timeoutMs: 15000);
        Assert.Equal("Study", ((AddApplianceSuccessViewModel)success.BindingContext).ApplianceDetails.ZoneName);

        var study = (await Api.GetZonesForHub(HubId)).Single(z => z.ZoneName == "Study");
        Assert.Equal("Study heater", study.Appliances.Single(a => a.ApplianceId == "1F2E3D4C5B02").FriendlyName);
        await _phone.Tap(success, nameof(AddApplianceSuccessViewModel.CloseCommand));
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task OverviewSetsModesAdvanceAndSetPoint()
    {
        var (page, vm) = await OpenAppliance("Living", "1F2E3D4C5B03", "333333");

        await SelectMode(page, EApplianceModes.Eco);
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.InEditTempMode && vm.EditMode == Mode.Eco);
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.TemperatureChangedCommand), "10");
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.EditTemperatureButtonCommand));
        await Reaches(o => o.ApplianceModes == EApplianceModes.Eco && o.ActiveSetPointTemperature == 17);
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ModeNameToDisplay == LanguageResources.EcoLowercase && vm.TemperatureToDisplay == "17");

        await SelectMode(page, EApplianceModes.FrostProtect);
        await Reaches(o => o.ApplianceModes == EApplianceModes.FrostProtect);
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ModeNameToDisplay == LanguageResources.FrostLowercase);

        foreach (var (button, mode, shown) in new[]
        {
            (LanguageResources.HomeAllDay, EStatusTwo.HomeAllDay, LanguageResources.HomeAllDayLowercase),
            (LanguageResources.OutAllDay, EStatusTwo.OutAllDay, LanguageResources.OutAllDayLowercase),
        })
        {
            await SelectMode(page, EApplianceModes.TimerMode);
            await _phone.Choose(await _phone.WaitFor<ContextDialog>(), button);
            await Reaches(o => o.ApplianceModes == EApplianceModes.TimerMode && o.StatusTwo == mode);
            await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ExtraModeDetailsToDisplay == shown.ToUpper() && vm.AdvanceButtonText != null);
        }

        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.AdvanceButtonCommand));
        await Reaches(o => o.ApplianceModes.HasFlag(EApplianceModes.Advance));
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ModeNameToDisplay == LanguageResources.AdvanceLowercase);

        // The set point is edited on its own (not as a mode) while boosting.
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.BoostSelectedCommand));
        await _phone.Tap(await _phone.WaitFor<SelectBoostModeSettings>(), nameof(SelectBoostModeSettingsViewModel.ConfirmBoostCommand));
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ApplianceInBoostMode && !vm.IsRefreshing);
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.EnterEditTempModeCommand));
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.TemperatureChangedCommand), "16");
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.EditTemperatureButtonCommand));
        await Reaches(o => o.ApplianceModes.HasFlag(EApplianceModes.Boost) && o.ActiveSetPointTemperature == 23);
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.TemperatureToDisplay == "23" && !vm.InEditTempMode);
        await Home();
    }

    [Fact]
    public async Task OverviewShowsALockedApplianceAndOneWithoutTelemetry()
    {
        try
        {
            var (page, vm) = await OpenAppliance("Living", "1F2E3D4C5B03", "333333", () => _phone.Sim("appliances/1F2E3D4C5B03/lock"));
            await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ApplianceIsLocked);
            await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.SelectModeButtonCommand));
            await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.EnterEditTempModeCommand));
            await Task.Delay(500);
            Assert.Same(page, await MainThread.InvokeOnMainThreadAsync(() => _phone.Top));
            Assert.False(vm.InEditTempMode);
            await Home();

            (_, vm) = await OpenAppliance("Living", "1F2E3D4C5B03", "333333", () => _phone.Sim($"hubs/{HubId}/offline"));
            await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ApplianceHasNoTelemetry && vm.ApplianceOverview == null);
            Assert.Equal("--˚", vm.ZoneTemperature);
            await Home();
        }
        finally
        {
            await _phone.Sim("appliances/1F2E3D4C5B03/lock?locked=false", false);
            await _phone.Sim($"hubs/{HubId}/online", false);
        }
    }

    [Fact]
    public async Task SettingsRenameToggleSetbackDetailsMoveAndDelete()
    {
        var (overview, _) = await OpenAppliance("Bedroom", "1F2E3D4C5B08", "888888", () => CreateZone("Landing"));
        await _phone.Tap(overview, nameof(ApplianceOverviewPageViewModel.OpenApplianceSettingsCommand));
        var settings = await _phone.WaitFor<ApplianceSettingsPage>();
        var vm = (ApplianceSettingsPageViewModel)settings.BindingContext;
        Assert.True(vm.OpenWindowToggleValue);

        await _phone.Tap(settings, nameof(ApplianceSettingsPageViewModel.RenameApplianceCommand));
        var rename = await _phone.WaitFor<RenameAppliance>();
        var renameVm = (RenameApplianceViewModel)rename.BindingContext;
        await MainThread.InvokeOnMainThreadAsync(() => renameVm.SelectedAppliance.FriendlyName = "");
        await _phone.Tap(rename, nameof(RenameApplianceViewModel.NextCommand));
        await Task.Delay(500);
        Assert.Same(rename, await MainThread.InvokeOnMainThreadAsync(() => _phone.Top));
        Assert.NotEmpty(renameVm.SelectedAppliance.Errors[nameof(Appliance.FriendlyName)]);
        await MainThread.InvokeOnMainThreadAsync(() => renameVm.SelectedAppliance.FriendlyName = "Bed heater");
        await _phone.Tap(rename, nameof(RenameApplianceViewModel.NextCommand));
        await _phone.WaitFor<ApplianceSettingsPage>(_ => vm.SelectedAppliance.FriendlyName == "Bed heater");
        Assert.Contains((await Api.GetZonesForHub(HubId)).SelectMany(z => z.Appliances), a => a.FriendlyName == "Bed heater");

        // A switch is taken only once the page's previous request has come back (CanNavigate).
        async Task Toggle(string toggle, bool value)
        {
            await _phone.WaitFor<ApplianceSettingsPage>(_ => vm.CanNavigate);
            await _phone.Set(settings, toggle, value);
        }
        await Toggle(nameof(ApplianceSettingsPageViewModel.EcoStartToggleValue), true);
        await Reaches(o => o.EcoStartEnabled == true, "1F2E3D4C5B08");
        await Toggle(nameof(ApplianceSettingsPageViewModel.OpenWindowToggleValue), false);
        await Reaches(o => o.OpenWindowEnabled == false, "1F2E3D4C5B08");
        await Toggle(nameof(ApplianceSettingsPageViewModel.SetbackToggleValue), true);
        await Reaches(o => o.SetbackEnabled == true, "1F2E3D4C5B08");

        await _phone.WaitFor<ApplianceSettingsPage>(_ => vm.CanNavigate);
        await _phone.Tap(settings, nameof(ApplianceSettingsPageViewModel.ChangeSetbackTemperatureCommand));
        var setback = await _phone.WaitFor<ChangeSetbackTemperature>();
        await _phone.Set(setback, nameof(ChangeSetbackTemperatureViewModel.Value), 12);
        await _phone.Tap(setback, nameof(ChangeSetbackTemperatureViewModel.SaveCommand));
        await _phone.WaitFor<ApplianceSettingsPage>(_ => vm.SetbackTemp == "12˚");
        await Reaches(o => o.SetbackTemperature == 12 && o.SetbackEnabled == true, "1F2E3D4C5B08");

        await _phone.Tap(settings, nameof(ApplianceSettingsPageViewModel.NavigateToApplianceDetailsCommand));
        var details = await _phone.WaitFor<ApplianceDetailsPage>(p => ((ApplianceDetailsPageViewModel)p.BindingContext).ApplianceInfo?.UIVersion != null);
        Assert.Equal("1.8", ((ApplianceDetailsPageViewModel)details.BindingContext).ApplianceInfo.UIVersion);
        await _phone.Tap(details, nameof(ApplianceDetailsPageViewModel.NavigateBackToApplianceSettingsCommand));

        await _phone.Tap(await _phone.WaitFor<ApplianceSettingsPage>(), nameof(ApplianceSettingsPageViewModel.MoveApplianceCommand));
        var select = await _phone.WaitFor<SelectZone>(p => ((SelectZoneViewModel)p.BindingContext).Zones?.Any(z => z.ZoneName == "Landing") == true);
        await _phone.Tap(select, nameof(SelectZoneViewModel.ZoneSelectedCommand), ((SelectZoneViewModel)select.BindingContext).Zones.Single(z => z.ZoneName == "Landing"));
        var moved = await _phone.WaitFor<MoveApplianceSuccess>();
        Assert.Contains((await Api.GetZonesForHub(HubId)).Single(z => z.ZoneName == "Landing").Appliances, a => a.ApplianceId == "1F2E3D4C5B08");
        await _phone.Tap(moved, nameof(MoveApplianceSuccessViewModel.CloseCommand));

        (overview, _) = await OpenAppliance("Landing", "1F2E3D4C5B08", "888888");
        await _phone.Tap(overview, nameof(ApplianceOverviewPageViewModel.OpenApplianceSettingsCommand));
        await _phone.Tap(await _phone.WaitFor<ApplianceSettingsPage>(), nameof(ApplianceSettingsPageViewModel.DeleteApplianceCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.YesDelete);
        var deleted = await _phone.WaitFor<DeleteSuccess>();
        Assert.DoesNotContain((await Api.GetZonesForHub(HubId)).SelectMany(z => z.Appliances), a => a.ApplianceId == "1F2E3D4C5B08");
        await _phone.Tap(deleted, nameof(DeleteSuccessViewModel.CloseCommand));
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task SettingsShowAHubThatDidNotReplyAndLeaveAnApplianceDeletedElsewhere()
    {
        var (overview, _) = await OpenAppliance("Bedroom", "1F2E3D4C5B08", "888888");
        await _phone.Tap(overview, nameof(ApplianceOverviewPageViewModel.OpenApplianceSettingsCommand));
        var settings = await _phone.WaitFor<ApplianceSettingsPage>();
        var vm = (ApplianceSettingsPageViewModel)settings.BindingContext;
        var shown = new List<string>();
        EventHandler<CommunityToolkit.Maui.Alerts.Snackbar> seen = (_, snackbar) => shown.Add(snackbar.Text);
        CommunityToolkit.Maui.Alerts.Snackbar.Shown += seen;
        try
        {
            // The hub does not pass the change on: a note, the page stays and the switch goes back.
            await _phone.Sim($"hubs/{HubId}/offline");
            var before = vm.OpenWindowToggleValue;
            await _phone.Set(settings, nameof(ApplianceSettingsPageViewModel.OpenWindowToggleValue), !before);
            await _phone.WaitFor<ApplianceSettingsPage>(_ => shown.Contains(LanguageResources.HubDidNotRespond) && vm.OpenWindowToggleValue == before);
        }
        finally
        {
            CommunityToolkit.Maui.Alerts.Snackbar.Shown -= seen;
            await _phone.Sim($"hubs/{HubId}/online");
        }

        // Deleted from another phone: deleting it here goes back to the hubs, with no error shown.
        await Api.DeleteAppliance(new ApplianceParameter { HubId = HubId, ApplianceId = "1F2E3D4C5B08" });
        await _phone.Tap(settings, nameof(ApplianceSettingsPageViewModel.DeleteApplianceCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.YesDelete);
        await _phone.WaitFor<MainPage>();
        await Task.Delay(500);
        Assert.IsType<MainPage>(await MainThread.InvokeOnMainThreadAsync(() => _phone.Top));
    }

    [Fact]
    public async Task BoostAwayAndManualPagesReturnTheirChoiceToTheCaller()
    {
        var (page, vm) = await OpenAppliance("Living", "1F2E3D4C5B03", "333333");

        await SelectMode(page, EApplianceModes.Away);
        var away = await _phone.WaitFor<SelectAwayModeSettings>();
        await _phone.Tap(away, nameof(SelectAwayModeSettingsViewModel.TemperatureChangedCommand), "5");
        await _phone.Tap(away, nameof(SelectAwayModeSettingsViewModel.SelectDateCommand));
        var picker = await _phone.WaitFor<DialogDatePicker>();
        var until = DateTime.Today.AddDays(3);
        await _phone.Set(picker, nameof(DialogDatePickerViewModel.SelectedDate), until);
        await _phone.Tap(picker, nameof(DialogDatePickerViewModel.OKCommand));
        await _phone.Tap(await _phone.WaitFor<SelectAwayModeSettings>(), nameof(SelectAwayModeSettingsViewModel.ConfirmPeriodCommand));
        await Reaches(o => o.ApplianceModes.HasFlag(EApplianceModes.Away) && o.AwayTemperature == 12 && o.AwayDateTime?.Date == until);
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ApplianceInAwayMode && vm.TemperatureToDisplay == "12");

        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.BoostSelectedCommand));
        var boost = await _phone.WaitFor<SelectBoostModeSettings>();
        await _phone.Tap(boost, nameof(SelectBoostModeSettingsViewModel.TemperatureChangedCommand), "18");
        await _phone.Tap(boost, nameof(SelectBoostModeSettingsViewModel.DurationSelectedCommand), "2");
        await _phone.Tap(boost, nameof(SelectBoostModeSettingsViewModel.ConfirmBoostCommand));
        await Reaches(o => o.ApplianceModes.HasFlag(EApplianceModes.Boost) && o.BoostTemperature == 25 && o.BoostDuration > 60);
        await _phone.WaitFor<ApplianceOverviewPage>(_ => vm.ApplianceInBoostMode && vm.TemperatureToDisplay == "25");

        // Manual temperature is chosen for the whole zone.
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.BackCommand));
        var zone = await _phone.WaitFor<ZoneOverviewPage>();
        await _phone.Tap(zone, nameof(ZoneOverviewPageViewModel.SetApplianceModeCommand), "128");
        var manual = await _phone.WaitFor<SelectManualTemperature>();
        await _phone.Tap(manual, nameof(SelectManualTemperatureViewModel.TemperatureChangedCommand), "16");
        await _phone.Tap(manual, nameof(SelectManualTemperatureViewModel.SetTemperatureCommand));
        await Reaches(o => o.ApplianceModes == EApplianceModes.Manual && o.ActiveSetPointTemperature == 23, "1F2E3D4C5B03",
            async () =>
            {
                // With appliances in other zones the page asks whether to apply to all of them.
                if (await MainThread.InvokeOnMainThreadAsync(() => _phone.Top) is MessageDialogVerticalButtons ask)
                    await _phone.Choose(ask, LanguageResources.NoJustThisOne);
            });
        await _phone.WaitFor<ZoneOverviewPage>(p => ((ZoneOverviewPageViewModel)p.BindingContext).AllAppliancesInManualMode);
        await Home();
    }

    /// <summary>
    /// Signs in, puts the hub on the account (as AddHubNameViewModel registers it), has it report
    /// online and selects it on the main page.
    /// </summary>
    private async Task<MainPage> OnHub()
    {
        await Home();
        var main = await _phone.SignIn(Email, "Appliance Tester");
        await Api.RegisterNewHub(new AddHubRequest
        {
            HubDetails = new Hub
            {
                HubId = HubId, SecurityCode = "345678", FriendlyName = "Appliance hub",
                Timezone = "(UTC+00:00) Dublin, Edinburgh, Lisbon, London", TimeZoneName = "GMT Standard Time", TimeZoneId = 48,
            },
        });
        await _phone.Sim($"hubs/{HubId}/online");
        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        await _phone.WaitFor<MainPage>(_ => !vm.IsHubsRefreshing && vm.Hubs?.Any(h => h.HubId == HubId) == true);
        await _phone.Tap(main, nameof(MainPageViewModel.HubSelectedCommand), vm.Hubs.First(h => h.HubId == HubId));
        await _phone.WaitFor<MainPage>(_ => vm.SelectedHub?.HubId == HubId && vm.Zones != null && !vm.IsZonesAndAppliancesRefreshing);
        return main;
    }

    /// <summary>
    /// Makes sure the appliance is on the hub in the zone (creating both as the app's add pages
    /// send them), runs <paramref name="beforeOpening"/>, then opens it: main page, zone overview,
    /// appliance overview.
    /// </summary>
    private async Task<(ApplianceOverviewPage, ApplianceOverviewPageViewModel)> OpenAppliance(string zoneName, string applianceId, string code, Func<Task> beforeOpening = null)
    {
        var main = await OnHub();
        var zone = await CreateZone(zoneName);
        if (!(await Api.GetZonesForHub(HubId)).SelectMany(z => z.Appliances).Any(a => a.ApplianceId == applianceId))
        {
            var added = await Api.AddAppliance(new AddApplianceRequest
            {
                ApplianceId = applianceId, SecurityCode = code, HubId = HubId, ZoneId = zone.ZoneId, ApplianceFriendlyName = zoneName + " heater",
            });
            Assert.Equal((int)AddApplianceResultCodes.ApplianceAddedSuccessfully, added.ResultCode);
        }
        if (beforeOpening != null)
            await beforeOpening();

        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshZonesAndAppliancesCommand));
        await _phone.WaitFor<MainPage>(_ => !vm.IsZonesAndAppliancesRefreshing
            && vm.Zones?.FirstOrDefault(z => z.ZoneName == zoneName)?.Appliances.Any(a => a.ApplianceId == applianceId) == true);
        await _phone.Tap(main, nameof(MainPageViewModel.ZoneSelectedCommand), vm.Zones.First(z => z.ZoneName == zoneName));
        var zonePage = await _phone.WaitFor<ZoneOverviewPage>(p => ((ZoneOverviewPageViewModel)p.BindingContext).Appliances?.Any(a => a.ApplianceId == applianceId) == true);
        var zoneVm = (ZoneOverviewPageViewModel)zonePage.BindingContext;
        await _phone.Tap(zonePage, nameof(ZoneOverviewPageViewModel.ApplianceSelectedCommand), zoneVm.Appliances.First(a => a.ApplianceId == applianceId));
        var page = await _phone.WaitFor<ApplianceOverviewPage>(p => ((ApplianceOverviewPageViewModel)p.BindingContext).LoadComplete);
        var pageVm = (ApplianceOverviewPageViewModel)page.BindingContext;
        await _phone.WaitFor<ApplianceOverviewPage>(_ => !pageVm.IsRefreshing && pageVm.CanNavigate);
        return (page, pageVm);
    }

    private async Task<Zone> CreateZone(string zoneName)
    {
        return (await Api.GetZonesForHub(HubId)).FirstOrDefault(z => z.ZoneName == zoneName)
            ?? await Api.CreateZone(new AddZoneRequest
            {
                ZoneDetails = new AddUpdateZoneRequest { ZoneName = zoneName, ZoneType = "Heating", HubId = HubId, Icon = "ic_sofa", IconColor = "#FFC81C5D" },
            });
    }

    private async Task SelectMode(ApplianceOverviewPage page, EApplianceModes mode)
    {
        await _phone.Tap(page, nameof(ApplianceOverviewPageViewModel.SelectModeButtonCommand));
        await _phone.Tap(await _phone.WaitFor<DialogSelectApplianceMode>(), nameof(DialogSelectApplianceModeViewModel.SetApplianceModeCommand), ((int)mode).ToString());
    }

    /// <summary>Waits until the server's telemetry for the appliance fits.</summary>
    private async Task Reaches(Func<ApplianceOverview, bool> condition, string applianceId = "1F2E3D4C5B03", Func<Task> meanwhile = null)
    {
        for (var watch = System.Diagnostics.Stopwatch.StartNew(); ; await Task.Delay(100))
        {
            var overview = (await Api.GetApplianceOverview(HubId, [applianceId])).SingleOrDefault();
            if (overview != null && condition(overview))
                return;
            if (watch.ElapsedMilliseconds > 10000)
                throw new TimeoutException($"the server did not reach the state; modes {overview?.ApplianceModes}");
            if (meanwhile != null)
                await meanwhile();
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
