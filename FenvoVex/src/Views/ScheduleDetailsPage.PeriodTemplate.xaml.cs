/*
 * Builds the row template for a list of periods, showing an editable start time, end time and
 * temperature in three equal columns. Tapping a row passes that item to the change-time command of
 * the nearest ancestor whose binding context is the schedule details view model.
 */
using FenvoVex.Model;
using FenvoVex.ViewModels;
using Syncfusion.Maui.Core;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;

namespace FenvoVex.Views;
using Application = Microsoft.Maui.Controls.Application;

public partial class ScheduleDetailsPage
{
    /// <summary>
    /// The factory runs once per displayed row, so each row gets its own controls and recognizer.
    /// </summary>
    private static DataTemplate CreatePeriodTemplate() => new DataTemplate(() =>
    {
        var startTime = new Entry();
        // Two-way binding writes edits made in the entry back to the item's formatted start time;
        // the other two labels only display values.
        startTime.SetBinding(Entry.TextProperty, nameof(Period.FormattedStartTime), BindingMode.TwoWay);

        var endTime = new Label();
        endTime.SetBinding(Label.TextProperty, nameof(Period.FormattedEndTime));

        var temperature = new Label();
        temperature.SetBinding(Label.TextProperty, nameof(Period.FormattedTemperatureString));

        var tap = new TapGestureRecognizer();
        // Binding to "." makes the row's own item the command parameter.
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
        // The command is looked up on an ancestor because each row's binding context is its own
        // item, which does not hold the command.
        tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(ScheduleDetailsPageViewModel.ChangeTimeCommand), source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ScheduleDetailsPageViewModel))));

        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(),
                new ColumnDefinition(),
                new ColumnDefinition()
            }
        };
        row.Add(startTime, 0);
        row.Add(endTime, 1);
        row.Add(temperature, 2);
        // Attached to the grid, so a tap anywhere in the row fires the command.
        row.GestureRecognizers.Add(tap);
        return row;
    });
}
