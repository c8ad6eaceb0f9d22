using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ChangeHWTemperatureSettings : BaseContentPage
{
    /// <summary>
    /// The view model is injected and becomes the binding context that the XAML bindings read.
    /// </summary>
    public ChangeHWTemperatureSettings(ChangeHWTemperatureSettingsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
