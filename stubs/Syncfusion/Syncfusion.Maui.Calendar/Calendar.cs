// Stand-in for Syncfusion.Maui.Calendar (not served here): SfCalendar with single and range selection; Tap(date) is the user's tap on a day.
using Syncfusion.Licensing;

namespace Syncfusion.Maui.Calendar
{
    public enum CalendarSelectionMode
    {
        Single,
        Multiple,
        Range
    }

    public class CalendarDateRange
    {
        public CalendarDateRange(DateTime? startDate, DateTime? endDate)
        {
            StartDate = startDate;
            EndDate = endDate;
        }

        public DateTime? StartDate { get; }

        public DateTime? EndDate { get; }
    }

    public class CalendarSelectionChangedEventArgs : EventArgs
    {
        public CalendarSelectionChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>A DateTime? (Single) or a CalendarDateRange (Range).</summary>
        public object OldValue { get; }

        public object NewValue { get; }
    }

    public class SfCalendar : View
    {
        public static readonly BindableProperty MinimumDateProperty = BindableProperty.Create(nameof(MinimumDate), typeof(DateTime), typeof(SfCalendar), DateTime.MinValue);
        public static readonly BindableProperty MaximumDateProperty = BindableProperty.Create(nameof(MaximumDate), typeof(DateTime), typeof(SfCalendar), DateTime.MaxValue);
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(CalendarSelectionMode), typeof(SfCalendar), CalendarSelectionMode.Single);
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime?), typeof(SfCalendar), null, BindingMode.TwoWay,
            propertyChanged: OnSelectionChanged);
        public static readonly BindableProperty SelectedDateRangeProperty = BindableProperty.Create(nameof(SelectedDateRange), typeof(CalendarDateRange), typeof(SfCalendar), null, BindingMode.TwoWay,
            propertyChanged: OnSelectionChanged);
        public static readonly BindableProperty SelectionBackgroundProperty = BindableProperty.Create(nameof(SelectionBackground), typeof(Brush), typeof(SfCalendar));
        public static readonly BindableProperty StartRangeSelectionBackgroundProperty = BindableProperty.Create(nameof(StartRangeSelectionBackground), typeof(Brush), typeof(SfCalendar));
        public static readonly BindableProperty EndRangeSelectionBackgroundProperty = BindableProperty.Create(nameof(EndRangeSelectionBackground), typeof(Brush), typeof(SfCalendar));

        public SfCalendar()
        {
            SyncfusionLicenseProvider.ValidateLicense();
        }

        public event EventHandler<CalendarSelectionChangedEventArgs> SelectionChanged;

        public DateTime MinimumDate { get => (DateTime)GetValue(MinimumDateProperty); set => SetValue(MinimumDateProperty, value); }

        public DateTime MaximumDate { get => (DateTime)GetValue(MaximumDateProperty); set => SetValue(MaximumDateProperty, value); }

        public CalendarSelectionMode SelectionMode { get => (CalendarSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public DateTime? SelectedDate { get => (DateTime?)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }

        public CalendarDateRange SelectedDateRange { get => (CalendarDateRange)GetValue(SelectedDateRangeProperty); set => SetValue(SelectedDateRangeProperty, value); }

        public Brush SelectionBackground { get => (Brush)GetValue(SelectionBackgroundProperty); set => SetValue(SelectionBackgroundProperty, value); }

        public Brush StartRangeSelectionBackground { get => (Brush)GetValue(StartRangeSelectionBackgroundProperty); set => SetValue(StartRangeSelectionBackgroundProperty, value); }

        public Brush EndRangeSelectionBackground { get => (Brush)GetValue(EndRangeSelectionBackgroundProperty); set => SetValue(EndRangeSelectionBackgroundProperty, value); }

        /// <summary>
        /// The user taps a day. Days outside MinimumDate..MaximumDate are ignored (false). In Range mode the first
        /// tap starts a range and the second ends it (the earlier day becomes the start); a further tap starts anew.
        /// </summary>
        public bool Tap(DateTime date)
        {
            date = date.Date;
            if (!IsEnabled || date < MinimumDate.Date || date > MaximumDate.Date)
            {
                return false;
            }
            if (SelectionMode != CalendarSelectionMode.Range)
            {
                SelectedDate = date;
                return true;
            }
            var range = SelectedDateRange;
            if (range?.StartDate == null || range.EndDate != null)
            {
                SelectedDateRange = new CalendarDateRange(date, null);
            }
            else
            {
                var start = range.StartDate.Value;
                SelectedDateRange = date < start ? new CalendarDateRange(date, start) : new CalendarDateRange(start, date);
            }
            return true;
        }

        private static void OnSelectionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var calendar = (SfCalendar)bindable;
            calendar.SelectionChanged?.Invoke(calendar, new CalendarSelectionChangedEventArgs(oldValue, newValue));
        }
    }
}
