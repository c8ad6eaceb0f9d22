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
/// Timer mode and schedules, copy schedule; heating profiles. On hub 0A1B2C3D4E02 with
/// seed heaters 1F2E3D4C5B01 (zone Lounge), 04 and 05 (zone Bedrooms).
/// </summary>
[Collection("phone")]
public class ScheduleTests
{
    private const string Email = "schedules@example.com";
    private const string HubId = "0A1B2C3D4E02";
    private const string Lounge = "1F2E3D4C5B01", Bed1 = "1F2E3D4C5B04", Bed2 = "1F2E3D4C5B05";
    private static bool _ready;
    private readonly Phone _phone;

    public ScheduleTests(Phone phone)
    {
        _phone = phone;
    }

    private IAPIService Api => _phone.Get<IAPIService>();

    [Fact]
    public async Task TimerModeIsSwitchedAndTheScheduleEditedAndSaved()
    {
        var settings = await OpenScheduleSettings();
        var vm = (ScheduleSettingsPageViewModel)settings.BindingContext;
        await SwitchTo(settings, EStatusTwo.HomeAllDay);
        Assert.True(vm.HomeAllDayActive);
        await SwitchTo(settings, EStatusTwo.UserTimer);
        Assert.True(vm.UserTimerActive && !vm.HomeAllDayActive);
        Assert.Equal("Lounge heater settings", settings.Title);

        var (details, dvm) = await EditSchedule(settings, EStatusTwo.UserTimer);
        Assert.Equal(LanguageResources.UserTimer, details.Title);
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.DaySelectedCommand), "1");
        var before = Times(dvm.Periods);
        var thursday = Times(dvm.ScheduleDetails.TimerPeriods.Where(p => p.DayOfWeek == DayOfWeek.Thursday));

        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.AddSchedulePeriodCommand));
        await SavePeriod(new TimeSpan(12, 0, 0), new TimeSpan(13, 30, 0), 19);
        await _phone.Tap(await _phone.WaitFor<ScheduleDetailsPage>(), nameof(ScheduleDetailsPageViewModel.ChangeTimeCommand), dvm.Periods.Last());
        await SavePeriod(dvm.Periods.Last().StartTime.Add(TimeSpan.FromHours(1)), dvm.Periods.Last().EndTime);
        await _phone.Tap(await _phone.WaitFor<ScheduleDetailsPage>(), nameof(ScheduleDetailsPageViewModel.ChangeTimeCommand), dvm.Periods.First());
        await _phone.Tap(await _phone.WaitFor<AddEditSchedulePeriod>(), nameof(AddEditSchedulePeriodViewModel.DeleteCommand));
        await _phone.WaitFor<ScheduleDetailsPage>();
        var monday = Times(dvm.Periods);
        Assert.Equal(before.Count, monday.Count);
        Assert.Contains("12:00-13:30@19", monday);

        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.CopyDayCommand));
        var copy = await _phone.WaitFor<DialogCopyToDay>();
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.DaySelectedCommand), "2");
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.CopyPlanCommand));
        await _phone.WaitFor<ScheduleDetailsPage>();
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.DaySelectedCommand), "4");
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.ChangeTimeCommand), dvm.Periods.First());
        await _phone.Tap(await _phone.WaitFor<AddEditSchedulePeriod>(), nameof(AddEditSchedulePeriodViewModel.DeleteCommand));
        await _phone.WaitFor<ScheduleDetailsPage>(_ => dvm.Periods.Count == thursday.Count - 1);
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.ResetCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.ResetDailyPlan);
        await _phone.WaitFor<ScheduleDetailsPage>();
        Assert.Equal(thursday, Times(dvm.Periods));

        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.SaveCommand));
        var success = await _phone.WaitFor<EditScheduleSuccess>();
        var saved = (await Timer(Lounge, EStatusTwo.UserTimer)).TimerPeriods;
        Assert.Equal(monday, Times(saved.Where(p => p.DayOfWeek == DayOfWeek.Monday)));
        Assert.Equal(monday, Times(saved.Where(p => p.DayOfWeek == DayOfWeek.Tuesday)));
        Assert.Equal(thursday, Times(saved.Where(p => p.DayOfWeek == DayOfWeek.Thursday)));
        await _phone.Tap(success, nameof(EditScheduleSuccessViewModel.CloseCommand));
        await _phone.WaitFor<ScheduleSettingsPage>();
    }

    [Fact]
    public async Task PeriodPageRefusesOverlappingAndEndBeforeStartTimes()
    {
        var (details, dvm) = await EditSchedule(await OpenScheduleSettings(), EStatusTwo.UserTimer);
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.DaySelectedCommand), "3");
        var existing = dvm.Periods.First();
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.AddSchedulePeriodCommand));
        var period = await _phone.WaitFor<AddEditSchedulePeriod>();
        var pvm = (AddEditSchedulePeriodViewModel)period.BindingContext;

        await _phone.Tap(period, nameof(AddEditSchedulePeriodViewModel.SelectStartTimeCommand));
        var picker = await _phone.WaitFor<DialogTimePicker>();
        await _phone.Set(picker, nameof(DialogTimePickerViewModel.SelectedTime), existing.StartTime.Add(TimeSpan.FromMinutes(15)));
        await _phone.Tap(picker, nameof(DialogTimePickerViewModel.OKCommand));
        await _phone.WaitFor<AddEditSchedulePeriod>(_ => pvm.SelectedStartTime == existing.StartTime.Add(TimeSpan.FromMinutes(15)));
        await _phone.Set(period, nameof(AddEditSchedulePeriodViewModel.SelectedEndTime), existing.EndTime.Add(TimeSpan.FromMinutes(15)));
        await _phone.Tap(period, nameof(AddEditSchedulePeriodViewModel.SaveCommand));
        var refused = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(LanguageResources.TimePeriodAlreadyExists, ((MessageDialogViewModel)refused.BindingContext).DialogConfig.Detail);
        await _phone.Choose(refused, LanguageResources.OKUppercase);

        await _phone.Set(period, nameof(AddEditSchedulePeriodViewModel.SelectedStartTime), new TimeSpan(23, 0, 0));
        await _phone.Set(period, nameof(AddEditSchedulePeriodViewModel.SelectedEndTime), new TimeSpan(22, 30, 0));
        await _phone.Tap(period, nameof(AddEditSchedulePeriodViewModel.SaveCommand));
        refused = await _phone.WaitFor<MessageDialog>();
        Assert.Equal(LanguageResources.EndTimeMustBeLaterThanTheStartTime, ((MessageDialogViewModel)refused.BindingContext).DialogConfig.Detail);
        await _phone.Choose(refused, LanguageResources.OKUppercase);

        await _phone.Tap(await _phone.WaitFor<AddEditSchedulePeriod>(), nameof(AddEditSchedulePeriodViewModel.CancelCommand));
        await _phone.WaitFor<ScheduleDetailsPage>();
        Assert.DoesNotContain(dvm.ScheduleDetails.TimerPeriods, p => p.StartTime == new TimeSpan(23, 0, 0) || p.StartTime == existing.StartTime.Add(TimeSpan.FromMinutes(15)));
    }

    [Fact]
    public async Task ScheduleIsCopiedToOtherAppliances()
    {
        var settings = await OpenScheduleSettings();
        await _phone.Tap(settings, nameof(ScheduleSettingsPageViewModel.OpenDialogScheduleContextCommand), "0");
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), LanguageResources.CopyScheduleTo);
        var select = await _phone.WaitFor<SelectAppliance>(p => ((SelectApplianceViewModel)p.BindingContext).Appliances?.Count == 2);
        var svm = (SelectApplianceViewModel)select.BindingContext;
        Assert.DoesNotContain(svm.Appliances, a => a.ApplianceId == Lounge);
        foreach (var appliance in svm.Appliances.ToList())
            await _phone.Tap(select, nameof(SelectApplianceViewModel.ApplianceSelectedCommand), appliance);
        await _phone.Tap(select, nameof(SelectApplianceViewModel.SaveCommand));

        var success = await _phone.WaitFor<CopyScheduleSuccess>();
        var from = Times((await Timer(Lounge, EStatusTwo.UserTimer)).TimerPeriods, true);
        Assert.Equal(from, Times((await Timer(Bed1, EStatusTwo.UserTimer)).TimerPeriods, true));
        Assert.Equal(from, Times((await Timer(Bed2, EStatusTwo.UserTimer)).TimerPeriods, true));
        await _phone.Tap(success, nameof(CopyScheduleSuccessViewModel.CloseCommand));
        await _phone.WaitFor<ScheduleSettingsPage>();
    }

    [Fact]
    public async Task ProfileIsCreatedEditedRenamedAndDeleted()
    {
        await _phone.Tap(await OpenScheduleSettings(), nameof(ScheduleSettingsPageViewModel.OpenProfilesPageCommand));
        var profiles = await _phone.WaitFor<ProfilesPage>(p => ((ProfilesPageViewModel)p.BindingContext).Profiles != null);
        var vm = (ProfilesPageViewModel)profiles.BindingContext;
        await _phone.Tap(profiles, nameof(ProfilesPageViewModel.OpenProfileDetailsPageCommand));
        var details = await _phone.WaitFor<ProfileDetailsPage>(p => ((ProfileDetailsPageViewModel)p.BindingContext).Periods != null);
        var dvm = (ProfileDetailsPageViewModel)details.BindingContext;
        await _phone.Tap(details, nameof(ProfileDetailsPageViewModel.DaySelectedCommand), "1");
        await _phone.Tap(details, nameof(ProfileDetailsPageViewModel.AddProfilePeriodCommand));
        await SaveProfilePeriod(new TimeSpan(6, 0, 0), new TimeSpan(8, 0, 0), 20);
        await _phone.Tap(details, nameof(ProfileDetailsPageViewModel.CopyDayCommand));
        var copy = await _phone.WaitFor<DialogCopyToDay>();
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.DaySelectedCommand), "2");
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.CopyPlanCommand));
        await _phone.WaitFor<ProfileDetailsPage>(_ => dvm.ProfileDetails.UserHeatingProfilePeriods.Count == 2);
        await _phone.Tap(details, nameof(ProfileDetailsPageViewModel.SaveCommand));
        var name = await _phone.WaitFor<EntryDialog>();
        await _phone.Set(name, nameof(EntryDialogViewModel.Text), "Winter");
        await _phone.Tap(name, nameof(EntryDialogViewModel.OkCommand));
        await _phone.Tap(await _phone.WaitFor<EditProfileSuccess>(), nameof(EditProfileSuccessViewModel.CloseCommand));
        await _phone.WaitFor<ProfilesPage>(_ => vm.Profiles?.Any(p => p.ProfileName == "Winter") == true);
        var winter = (await Api.GetProfiles()).Single(p => p.ProfileName == "Winter");
        Assert.Equal(new[] { "1 06:00-08:00@20", "2 06:00-08:00@20" }, Times(winter));

        var shown = new List<int>();
        System.ComponentModel.PropertyChangedEventHandler listed = (_, e) =>
        {
            if (e.PropertyName == nameof(ProfilesPageViewModel.Profiles))
                lock (shown) shown.Add(vm.Profiles.FirstOrDefault(p => p.Id == winter.Id)?.UserHeatingProfilePeriods.Count ?? -1);
        };
        vm.PropertyChanged += listed;
        await Context(profiles, vm.Profiles.Single(p => p.Id == winter.Id), LanguageResources.RenameProfile);
        name = await _phone.WaitFor<EntryDialog>();
        await _phone.Set(name, nameof(EntryDialogViewModel.Text), "Winter week");
        await _phone.Tap(name, nameof(EntryDialogViewModel.OkCommand));
        // The list is shown from the cache, then from the server: the renamed profile keeps its periods in both.
        await _phone.WaitFor<ProfilesPage>(_ => shown.Count >= 2 && vm.Profiles.Any(p => p.ProfileName == "Winter week"));
        vm.PropertyChanged -= listed;
        Assert.All(shown, count => Assert.Equal(2, count));
        Assert.Equal("Winter week", (await Api.GetProfiles()).Single(p => p.Id == winter.Id).ProfileName);

        await Context(profiles, vm.Profiles.Single(p => p.Id == winter.Id), LanguageResources.EditProfile);
        details = await _phone.WaitFor<ProfileDetailsPage>(p => p.BindingContext != dvm && ((ProfileDetailsPageViewModel)p.BindingContext).Periods != null);
        dvm = (ProfileDetailsPageViewModel)details.BindingContext;
        await _phone.Tap(details, nameof(ProfileDetailsPageViewModel.DaySelectedCommand), "2");
        await _phone.Tap(details, nameof(ProfileDetailsPageViewModel.ChangeTimeCommand), dvm.Periods.Single());
        await SaveProfilePeriod(new TimeSpan(6, 0, 0), new TimeSpan(9, 0, 0), 20);
        // Back with the change unsaved, and Save in the prompt, saves it.
        await _phone.Tap(details, nameof(ProfileDetailsPageViewModel.BackCommand));
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.SaveChanges);
        await _phone.Tap(await _phone.WaitFor<EditProfileSuccess>(), nameof(EditProfileSuccessViewModel.CloseCommand));
        await _phone.WaitFor<ProfilesPage>();
        Assert.Equal(new[] { "1 06:00-08:00@20", "2 06:00-09:00@20" }, Times((await Api.GetProfiles()).Single(p => p.Id == winter.Id)));

        await Context(profiles, vm.Profiles.Single(p => p.Id == winter.Id), LanguageResources.DeleteProfile);
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.Yes);
        await _phone.WaitFor<ProfilesPage>(_ => vm.Profiles?.All(p => p.Id != winter.Id) == true);
        Assert.DoesNotContain(await Api.GetProfiles(), p => p.Id == winter.Id);
    }

    [Fact]
    public async Task ProfileIsLoadedIntoAScheduleAndAppliedToAZonesTimers()
    {
        var settings = await OpenScheduleSettings();
        if (!(await Api.GetProfiles()).Any(p => p.ProfileName == "Spring"))
        {
            var spring = new UserHeatingProfile { ProfileName = "Spring" };
            spring.UserHeatingProfilePeriods.Add(new UserHeatingProfilePeriod { DayOfWeek = 0, StartTime = new TimeSpan(9, 0, 0), EndTime = new TimeSpan(10, 0, 0), Temperature = 22 });
            spring.UserHeatingProfilePeriods.Add(new UserHeatingProfilePeriod { DayOfWeek = 3, StartTime = new TimeSpan(7, 0, 0), EndTime = new TimeSpan(9, 0, 0), Temperature = 20 });
            await Api.AddOrUpdateProfilePeriodsWithAddEditProfileRequest(new AddEditProfileRequest { UserHeatingProfile = spring });
        }

        var (details, dvm) = await EditSchedule(settings, EStatusTwo.OutAllDay);
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.SelectProfileCommand));
        var select = await _phone.WaitFor<SelectProfilePage>(p => ((SelectProfilePageViewModel)p.BindingContext).Profiles?.Any(x => x.ProfileName == "Spring") == true);
        await _phone.Tap(select, nameof(SelectProfilePageViewModel.OpenCopyPlanContextCommand), ((SelectProfilePageViewModel)select.BindingContext).Profiles.Single(x => x.ProfileName == "Spring"));
        var copy = await _phone.WaitFor<DialogCopyToDay>();
        if (DateTime.Now.DayOfWeek != DayOfWeek.Sunday)
        {
            await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.DaySelectedCommand), ((int)DateTime.Now.DayOfWeek).ToString());
            await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.DaySelectedCommand), "0");
        }
        await _phone.Tap(copy, nameof(DialogCopyToDayViewModel.CopyPlanCommand));
        await _phone.WaitFor<ScheduleDetailsPage>(p => p.BindingContext == dvm);
        await _phone.Tap(details, nameof(ScheduleDetailsPageViewModel.SaveCommand));
        await _phone.Tap(await _phone.WaitFor<EditScheduleSuccess>(), nameof(EditScheduleSuccessViewModel.CloseCommand));
        var outAllDay = (await Timer(Lounge, EStatusTwo.OutAllDay)).TimerPeriods;
        Assert.Equal(new[] { "0 09:00-10:00@22" }, Times(outAllDay.Where(p => p.DayOfWeek == DayOfWeek.Sunday), true));
        Assert.DoesNotContain("3 07:00-09:00@20", Times(outAllDay, true));

        var zone = await OpenZone("Bedrooms");
        await _phone.Tap(zone, nameof(ZoneOverviewPageViewModel.ZoneSettingsCommand));
        await _phone.Tap(await _phone.WaitFor<ZoneSettingsPage>(), nameof(ZoneSettingsPageViewModel.SchedulesCommand));
        await _phone.Tap(await _phone.WaitFor<ScheduleSettingsPage>(), nameof(ScheduleSettingsPageViewModel.OpenProfilesPageCommand));
        var profiles = await _phone.WaitFor<ProfilesPage>(p => ((ProfilesPageViewModel)p.BindingContext).Profiles?.Any(x => x.ProfileName == "Spring") == true);
        await _phone.Tap(profiles, nameof(ProfilesPageViewModel.ApplyProfileToCommand), ((ProfilesPageViewModel)profiles.BindingContext).Profiles.Single(x => x.ProfileName == "Spring"));
        await _phone.Tap(await _phone.WaitFor<ApplyProfileToPage>(), nameof(ApplyProfileToPageViewModel.TimerModeSelectedCommand), "1");
        var success = await _phone.WaitFor<ApplyProfileSuccess>();
        Assert.Contains("2", ((ApplyProfileSuccessViewModel)success.BindingContext).ProfileSuccessDetail);
        foreach (var id in new[] { Bed1, Bed2 })
            Assert.Equal(new[] { "0 09:00-10:00@22", "3 07:00-09:00@20" }, Times((await Timer(id, EStatusTwo.HomeAllDay)).TimerPeriods, true));
        await _phone.Tap(success, nameof(ApplyProfileSuccessViewModel.CloseCommand));
        await _phone.WaitFor<ProfilesPage>();
    }

    // ---- getting there, as the user does ----

    /// <summary>
    /// Back on the main page, signed in, with the hub and its heaters on the account (set up once,
    /// as the add pages send them) and the hub selected.
    /// </summary>
    private async Task<MainPage> OnHub()
    {
        if (_phone.SignedIn != null && await MainThread.InvokeOnMainThreadAsync(() => _phone.Top) is not MainPage)
        {
            await MainThread.InvokeOnMainThreadAsync(() => _phone.Get<INavigationService>().GoBackToRootAsync(new Dictionary<string, object> { { "selectedTab", 0 } }));
            await _phone.WaitFor<MainPage>();
        }
        var main = await _phone.SignIn(Email, "Sam Schedule");
        if (!_ready)
        {
            var hub = await Api.VerifyHubIdAndCode(HubId, "234567");
            hub.HubDetails.FriendlyName = "Schedule hub";
            await Api.RegisterNewHub(new AddHubRequest { HubDetails = hub.HubDetails });
            await _phone.HubOnline(HubId);
            var lounge = await Api.AddAppliance(new AddApplianceRequest { ApplianceId = Lounge, SecurityCode = "111111", HubId = HubId, ApplianceFriendlyName = "Lounge heater", AutoZoneName = "Lounge" });
            var bed = await Api.AddAppliance(new AddApplianceRequest { ApplianceId = Bed1, SecurityCode = "444444", HubId = HubId, ApplianceFriendlyName = "Front bedroom", AutoZoneName = "Bedrooms" });
            var bed2 = await Api.AddAppliance(new AddApplianceRequest { ApplianceId = Bed2, SecurityCode = "555555", HubId = HubId, ApplianceFriendlyName = "Back bedroom", ZoneId = bed.ApplianceDetails.ZoneId });
            Assert.All(new[] { lounge, bed, bed2 }, r => Assert.Equal((int)AddApplianceResultCodes.ApplianceAddedSuccessfully, r.ResultCode));
            _ready = true;
        }
        var vm = (MainPageViewModel)main.BindingContext;
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        await _phone.WaitFor<MainPage>(_ => !vm.IsHubsRefreshing && vm.Hubs?.Any(h => h.HubId == HubId) == true);
        await _phone.Tap(main, nameof(MainPageViewModel.HubSelectedCommand), vm.Hubs.First(h => h.HubId == HubId));
        await _phone.WaitFor<MainPage>(_ => vm.SelectedHub?.HubId == HubId && !vm.IsZonesAndAppliancesRefreshing && vm.Zones?.Count == 2);
        return main;
    }

    private async Task<ZoneOverviewPage> OpenZone(string zoneName)
    {
        var main = await OnHub();
        await _phone.Tap(main, nameof(MainPageViewModel.ZoneSelectedCommand), ((MainPageViewModel)main.BindingContext).Zones.Single(z => z.ZoneName == zoneName));
        return await _phone.WaitFor<ZoneOverviewPage>(p => ((ZoneOverviewPageViewModel)p.BindingContext).Appliances?.Count > 0 && ((ZoneOverviewPageViewModel)p.BindingContext).CanNavigate);
    }

    /// <summary>Main page, zone Lounge, its heater, its settings, schedules.</summary>
    private async Task<ScheduleSettingsPage> OpenScheduleSettings()
    {
        var zone = await OpenZone("Lounge");
        await _phone.Tap(zone, nameof(ZoneOverviewPageViewModel.ApplianceSelectedCommand), ((ZoneOverviewPageViewModel)zone.BindingContext).Appliances.Single());
        var overview = await _phone.WaitFor<ApplianceOverviewPage>(p => ((ApplianceOverviewPageViewModel)p.BindingContext) is { LoadComplete: true, IsRefreshing: false, CanNavigate: true });
        await _phone.Tap(overview, nameof(ApplianceOverviewPageViewModel.OpenApplianceSettingsCommand));
        await _phone.Tap(await _phone.WaitFor<ApplianceSettingsPage>(), nameof(ApplianceSettingsPageViewModel.SchedulesCommand));
        return await _phone.WaitFor<ScheduleSettingsPage>();
    }

    private async Task SwitchTo(ScheduleSettingsPage settings, EStatusTwo mode)
    {
        await _phone.Tap(settings, nameof(ScheduleSettingsPageViewModel.SetTimerModeCommand), ((int)mode).ToString());
        await _phone.Choose(await _phone.WaitFor<MessageDialog>(), LanguageResources.Switch);
        await _phone.WaitFor<ScheduleSettingsPage>();
        for (var watch = System.Diagnostics.Stopwatch.StartNew(); ; await Task.Delay(100))
        {
            var overview = (await Api.GetApplianceOverview(HubId, [Lounge])).Single();
            if (overview.ApplianceModes == EApplianceModes.TimerMode && overview.StatusTwo == mode)
                return;
            Assert.True(watch.ElapsedMilliseconds < 10000, $"the server did not switch to {mode}");
        }
    }

    private async Task<(ScheduleDetailsPage, ScheduleDetailsPageViewModel)> EditSchedule(ScheduleSettingsPage settings, EStatusTwo mode)
    {
        await _phone.Tap(settings, nameof(ScheduleSettingsPageViewModel.OpenDialogScheduleContextCommand), ((int)mode).ToString());
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), LanguageResources.EditSchedule);
        var details = await _phone.WaitFor<ScheduleDetailsPage>(p => ((ScheduleDetailsPageViewModel)p.BindingContext).Periods != null);
        return (details, (ScheduleDetailsPageViewModel)details.BindingContext);
    }

    private async Task SavePeriod(TimeSpan start, TimeSpan end, int? temperature = null)
    {
        var period = await _phone.WaitFor<AddEditSchedulePeriod>();
        await _phone.Set(period, nameof(AddEditSchedulePeriodViewModel.SelectedStartTime), start);
        await _phone.Set(period, nameof(AddEditSchedulePeriodViewModel.SelectedEndTime), end);
        if (temperature != null)
            await _phone.Set(period, nameof(AddEditSchedulePeriodViewModel.SelectedTemperature), temperature.Value);
        await _phone.Tap(period, nameof(AddEditSchedulePeriodViewModel.SaveCommand));
        await _phone.WaitFor<ScheduleDetailsPage>();
    }

    private async Task SaveProfilePeriod(TimeSpan start, TimeSpan end, int temperature)
    {
        var period = await _phone.WaitFor<AddEditProfilePeriod>();
        await _phone.Set(period, nameof(AddEditProfilePeriodViewModel.SelectedStartTime), start);
        await _phone.Set(period, nameof(AddEditProfilePeriodViewModel.SelectedEndTime), end);
        await _phone.Set(period, nameof(AddEditProfilePeriodViewModel.SelectedTemperature), temperature);
        await _phone.Tap(period, nameof(AddEditProfilePeriodViewModel.SaveCommand));
        await _phone.WaitFor<ProfileDetailsPage>();
    }

    private async Task Context(ProfilesPage profiles, UserHeatingProfile profile, string button)
    {
        await _phone.Tap(profiles, nameof(ProfilesPageViewModel.OpenDialogProfileContextCommand), profile);
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), button);
    }

    private Task<ApplianceTimerModeDetails> Timer(string applianceId, EStatusTwo mode) =>
        Api.ApiGetTimerModeDetailsForAppliance(new GetTimerModeDetailsRequest { HubId = HubId, ApplianceId = applianceId, TimerMode = mode });

    private static List<string> Times(IEnumerable<Period> periods, bool withDay = false) =>
        periods.OrderBy(p => p.DayOfWeek).ThenBy(p => p.StartTime).Select(p => (withDay ? $"{(int)p.DayOfWeek} " : "") + $@"{p.StartTime:hh\:mm}-{p.EndTime:hh\:mm}@{p.Temperature}").ToList();

    private static List<string> Times(UserHeatingProfile profile) =>
        profile.UserHeatingProfilePeriods.OrderBy(p => p.DayOfWeek).ThenBy(p => p.StartTime).Select(p => $@"{p.DayOfWeek} {p.StartTime:hh\:mm}-{p.EndTime:hh\:mm}@{p.Temperature}").ToList();
}
