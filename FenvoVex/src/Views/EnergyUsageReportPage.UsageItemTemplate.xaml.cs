/*
 * Builds the row template for the energy usage list, as part of the page class. Each row is a
 * two-column white grid with five rows. Left-hand labels hold translated captions and right-hand
 * labels are bound to the list item. The top two rows show the current period and its energy, and
 * the bottom two show the previous period and its energy. A thin separator line sits between the
 * two pairs.
 */
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FenvoVex.Common.Converters;
using Prism.Plugin.Popups;
using Syncfusion.SfChart.XForms;
using FenvoVex.Common.Utils;

namespace FenvoVex.Views
{
    public partial class EnergyUsageReportPage : ContentPage, INavigationAware
    {

        /// <summary>
        /// Returns a template whose factory lambda runs once for every cell the list creates. Each
        /// cell therefore gets its own grid, labels and bindings, and its bound values come from
        /// that cell's item.
        /// </summary>
        public DataTemplate LoadDataTemplate() 
        {
            return new DataTemplate(() =>
            {
                // The star-sized columns split the width evenly: captions go in column 0 and
                // values in column 1. Rows 0–1 and 3–4 size to their text, and row 2 is a fixed
                // 5-unit gap that holds the separator.
                var grid = new Grid()
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions =
                            {
                                new RowDefinition() {Height = GridLength.Auto},
                                new RowDefinition() {Height = GridLength.Auto},
                                new RowDefinition() {Height = 5},
                                new RowDefinition() {Height = GridLength.Auto},
                                new RowDefinition() {Height = GridLength.Auto}
                            },
                    ColumnDefinitions =
                            {
                                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)},
                                new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)}
                            },
                    BackgroundColor = Color.White,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0)
                };
                // The caption text is resolved through TranslateExtension once, when the cell is
                // built, and is not bound. The style is read from the application resources, so
                // the key "listUsageTitleTextPresent" must exist there before any cell is created.
                var txtName0 = new Label()
                {
                    AutomationId = "lblPeriodTitle",
                    Text = (string) new TranslateExtension() {Text = "Period"}.ProvideValue(null),
                    Style = (Style) Application.Current.Resources["listUsageTitleTextPresent"],
                    FontAttributes = FontAttributes.None,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                // Children.Add(view, left, top) takes the column first and then the row, so this
                // places the caption at column 0, row 0.
                grid.Children.Add(txtName0, 0, 0);
                var txtName1 = new Label()
                {
                    AutomationId = "lblPeriod",
                    Style = (Style) Application.Current.Resources["listUsageDetailText"],
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // Binds by property name to the item, with no converter. If the item has no
                // "Period" property, the label stays empty and no exception is thrown.
                txtName1.SetBinding(Label.TextProperty, "Period", BindingMode.Default, null, null);
                grid.Children.Add(txtName1, 1, 0);
                var txtName2 = new Label()
                {
                    AutomationId = "lblPeriodUsage",
                    Text = (string) new TranslateExtension() {Text = "EnergyUsed"}.ProvideValue(null),
                    Style = (Style) Application.Current.Resources["listUsageTitleTextPresent"],
                    FontAttributes = FontAttributes.None,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                grid.Children.Add(txtName2, 0, 1);
                var txtName3 = new Label()
                {
                    AutomationId = "lblPeriodUsage",
                    Style = (Style) Application.Current.Resources["listUsageDetailText"],
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // Shows the item's preformatted usage text for the current period. The value is
                // taken as a string as-is and not reformatted here.
                txtName3.SetBinding(Label.TextProperty, "StringValue", BindingMode.Default, null, null);
                grid.Children.Add(txtName3, 1, 1);
                // The box is 1 unit high and vertically centered in the 5-unit row, so it leaves
                // about 2 units of space above and below it.
                var lineSeparator = new BoxView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = new Color(0.9254902005195618, 0.9254902005195618, 0.9254902005195618, 1),
                    HeightRequest = 1
                };
                grid.Children.Add(lineSeparator, 0, 2);
                // Without this span, the separator would cover only the caption column and stop
                // halfway across the row.
                Grid.SetColumnSpan(lineSeparator, 2);
                // From here on, the previous-period captions use the "listUsageTitleTextPast"
                // style instead of the "Present" one. This sets them apart from the current-period
                // rows above.
                var txtName4 = new Label()
                {
                    AutomationId = "lblPreiousPeriodTitle",
                    Text = (string) new TranslateExtension() {Text = "PreviousPeriod"}.ProvideValue(null),
                    Style = (Style) Application.Current.Resources["listUsageTitleTextPast"],
                    FontAttributes = FontAttributes.None,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                grid.Children.Add(txtName4, 0, 3);
                // Previous-period values are drawn at half opacity on top of their shared detail
                // style, which dims them next to the current values.
                var txtName5 = new Label()
                {
                    AutomationId = "lblPreviousPeriod",
                    Style = (Style) Application.Current.Resources["listUsageDetailText"],
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Opacity = 0.5,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                // The binding names "Period", "StringValue", "PreviousPeriod" and
                // "PreviousPeriodStringValue" must match the item type's property names. A
                // misspelled name fails silently and leaves the label blank.
                txtName5.SetBinding(Label.TextProperty, "PreviousPeriod", BindingMode.Default, null, null);
                grid.Children.Add(txtName5, 1, 3);
                var txtName6 = new Label()
                {
                    AutomationId = "lblPreviousPeriodUsage",
                    Text = (string) new TranslateExtension() {Text = "EnergyUsed"}.ProvideValue(null),
                    Style = (Style) Application.Current.Resources["listUsageTitleTextPast"],
                    FontAttributes = FontAttributes.None,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Start
                };
                grid.Children.Add(txtName6, 0, 4);
                var txtName7 = new Label()
                {
                    AutomationId = "lblPreviousPeriodUsage",
                    Style = (Style) Application.Current.Resources["listUsageDetailText"],
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End,
                    Opacity = 0.5,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                txtName7.SetBinding(Label.TextProperty, "PreviousPeriodStringValue", BindingMode.Default, null, null);
                grid.Children.Add(txtName7, 1, 4);
                // The grid is returned as the cell's view. Its bindings attach to whatever binding
                // context the list gives that cell.
                return grid;
            });
        }
    }
}
