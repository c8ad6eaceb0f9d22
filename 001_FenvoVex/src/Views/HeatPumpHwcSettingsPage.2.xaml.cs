namespace FenvoVex.Views;

/// <summary>
/// View of the Heat Pump HWC settings page.
/// </summary>
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeatPumpHwcSettingsPage : BaseContentPage
{
}
