using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.ViewModels;
using FenvoVex.ViewModels.Dialogs;
using FenvoVex.ViewModels.TimeSeriesReports;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using FenvoVex.Views.TimeSeriesReports;
using Syncfusion.Maui.Calendar;
using Xunit;

namespace FenvoVex.Tests;

[Collection("phone")]
public class ReportTests : IAsyncLifetime
{
    private const string Email = HotWaterTests.Email;
    private const string HubId = HotWaterTests.HubId;
    private const string Cylinder = HotWaterTests.Cylinder;
    private const string Radiator = "1F2E3D4C5B46";
    private readonly Phone _phone;

    public ReportTests(Phone phone)
    {
        _phone = phone;
    }

    public Task InitializeAsync() => Task.CompletedTask;

    /// <summary>Each test leaves the app on the main page.</summary>
    public Task DisposeAsync() => _phone.Home();

    /// <summary>The hub with a hot-water cylinder and a radiator in a heating zone; MainPage with the hub selected.</summary>
    private async Task<MainPage> Hub()
    {
        await _phone.Home();
        await _phone.SignIn(Email, "Wanda Water");
        await Cylinders.Hub(_phone, HubId, HotWaterTests.HubCode);
        await Cylinders.Appliance(_phone, HubId, Cylinder, "999999");
        var api = _phone.Get<IAPIService>();
        if ((await api.GetZonesForHub(HubId)).All(z => z.ZoneName != "Living room"))
        {
            var zone = await api.CreateZone(new AddZoneRequest { ZoneDetails = new AddUpdateZoneRequest { HubId = HubId, ZoneName = "Living room", ZoneType = "Heating", Icon = "ic_sofa", IconColor = "#B62A54" } });
            await Cylinders.Appliance(_phone, HubId, Radiator, "866138", zone.ZoneId);
        }
        return await Cylinders.OpenHub(_phone, Email, HubId, Radiator);
    }

    /// <summary>Taps the command that opens the report; waits on the first download when nothing is cached yet.</summary>
    private async Task<TsiEnergyUsageReportPageViewModel> Report(Page from, string command = "OpenEnergyUsageCommand")
    {
        await _phone.Tap(from, command);
        var top = await _phone.WaitFor<Element>(e => e is TsiEnergyUsageReportPage or MessageDialogVerticalButtons);
        if (top is MessageDialogVerticalButtons)
        {
            await Cylinders.Answer(_phone, LanguageResources.Wait);
        }
        var page = await _phone.WaitFor<TsiEnergyUsageReportPage>(p => ((TsiEnergyUsageReportPageViewModel)p.BindingContext).FinishedLoading);
        var vm = (TsiEnergyUsageReportPageViewModel)page.BindingContext;
        await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => vm.HubReport != null && !vm.IsRefreshing && vm.Charts?.Count == 2);
        return vm;
    }

    /// <summary>Picks the range in the report's range menu; for a fixed range, waits for its charts.</summary>
    private async Task Range(TsiEnergyUsageReportPageViewModel vm, string range)
    {
        var charts = vm.Charts;
        await MainThread.InvokeOnMainThreadAsync(() => vm.OpenSelectRangeCommand.Execute(null));
        await Cylinders.Answer(_phone, range);
        if (range != LanguageResources.CustomRange)
            await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => vm.Charts != charts);
    }

    private static TsiApplianceUsageReportItem Item(TsiEnergyUsageReportPageViewModel vm, string applianceId) =>
        vm.ZonesAndAppliancesItems.SelectMany(z => z.Appliances).Single(a => a.ApplianceId == applianceId);

    [Fact]
    public async Task HubReportShowsTheStoredReadingsByRangeZoneAndAppliance()
    {
        var vm = await Report(await Hub());
        var radiator = Item(vm, Radiator);
        var stored = (await _phone.Get<IAPIService>().GetTsiEnergyUsageReport(new TsiEnergyUsageReportRequestForHub
        {
            HubId = HubId, StartDate = DateTime.Now.AddDays(-2), EndDate = DateTime.Now, TsiReportType = TsiReportType.Aggregated, Interval = TimeSpan.FromMinutes(10),
        })).ApplianceTelemetryData[Radiator];
        Assert.Equal(stored.Where(r => radiator.CurrentPeriod.Any(c => c.TS == r.TS)).Select(r => r.TotalEnergy), radiator.CurrentPeriod.Select(c => c.TotalEnergy));
        Assert.True(radiator.CurrentPeriod.Count >= 23 && radiator.CurrentTotal > 0);
        Assert.Equal(Math.Round(vm.ZonesAndAppliancesItems.Sum(z => z.CurrentTotal), 2), vm.HubReport.CurrentTotal);
        Assert.Same(vm.HubReport, vm.SelectedReportItem);
        Assert.All(vm.Charts, c => Assert.True(c.ChartIsVisible));
        var day = vm.HubReport.CurrentTotal;

        await Range(vm, LanguageResources.Last7Days);
        await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => vm.SelectedRange == EnergyUsageReportRange.Last7Days && vm.HubReport.CurrentTotal > day);
        Assert.Equal(LanguageResources.Last7Days, vm.RangeString);
        await Range(vm, LanguageResources.Last28Days);
        await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => vm.SelectedRange == EnergyUsageReportRange.Last28Days && Item(vm, Radiator).CurrentPeriod.Count > 24 * 27);

        var zone = vm.ZonesAndAppliancesItems.Single(z => z.ZoneName == "Living room");
        zone.IsSelected = true;
        await MainThread.InvokeOnMainThreadAsync(() => vm.ExpandedExpanderCommand.Execute(zone));
        await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => vm.SelectedReportItem == zone && vm.Charts[0].Title == "Living room");
        await MainThread.InvokeOnMainThreadAsync(() => vm.ApplianceSelectedCommand.Execute(Item(vm, Radiator)));
        await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => vm.SelectedReportItem == Item(vm, Radiator) && vm.Charts[0].Title == Item(vm, Radiator).ApplianceName);
    }

    [Fact]
    public async Task ReportOpensOnTheZoneTheApplianceAndTheCylinder()
    {
        var main = await Hub();
        var living = Cylinders.Zone((MainPageViewModel)main.BindingContext, Radiator);
        await _phone.Tap(main, nameof(MainPageViewModel.ZoneSelectedCommand), living);
        var zonePage = await _phone.WaitFor<ZoneOverviewPage>(p => ((ZoneOverviewPageViewModel)p.BindingContext).SelectedZone != null);
        await _phone.Tap(zonePage, nameof(ZoneOverviewPageViewModel.ZoneSettingsCommand));
        var vm = await Report(await _phone.WaitFor<ZoneSettingsPage>());
        Assert.Equal(living.ZoneId, vm.SelectedReportItem.Id);
        Assert.Equal("Living room", vm.ReportTitle);

        await Cylinders.OpenHub(_phone, Email, HubId, Radiator);
        main = await _phone.WaitFor<MainPage>();
        await _phone.Tap(main, nameof(MainPageViewModel.ApplianceSelectedCommand), Cylinders.Zone((MainPageViewModel)main.BindingContext, Radiator).Appliances.Single());
        var appliancePage = await _phone.WaitFor<ApplianceOverviewPage>();
        await _phone.Tap(appliancePage, nameof(ApplianceOverviewPageViewModel.OpenApplianceSettingsCommand));
        vm = await Report(await _phone.WaitFor<ApplianceSettingsPage>());
        Assert.IsType<TsiApplianceUsageReportItem>(vm.SelectedReportItem);
        Assert.Equal(Radiator, vm.SelectedReportItem.Id);

        var overview = await Cylinders.OpenZone<HotWaterOverviewPage>(_phone, Email, HubId, Cylinder);
        await Cylinders.Loaded<HotWaterOverviewPage>(_phone, p => ((HotWaterOverviewPageViewModel)p.BindingContext).ApplianceOverview != null);
        await _phone.Tap(overview, nameof(HotWaterOverviewPageViewModel.OpenApplianceSettingsCommand));
        vm = await Report(await _phone.WaitFor<HotWaterSettingsPage>());
        Assert.Equal(Cylinder, vm.SelectedReportItem.Id);
        Assert.True(((TsiApplianceUsageReportItem)vm.SelectedReportItem).CurrentTotal > 0);
    }

    [Fact]
    public async Task CustomRangeStartsOnTheEarlierDayAndCancelKeepsTheRange()
    {
        var vm = await Report(await Hub());
        await Range(vm, LanguageResources.CustomRange);
        var dialog = await _phone.WaitFor<DialogCalendarPicker>();
        var calendar = dialog.FindByName<SfCalendar>("calendar");
        var (earlier, later) = (DateTime.Today.AddDays(-9), DateTime.Today.AddDays(-3));
        await MainThread.InvokeOnMainThreadAsync(() => Assert.True(calendar.Tap(later) && calendar.Tap(earlier)));
        var cvm = (DialogCalendarPickerViewModel)dialog.BindingContext;
        Assert.Equal((earlier, later), (cvm.StartDate, cvm.EndDate));
        await _phone.Tap(dialog, nameof(DialogCalendarPickerViewModel.OKCommand));
        await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => vm.SelectedRange == EnergyUsageReportRange.CustomRange && vm.HubReport.CustomStartDate == earlier);
        Assert.Equal(later.AddHours(23).AddMinutes(59), vm.HubReport.CustomEndDate);
        Assert.Equal(7 * 24, Item(vm, Radiator).CurrentPeriod.Count);
        var total = vm.HubReport.CurrentTotal;

        await Range(vm, LanguageResources.CustomRange);
        dialog = await _phone.WaitFor<DialogCalendarPicker>();
        await _phone.Tap(dialog, nameof(DialogCalendarPickerViewModel.CancelCommand));
        await _phone.WaitFor<TsiEnergyUsageReportPage>();
        Assert.Equal((EnergyUsageReportRange.CustomRange, earlier, total), (vm.SelectedRange, vm.HubReport.CustomStartDate, vm.HubReport.CurrentTotal));
    }

    [Fact]
    public async Task SecondOpeningIsServedFromTheCacheThenOffersTheNewDownload()
    {
        var main = await Hub();
        await Report(main);
        await _phone.Tap(await _phone.WaitFor<TsiEnergyUsageReportPage>(), nameof(TsiEnergyUsageReportPageViewModel.CloseCommand));
        await _phone.WaitFor<MainPage>();

        Android.Net.ConnectivityManager.SetConnected(false);
        try
        {
            await _phone.Tap(main, nameof(MainPageViewModel.OpenEnergyUsageCommand));
            var wifi = await _phone.WaitFor<MessageDialog>();
            Assert.Equal(LanguageResources.NotWifiConnectionTitle, ((MessageDialogViewModel)wifi.BindingContext).DialogConfig.Title);
            await Cylinders.Answer(_phone, LanguageResources.OKUppercase);
            var page = await _phone.WaitFor<TsiEnergyUsageReportPage>(p => ((TsiEnergyUsageReportPageViewModel)p.BindingContext).FinishedLoading);
            var cached = (TsiEnergyUsageReportPageViewModel)page.BindingContext;
            Assert.True(cached.HasData && Item(cached, Radiator).CurrentTotal > 0);
            await _phone.Tap(page, nameof(TsiEnergyUsageReportPageViewModel.CloseCommand));
        }
        finally
        {
            Android.Net.ConnectivityManager.SetConnected(true);
        }

        await _phone.Tap(await _phone.WaitFor<MainPage>(), nameof(MainPageViewModel.OpenEnergyUsageCommand));
        var vm = (TsiEnergyUsageReportPageViewModel)(await _phone.WaitFor<TsiEnergyUsageReportPage>(p => ((TsiEnergyUsageReportPageViewModel)p.BindingContext).NewDataAvailable)).BindingContext;
        await MainThread.InvokeOnMainThreadAsync(() => vm.LoadNewDataCommand.Execute(null));
        await _phone.WaitFor<TsiEnergyUsageReportPage>(_ => !vm.NewDataAvailable && vm.FinishedLoading);
        var radiator = Item(vm, Radiator);
        Assert.True(radiator.CurrentTotal > 0);
        Assert.Equal(radiator.CurrentPeriod.Count, radiator.CurrentPeriod.Select(r => r.TS).Distinct().Count());
    }
}
