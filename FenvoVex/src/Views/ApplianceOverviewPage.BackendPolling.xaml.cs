/*
 * Runs the appliance overview page and a backend polling loop that starts each time the page
 * appears. The loop runs off the UI thread, but each view-model call, dialog and navigation is
 * sent to the main thread and awaited. If the async API is unreachable, the page goes to settings
 * to connect Wi-Fi. Otherwise the loop refreshes the last-update value and the device connection
 * on each pass, and loads pump state while the device is connected. OnAppearing and OnDisappearing
 * set the shared _isCheckingBackendState flag that ends the loop, and they add and remove the
 * Shell navigation handler.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FenvoVex.Communication.Exceptions;
using FenvoVex.Model;
using FenvoVex.Model.DTO;
using FenvoVex.Resources.i18n;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApplianceOverviewPage : BaseContentPage
{
    /// <summary>
    /// Read by the polling loop at the start of each pass, so setting it false stops the loop after
    /// its current pass.
    /// </summary>
    private bool _isCheckingBackendState = true;

    public ApplianceOverviewPage(ApplianceOverviewPageViewModel apoViewModel)
    {
        InitializeComponent();
        BindingContext = apoViewModel;
        ApplianceOverviewShowControl.IsTabAccessible = false;
        IHelpButtonController helpButtonController = Help.GetHelpButtonController(Shell.Current);
        helpButtonController.HelpButtonType = HelpButtonType.Active;
        helpButtonController.HelpUri = $"{ViewHelp}";
        helpButtonController.IsHelpButtonVisible =
            Help.GetIsHelpButtonVisible(Shell.Current);
        helpButtonController.Position = 0;
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true marks the back press as handled, so only this animated one-level pop
        // runs.
        Shell.Current.GoToAsync("..", true);
        return true;
    }

    protected override void OnDisappearing()
    {
        // Cleared first so the background loop exits on its next check.
        _isCheckingBackendState = false;
        if (ApplianceOverviewShowControl.SelectedItem is not null)
        {
            ApplianceOverviewShowControl.SelectedItem = null;
        }

        base.OnDisappearing();
        // Pairs with the subscription in OnAppearing, so repeated visits don't stack handlers.
        Shell.Current.Navigated -= OnNavigated;
        var apoViewModel = (ApplianceOverviewPageViewModel)BindingContext;
        apoViewModel.TearDownViewModel();
    }

    protected override void OnAppearing()
    {
        _isCheckingBackendState = true;
        base.OnAppearing();
        Shell.Current.Navigated += OnNavigated;
        // Fire-and-forget; nothing awaits or observes the loop's outcome.
        Task.Factory.StartNew(CheckIfConnectionToAsyncApiIsPossibleAsync);
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // Schedule is hidden again on every size change.
        Schedule.Opacity = 0;

        // Only width strictly greater than height counts as landscape, so a square size uses the
        // vertical layout.
        if (width > height)
        {
            HorizontalStackLayout.IsVisible = true;
            VeticalStackLayout.IsVisible = false;
        }
        else
        {
            HorizontalStackLayout.IsVisible = false;
            VeticalStackLayout.IsVisible = true;
        }
    }

    private void OnNavigated(object sender, ShellNavigatedEventArgs e)
    {
        // Only pops matter, and the handler removes itself when the popped location contains this
        // page's help route.
        if (e.Source != ShellNavigationSource.Pop)
            return;
        if (e.Previous.Location.OriginalString.Contains($"{ViewHelp}/{nameof(ApplianceOverviewPage)}"))
            Shell.Current.Navigated -= OnNavigated;
    }

    private static DataTemplate CreatePeriodTemplate()
    {
        return new DataTemplate(() =>
        {
            var startTimeLabel = new Label();
            startTimeLabel.SetBinding(Label.TextProperty,
                new Binding(nameof(Period.FormattedStartTime), BindingMode.TwoWay));
            var endTimeLabel = new Label();
            endTimeLabel.SetBinding(Label.TextProperty,
                new Binding(nameof(Period.FormattedEndTime), BindingMode.OneWay));
            var temperatureLabel = new Label();
            temperatureLabel.SetBinding(Label.TextProperty,
                new Binding(nameof(Period.FormattedTemperatureString), BindingMode.OneWay));
            return new HorizontalStackLayout
            {
                Children = { startTimeLabel, endTimeLabel, temperatureLabel }
            };
        });
    }

    private async Task CheckIfConnectionToAsyncApiIsPossibleAsync()
    {
        if (await Dispatcher.GetMainThread().DispatchAsync(
                () => ((ApplianceOverviewPageViewModel)BindingContext).CheckIfConnectionToAsyncApiIsPossibleAsync()))
        {
            // Read once as the baseline that each pass's update value is compared against.
            var checkIfApplianceHasEverConnectedViaWlanAsync =
                await Dispatcher.GetMainThread().DispatchAsync(() =>
                    ((ApplianceOverviewPageViewModel)BindingContext).CheckIfApplianceHasEverConnectedViaWlanAsync());
            // Passes run back to back, paced only by the awaited calls.
            while (_isCheckingBackendState)
            {
                var apaLastUpdateChecked = await Dispatcher.GetMainThread().DispatchAsync(() =>
                    ((ApplianceOverviewPageViewModel)BindingContext).UpdateApaLastUpdateIfBackendHasNewerTimestampAsync());
                if (await Dispatcher.GetMainThread().DispatchAsync(() =>
                        ((ApplianceOverviewPageViewModel)BindingContext).CheckBackendIfDeviceIsConnectedAsync()))
                {
                    await Dispatcher.GetMainThread().DispatchAsync(() =>
                        ((ApplianceOverviewPageViewModel)BindingContext).LoadPumpStateFromApiAsync());
                }
                else
                {
                    // With a baseline of 100, the alert shows only once the update value exceeds
                    // 105; at 105 polling continues.
                    if (checkIfApplianceHasEverConnectedViaWlanAsync + 5 < apaLastUpdateChecked)
                    {
                        await Dispatcher.GetMainThread()
                            .DispatchAsync(() => UserDialogs.Instance.HideLoading());
                        // DisplayAlert returns true for the Retry button, so only Retry shows
                        // loading again and reloads appliance information.
                        if (await Dispatcher.GetMainThread().DispatchAsync(() => Shell.Current.DisplayAlert(Strings.Error,
                                Strings.ApplianceConnectionToApiTimedOutTryAgainAlert,
                                Strings.Retry, Strings.PairingProcess)))
                        {
                            await Dispatcher.GetMainThread()
                                .DispatchAsync(() => UserDialogs.Instance.ShowLoading());
                            await Dispatcher.GetMainThread().DispatchAsync(() =>
                            {
                                var apoViewModel = (ApplianceOverviewPageViewModel)BindingContext;
                                apoViewModel.LoadApplianceInformations();
                            });
                        }

                        // Polling ends after the alert whichever button is chosen; Retry reloads
                        // the data but doesn't restart the loop.
                        break;
                    }
                }
            }
        }
        else
        {
            // The loading indicator is hidden before moving to settings with the ConnectWifi state
            // as a parameter.
            await Dispatcher.GetMainThread()
                .DispatchAsync(() => UserDialogs.Instance.HideLoading());
            await Dispatcher.GetMainThread()
                .DispatchAsync(() => Shell.Current.GoToAsync(nameof(SettingsPage),
                    true, new Dictionary<string, object> { { nameof(SettingsPageViewModel.SettingState), SettingState.ConnectWifi } }));
        }
    }
}
