using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class HeatPumpHwcHygieneSettings : BaseContentPage
{
    /// <summary>
    /// The view model is injected and becomes the binding context that the XAML bindings read.
    /// </summary>
    public HeatPumpHwcHygieneSettings(HeatPumpHwcHygieneSettingsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
