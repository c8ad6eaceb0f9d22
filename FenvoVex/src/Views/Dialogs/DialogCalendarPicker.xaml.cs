/*
 * Shows a calendar popup and hands its view model the date bounds, selection mode and a way to
 * close the popup with a result. Calendar selection events are copied into the view model: a range
 * sets start and end dates, and a single date sets the selected date. Exceptions are logged, not
 * rethrown.
 */
using CommunityToolkit.Maui.Views;
using Syncfusion.Maui.Calendar;
using FenvoVex.Common.Util;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs;

public partial class DialogCalendarPicker : Popup
{
    /// <summary>
    /// Stays false until the first range event, so only that event may fill a missing end date from
    /// the start date.
    /// </summary>
    private bool rangeChanged;

    public DialogCalendarPicker(DateTime min, DateTime max, CalendarSelectionMode selectionMode)
    {
        InitializeComponent();

        if(this.BindingContext is DialogCalendarPickerViewModel vm)
        {
            vm.Min = min;
            vm.Max = max;
            vm.SelectionMode = selectionMode;
            // Lets the view model close this popup and return param as its result.
            vm.ClosePopupAction = async (param) =>
            {
                await this.CloseAsync(param);
            };
        }
    }

    private void calendar_SelectionChanged(object sender, CalendarSelectionChangedEventArgs e)
    {
        try
        {
            if (this.BindingContext is DialogCalendarPickerViewModel vm)
            {
                if (e.NewValue != null)
                {
                    if (e.NewValue is CalendarDateRange dateRange)
                    {
                        vm.StartDate = dateRange.StartDate;

                        // On the first range with no end date, picking the 5th sets both StartDate
                        // and EndDate to the 5th, giving a one-day range.
                        if (!rangeChanged && !vm.EndDate.HasValue)
                        {
                            vm.EndDate = dateRange.StartDate;
                        }
                        else
                        {
                            vm.EndDate = dateRange.EndDate;
                        }
                        rangeChanged = true;
                    }
                    else if (e.NewValue is DateTime)
                    {
                        vm.SelectedDate = (DateTime)e.NewValue;
                    }
                }
            }
        }
        catch (Exception exc)
        {
            Logger.LogException(exc, this);
        }
    }

}
