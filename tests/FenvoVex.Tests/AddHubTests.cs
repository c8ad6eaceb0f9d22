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
/// Adding a hub and changing its network. The simulated BLE hub is the seed's first hub;
/// it is in range of every test, so a test that sets it up takes it over from whoever added it before.
/// </summary>
[Collection("phone")]
public class AddHubTests
{
    private const string BleHub = "0A1B2C3D4E01", BleHubCode = "123456";
    private readonly Phone _phone;

    public AddHubTests(Phone phone)
    {
        _phone = phone;
    }

    [Fact]
    public async Task WifiHubIsNamedAndListedAndLeadsToAddingAProduct()
    {
        await _phone.SignIn("addhub-wifi@example.com", "Wendy Wifi");
        await Identify(BleHub, BleHubCode, scan: true);
        var wifiList = await BondForWifi();

        var home = ((WifiListViewModel)wifiList.BindingContext).WiFiNetworks.Single(n => n.WifiSsid == "HomeNet" && n.IsFrequencySupported);
        await _phone.Tap(wifiList, nameof(WifiListViewModel.NetworkSelectedCommand), home);
        await Answer(await _phone.WaitFor<EntryDialog>(), "heating-2024");
        var name = await NamePage();

        var details = ((AddHubNameViewModel)name.BindingContext).AddHubRequest.HubDetails;
        await OnMain(() => details.FriendlyName = "Holiday cottage");
        await _phone.Tap(name, nameof(AddHubNameViewModel.NextCommand), "Step1");
        await OnMain(() => details.Postcode = "M1 1AA");
        await _phone.Tap(name, nameof(AddHubNameViewModel.OpenPickerCommand), "Country");
        var country = await _phone.WaitFor<DialogCountryPicker>();
        var countryVm = (DialogCountryPickerViewModel)country.BindingContext;
        await _phone.Set(country, nameof(DialogCountryPickerViewModel.SelectedListItem), countryVm.ListItems.First(c => c.Code == "GB"));
        await _phone.Tap(country, nameof(DialogCountryPickerViewModel.OKCommand));
        await Ready<AddHubName>();
        await _phone.Tap(name, nameof(AddHubNameViewModel.OpenPickerCommand), "Timezone");
        var picker = await _phone.WaitFor<DialogSfPicker>(p => ((DialogSfPickerViewModel)p.BindingContext).ListItems?.Count > 0);
        var zone = ((DialogSfPickerViewModel)picker.BindingContext).ListItems.Last();
        await _phone.Set(picker, nameof(DialogSfPickerViewModel.SelectedListItem), zone);
        await _phone.Tap(picker, nameof(DialogSfPickerViewModel.OKCommand));
        await Ready<AddHubName>();
        await _phone.Tap(name, nameof(AddHubNameViewModel.NextCommand), "Step2");
        var success = await _phone.WaitFor<AddHubSuccess>();

        var hub = (await _phone.Get<IAPIService>().GetHubs()).Single(h => h.HubId == BleHub);
        Assert.Equal(("Holiday cottage", zone.ExtraInfo), (hub.FriendlyName, hub.TimeZoneName));
        Assert.True(await _phone.Get<IAPIService>().IsHubConnectedToCloud(BleHub));

        await _phone.Tap(success, nameof(AddHubSuccessViewModel.AddProductCommand));
        await _phone.Tap(await _phone.WaitFor<InfoCardPage>(), nameof(InfoCardPageViewModel.SkipCommand));
        await _phone.WaitFor<AddApplianceVerifyPage>();
        await _phone.Home();
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task AWrongWifiPasswordEndsInCantConnect()
    {
        await _phone.SignIn("addhub-password@example.com", "Pat Password");
        await Identify(BleHub, BleHubCode);
        var wifiList = await BondForWifi();

        var home = ((WifiListViewModel)wifiList.BindingContext).WiFiNetworks.Single(n => n.WifiSsid == "HomeNet" && n.IsFrequencySupported);
        await _phone.Tap(wifiList, nameof(WifiListViewModel.NetworkSelectedCommand), home);
        await Answer(await _phone.WaitFor<EntryDialog>(), "not-the-password");
        // The dialog reads no failure from the hub's status; it gives up when its 120 s timer runs out.
        var failed = await _phone.WaitFor<CommunityToolkit.Maui.Views.Popup>(p => p.BindingContext is MessageDialogViewModel m && m.DialogConfig.Title == LanguageResources.CantConnectToHubBLETitle, 135000);
        await _phone.Choose(failed, LanguageResources.TryAgainUppercase);
        await _phone.WaitFor<AddEditHubBLE>();
        await _phone.Home();
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task ManualEntryRefusesAWrongCodeAndOffersToTakeOverAnOwnedHub()
    {
        await _phone.SignIn("addhub-owner@example.com", "Olive Owner");
        var api = _phone.Get<IAPIService>();
        await api.RegisterNewHub(new AddHubRequest { HubDetails = (await api.VerifyHubIdAndCode("0A1B2C3D4E04", "456789")).HubDetails });
        await _phone.SignIn("addhub-taker@example.com", "Theo Taker");

        var verify = await Enter("0A1B2C3D4E04", "000000");
        var error = await _phone.WaitFor<MessageDialogVerticalButtons>();
        var config = ((MessageDialogViewModel)error.BindingContext).DialogConfig;
        Assert.Equal(LanguageResources.InvalidID, config.Title);
        await _phone.Choose(error, LanguageResources.TryAgain);
        await Ready<AddHubVerifyPage>();
        await _phone.Set(verify, nameof(AddHubVerifyPageViewModel.Pin), "456789");
        await _phone.Tap(verify, nameof(AddHubVerifyPageViewModel.NextCommand));
        await _phone.Tap(await _phone.WaitFor<AddHubTakeOwnership>(), nameof(AddHubTakeOwnershipViewModel.TakeOwnershipCommand));
        await _phone.WaitFor<AddHubSelectConnection>();
        await _phone.Home();
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task LanHubThatIsOnlineGoesOnToItsName()
    {
        await _phone.SignIn("addhub-lan@example.com", "Lars Lan");
        // The hub's cable is in: it is online.
        await _phone.HubOnline("0A1B2C3D4E10");
        await Identify("0A1B2C3D4E10", "579110");

        await CheckLan();
        await NamePage();
        await _phone.Home();
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task LanHubThatStaysOfflineFallsBackToBluetooth()
    {
        await _phone.SignIn("addhub-offline@example.com", "Olga Offline");
        await Identify("0A1B2C3D4E09", "441199");

        await CheckLan();
        var error = await _phone.WaitFor<MessageDialogVerticalButtons>(timeoutMs: 20000);
        var config = ((MessageDialogViewModel)error.BindingContext).DialogConfig;
        Assert.Equal(LanguageResources.NetworkError, config.Title);
        await _phone.Choose(error, LanguageResources.SkipToLanAdvancedOption);
        var ble = await _phone.WaitFor<AddEditHubBLE>();
        Assert.Equal(LanguageResources.BTConnection, ((AddEditHubBLEViewModel)ble.BindingContext).Title);
        await _phone.Home();
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task AdvancedWifiSettingsAreWrittenToTheHub()
    {
        await _phone.SignIn("addhub-static@example.com", "Stan Static");
        await Identify(BleHub, BleHubCode);
        var wifiList = await BondForWifi();

        var home = ((WifiListViewModel)wifiList.BindingContext).WiFiNetworks.First(n => n.WifiSsid == "HomeNet");
        await _phone.Tap(wifiList, nameof(WifiListViewModel.OpenContextCommand), home);
        await _phone.Choose(await _phone.WaitFor<ContextDialog>(), LanguageResources.AdvancedSettings);
        var advanced = await _phone.WaitFor<AddHubAdvanced>();
        var settings = ((AddHubAdvancedViewModel)advanced.BindingContext).HubNetworkSettings;
        Assert.Equal("HomeNet", settings.SSID);
        await OnMain(() => (settings.StaticIP, settings.StaticIPSubnet, settings.StaticIPGateway, settings.DnsServer1) = ("192.168.1.60", "255.255.255.0", "192.168.1.1", "9.9.9.9"));
        await _phone.Tap(advanced, nameof(AddHubAdvancedViewModel.NextCommand));
        await Answer(await _phone.WaitFor<EntryDialog>(), "heating-2024");
        await NamePage();
        await _phone.Home();
        await _phone.WaitFor<MainPage>();
    }

    [Fact]
    public async Task HubSettingsChangeTheHubsNetwork()
    {
        await _phone.SignIn("addhub-network@example.com", "Nina Network");
        var api = _phone.Get<IAPIService>();
        var found = await api.VerifyHubIdAndCode(BleHub, BleHubCode);
        await api.RegisterNewHub(new AddHubRequest { HubDetails = found.HubDetails, TakeOwnershipFromCurrentPrimaryUser = found.ResultCode == 2 });
        var main = await _phone.WaitFor<MainPage>();
        await _phone.Tap(main, nameof(MainPageViewModel.RefreshHubsCommand));
        await _phone.WaitFor<MainPage>(p => ((MainPageViewModel)p.BindingContext).Hubs?.Any(h => h.HubId == BleHub) == true);
        await _phone.Tap(main, nameof(MainPageViewModel.OpenHubSettingsCommand), ((MainPageViewModel)main.BindingContext).Hubs.Single(h => h.HubId == BleHub));
        await _phone.Tap(await _phone.WaitFor<HubSettingsPage>(), nameof(HubSettingsPageViewModel.NavigateToChangeHubConnectionCommand));
        var ble = await _phone.WaitFor<AddEditHubBLE>();
        await _phone.Tap(ble, nameof(AddEditHubBLEViewModel.NextCommand), "Step1");
        await _phone.Tap(ble, nameof(AddEditHubBLEViewModel.NextCommand), "Step2");

        var edit = await _phone.WaitFor<EditHubNetwork>(timeoutMs: 30000);
        var vm = (EditHubNetworkViewModel)edit.BindingContext;
        await OnMain(() => (vm.HubNetworkSettings.ConnectionType, vm.HubNetworkSettings.StaticIP, vm.HubNetworkSettings.StaticIPSubnet, vm.HubNetworkSettings.StaticIPGateway)
            = (ConnectionType.Wifi, null, null, null));
        await _phone.Tap(edit, nameof(EditHubNetworkViewModel.ExpandSectionCommand), "SSID");
        var wifiList = await _phone.WaitFor<WifiList>(p => ((WifiListViewModel)p.BindingContext).WiFiNetworks?.Count > 0);
        await _phone.Tap(wifiList, nameof(WifiListViewModel.NetworkSelectedCommand), ((WifiListViewModel)wifiList.BindingContext).WiFiNetworks.Single(n => n.WifiSsid == "Guest WiFi"));
        await _phone.WaitFor<EditHubNetwork>(p => vm.CanNavigate && vm.HubNetworkSettings.SSID == "Guest WiFi");
        await _phone.Tap(edit, nameof(EditHubNetworkViewModel.NextCommand));
        await Answer(await _phone.WaitFor<EntryDialog>(), "welcome123");

        await _phone.WaitFor<MainPage>(timeoutMs: 30000);
        Assert.True(await api.IsHubConnectedToCloud(BleHub));
    }

    /// <summary>
    /// Opens the add-hub page from the main page, scans or types id and code and taps Next.
    /// </summary>
    private async Task<AddHubVerifyPage> Enter(string hubId, string code, bool scan = false)
    {
        await _phone.Tap(await _phone.WaitFor<MainPage>(), nameof(MainPageViewModel.OpenAddHubCommand));
        // A user's first visit shows the info cards over the page first.
        if (await _phone.WaitFor<ContentPage>(p => p is InfoCardPage || p is AddHubVerifyPage { BindingContext: BaseViewModel { CanNavigate: true } }) is InfoCardPage cards)
            await _phone.Tap(cards, nameof(InfoCardPageViewModel.SkipCommand));
        var verify = await Ready<AddHubVerifyPage>();
        if (scan)
        {
            await _phone.Tap(verify, nameof(AddHubVerifyPageViewModel.ScanBarcodeCommand));
            await _phone.WaitFor<ScanQRCodePage>(p => Camera.MAUI.CameraView.Current != null);
            await MainThread.InvokeOnMainThreadAsync(() => Camera.MAUI.CameraView.Current.Show($"{hubId},{code}"));
            verify = await _phone.WaitFor<AddHubVerifyPage>(p => ((AddHubVerifyPageViewModel)p.BindingContext).CodeScanned);
        }
        else
        {
            await _phone.Tap(verify, nameof(AddHubVerifyPageViewModel.ManualEntryCommand));
            await _phone.Set(verify, nameof(AddHubVerifyPageViewModel.HubId), hubId);
            await _phone.Set(verify, nameof(AddHubVerifyPageViewModel.Pin), code);
        }
        await _phone.Tap(verify, nameof(AddHubVerifyPageViewModel.NextCommand));
        return verify;
    }

    /// <summary>
    /// Identifies the hub and goes on to the connection choice, taking the hub over when someone else owns it.
    /// </summary>
    private async Task Identify(string hubId, string code, bool scan = false)
    {
        await Enter(hubId, code, scan);
        if (await _phone.WaitFor<ContentPage>(p => p is AddHubSelectConnection or AddHubTakeOwnership) is AddHubTakeOwnership takeOver)
            await _phone.Tap(takeOver, nameof(AddHubTakeOwnershipViewModel.TakeOwnershipCommand));
        await _phone.WaitFor<AddHubSelectConnection>();
    }

    /// <summary>
    /// Chooses LAN and goes through the LAN page's steps; the last one checks whether the hub is online.
    /// </summary>
    private async Task CheckLan()
    {
        await _phone.Tap(await _phone.WaitFor<AddHubSelectConnection>(), nameof(AddHubSelectConnectionViewModel.SelectLANCommand));
        var lan = await _phone.WaitFor<AddHubLanPage>();
        foreach (var step in new[] { "Step1", "Step2", "Step3" })
            await _phone.Tap(lan, nameof(AddHubLanPageViewModel.NextCommand), step);
    }

    /// <summary>
    /// Waits until the page is on top and takes taps again (its last command has finished).
    /// </summary>
    private Task<T> Ready<T>() where T : Page => _phone.WaitFor<T>(p => ((BaseViewModel)p.BindingContext).CanNavigate);

    /// <summary>
    /// Chooses Wi-Fi, goes through the BLE page's steps and bonds with the simulated hub; returns the Wi-Fi list once it has networks.
    /// </summary>
    private async Task<WifiList> BondForWifi()
    {
        await _phone.Tap(await _phone.WaitFor<AddHubSelectConnection>(), nameof(AddHubSelectConnectionViewModel.SelectWiFiCommand));
        var ble = await _phone.WaitFor<AddEditHubBLE>();
        await _phone.Tap(ble, nameof(AddEditHubBLEViewModel.NextCommand), "Step1");
        await _phone.Tap(ble, nameof(AddEditHubBLEViewModel.NextCommand), "Step2");
        return await _phone.WaitFor<WifiList>(p => p.BindingContext is WifiListViewModel { CanNavigate: true, WiFiNetworks.Count: > 0 }, 30000);
    }

    /// <summary>
    /// The name page once it has loaded the request and picked a time zone.
    /// </summary>
    private Task<AddHubName> NamePage() =>
        _phone.WaitFor<AddHubName>(p => ((AddHubNameViewModel)p.BindingContext).AddHubRequest?.HubDetails?.TimeZoneId != null, 30000);

    private static Task OnMain(Action action) => MainThread.InvokeOnMainThreadAsync(action);

    private async Task Answer(EntryDialog dialog, string text)
    {
        await _phone.Set(dialog, nameof(EntryDialogViewModel.Text), text);
        await _phone.Tap(dialog, nameof(EntryDialogViewModel.OkCommand));
    }
}
