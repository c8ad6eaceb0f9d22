/*
 * A two-column Syncfusion picker: the outer Time collection holds the Hour collection and then the
 * Minute collection, and SfPicker shows each inner collection as one column. Both columns are
 * filled before Time becomes ItemsSource. The column order is fixed by the order of the Add calls,
 * with hours first and minutes second. Every entry is a two-digit string.
 */
using System.Collections.ObjectModel;
using Syncfusion.SfPicker.XForms;

namespace FenvoVex.Controls
{
    public class CustomTimePicker : SfPicker
    {
        public ObservableCollection<object> Time { get; set; }

        public ObservableCollection<string> Headers { get; set; }

        public ObservableCollection<object> Minute;

        public ObservableCollection<object> Hour;

        public CustomTimePicker()
        {
            Time = new ObservableCollection<object>();
            Hour = new ObservableCollection<object>();
            Minute = new ObservableCollection<object>();
            PopulateTimeCollection();
            ItemsSource = Time;
        }

        void PopulateTimeCollection()
        {
            // Hours run from "00" to "23"; the "00" format pads single digits, for example 7
            // becomes "07".
            for (int i = 0; i < 24; i++)
            {
                Hour.Add(i.ToString("00"));
            }

            for (int i = 0; i < 60; i++)
            {
                // Gives the same padding as the hour loop by a different route: 5 becomes "05" and
                // 42 stays "42", so minutes run from "00" to "59".
                if (i < 10)
                {
                    Minute.Add("0" + i);
                }
                else
                {
                    Minute.Add(i.ToString());
                }
            }

            Time.Add(Hour);
            Time.Add(Minute);
        }
    }
}
