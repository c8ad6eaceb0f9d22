/*
 * Shows a single-column Syncfusion picker of the view model's list items in a popup and writes the
 * user's choice back to that view model. The constructor hands the view model two callbacks: one
 * rebuilds the column and preselects the current item, and the other detaches the selection
 * handler and closes the popup. The view model is then started with the incoming time zone and
 * hygiene frequency.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.ViewModels.Dialogs;
using System.Collections.ObjectModel;

namespace FenvoVex.Views.Dialogs;

public partial class DialogSfPicker : Popup
{
    public DialogSfPicker(PickerType pickerType, string selectedTimeZone = null, string selectedHygieneFrequency = null)
    {
        InitializeComponent();

        if (BindingContext is DialogSfPickerViewModel vm)
        {
            vm.PickerType = pickerType;
            vm.RefreshItemsAction = () =>
            {
                picker.Columns.Clear();
                picker.Columns.Add(new Syncfusion.Maui.Picker.PickerColumn
                {
                    Width = 310,
                    ItemsSource = vm.ListItems,
                    DisplayMemberPath = "DisplayName"
                });

                // The handler is attached in finally, so selection tracking starts even if
                // preselection throws.
                try
                {
                    if (vm.SelectedListItem != null)
                    {
                        picker.Columns[0].SelectedIndex = vm.ListItems.IndexOf(vm.SelectedListItem);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    picker.SelectionChanged += picker_SelectionChanged;
                }
            };

            vm.OnNavigatedTo(selectedTimeZone, selectedHygieneFrequency);

            // Detaching first stops later selection events from changing the view model once
            // closing begins.
            vm.ClosePopupAction = async (param) =>
            {
                picker.SelectionChanged -= picker_SelectionChanged;
                await this.CloseAsync(param);
            };
        }
    }

    private void picker_SelectionChanged(object sender, Syncfusion.Maui.Picker.PickerSelectionChangedEventArgs e)
    {
        try
        {
            if (BindingContext is DialogSfPickerViewModel vm)
            {
                // NewValue is a row index into column 0, so it indexes the same collection the
                // column was built from.
                int selectedIndex = e.NewValue;
                var selectedColumn = picker.Columns[0].ItemsSource as ObservableCollection<ListItem>;

                vm.SelectedListItem = selectedColumn[selectedIndex];
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }
}
