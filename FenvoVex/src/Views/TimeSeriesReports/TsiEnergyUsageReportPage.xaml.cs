using FenvoVex.ViewModels.TimeSeriesReports;

namespace FenvoVex.Views.TimeSeriesReports;

public partial class TsiEnergyUsageReportPage : BaseContentPage
{
    /// <summary>
    /// The view model is injected and becomes the binding context that the XAML bindings read.
    /// </summary>
    public TsiEnergyUsageReportPage(TsiEnergyUsageReportPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
