/*
 * Builds a time picker popup whose columns hold hour and minute strings, plus an AM/PM column in
 * 12-hour mode. It can preselect a starting time and turns every selection change back into a
 * TimeSpan on the view model. The constructor fills the columns, sets the initial indexes and
 * hooks the handler. The handler reads the selected index of each column to rebuild the time, and
 * the view model's close action unhooks it before closing with the chosen value. Both methods rely
 * on the same column order: hours, minutes, then AM/PM.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Util;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs
{
    public partial class DialogTimePicker : Popup
    {
        /// <summary>
        /// Set only when the binding context is the expected view model. The handler uses it to
        /// decide whether a third AM/PM column exists.
        /// </summary>
        private bool IsTwentyFourHourFormat;

        public DialogTimePicker(bool isTwentyFourHourFormat, bool isQuarterHour = false, TimeSpan? selectedTime = null)
        {
            InitializeComponent();

            // With any other binding context, no columns, handler or close action are set up.
            if (BindingContext is DialogTimePickerViewModel datePickerViewModel)
            {
                IsTwentyFourHourFormat = isTwentyFourHourFormat;
                try
                {
                    ObservableCollection<object> hours = new ObservableCollection<object>();
                    ObservableCollection<object> minutes = new ObservableCollection<object>();
                    ObservableCollection<object> symbols = new ObservableCollection<object> { "AM", "PM" };

                    if (isTwentyFourHourFormat)
                    {
                        for (int i = 0; i < 24; i++)
                        {
                            hours.Add(i.ToString("00"));
                        }
                    }
                    else
                    {
                        // The 12-hour list starts with "12", so index 0 is 12, followed by "1" to
                        // "11". Hours are not padded, for example "9", and the preselection
                        // lookups must use the same format.
                        hours.Add(12.ToString("0"));
                        for (int i = 1; i < 12; i++)
                        {
                            hours.Add(i.ToString("0"));
                        }
                    }

                    if (!isQuarterHour)
                    {
                        for (int i = 0; i < 60; i++)
                        {
                            // Minutes are padded to two digits, so 5 becomes "05", matching the
                            // ToString("00") lookups below.
                            if (i < 10)
                            {
                                minutes.Add("0" + i);
                            }
                            else
                                minutes.Add(i.ToString());
                        }
                    }
                    else
                    {
                        // Quarter-hour mode offers only these four values. A start time with other
                        // minutes gets IndexOf -1 for the minute column.
                        minutes.Add("00");
                        minutes.Add("15");
                        minutes.Add("30");
                        minutes.Add("45");
                    }

                    // Each column gets 165 with two columns and 110 with three.
                    picker.Columns.Add(new Syncfusion.Maui.Picker.PickerColumn { Width = isTwentyFourHourFormat ? 165 : 110, ItemsSource = hours });
                    picker.Columns.Add(new Syncfusion.Maui.Picker.PickerColumn { Width = isTwentyFourHourFormat ? 165 : 110, ItemsSource = minutes });

                    if (!isTwentyFourHourFormat)
                    {
                        picker.Columns.Add(new Syncfusion.Maui.Picker.PickerColumn { Width = 110, ItemsSource = symbols });
                    }

                    if (selectedTime != null)
                    {
                        try
                        {
                            // The view model gets the start time before any column index is set.
                            datePickerViewModel.SelectedTime = new TimeSpan(((TimeSpan)selectedTime).Ticks);

                            if (isTwentyFourHourFormat)
                            {
                                picker.Columns[0].SelectedIndex = hours.IndexOf(datePickerViewModel.SelectedTime.Hours.ToString("00"));
                                picker.Columns[1].SelectedIndex = minutes.IndexOf(datePickerViewModel.SelectedTime.Minutes.ToString("00"));
                            }
                            else
                            {
                                // Hour 0 (midnight) is shown as "12" AM. For example, 13:05 gives
                                // hour 13 > 12, so "1", then minute "05" and "PM" at index 1.
                                if (datePickerViewModel.SelectedTime.Hours == 0)
                                {
                                    picker.Columns[0].SelectedIndex = hours.IndexOf("12");
                                }
                                else
                                {
                                    picker.Columns[0].SelectedIndex = hours.IndexOf(datePickerViewModel.SelectedTime.Hours > 12
                                        ? (datePickerViewModel.SelectedTime.Hours - 12).ToString("0")
                                        : datePickerViewModel.SelectedTime.Hours.ToString("0"));
                                }

                                picker.Columns[1].SelectedIndex = minutes.IndexOf(datePickerViewModel.SelectedTime.Minutes.ToString("00"));
                                picker.Columns[2].SelectedIndex = symbols.IndexOf(datePickerViewModel.SelectedTime.Hours >= 12 ? "PM" : "AM");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed preselection is logged and the popup still opens with no
                            // start time shown.
                            Logger.LogException(ex, this, "");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this, "");
                }

                // Subscribing after the preselection keeps the initial index assignments from
                // reaching this handler.
                picker.SelectionChanged += picker_SelectionChanged;

                datePickerViewModel.ClosePopupAction = new Func<TimeSpan?, System.Threading.Tasks.Task>(async (param) =>
                {
                    // Unhooking first stops later selection events from changing SelectedTime
                    // while the popup closes with param.
                    picker.SelectionChanged -= picker_SelectionChanged;
                    await CloseAsync(param);
                });
            }
        }

        private void picker_SelectionChanged(object sender, Syncfusion.Maui.Picker.PickerSelectionChangedEventArgs e)
        {
            try
            {
                if (BindingContext is DialogTimePickerViewModel datePickerViewModel)
                {
                    int newValue = e.NewValue;
                    int columnIndex = e.ColumnIndex;
                    // The time is rebuilt from the current index of every column, not only the
                    // column that changed.
                    ObservableCollection<object> hours = picker.Columns[0].ItemsSource as ObservableCollection<object>;
                    ObservableCollection<object> minutes = picker.Columns[1].ItemsSource as ObservableCollection<object>;
                    if (IsTwentyFourHourFormat)
                    {
                        datePickerViewModel.SelectedTime = new TimeSpan(Convert.ToInt32(hours[picker.Columns[0].SelectedIndex]), Convert.ToInt32(minutes[picker.Columns[1].SelectedIndex]), 0);
                    }
                    else
                    {
                        int hour = Convert.ToInt32(hours[picker.Columns[0].SelectedIndex]);
                        // Converts to 24-hour time. "12" with AM (index 0) becomes 0. PM (index 1)
                        // adds 12 except to 12, so "7" PM gives 19 and "12" PM stays 12.
                        if (hour == 12 && picker.Columns[2].SelectedIndex == 0)
                        {
                            hour = 0;
                        }
                        else if (picker.Columns[2].SelectedIndex == 1 && hour != 12)
                        {
                            hour += 12;
                        }
                        datePickerViewModel.SelectedTime = new TimeSpan(hour, Convert.ToInt32(minutes[picker.Columns[1].SelectedIndex]), 0);
                    }
                }
            }
            catch (Exception ex)
            {
                // Conversion or index errors are only logged, and SelectedTime keeps its previous
                // value.
                Logger.LogException(ex, this, "");
            }
        }
    }
}
