/*
 * Builds a zone overview page that shows the first appliance returned by
 * ApplianceUtils.GetAppliance. The constructor stores the commercial flag, creates the XAML
 * controls, then wires each control to one appliance through bindings whose source is that
 * appliance object. Tapping the subscriber frame passes the appliance to OnSubscriberTapped.
 */
using System.Linq;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using FenvoVex.Model;
using FenvoVex.Services;
using FenvoVex.Utils;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ZoneOverviewPage : BaseContentPage
{
    public ZoneOverviewPage(zone zone, bool isCommercial = false)
    {
        IsCommerciallyInstalled = isCommercial;
        // Must run before SetApplianceBindings, because the named controls it binds are created
        // here.
        InitializeComponent();

        var foundAppliance = ApplianceUtils.GetAppliance();
        // First throws InvalidOperationException if GetAppliance yields no appliances.
        SetApplianceBindings(foundAppliance.First());
    }

    private void SetApplianceBindings(Appliance appliance)
    {
        var tapGestureRecognizer = new TapGestureRecognizer();
        // The "." path binds to the source itself, so the command parameter is the appliance
        // object.
        tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(".", source: appliance));
        // The as cast gives null when the parameter is not an Appliance.
        tapGestureRecognizer.Tapped += (s, e) => OnSubscriberTapped(e.Parameter as Appliance);

        SubscriberFrame1.GestureRecognizers.Add(tapGestureRecognizer);

        SubscriberIcon.SetBinding(Image.SourceProperty, new Binding(nameof(Appliance.Icon), source: appliance));

        // The subscriber frame is visible only while HasError is true.
        SubscriberFrame1.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Appliance.HasError), source: appliance));

        SubscriberName.SetBinding(Label.TextProperty, new Binding(nameof(Appliance.FriendlyName), source: appliance));

        SubscriberType.SetBinding(Label.TextProperty, new Binding(nameof(Appliance.ApplianceModel), source: appliance));

        TemperatureFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Appliance.HasTelemetry), source: appliance));

        LockButton.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Appliance.HasLock), source: appliance));

        OperatingMode.SetBinding(Label.TextProperty, new Binding(nameof(Appliance.ModeToDisplay), source: appliance,
            converter: new FuncConverter<FenvoVex.Common.Constants.Mode, string>((mode) => $"{mode.ModeToText()}")));

        // A null or empty setpoint shows "-", so "" becomes "-" and "21" stays "21".
        MainSetPointLabel.SetBinding(Label.TextProperty, new Binding(nameof(Appliance.SetpointToDisplay), source: appliance,
            converter: new FuncConverter<string, string>((setPoint) => string.IsNullOrEmpty(setPoint) ? "-" : $"{setPoint}")));

        setPointArea.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Appliance.HasTelemetry), source: appliance));

        // GetMode turns the display mode into the manual control's visibility value.
        ManualModeControl.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Appliance.ModeToDisplay), source: appliance,
            converter: new FuncConverter<FenvoVex.Common.Constants.Mode, object>((mode) => GetMode(mode))));

        // This label and CurrentPlayMakerDetailsLabel read the same property but use different
        // converters.
        PlaymakerModel.SetBinding(Label.TextProperty, new Binding(nameof(Appliance.ExtraModeDetailsToDisplay), source: appliance,
            converter: new FuncConverter<string, object>((t) => GetPlayMakerModel(t, appliance))));

        CurrentPlayMakerDetailsLabel.SetBinding(Label.TextProperty, new Binding(nameof(Appliance.ExtraModeDetailsToDisplay), source: appliance,
            converter: new FuncConverter<string, object>(t => GetLabelFormattedString(t))));
    }
}
