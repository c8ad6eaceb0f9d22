/*
 * Shows a popup with a single wheel of formatted dates and keeps the view model's selected date in
 * step with the wheel. The display strings are built in the same order as the dates, so a wheel
 * index maps straight back to a DateTime. Selection changes write to the view model until its
 * close action detaches the handler and closes the popup.
 */
using FenvoVex.Common.Util;
using FenvoVex.ViewModels.Dialogs;
using Syncfusion.Maui.Picker;

namespace FenvoVex.Views.Dialogs;

public partial class DialogDatePicker
{
    List<DateTime> dateCollection = new List<DateTime>();
    List<string> dateStringCollection = new List<string>();
    private string dateFormat = "dd MMMM yyyy";

    public DialogDatePicker(List<DateTime> dateCollection, DateTime selectedDate)
    {
        InitializeComponent();

        // Setup runs only if InitializeComponent left this view model as BindingContext; otherwise
        // the picker gets no column.
        if (BindingContext is DialogDatePickerViewModel vm)
        {
            this.dateCollection = dateCollection;
            foreach (var date in dateCollection)
            {
                dateStringCollection.Add(date.ToString(dateFormat));
            }

            picker.Columns.Add(new PickerColumn
            {
                Width = 310,
                ItemsSource = dateStringCollection
            });

            try
            {
                vm.SelectedDate = selectedDate;
                // IndexOf needs an exact DateTime match, including time of day.
                picker.Columns[0].SelectedIndex = this.dateCollection.IndexOf(selectedDate);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }

            picker.SelectionChanged += picker_SelectionChanged;

            vm.ClosePopupAction = async (param) =>
            {
                // Detaching first stops later selection events from writing to the view model.
                picker.SelectionChanged -= picker_SelectionChanged;
                await CloseAsync(param);
            };
        }
    }

    private void picker_SelectionChanged(object sender, PickerSelectionChangedEventArgs e)
    {
        try
        {
            if (BindingContext is DialogDatePickerViewModel vm)
            {
                int pickerIndex = e.NewValue;
                // NewValue indexes the string list, which lines up with dateCollection position by
                // position.
                vm.SelectedDate = dateCollection[pickerIndex];
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }
}
