/*
 * Builds the row template for a list of heating profile periods. Each item becomes a three-column
 * grid showing start time, end time and temperature, and tapping the row passes that period to the
 * page view model's change-time command.
 */
using FenvoVex.Model;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;

namespace FenvoVex.Views;

public partial class ProfileDetailsPage : BaseContentPage
{
    private static DataTemplate CreateHeatingProfilePeriodTemplate()
    {
        // The factory runs each time a row is created, so every row gets its own grid, labels and
        // tap recognizer.
        return new DataTemplate(() =>
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Star),
                },
            };
            grid.SetBinding(BindableObject.BindingContextProperty, ".");

            var startTimeLabel = new Label();
            startTimeLabel.SetBinding(Label.TextProperty, nameof(UserHeatingProfilePeriod.FormattedStartTime));
            grid.Add(startTimeLabel, 0);

            var endTimeLabel = new Label();
            endTimeLabel.SetBinding(Label.TextProperty, nameof(UserHeatingProfilePeriod.FormattedEndTime));
            grid.Add(endTimeLabel, 1);

            var temperatureLabel = new Label();
            temperatureLabel.SetBinding(Label.TextProperty, nameof(UserHeatingProfilePeriod.FormattedTemperatureString));
            grid.Add(temperatureLabel, 2);

            var tap = new TapGestureRecognizer();
            // The parameter is the tapped period itself.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            // The row's context is the period, which has no such command, so the command is looked
            // up on the nearest ancestor whose binding context is a ProfileDetailsPageViewModel.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ProfileDetailsPageViewModel.ChangeTimeCommand), source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ProfileDetailsPageViewModel))));
            grid.GestureRecognizers.Add(tap);

            return grid;
        });
    }
}
