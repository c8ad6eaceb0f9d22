using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using System.Globalization;
using Xunit;

namespace FenvoVex.Tests;

[Collection("phone")]
public class PlatformTests
{
    public PlatformTests(Phone phone)
    {
    }

    [Fact]
    public async Task WifiScanListsEachNetworkOncePerBandAndSupportsOnly24GHz()
    {
        var received = new TaskCompletionSource<List<WifiInformation>>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<MessengerTypes.WifiNetworksMessage>(recipient, (r, m) => received.TrySetResult(m.Value));

        Assert.True(await WifiNetworkReceiver.StartWifiNetworkScan());
        var networks = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        WeakReferenceMessenger.Default.Unregister<MessengerTypes.WifiNetworksMessage>(recipient);

        var homeNet = networks.Where(n => n.WifiSsid == "HomeNet").ToList();
        Assert.Equal(2, homeNet.Count);
        Assert.Single(homeNet, n => n.WifiFrequency == EWifiFrequency.TwoG && n.IsFrequencySupported);
        Assert.Single(homeNet, n => n.WifiFrequency == EWifiFrequency.FiveG && !n.IsFrequencySupported);
    }

    [Fact]
    public async Task TheWifiListsConvertersShowEachBandAndStrength()
    {
        var (band, strength) = await MainThread.InvokeOnMainThreadAsync(() =>
            ((IValueConverter)Application.Current.Resources["WifiFrequencyConverter"], (IValueConverter)Application.Current.Resources["SignalStrengthConverter"]));

        Assert.Equal(LanguageResources.Frequency2_4, band.Convert(EWifiFrequency.TwoG, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal(LanguageResources.Frequency5_0, band.Convert(EWifiFrequency.FiveG, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("ic_wifi_h", strength.Convert(-60, typeof(string), null, CultureInfo.InvariantCulture));
        Assert.Equal("ic_wifi_m", strength.Convert(-80, typeof(string), null, CultureInfo.InvariantCulture));
    }
}
