/*
 * Builds the visual tree for one row of the hub's zone list in code, so a list can create a fresh
 * cell for each zone it shows. The nested template keeps a reference to the owning page and uses
 * it only to look up styles and converters by key, first in the page's resources and then in the
 * application's. Each control binds to properties of the row's binding context by name, such as
 * the zone name, icon, error state, temperature and mode. Because every lookup happens inside
 * LoadDataTemplate, the resources must already be registered when the first cell is created, not
 * merely when the template object is built.
 */
using FenvoVex.Controls;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.Views
{
    public partial class HubOverviewPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// Holds no per-row state. The only field is the owning page, so one instance can create
        /// any number of cells.
        /// </summary>
        private sealed class ZoneCellTemplate
        {
            /// <summary>
            /// May be null. FindResource checks it and then falls back to application resources
            /// alone.
            /// </summary>
            private readonly HubOverviewPage page;

            internal ZoneCellTemplate(HubOverviewPage page)
            {
                this.page = page;
            }

            /// <summary>
            /// Returns object so it fits the Func&lt;object&gt; that a DataTemplate expects. Each
            /// call builds a new grid and ViewCell, so no control is shared between rows.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var grid = new Grid
                {
                    AutomationId = "zoneListItem",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(1d, 1d, 1d, 1d),
                    RowSpacing = 0d
                };
                // Two fixed 34-unit rows make each cell 68 units tall. The 46-unit icon backdrop
                // spans both rows and is centred within that height.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(34) });
                // The first column has a fixed width of 74. The second takes the remaining width
                // for the name and subtext, and the third sizes itself to the temperature and mode
                // content.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // InputTransparent lets touches pass through this button to the cell, so it acts
                // only as a coloured backdrop.
                var iconBackground = new RoundedButton
                {
                    InputTransparent = true,
                    WidthRequest = 46d,
                    HeightRequest = 46d,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                iconBackground.SetBinding(VisualElement.BackgroundColorProperty, "IconColor");
                Grid.SetRowSpan(iconBackground, 2);
                grid.Children.Add(iconBackground);

                // The backdrop, the icon and the error image all sit in row 0, column 0. Later
                // children draw on top, so the error image overlays the icon wherever it is
                // visible.
                var zoneIcon = new CachedImage
                {
                    AutomationId = "imgZoneIcon",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                zoneIcon.SetBinding(CachedImage.SourceProperty, "Icon");
                Grid.SetRowSpan(zoneIcon, 2);
                grid.Children.Add(zoneIcon);

                var zoneError = new CachedImage
                {
                    AutomationId = "imgZoneError",
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // If FindResource returns null, the binding has no converter and passes the raw
                // ZoneError value through. A resource of another type makes the cast throw while
                // the cell is being built.
                zoneError.SetBinding(CachedImage.SourceProperty,
                    new Binding("ZoneError", converter: (IValueConverter)FindResource("ZoneErrorToIconConverter")));
                Grid.SetRowSpan(zoneError, 2);
                // A second converter on the same ZoneError path decides visibility, so the error
                // image appears only when that converter yields true.
                zoneError.SetBinding(VisualElement.IsVisibleProperty,
                    new Binding("ZoneError", converter: (IValueConverter)FindResource("ZoneErrorToBoolConverter")));
                grid.Children.Add(zoneError);

                var zoneName = new Label { AutomationId = "lblZoneName" };
                Grid.SetColumn(zoneName, 1);
                Grid.SetRow(zoneName, 0);
                zoneName.SetBinding(Label.TextProperty, "ZoneName");
                zoneName.Style = (Style)FindResource("listTitleText");
                grid.Children.Add(zoneName);

                // The 15-unit bottom margin keeps the subtext clear of the cell's lower edge in
                // the second 34-unit row.
                var subTextStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(0d, 0d, 0d, 15d),
                    Spacing = 10d
                };
                Grid.SetColumn(subTextStack, 1);
                Grid.SetRow(subTextStack, 1);
                var zoneSubText = new Label { AutomationId = "lblZoneSubText" };
                zoneSubText.SetBinding(Label.TextProperty, "ZoneSubText");
                zoneSubText.Style = (Style)FindResource("listSubtitleText");
                subTextStack.Children.Add(zoneSubText);
                grid.Children.Add(subTextStack);

                // The 15-unit right margin matches the one on telemetryDetails, so temperature and
                // mode end at the same right edge.
                var temperatureStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(0d, 0d, 15d, 0d),
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Spacing = 0d
                };
                Grid.SetColumn(temperatureStack, 2);
                Grid.SetRow(temperatureStack, 0);
                // Uses the same HasTelemetry flag as telemetryDetails, so the temperature and the
                // mode text show or hide together.
                temperatureStack.SetBinding(VisualElement.IsVisibleProperty, "HasTelemetry");

                var temperatureIcon = new CachedImage
                {
                    AutomationId = "imgTemp",
                    Source = "ic_small_temp",
                    VerticalOptions = LayoutOptions.End,
                    HorizontalOptions = LayoutOptions.End,
                    Aspect = Aspect.AspectFit,
                    Margin = new Thickness(0d, 0d, 0d, 2d)
                };
                temperatureStack.Children.Add(temperatureIcon);

                // The fixed 40-unit width keeps temperature values right-aligned in the same place
                // from row to row, whatever their length.
                var temperatureFrame = new Frame
                {
                    Style = (Style)FindResource("transparentFrame"),
                    Margin = new Thickness(0d),
                    Padding = new Thickness(0d),
                    HorizontalOptions = LayoutOptions.End,
                    WidthRequest = 40d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var temperatureValue = new Label
                {
                    AutomationId = "lblZoneTempValue",
                    HorizontalOptions = LayoutOptions.End
                };
                temperatureValue.SetBinding(Label.TextProperty, "TemperatureString");
                temperatureValue.Style = (Style)FindResource("listTemperatureText");
                temperatureFrame.Content = temperatureValue;
                temperatureStack.Children.Add(temperatureFrame);
                grid.Children.Add(temperatureStack);

                var telemetryDetails = new Label { AutomationId = "lblTelemDetails" };
                telemetryDetails.SetBinding(VisualElement.IsVisibleProperty, "HasTelemetry");
                telemetryDetails.Style = (Style)FindResource("listSubtitleText");
                Grid.SetColumn(telemetryDetails, 2);
                Grid.SetRow(telemetryDetails, 1);
                telemetryDetails.LineBreakMode = LineBreakMode.CharacterWrap;
                // Mode text wraps at any character and is right-aligned. This lets a long value
                // grow within the auto column instead of being cut off.
                telemetryDetails.SetBinding(Label.TextProperty,
                    new Binding("ModeToDisplay", converter: (IValueConverter)FindResource("ModeToStringConverter")));
                telemetryDetails.Margin = new Thickness(0d, 0d, 15d, 0d);
                telemetryDetails.VerticalOptions = LayoutOptions.FillAndExpand;
                telemetryDetails.TextColor = new Color(0.43921568989753723, 0.4431372582912445, 0.4901960790157318, 1d);
                telemetryDetails.HorizontalOptions = LayoutOptions.FillAndExpand;
                telemetryDetails.HorizontalTextAlignment = TextAlignment.End;
                telemetryDetails.VerticalTextAlignment = TextAlignment.Start;
                grid.Children.Add(telemetryDetails);

                // Wrapping the grid in a ViewCell gives the list the cell type it needs.
                var viewCell = new ViewCell();
                viewCell.View = grid;
                return viewCell;
            }

            /// <summary>
            /// Searches the page's resources first, so a page-level key overrides an
            /// application-level one. The method returns null when neither holds the key or when
            /// either source is unavailable.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (page != null && page.Resources != null && page.Resources.TryGetValue(key, out value))
                    return value;
                if (Application.Current != null && Application.Current.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
