/*
 * Builds a template that shows each item's Title and Value bindings as two labels side by side in
 * a one-row grid.
 */
using FenvoVex.Model;
using Microsoft.Maui.Controls;

namespace FenvoVex.Views;

public partial class ApplianceDetailsPage : BaseContentPage
{
    private static DataTemplate CreateServiceTestSummaryTemplate()
    {
        // The factory runs for each item created, so every item gets its own labels bound to that
        // item.
        return new DataTemplate(() =>
        {
            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, nameof(ServiceTestSummary.Title));

            var valueLabel = new Label();
            valueLabel.SetBinding(Label.TextProperty, nameof(ServiceTestSummary.Value));

            // The star column takes the leftover width, so the title stretches and the value keeps
            // its natural width at the right.
            var row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };
            row.Add(titleLabel, 0, 0);
            row.Add(valueLabel, 1, 0);
            return row;
        });
    }
}
