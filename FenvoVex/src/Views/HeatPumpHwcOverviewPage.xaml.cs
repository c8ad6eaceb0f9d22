/*
 * Builds a hot-water heat pump overview screen entirely in code, with no markup.
 * CreateOverviewContent creates every control and wires it by property path to the injected view
 * model, which then becomes the binding context. Labels show temperature, litres and number of
 * baths, and four mode buttons sit in one row. Panels for each appliance mode appear or hide as
 * view model flags change, and a pull-to-refresh area holds the settings and help buttons. Most
 * paths use nameof, so renaming a view model member is caught at compile time; the one dotted
 * string path is not.
 */
using FenvoVex.Resx;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class HeatPumpHwcOverviewPage : BaseContentPage
{
    /// <summary>
    /// The view model is injected and becomes the binding context of the code-built content.
    /// </summary>
    public HeatPumpHwcOverviewPage(HeatPumpHwcOverviewPageViewModel viewModel)
    {
        // The content is built first and the view model assigned after. Binding context is
        // inherited by child elements, so every binding created in CreateOverviewContent resolves
        // against the view model once it is set here.
        Content = CreateOverviewContent();
        BindingContext = viewModel;
    }

    /// <summary>
    /// Binds the button's Command to the named command on whatever binding context the button
    /// inherits. The method is static because it reads no page state.
    /// </summary>
    private static Button CreateModeButton(string text, string commandName)
    {
        var button = new Button { Text = text };
        button.SetBinding(Button.CommandProperty, commandName);
        return button;
    }

    private View CreateOverviewContent()
    {
        var numberOfBathsLabel = new Label();
        numberOfBathsLabel.SetBinding(Label.TextProperty, nameof(HeatPumpHwcOverviewPageViewModel.NumberOfBathsLabel));

        var temperatureLabel = new Label();
        temperatureLabel.SetBinding(Label.TextProperty, nameof(HeatPumpHwcOverviewPageViewModel.TemperatureToDisplay));
        var litresLabel = new Label();
        litresLabel.SetBinding(Label.TextProperty, nameof(HeatPumpHwcOverviewPageViewModel.LitresToDisplay));

        // Standby, home (normal) and holiday are the segment choices; boost toggles on top of home.
        var modeButtons = new HorizontalStackLayout
        {
            Children =
            {
                CreateModeButton(LanguageResources.StandbyUppercase, nameof(HeatPumpHwcOverviewPageViewModel.StandbySelectedCommand)),
                CreateModeButton(LanguageResources.HomeUppercase, nameof(HeatPumpHwcOverviewPageViewModel.NormalSelectedCommand)),
                CreateModeButton(LanguageResources.HolidayUppercase, nameof(HeatPumpHwcOverviewPageViewModel.HolidaySelectedCommand)),
                CreateModeButton(LanguageResources.Boost, nameof(HeatPumpHwcOverviewPageViewModel.BoostSelectedCommand))
            }
        };
        // The enabled flag is bound once on the container rather than on each button, so one view
        // model property governs the whole row.
        modeButtons.SetBinding(VisualElement.IsEnabledProperty, nameof(HeatPumpHwcOverviewPageViewModel.InModeThatCanControl));

        var infoButton = new ImageButton();
        infoButton.SetBinding(ImageButton.CommandProperty, nameof(HeatPumpHwcOverviewPageViewModel.InfoCommand));

        var holidayModePanel = new VerticalStackLayout();
        // Each mode panel is visible only while its own view model flag is true. Nothing in this
        // method makes the flags exclusive, so two panels show at once if the view model raises
        // two flags.
        holidayModePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcOverviewPageViewModel.ApplianceInHolidayMode));
        var holidayDaysLabel = new Label();
        holidayDaysLabel.SetBinding(Label.TextProperty, nameof(HeatPumpHwcOverviewPageViewModel.HolidayDaysLabel));
        // The holiday and standby panels each carry their own Home button. It runs the same
        // NormalSelectedCommand as the Home button in the mode row, so normal mode can be chosen
        // from inside the panel.
        var holidayNormalButton = new Button { Text = LanguageResources.HomeUppercase };
        holidayNormalButton.SetBinding(Button.CommandProperty, nameof(HeatPumpHwcOverviewPageViewModel.NormalSelectedCommand));
        holidayModePanel.Children.Add(holidayDaysLabel);
        holidayModePanel.Children.Add(holidayNormalButton);

        var standbyModePanel = new VerticalStackLayout();
        standbyModePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcOverviewPageViewModel.ApplianceInStandbyMode));
        var standbyNormalButton = new Button { Text = LanguageResources.HomeUppercase };
        standbyNormalButton.SetBinding(Button.CommandProperty, nameof(HeatPumpHwcOverviewPageViewModel.NormalSelectedCommand));
        standbyModePanel.Children.Add(standbyNormalButton);

        var standaloneModePanel = new VerticalStackLayout();
        standaloneModePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcOverviewPageViewModel.ApplianceInStandaloneMode));

        var shutdownModePanel = new VerticalStackLayout();
        shutdownModePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcOverviewPageViewModel.ApplianceInShutdownMode));

        var hygieneModePanel = new VerticalStackLayout();
        hygieneModePanel.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcOverviewPageViewModel.ApplianceInHygieneMode));

        var noTelemetryPanel = new VerticalStackLayout();
        noTelemetryPanel.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcOverviewPageViewModel.ApplianceHasNoTelemetry));

        var backButton = new ImageButton();
        backButton.SetBinding(ImageButton.CommandProperty, nameof(HeatPumpHwcOverviewPageViewModel.BackCommand));

        var friendlyNameLabel = new Label();
        // This dotted path reads FriendlyName through the view model's SelectedAppliance. Unlike
        // the nameof paths, the string is not checked by the compiler.
        friendlyNameLabel.SetBinding(Label.TextProperty, "SelectedAppliance.FriendlyName");

        var refreshView = new RefreshView();
        // Pulling down runs RefreshCommand. IsRefreshing drives both this view's own spinner and
        // the separate activity indicator below.
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, nameof(HeatPumpHwcOverviewPageViewModel.IsRefreshing));
        refreshView.SetBinding(RefreshView.CommandProperty, nameof(HeatPumpHwcOverviewPageViewModel.RefreshCommand));

        var refreshIndicator = new ActivityIndicator();
        refreshIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(HeatPumpHwcOverviewPageViewModel.IsRefreshing));
        // The indicator runs and is visible only while refreshing, so it takes no space otherwise.
        refreshIndicator.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcOverviewPageViewModel.IsRefreshing));

        var settingsButton = new Button { Text = LanguageResources.Settings };
        settingsButton.SetBinding(Button.CommandProperty, nameof(HeatPumpHwcOverviewPageViewModel.OpenApplianceSettingsCommand));

        var needHelpButton = new Button { Text = LanguageResources.NeedHelp };
        needHelpButton.SetBinding(Button.CommandProperty, nameof(HeatPumpHwcOverviewPageViewModel.NeedHelpCommand));

        refreshView.Content = new VerticalStackLayout
        {
            Children = { refreshIndicator, settingsButton, needHelpButton }
        };

        // Children stack top to bottom in this order. The refresh view comes last and wraps only
        // the indicator, settings and help buttons, so pull-to-refresh responds in that area
        // alone.
        return new VerticalStackLayout
        {
            Children =
            {
                temperatureLabel,
                litresLabel,
                numberOfBathsLabel,
                modeButtons,
                infoButton,
                holidayModePanel,
                standbyModePanel,
                standaloneModePanel,
                shutdownModePanel,
                hygieneModePanel,
                noTelemetryPanel,
                backButton,
                friendlyNameLabel,
                refreshView
            }
        };
    }
}
