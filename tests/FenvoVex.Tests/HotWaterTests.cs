using System.Reactive.Linq;
using Akavache;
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
/// Setup as the add flows send it (VerifyHubIdAndCode, the hub online, DCNewHubRegistration, VerifyApplianceIdAndCode,
/// AddAppliance), then the way in through MainPage: hub, then its zone.
/// </summary>
internal static class Cylinders
{
    /// <summary>Registers the seed hub to the signed-in user (once) and brings it online.</summary>
    public static async Task Hub(Phone phone, string hubId, string code)
    {
        var api = phone.Get<IAPIService>();
        var verify = await api.VerifyHubIdAndCode(hubId, code);
        await phone.HubOnline(hubId);
        if (verify.ResultCode == 1)
        {
            verify.HubDetails.FriendlyName = "Home " + hubId[^2..];
            verify.HubDetails.TimeZoneName = "GMT Standard Time";
            Assert.Equal(1, (await api.RegisterNewHub(new AddHubRequest { HubDetails = verify.HubDetails })).ResultCode);
        }
    }

    /// <summary>Adds the seed appliance to the hub unless it is there (a cylinder gets its own hot-water zone).</summary>
    public static async Task Appliance(Phone phone, string hubId, string applianceId, string code, string zoneId = null)
    {
        var api = phone.Get<IAPIService>();
        var verify = await api.VerifyApplianceIdAndCode(applianceId, code, hubId);
        if (verify.ResultCode == 1)
        {
            var cylinder = verify.ApplianceDetails.ApplianceType is "WaterHeater" or "ASHW Cylinder";
            var added = await api.AddAppliance(new AddApplianceRequest
            {
                ApplianceId = applianceId, SecurityCode = code, HubId = hubId, ZoneId = zoneId, ApplianceModel = verify.ApplianceDetails.ApplianceModel,
                ApplianceType = verify.ApplianceDetails.ApplianceType, CreateAutoZone = cylinder, AutoZoneName = cylinder ? LanguageResources.HotWaterUppercase : string.Empty,
            });
            Assert.Equal(1, added.ResultCode);
        }
    }

    /// <summary>MainPage: refresh, select the hub; returns the main page once its zones hold the appliance.</summary>
    public static async Task<MainPage> OpenHub(Phone phone, string email, string hubId, string applianceId)
    {
        await phone.Home();
        var main = await phone.SignIn(email, "Wanda Water");
        var vm = (MainPageViewModel)main.BindingContext;
        await phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        await phone.WaitFor<MainPage>(_ => vm.Hubs?.Any(h => h.HubId == hubId) == true && !vm.IsHubsRefreshing);
        await phone.Tap(main, nameof(MainPageViewModel.HubSelectedCommand), vm.Hubs.First(h => h.HubId == hubId));
        await phone.Tap(main, nameof(MainPageViewModel.RefreshZonesAndAppliancesCommand));
        return await phone.WaitFor<MainPage>(_ => vm.SelectedHub?.HubId == hubId && Zone(vm, applianceId) != null);
    }

    public static Zone Zone(MainPageViewModel vm, string applianceId) => vm.Zones?.FirstOrDefault(z => z.Appliances?.Any(a => a.ApplianceId == applianceId) == true);

    /// <summary>Opens the appliance's zone from MainPage (a cylinder's zone opens its overview).</summary>
    public static async Task<T> OpenZone<T>(Phone phone, string email, string hubId, string applianceId) where T : Page
    {
        var main = await OpenHub(phone, email, hubId, applianceId);
        await phone.Tap(main, nameof(MainPageViewModel.ZoneSelectedCommand), Zone((MainPageViewModel)main.BindingContext, applianceId));
        return await phone.WaitFor<T>();
    }

    /// <summary>The server's overview of the appliance, once it meets the condition (the app sends after it shows).</summary>
    public static async Task<ApplianceOverview> Overview(Phone phone, string hubId, string applianceId, Func<ApplianceOverview, bool> condition)
    {
        for (var i = 0; ; i++)
        {
            var overview = (await phone.Get<IAPIService>().GetApplianceOverview(hubId, [applianceId])).Single();
            if (condition(overview) || i == 100)
                return overview;
            await Task.Delay(100);
        }
    }

    /// <summary>Waits until the page shows the condition and its own first refresh from the server is over.</summary>
    public static async Task<T> Loaded<T>(Phone phone, Func<T, bool> condition) where T : Page
    {
        await phone.WaitFor(condition);
        await Task.Delay(300);
        return await phone.WaitFor<T>(page => !(bool)page.BindingContext.GetType().GetProperty("IsRefreshing").GetValue(page.BindingContext) && condition(page));
    }

    /// <summary>Answers the open message dialog (or context menu) with the button of that text.</summary>
    public static async Task Answer(Phone phone, string button)
    {
        var dialog = await phone.WaitFor<CommunityToolkit.Maui.Views.Popup>(p => p.BindingContext is MessageDialogViewModel);
        await phone.Choose(dialog, button);
    }
}

[Collection("phone")]
public class HotWaterTests : IAsyncLifetime
{
    /// <summary>The hot-water and report tests share this user and its hub (seed hub 4E16).</summary>
    internal const string Email = "hotwater@example.com";
    internal const string HubId = "0A1B2C3D4E16";
    internal const string HubCode = "506576";
    internal const string Cylinder = "1F2E3D4C5B09";
    private const string HeatPump = "1F2E3D4C5B07";
    private readonly Phone _phone;

    public HotWaterTests(Phone phone)
    {
        _phone = phone;
    }

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>Each test leaves the app on the main page.</summary>
    public Task DisposeAsync() => _phone.Home();

    private async Task<T> Open<T>(string applianceId, string code) where T : Page
    {
        await _phone.Home();
        await _phone.SignIn(Email, "Wanda Water");
        await Cylinders.Hub(_phone, HubId, HubCode);
        await Cylinders.Appliance(_phone, HubId, applianceId, code);
        return await Cylinders.OpenZone<T>(_phone, Email, HubId, applianceId);
    }

    private async Task Holiday(Page overview, int days)
    {
        await _phone.Tap(overview, "HolidaySelectedCommand");
        var holiday = await _phone.WaitFor<SelectHolidayModeSettings>();
        await _phone.Tap(holiday, nameof(SelectHolidayModeSettingsViewModel.SelectDateCommand));
        var picker = await _phone.WaitFor<DialogDatePicker>();
        await _phone.Set(picker, nameof(DialogDatePickerViewModel.SelectedDate), DateTime.Today.AddDays(days));
        await _phone.Tap(picker, nameof(DialogDatePickerViewModel.OKCommand));
        await _phone.WaitFor<SelectHolidayModeSettings>(_ => ((SelectHolidayModeSettingsViewModel)holiday.BindingContext).HolidayUntil == DateTime.Today.AddDays(days));
        await _phone.Tap(holiday, nameof(SelectHolidayModeSettingsViewModel.ConfirmPeriodCommand));
    }

    [Fact]
    public async Task HotWaterCylinderOverviewSetsBoostHolidayAndNormal()
    {
        var page = await Open<HotWaterOverviewPage>(Cylinder, "999999");
        var vm = (HotWaterOverviewPageViewModel)page.BindingContext;
        await Cylinders.Loaded<HotWaterOverviewPage>(_phone, _ => vm.ApplianceOverview?.ApplianceModes == EApplianceModes.Normal && vm.MaxCapacity == $"{LanguageResources.MaxCapacityUppercase} 210");

        await _phone.Tap(page, nameof(HotWaterOverviewPageViewModel.BoostSelectedCommand));
        await _phone.WaitFor<HotWaterOverviewPage>(_ => vm.ApplianceInBoostMode && !vm.IsRefreshing);
        Assert.Equal(EApplianceModes.Boost, (await Cylinders.Overview(_phone, HubId, Cylinder, o => o.ApplianceModes == EApplianceModes.Boost)).ApplianceModes);

        await Holiday(page, 3);
        await _phone.WaitFor<HotWaterOverviewPage>(_ => vm.ApplianceInHolidayMode && vm.HolidayDaysLabel == $"3 {LanguageResources.DaysSwitchOffUppercase}");
        var server = await Cylinders.Overview(_phone, HubId, Cylinder, o => o.HolidayNumOfDays == 3);
        Assert.Equal((EApplianceModes.Holiday, (byte?)3), (server.ApplianceModes, server.HolidayNumOfDays));

        await _phone.Tap(page, nameof(HotWaterOverviewPageViewModel.NormalSelectedCommand));
        await _phone.WaitFor<HotWaterOverviewPage>(_ => !vm.ApplianceInHolidayMode && vm.ApplianceOverview?.ApplianceModes == EApplianceModes.Normal);
        Assert.Equal(EApplianceModes.Normal, (await Cylinders.Overview(_phone, HubId, Cylinder, o => o.ApplianceModes == EApplianceModes.Normal)).ApplianceModes);
    }

    /// <summary>Opens ChangeHWTemperatureSettings with the command, types the temperature and saves.</summary>
    private async Task ChangeTemperature(HotWaterSettingsPage settings, string command, int value)
    {
        await _phone.Tap(settings, command);
        var change = await _phone.WaitFor<ChangeHWTemperatureSettings>();
        await _phone.Set(change, nameof(ChangeHWTemperatureSettingsViewModel.Value), value);
        await _phone.Tap(change, nameof(ChangeHWTemperatureSettingsViewModel.SaveCommand));
    }

    /// <summary>Opens the frequency picker of the hygiene page, picks the item of that id and confirms.</summary>
    private async Task PickFrequency(Page hygiene, string id)
    {
        await _phone.Tap(hygiene, "OpenPickerCommand");
        var picker = await _phone.WaitFor<DialogSfPicker>();
        var pvm = (DialogSfPickerViewModel)picker.BindingContext;
        await _phone.Set(picker, nameof(DialogSfPickerViewModel.SelectedListItem), pvm.ListItems.Single(i => i.Id == id));
        await _phone.Tap(picker, nameof(DialogSfPickerViewModel.OKCommand));
        await _phone.WaitFor<Page>(page => page == hygiene);
        await _phone.Tap(hygiene, "SaveCommand");
    }

    /// <summary>Renames the appliance on RenameAppliance, opened from its settings page.</summary>
    private async Task Rename(Page settings, string name)
    {
        await _phone.Tap(settings, "RenameApplianceCommand");
        var rename = await _phone.WaitFor<RenameAppliance>();
        await MainThread.InvokeOnMainThreadAsync(() => ((RenameApplianceViewModel)rename.BindingContext).SelectedAppliance.FriendlyName = name);
        await _phone.Tap(rename, nameof(RenameApplianceViewModel.NextCommand));
        await _phone.WaitFor<Page>(page => page == settings);
    }

    /// <summary>Deletes the appliance from its settings page; the server no longer has its zone.</summary>
    private async Task DeleteDeletesTheZone(Page settings, string applianceId, string zoneId, string name)
    {
        await _phone.Tap(settings, "DeleteApplianceCommand");
        await Cylinders.Answer(_phone, LanguageResources.YesDelete);
        var done = await _phone.WaitFor<DeleteSuccess>();
        Assert.Contains(name, ((DeleteSuccessViewModel)done.BindingContext).DetailedMessage);
        var zones = await _phone.Get<IAPIService>().GetZonesForHub(HubId);
        Assert.DoesNotContain(zones, z => z.ZoneId == zoneId || z.Appliances.Any(a => a.ApplianceId == applianceId));
    }

    [Fact]
    public async Task HotWaterSettingsChangeTemperaturesHygieneNameAndDeleteTheZone()
    {
        var overview = await Open<HotWaterOverviewPage>(Cylinder, "999999");
        var ovm = (HotWaterOverviewPageViewModel)overview.BindingContext;
        await Cylinders.Loaded<HotWaterOverviewPage>(_phone, _ => ovm.ApplianceOverview != null);
        await _phone.Tap(overview, nameof(HotWaterOverviewPageViewModel.OpenApplianceSettingsCommand));
        var settings = await _phone.WaitFor<HotWaterSettingsPage>();
        var vm = (HotWaterSettingsPageViewModel)settings.BindingContext;

        await ChangeTemperature(settings, nameof(HotWaterSettingsPageViewModel.ChangeNormalTemperatureCommand), 55);
        await _phone.WaitFor<HotWaterSettingsPage>(_ => vm.NormalTemp == "55°");
        await ChangeTemperature(settings, nameof(HotWaterSettingsPageViewModel.ChangeBoostTemperatureCommand), 62);
        await _phone.WaitFor<HotWaterSettingsPage>(_ => vm.BoostTemp == "62°");
        await _phone.Tap(settings, nameof(HotWaterSettingsPageViewModel.ChangeHygieneSettingsCommand));
        await PickFrequency(await _phone.WaitFor<ChangeHWTemperatureSettings>(), "1");
        await _phone.WaitFor<HotWaterSettingsPage>(_ => vm.HygieneFrequency == $"{LanguageResources.Recurrence} : {LanguageResources.Daily}");
        var server = await Cylinders.Overview(_phone, HubId, Cylinder, o => o.HygieneFrequency == 1);
        Assert.Equal(((byte?)55, (byte?)62, (byte?)1), (server.NormalTemperature, server.BoostTemperature, server.HygieneFrequency));

        await _phone.Tap(settings, nameof(HotWaterSettingsPageViewModel.NavigateToApplianceDetailsCommand));
        var details = await _phone.WaitFor<ApplianceDetailsPage>(page => ((ApplianceDetailsPageViewModel)page.BindingContext).ApplianceInfo != null);
        Assert.Equal("1.4", ((ApplianceDetailsPageViewModel)details.BindingContext).ApplianceInfo.UIVersion);
        await _phone.Tap(details, nameof(ApplianceDetailsPageViewModel.BackCommand));

        await Rename(await _phone.WaitFor<HotWaterSettingsPage>(), "Landing tank");
        Assert.Equal("Landing tank", vm.SelectedAppliance.FriendlyName);
        var zone = (await _phone.Get<IAPIService>().GetZonesForHub(HubId)).Single(z => z.Appliances.Any(a => a.ApplianceId == Cylinder));
        Assert.Equal("Landing tank", zone.Appliances.Single().FriendlyName);

        await DeleteDeletesTheZone(settings, Cylinder, zone.ZoneId, "Landing tank");
    }

    private async Task<HeatPumpHwcSettingsPage> HeatPumpSettings()
    {
        var overview = await Open<HeatPumpHwcOverviewPage>(HeatPump, "777777");
        var ovm = (HeatPumpHwcOverviewPageViewModel)overview.BindingContext;
        await Cylinders.Loaded<HeatPumpHwcOverviewPage>(_phone, _ => ovm.ApplianceOverview != null);
        await _phone.Tap(overview, nameof(HeatPumpHwcOverviewPageViewModel.OpenApplianceSettingsCommand));
        return await _phone.WaitFor<HeatPumpHwcSettingsPage>();
    }

    [Fact]
    public async Task HeatPumpCylinderOverviewSetsBoostStandbyHolidayAndNormal()
    {
        var page = await Open<HeatPumpHwcOverviewPage>(HeatPump, "777777");
        var vm = (HeatPumpHwcOverviewPageViewModel)page.BindingContext;
        await Cylinders.Loaded<HeatPumpHwcOverviewPage>(_phone, _ => vm.ApplianceInNormalMode && vm.MaxCapacity == string.Format(LanguageResources.OfXLitres, 200));

        await _phone.Tap(page, nameof(HeatPumpHwcOverviewPageViewModel.BoostSelectedCommand));
        await _phone.WaitFor<HeatPumpHwcOverviewPage>(_ => vm.ApplianceInBoostMode);
        await Cylinders.Overview(_phone, HubId, HeatPump, o => o.ApplianceModes.HasFlag(EApplianceModes.Boost));

        await _phone.Tap(page, nameof(HeatPumpHwcOverviewPageViewModel.StandbySelectedCommand));
        await _phone.WaitFor<HeatPumpHwcOverviewPage>(_ => vm.ApplianceInStandbyMode && vm.ModeOptionsSelectedIndex == 0);
        Assert.Equal(EApplianceModes.Standby, (await Cylinders.Overview(_phone, HubId, HeatPump, o => o.ApplianceModes == EApplianceModes.Standby)).ApplianceModes);

        await Holiday(page, 5);
        await _phone.WaitFor<HeatPumpHwcOverviewPage>(_ => vm.ApplianceInHolidayMode && vm.ModeOptionsSelectedIndex == 2);
        Assert.Equal((byte?)5, (await Cylinders.Overview(_phone, HubId, HeatPump, o => o.HolidayNumOfDays == 5)).HolidayNumOfDays);

        await _phone.Tap(page, nameof(HeatPumpHwcOverviewPageViewModel.NormalSelectedCommand));
        await _phone.WaitFor<HeatPumpHwcOverviewPage>(_ => vm.ApplianceInNormalMode && !vm.ApplianceInHolidayMode);
        Assert.Equal(EApplianceModes.Normal, (await Cylinders.Overview(_phone, HubId, HeatPump, o => o.ApplianceModes == EApplianceModes.Normal)).ApplianceModes);
    }

    [Fact]
    public async Task HeatPumpHygieneNameAndDeleteTheZone()
    {
        var settings = await HeatPumpSettings();
        var vm = (HeatPumpHwcSettingsPageViewModel)settings.BindingContext;
        await _phone.Tap(settings, nameof(HeatPumpHwcSettingsPageViewModel.ChangeHygieneSettingsCommand));
        var hygiene = await _phone.WaitFor<HeatPumpHwcHygieneSettings>();

        // A save that the hub does not answer leaves the cached telemetry as it was.
        await _phone.Sim($"hubs/{HubId}/offline");
        await PickFrequency(hygiene, "5");
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.OKUppercase);
        var cached = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{HubId}");
        Assert.NotEqual((byte?)5, cached.Single(a => a.ApplianceId == HeatPump).HygieneFrequency);
        await _phone.HubOnline(HubId);

        await PickFrequency(hygiene, "3");
        await _phone.WaitFor<HeatPumpHwcSettingsPage>(_ => vm.HygieneFrequency == string.Format(LanguageResources.xDays, 3));
        Assert.Equal((byte?)3, (await Cylinders.Overview(_phone, HubId, HeatPump, o => o.HygieneFrequency == 3)).HygieneFrequency);

        await Rename(settings, "Garage cylinder");
        var zone = (await _phone.Get<IAPIService>().GetZonesForHub(HubId)).Single(z => z.Appliances.Any(a => a.ApplianceId == HeatPump));
        Assert.Equal("Garage cylinder", zone.Appliances.Single().FriendlyName);

        await DeleteDeletesTheZone(settings, HeatPump, zone.ZoneId, "Garage cylinder");
    }

    /// <summary>Opens the heat-pump schedule on the given day.</summary>
    private async Task<(HeatPumpHwcSchedule Page, HeatPumpHwcScheduleViewModel Vm)> Schedule(DayOfWeek day)
    {
        var settings = await HeatPumpSettings();
        await _phone.Tap(settings, nameof(HeatPumpHwcSettingsPageViewModel.ScheduleCommand));
        var page = await _phone.WaitFor<HeatPumpHwcSchedule>(p => ((HeatPumpHwcScheduleViewModel)p.BindingContext).Periods != null);
        var vm = (HeatPumpHwcScheduleViewModel)page.BindingContext;
        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.DaySelectedCommand), ((int)day).ToString());
        await _phone.WaitFor<HeatPumpHwcSchedule>(_ => vm.Periods.All(p => p.DayOfWeek == day));
        return (page, vm);
    }

    private static List<(short, short)> Day(IEnumerable<HeatPumpHwcPeriod> periods, DayOfWeek day) =>
        periods.Where(p => p.DayOfWeek == day).OrderBy(p => p.StartTime).Select(p => (p.StartTime, p.Mode)).ToList();

    [Fact]
    public async Task HeatPumpScheduleAddsChangesDeletesCopiesResetsAndSaves()
    {
        var (page, vm) = await Schedule(DayOfWeek.Monday);
        var factory = Day(vm.Periods, DayOfWeek.Monday);

        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.AddSchedulePeriodCommand));
        var period = await _phone.WaitFor<AddEditSchedulePeriodHpHwc>();
        await _phone.Tap(period, nameof(AddEditSchedulePeriodHpHwcViewModel.SelectTimeCommand));
        var time = await _phone.WaitFor<DialogTimePicker>();
        await _phone.Set(time, nameof(DialogTimePickerViewModel.SelectedTime), new TimeSpan(7, 30, 0));
        await _phone.Tap(time, nameof(DialogTimePickerViewModel.OKCommand));
        await _phone.WaitFor<AddEditSchedulePeriodHpHwc>(p => ((AddEditSchedulePeriodHpHwcViewModel)p.BindingContext).SelectedTimeString == "07:30");
        await _phone.Tap(period, nameof(AddEditSchedulePeriodHpHwcViewModel.SelectModeCommand), "3");
        await _phone.Tap(period, nameof(AddEditSchedulePeriodHpHwcViewModel.ConfirmPeriodCommand));
        await _phone.WaitFor<HeatPumpHwcSchedule>(_ => vm.Periods.Any(p => p.StartTime == 450 && p.Mode == (short)HeatPumpHwcScheduleMode.Standby));

        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.ChangePeriodCommand), vm.Periods.Single(p => p.StartTime == 540));
        period = await _phone.WaitFor<AddEditSchedulePeriodHpHwc>();
        await _phone.Tap(period, nameof(AddEditSchedulePeriodHpHwcViewModel.SelectModeCommand), "2");
        await _phone.Tap(period, nameof(AddEditSchedulePeriodHpHwcViewModel.ConfirmPeriodCommand));
        await _phone.WaitFor<HeatPumpHwcSchedule>(_ => vm.Periods.Single(p => p.StartTime == 540).Mode == (short)HeatPumpHwcScheduleMode.Comfort);

        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.DeletePeriodCommand), vm.Periods.Single(p => p.StartTime == 1020));
        var monday = Day(vm.Periods, DayOfWeek.Monday);
        Assert.Equal(factory.Where(p => p.Item1 != 1020).Select(p => p.Item1 == 540 ? ((short)540, (short)2) : p).Append(((short)450, (short)4)).OrderBy(p => p.Item1), monday);

        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.CopyDayCommand));
        var copy = await _phone.WaitFor<DialogCopyToDay>();
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.DaySelectedCommand), "2");
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.DaySelectedCommand), "3");
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.CopyPlanCommand));
        await _phone.WaitFor<HeatPumpHwcSchedule>();
        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.DaySelectedCommand), "3");
        await _phone.WaitFor<HeatPumpHwcSchedule>(_ => Day(vm.Periods, DayOfWeek.Wednesday).SequenceEqual(monday));
        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.ResetCommand));
        await Cylinders.Answer(_phone, LanguageResources.ResetDailyPlan);
        await _phone.WaitFor<HeatPumpHwcSchedule>(_ => Day(vm.Periods, DayOfWeek.Wednesday).SequenceEqual(factory.Select(p => p)));

        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.SaveCommand));
        await _phone.WaitFor<EditScheduleSuccess>();
        var saved = (await _phone.Get<IAPIService>().ApiGetTimerModeDetailsForHeatPumpHwcAppliance(new GetHeatPumpHwcTimerModeDetailsRequest { HubId = HubId, ApplianceId = HeatPump })).TimerPeriods;
        Assert.Equal(monday, Day(saved, DayOfWeek.Monday));
        Assert.Equal(monday, Day(saved, DayOfWeek.Tuesday));
        Assert.Equal(factory, Day(saved, DayOfWeek.Wednesday));
    }

    [Fact]
    public async Task AddEditSchedulePeriodHpHwcRefusesAnExistingStartTimeAndMovingTheFirstPeriod()
    {
        var (page, vm) = await Schedule(DayOfWeek.Friday);
        var messages = _phone.Get<DialogMessages>();

        await _phone.Tap(page, nameof(HeatPumpHwcScheduleViewModel.AddSchedulePeriodCommand));
        var period = await _phone.WaitFor<AddEditSchedulePeriodHpHwc>();
        Assert.Equal(vm.Periods[0].StartTime, (short)((AddEditSchedulePeriodHpHwcViewModel)period.BindingContext).SelectedTime.TotalMinutes);
        await _phone.Tap(period, nameof(AddEditSchedulePeriodHpHwcViewModel.ConfirmPeriodCommand));
        var refused = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(messages.AddSchedulePeriod_StartTimeAlreadyExists.Title, ((MessageDialogViewModel)refused.BindingContext).DialogConfig.Title);
        await Cylinders.Answer(_phone, messages.AddSchedulePeriod_StartTimeAlreadyExists.Buttons.Single().Text);
        await _phone.Tap(await _phone.WaitFor<AddEditSchedulePeriodHpHwc>(), nameof(AddEditSchedulePeriodHpHwcViewModel.CancelCommand));

        await _phone.Tap(await _phone.WaitFor<HeatPumpHwcSchedule>(), nameof(HeatPumpHwcScheduleViewModel.ChangePeriodCommand), vm.Periods[0]);
        period = await _phone.WaitFor<AddEditSchedulePeriodHpHwc>();
        await _phone.Tap(period, nameof(AddEditSchedulePeriodHpHwcViewModel.SelectTimeCommand));
        refused = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(messages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod.Title, ((MessageDialogViewModel)refused.BindingContext).DialogConfig.Title);
        await Cylinders.Answer(_phone, messages.EditSchedulePeriod_CannotEditStartTimeOfFirstPeriod.Buttons.Single().Text);
        await _phone.Tap(await _phone.WaitFor<AddEditSchedulePeriodHpHwc>(), nameof(AddEditSchedulePeriodHpHwcViewModel.CancelCommand));
        await _phone.WaitFor<HeatPumpHwcSchedule>(_ => vm.Periods.Count == 5 && vm.Periods[0].StartTime == 0);
    }
}
