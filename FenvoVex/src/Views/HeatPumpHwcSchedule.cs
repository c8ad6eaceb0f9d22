using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Weekly timer schedule of a heat-pump hot-water cylinder (layout in HeatPumpHwcSchedule.xaml).
/// </summary>
public partial class HeatPumpHwcSchedule : BaseContentPage
{
    /// <summary>
    /// The view model is injected and becomes the binding context that the XAML bindings read.
    /// </summary>
    public HeatPumpHwcSchedule(HeatPumpHwcScheduleViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
