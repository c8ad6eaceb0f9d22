/*
 * Builds the appliance overview page. The constructor binds the view model, gives it setpoint
 * control state and sets the mode summary button label, which reads Off unless the selected
 * appliance is activated. Each time the page appears, it may show a dialog recommending the
 * out-of-hours feature. Two extension methods turn either an appliance's active control component
 * index or a control component object into the label shown for continuous mode.
 */
using FenvoVex.ServiceAgents.AzureWebAppAgent.DTOModels;
using FenvoVex.ServiceAgents.AzureWebAppAgent.SDKModels.ApplianceControl;
using FenvoVex.ServiceAgents.AzureWebAppAgent.SDKModels.ApplianceControl.Schedule.ControlComponent;
using FenvoVex.ServiceAgents.AzureWebAppAgent.SDKModels.ApplianceControl.Setpoints;
using FenvoVex.Services;
using FenvoVex.ViewModels;
using FenvoVex.Views.ApplianceOnboarding;
using FenvoVex.Views.Utils;
using Microsoft.Extensions.Logging;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApplianceOverviewPage : BaseContentPage {

    public ApplianceOverviewPage(ApplianceOverviewPageViewModel viewModel, ILogger logger, WaitService waitService) : base(logger, waitService) {
        InitializeComponent();

        BindingContext = viewModel;

        viewModel.SetpointControlViewState = SetpointControlView.CreateState(new CreateSetpointControlViewRequest(
            waitService: waitService,
            permissionsService: (PermissionsService)viewModel.PermissionsService));

        // The chained assignment sets both labels to the translated Off text. The next line then
        // overwrites only the summary label, so DefaultButtonText stays Off.
        viewModel.DefaultButtonText = viewModel.ModeSummaryButtonText = (ModeState.Off.ToTranslation().ToSentenceCase());
        // A null selected appliance gives a null ActivationState, which is not Activated, so the
        // label falls back to Off.
        viewModel.ModeSummaryButtonText = viewModel.SelectedAppliance?.ActivationState != ActivationState.Activated ? (ModeState.Off.ToTranslation().ToSentenceCase()) : GetContinuousModeText();

        // The view model keeps this method as a delegate, so it can rebuild the summary label
        // later without a reference to the page.
        viewModel.GetContinuousModeText = GetContinuousModeText;

        if (viewModel is IConsumptionPageViewModel consumptionPageViewModel) {
            consumptionPageViewModel.LogEnergyConsumptionOverviewEvent();
        }
    }

    /// <summary>
    /// This runs on every appearance, so the dialog can show again each time the page returns while
    /// all three conditions still hold. Being async void, any exception from the dialog is not
    /// returned to the caller.
    /// </summary>
    protected override async void OnAppearing() {
        base.OnAppearing();
        bool isUniTiempoOwnerAdmin = ((ApplianceOverviewPageViewModel)BindingContext).SelectedUni1Server?.AccountOwnerAdminDataContainer.IsOwnerAdmin
            ?? false;

        bool isApplianceFullyActivated = ((ApplianceOverviewPageViewModel)BindingContext).SelectedAppliance?.ActivationState is ActivationState.Activated;

        // Despite its name, this is true only when out-of-hours mode is currently Off and changing
        // those settings is permitted.
        bool isOutOfHoursEnabled = ((ApplianceOverviewPageViewModel)BindingContext).SelectedAppliance is {
            OutOfHoursSettings.Mode: ModeState.Off,
            PermittedActions.IsOutOfHoursSettingsPermitted: true
        };

        if (isUniTiempoOwnerAdmin && isApplianceFullyActivated && isOutOfHoursEnabled) {
            RecommendOutOfHoursFeatureDialog recommendOutOfHoursFeatureDialog = new(
                eventLogger: ((ApplianceOverviewPageViewModel)BindingContext).EventLogger,
                selectedAppliance: ((ApplianceOverviewPageViewModel)BindingContext).SelectedAppliance,
                navigationService: ((ApplianceOverviewPageViewModel)BindingContext).NavigationService,
                waitService: ((ApplianceOverviewPageViewModel)BindingContext).WaitService,
                windowManager: ((ApplianceOverviewPageViewModel)BindingContext).WindowManager,
                buttonTextUpdateNotifer: ((ApplianceOverviewPageViewModel)BindingContext).ButtonTextUpdateNotifier,
                logger: ((ApplianceOverviewPageViewModel)BindingContext).Logger);

            await recommendOutOfHoursFeatureDialog.DisplayAsync();
        }
    }
}

public static class ButtonModeTextExtension {

    public static string GetContinuousModeText(this BaseApplianceModel appliance) {
        // A Uni1 appliance, a missing index, or index 2 or 3 always shows Boost, before any mode
        // lookup takes place.
        if (appliance is Uni1 || appliance.ActiveControlComponentIndex is null or 2 or 3) {
            return ModeState.Boost.ToTranslation().ToSentenceCase();
        } else if ((appliance.Modes.ToObservableCollection().FirstOrDefault(x => x.Name == ((Mode)appliance.ActiveControlComponentIndex).ToString()))?.Type == ModeType.ConfigMode) {
            return "Schedule";
        } else {
            // For an index with no named Mode value, Enum.ToString returns the number itself, for
            // example "7".
            return ((Mode)appliance.ActiveControlComponentIndex).ToString();
        }
    }

    /// <summary>
    /// The first matching type test wins, so the order of the checks decides the label when a
    /// component fits more than one.
    /// </summary>
    public static string GetContinuousModeText(this ControlComponent? cc) {
        if (cc is Schedule) {
            return "Schedule";
        } else if (cc is ECOMode eco) {
            return eco.Mode == ECO.EcoConsumption ? "Eco Consumption" : eco.Mode.ToString();
        } else if (cc is IBoostSetting bs) {
            return bs.IsOn ? ModeState.Boost.ToTranslation().ToSentenceCase() : ModeState.Off.ToTranslation().ToSentenceCase();
        } else if (cc is OutdoorTemperatureControl otc) {
            return otc.Curves.Type == Season.WinterTemperatureCurve ? "Winter Temperature Curve" : "Summer Temperature Curve";
        } else if (cc is OperatingModeControl) {
            return "Off";
        } else if (cc is CoolingModeControl) {
            return "Cooling Mode";
        } else {
            // For an unrecognised component, the full type name is returned. A null component
            // falls back to the Off text.
            return cc?.GetType().ToString() ?? ModeState.Off.ToTranslation().ToSentenceCase();
        }
    }
}
