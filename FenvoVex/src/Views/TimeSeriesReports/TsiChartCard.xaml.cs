namespace FenvoVex.Views.TimeSeriesReports;

/// <summary>
/// One chart card of the energy report (layout in TsiChartCard.xaml): the chart of
/// a TsiChartConfig with the previous and current totals of the page's selected report item.
/// </summary>
public partial class TsiChartCard : ContentView
{
    public TsiChartCard()
    {
        InitializeComponent();
    }
}
