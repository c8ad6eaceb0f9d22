/*
 * Builds one row of the energy usage report list in code and returns it wrapped in a ViewCell. The
 * row is a grid with two rows and three columns: a round coloured backdrop with an icon on the
 * left, the title above the subtitle in the middle, and a trend icon, usage value and kWh unit on
 * the right. Each binding path resolves against the row's binding context. Styles and converters
 * come from FindResource, which checks the page's resources before the application's.
 */
using FenvoVex.Common.Constants;
using FenvoVex.Common.Enumerations;
using FenvoVex.Common.Utils;
using FenvoVex.ViewModels;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    public partial class EnergyUsageReportPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// Builds a fresh, unbound cell on each call, and the bindings take effect only once a
        /// binding context is set on it.
        /// </summary>
        private object LoadDataTemplate()
        {
            // The 74-unit icon column is fixed, the star column takes the remaining width, and the
            // auto column shrinks to the usage group; the two 34-unit rows give a 68-unit row
            // height.
            Grid grid = new Grid
            {
                AutomationId = "listItem",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition{Height = 34, },
                    new RowDefinition{Height = 34, }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width = 74},
                    new ColumnDefinition{Width = GridLength.Star},
                    new ColumnDefinition{Width = GridLength.Auto}
                }
            };

            // InputTransparent lets taps fall through to the cell. A 46-unit circle centred in the
            // 74-unit column leaves 14 units on each side.
            Controls.RoundedButton iconBackground = new Controls.RoundedButton
            {
                InputTransparent = true,
                WidthRequest = 46,
                HeightRequest = 46,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(iconBackground, 0);
            iconBackground.SetBinding(VisualElement.BackgroundColorProperty, new Binding(path: "IconColor"));
            Grid.SetRowSpan(iconBackground, 2);
            grid.Children.Add(iconBackground);

            // Added after the backdrop so it draws on top of it, since later grid children render
            // above earlier ones in the same cell.
            CachedImage icon = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(icon, 0);
            icon.SetBinding(CachedImage.SourceProperty, new Binding(path: "Icon"));
            Grid.SetRowSpan(icon, 2);
            grid.Children.Add(icon);

            // If the style key is missing, FindResource yields null and the cast leaves the label
            // with its default style.
            Label title = new Label
            {
                AutomationId = "lblTitle",
                Style = (Style)FindResource("listTitleText")
            };
            Grid.SetColumn(title, 1);
            Grid.SetRow(title, 0);
            title.SetBinding(Label.TextProperty, new Binding("Title"));
            grid.Children.Add(title);

            // The 15-unit bottom margin lifts the subtitle within its 34-unit row, so it sits
            // closer to the title.
            StackLayout subtitleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 15),
                Spacing = 10
            };
            Grid.SetColumn(subtitleLayout, 1);
            Grid.SetRow(subtitleLayout, 1);

            Label subtitle = new Label
            {
                AutomationId = "lblSubtitle",
                Style = (Style)FindResource("listSubtitleText")
            };
            subtitle.SetBinding(Label.TextProperty, new Binding(path: "Subtitle"));
            subtitleLayout.Children.Add(subtitle);
            grid.Children.Add(subtitleLayout);

            StackLayout usageLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 15, 0)
            };
            Grid.SetColumn(usageLayout, 2);
            Grid.SetRowSpan(usageLayout, 2);
            // When ShowUsage is false the whole group hides, taking the trend icon, the value and
            // the unit with it.
            usageLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding(path: "ShowUsage"));

            CachedImage trendIcon = new CachedImage
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(trendIcon, 0);
            // The "." path passes the entire row item to the converter rather than a single
            // property.
            trendIcon.SetBinding(CachedImage.SourceProperty, new Binding(".", converter: (IValueConverter)FindResource("TrendIconConverter")));
            usageLayout.Children.Add(trendIcon);

            Label currentTotalValue = new Label
            {
                AutomationId = "lblCurrentTotalValue",
                Style = (Style)FindResource("listSubtitleText"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            currentTotalValue.SetBinding(Label.TextProperty, new Binding("EnergyUsage"));
            // The value and the unit share one converter on the same item, so both always get the
            // same colour.
            currentTotalValue.SetBinding(Label.TextColorProperty, new Binding(".", converter: (IValueConverter)FindResource("TrendColorConverter")));
            usageLayout.Children.Add(currentTotalValue);

            // The unit text is translated once, when the cell is built, and is not bound.
            Label currentTotalValueUnit = new Label
            {
                AutomationId = "lblCurrentTotalValueKWH",
                Text = (string)new TranslateExtension
                {
                    Text = "kWh"
                }.ProvideValue(null),
                Style = (Style)FindResource("listSubtitleText"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            currentTotalValueUnit.SetBinding(Label.TextColorProperty, new Binding(".", converter: (IValueConverter)FindResource("TrendColorConverter")));
            usageLayout.Children.Add(currentTotalValueUnit);

            grid.Children.Add(usageLayout);

            return new ViewCell
            {
                View = grid
            };
        }

        /// <summary>
        /// Looks up the page's resources first and then the application's; a key defined in both
        /// returns the page's entry.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out object value))
            {
                return value;
            }

            // The null-conditional guards against calls made when no Application instance exists.
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            // Returns null instead of throwing, so callers get a null style or converter when a
            // key is missing.
            return null;
        }
    }
}
