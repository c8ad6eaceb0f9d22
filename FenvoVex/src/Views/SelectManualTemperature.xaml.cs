using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Picks a manual (or eco / frost) temperature for a whole zone from a carousel of degrees.
/// </summary>
public partial class SelectManualTemperature : BaseContentPage
{
    public SelectManualTemperature(SelectManualTemperatureViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void carousel_SelectionChanged(object sender, Syncfusion.Maui.Core.Carousel.SelectionChangedEventArgs e)
    {
        (BindingContext as SelectManualTemperatureViewModel)?.TemperatureChangedCommand?.Execute(e.CurrentIndex.ToString());
    }
}
