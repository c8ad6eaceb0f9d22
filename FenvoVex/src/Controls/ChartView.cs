using System.Collections;
using FenvoVex.Model.TimeSeriesReports.Charts;
using Syncfusion.Maui.Charts;

namespace FenvoVex.Controls
{
    /// <summary>
    /// Body of one energy-report chart card. It shows the chart's title and, for each series, its
    /// label and the y values of its points in x order as the series' binding paths read them.
    /// </summary>
    public class ChartView : ContentView
    {
        public static readonly BindableProperty ChartConfigProperty = BindableProperty.Create(
            nameof(ChartConfig), typeof(TsiChartConfig), typeof(ChartView), propertyChanged: (bindable, oldValue, newValue) => ((ChartView)bindable).Build());

        public TsiChartConfig ChartConfig
        {
            get => (TsiChartConfig)GetValue(ChartConfigProperty);
            set => SetValue(ChartConfigProperty, value);
        }

        private void Build()
        {
            var layout = new VerticalStackLayout();
            var config = ChartConfig;
            if (config != null)
            {
                layout.Add(new Label { Text = config.Title });
                foreach (var series in config.ChartData ?? new ChartSeriesCollection())
                {
                    var values = (series.ItemsSource as IEnumerable)?.Cast<object>()
                        .Select(point => $"{Read(point, series.XBindingPath)}={Read(point, series.YBindingPath)}") ?? Enumerable.Empty<string>();
                    layout.Add(new Label { Text = $"{series.Label}: {string.Join(", ", values)}" });
                }
            }

            Content = layout;
        }

        private static object Read(object point, string path) =>
            string.IsNullOrEmpty(path) ? null : point?.GetType().GetProperty(path)?.GetValue(point);
    }
}
