/*
 * Hosts the hot water (HWC) schedule page, bound to the heat pump view model that it shares with
 * the boost page it opens. While visible it listens to the heat pump service's HWC period change
 * event and turns a failed change's dialog code into a popup message. Toggling a period's switch
 * sets that period's mode, turns HWC boost off, stops the boost timer and then sends the whole
 * period list to the service. Static helpers build a swipeable row template whose switch state is
 * driven by each period's Mode.
 */
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using FenvoVex.Extensions;
using FenvoVex.Model;
using FenvoVex.Views.GlobalPopups;
using DimpleControlib.Service.AppService;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Shared.RemoteAccess.Model;
using Syncfusion.Maui.Buttons;

namespace FenvoVex.Views;

public partial class HeatPumpHwcSchedule : BaseContentPage
{
    /// <summary>
    /// Kept so that commands can pass the same view model on to HwcBoost and read
    /// ProgrammingPeriods and MovingAverageData from it.
    /// </summary>
    private HeatPumpViewModel _viewModel;

    public HeatPumpHwcSchedule(HeatPumpViewModel heatPumpViewModel)
    {
        NavigationPage.SetHasNavigationBar(this, false);
        InitializeComponent();

        _viewModel = heatPumpViewModel;
        BindingContext = heatPumpViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Subscribe to programming period changes
        HeatPumpService.Instance.HwcProgrammingPeriodsChanged -= OnProgrammingPeriodsChanged;
        // Removing the handler first means it is attached once, even if OnAppearing runs twice
        // without an OnDisappearing in between.
        HeatPumpService.Instance.HwcProgrammingPeriodsChanged += OnProgrammingPeriodsChanged;
    }

    protected override void OnDisappearing()
    {
        HeatPumpService.Instance.HwcProgrammingPeriodsChanged -= OnProgrammingPeriodsChanged;

        base.OnDisappearing();
    }

    private void OnProgrammingPeriodsChanged(object sender, HwcProgrammingPeriodsChangedEventArgs e)
    {
        // A successful change shows nothing here.
        if (!e.Success)
        {
            // Show error message from dialog box error code
            string errorMessage = GetErrorMessageFromDialogCode(e.DialogBoxErrorCode);
            PopupHelper.DisplayPopup(this, "Schedule Error", errorMessage, "OK");
        }
    }

    private string GetErrorMessageFromDialogCode(int errorCode)
    {
        // Codes 0 to 4 name conditions that block a change, negative codes name rejected requests,
        // and any other code falls to the default.
        switch (errorCode)
        {
            case 0:
                return "Modification is not available during midnight changeover (23:55-00:05)";
            case 1:
                return "Modification is not available during delay period (Delay Input = High)";
            case 2:
                return "Modification is not available during frost protection period";
            case 3:
                return "Modification is not available when day and night temperature are the same";
            case 4:
                return "Modification is not available during remote control request";
            case -1:
                return "There are too many established programming periods";
            case -2:
                return "This Mode is not available for the Heat Pump (for info see manual #2)";
            case -3:
                return "Time not available";
            case -4:
                return "TIME Factor not available";
            case 3600:
                return "Period cancelled - more than one hour in the past";
            default:
                // The default text depends on the controller version, compared in order of major,
                // minor and patch, with null counting as older. For example, 9.0.0 gives "Request
                // could not be processed", while 9.0.1 or 10.0.0 gives the maximum-periods
                // message.
                return SoftwareVersion.Version.IsVersion901OrHigher() ? 
                    "Maximum number of programming periods is reached" : "Request could not be processed";
        }
    }

    [RelayCommand]
    private async System.Threading.Tasks.Task NavigateToHotWaterBoost()
    {
        NavigationService.NavigateForwardTo(typeof(HwcBoost), _viewModel);
    }
    
    [RelayCommand]
    private async System.Threading.Tasks.Task ModeToggled(SfSwitch switch1)
    {
        // The switch's BindingContext is its row item, and any other context ends the command
        // without changes.
        HeatpumpHwcPeriodViewModel ? period = switch1.BindingContext as HeatpumpHwcPeriodViewModel;

        if (period == null)
        {
            return;
        }

        // IsProgram1 true gives mode 0x01 and false gives 0x02, the same two values that
        // CreateModeTrigger maps to the switch's on and off states.
        period.Mode = period.IsProgram1 ? (short)0x01 : (short)0x02;

        // Set Hwc boost mode to off
        HeatPumpService.Instance.SetHwcBoostMode((short)0, DateTime.Now, _viewModel.MovingAverageData);

        // Stop Hwc boost timer when Hwc is set
        HeatPumpService.Instance.StopHwcBoostTimer();

        // The full collection is sent, not only the toggled period.
        HeatPumpService.Instance.SetHwcProgram(_viewModel.ProgrammingPeriods);
    }

    private static DataTemplate CreateProgrammingPeriodTemplate()
    {
        return new DataTemplate(() =>
        {
            var programSwitch = new SfSwitch();
            // These triggers set IsOn from Mode: 0x01 sets it on and 0x02 sets it off, while any
            // other Mode value leaves it unchanged.
            programSwitch.Triggers.Add(CreateModeTrigger(0x01, true));
            programSwitch.Triggers.Add(CreateModeTrigger(0x02, false));

            var startTimeLabel = new Label();
            startTimeLabel.SetBinding(Label.TextProperty, nameof(HeatPumpHwcPeriod.FormattedStartTime));

            var deleteButton = new Button();
            // The "." path binds the row's period itself, so the delete action receives the item
            // to remove.
            deleteButton.SetBinding(Button.CommandParameterProperty, ".");
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, nameof(HeatPumpHwcPeriod.AllowDelete), BindingMode.TwoWay);

            var timeUntilNextPeriodLabel = new Label();
            timeUntilNextPeriodLabel.SetBinding(Label.TextProperty, nameof(HeatPumpHwcPeriod.FormattedTimeUntilNextPeriod));

            var deleteSwipeItem = new SwipeItem();
            deleteSwipeItem.SetBinding(SwipeItem.IsVisibleProperty, nameof(HeatPumpHwcPeriod.AllowDelete));
            deleteSwipeItem.SetBinding(MenuItem.CommandParameterProperty, ".");

            var row = new HorizontalStackLayout
            {
                Children = { startTimeLabel, programSwitch, timeUntilNextPeriodLabel, deleteButton }
            };

            // The swipe action offers the same delete as the button, and both are shown only while
            // AllowDelete is true.
            return new SwipeView
            {
                RightItems = new SwipeItems { deleteSwipeItem },
                Content = row
            };
        });
    }

    /// <summary>
    /// Builds one trigger that sets IsOn to isOn whenever the bound Mode equals mode.
    /// </summary>
    private static DataTrigger CreateModeTrigger(short mode, bool isOn)
    {
        return new DataTrigger(typeof(SfSwitch))
        {
            Binding = new Binding(nameof(HeatPumpHwcPeriod.Mode)),
            Value = mode,
            Setters = { new Setter { Property = SfSwitch.IsOnProperty, Value = isOn } }
        };
    }
}
