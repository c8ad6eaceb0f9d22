// Stand-in for Syncfusion.Maui.Picker (not served here): SfPicker with columns; a new SelectedIndex in a column raises SelectionChanged.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Syncfusion.Licensing;

namespace Syncfusion.Maui.Picker
{
    public enum PickerMode
    {
        Default,
        Dialog,
        RelativeDialog
    }

    public class PickerTextStyle
    {
        public FontAttributes FontAttributes { get; set; }

        public double FontSize { get; set; } = 14;

        public Color TextColor { get; set; }
    }

    public class PickerSelectionView
    {
        public Brush Background { get; set; }
    }

    public class PickerSelectionChangedEventArgs : EventArgs
    {
        public PickerSelectionChangedEventArgs(int columnIndex, int oldValue, int newValue)
        {
            ColumnIndex = columnIndex;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public int ColumnIndex { get; }

        public int OldValue { get; }

        /// <summary>The newly selected index in the column.</summary>
        public int NewValue { get; }
    }

    public class PickerColumn : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(PickerColumn));
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(PickerColumn), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((PickerColumn)b).Picker?.OnColumnSelectionChanged((PickerColumn)b, (int)o, (int)n));
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(PickerColumn), -1d);
        public static readonly BindableProperty DisplayMemberPathProperty = BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(PickerColumn));

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }

        public string DisplayMemberPath { get => (string)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

        internal SfPicker Picker { get; set; }
    }

    public class SfPicker : View
    {
        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(PickerMode), typeof(SfPicker), PickerMode.Default);
        public static readonly BindableProperty ColumnDividerColorProperty = BindableProperty.Create(nameof(ColumnDividerColor), typeof(Color), typeof(SfPicker));
        public static readonly BindableProperty TextStyleProperty = BindableProperty.Create(nameof(TextStyle), typeof(PickerTextStyle), typeof(SfPicker));
        public static readonly BindableProperty SelectedTextStyleProperty = BindableProperty.Create(nameof(SelectedTextStyle), typeof(PickerTextStyle), typeof(SfPicker));
        public static readonly BindableProperty SelectionViewProperty = BindableProperty.Create(nameof(SelectionView), typeof(PickerSelectionView), typeof(SfPicker));

        public SfPicker()
        {
            SyncfusionLicenseProvider.ValidateLicense();
            Columns.CollectionChanged += OnColumnsChanged;
        }

        public event EventHandler<PickerSelectionChangedEventArgs> SelectionChanged;

        public ObservableCollection<PickerColumn> Columns { get; } = new ObservableCollection<PickerColumn>();

        public PickerMode Mode { get => (PickerMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }

        public Color ColumnDividerColor { get => (Color)GetValue(ColumnDividerColorProperty); set => SetValue(ColumnDividerColorProperty, value); }

        public PickerTextStyle TextStyle { get => (PickerTextStyle)GetValue(TextStyleProperty); set => SetValue(TextStyleProperty, value); }

        public PickerTextStyle SelectedTextStyle { get => (PickerTextStyle)GetValue(SelectedTextStyleProperty); set => SetValue(SelectedTextStyleProperty, value); }

        public PickerSelectionView SelectionView { get => (PickerSelectionView)GetValue(SelectionViewProperty); set => SetValue(SelectionViewProperty, value); }

        internal void OnColumnSelectionChanged(PickerColumn column, int oldValue, int newValue)
        {
            SelectionChanged?.Invoke(this, new PickerSelectionChangedEventArgs(Columns.IndexOf(column), oldValue, newValue));
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                return;
            }
            foreach (PickerColumn column in e.OldItems ?? Array.Empty<PickerColumn>())
            {
                column.Picker = null;
            }
            foreach (PickerColumn column in e.NewItems ?? Array.Empty<PickerColumn>())
            {
                column.Picker = this;
                SetInheritedBindingContext(column, BindingContext);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var column in Columns)
            {
                SetInheritedBindingContext(column, BindingContext);
            }
        }
    }
}
