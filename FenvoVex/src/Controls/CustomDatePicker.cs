/*
 * A single-column Syncfusion picker whose items are 255 consecutive day strings, starting from
 * today converted to the hub's time zone. The constructor must fill the Date collection before it
 * assigns it as ItemsSource. The hub date is captured once, so a picker that stays alive past
 * midnight keeps its original starting day.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Syncfusion.SfPicker.XForms;

namespace FenvoVex.Controls
{
    public class CustomDatePicker : SfPicker
    {
        internal DateTime CurrentHubDate { get; set; }

        public ObservableCollection<object> Date { get; set; }
        
        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
        }

        public CustomDatePicker()
        {
            CurrentHubDate = App.GetDateTimeForHubTimeZone(DateTime.Today);
            Date = new ObservableCollection<object>();
            PopulateDateCollection();
            ItemsSource = Date;
        }

        void PopulateDateCollection()
        {
            for (var i = 0; i < 255; i++)
            {

                // Item i is the hub date plus i days, so index 0 is the hub's today and index 254
                // is 254 days later. Month names follow the current culture's formatting.
                Date.Add(CurrentHubDate.AddDays(i).ToString("dd MMMM yyyy"));
            }
        }
    }
}
