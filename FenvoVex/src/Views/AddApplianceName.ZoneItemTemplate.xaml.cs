/*
 * Builds in code the row template for the zone list on the AddApplianceName page, and looks up
 * styles and converters by key. Each row is a CustomViewCell holding a grid with two 34-unit rows,
 * so each row is 68 units tall. The icon sits in the 74-unit first column across both rows, with
 * the zone name on top and the sub text below in the star column. Row parts bind to the item's
 * ZoneName, ZoneSubText, Icon and IconColor. Three icon elements bind to the page's
 * RedesignFeatureEnabled flag, so either a coloured circle with a plain icon or a tinted icon is
 * shown.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using FenvoVex.Converters;
using FenvoVex.Controls;
using FenvoVex.Model;
using FenvoVex.Resx;
using CommunityToolkit.Maui.Behaviors;
using FenvoVex.ViewModels;

namespace FenvoVex.Views
{
    public partial class AddApplianceName : BaseContentPage
    {
        private DataTemplate CreateZoneItemTemplate()
        {
            // The factory runs for every cell the list creates, so each row gets its own elements
            // and its own tint behavior.
            return new DataTemplate(() =>
            {
                var cell = new CustomViewCell();

                var grid = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = new Color(1f, 1f, 1f, 1f),
                    RowSpacing = 0,
                    RowDefinitions =
                    {
                        new RowDefinition(new GridLength(34)),
                        new RowDefinition(new GridLength(34))
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(new GridLength(74)),
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };
                SemanticProperties.SetHint(grid, LanguageResources.DoubleTapToSelect);
                // The grid is the one element screen readers announce, since every child is
                // excluded. A name of "Kitchen" with sub text "2 devices" is read as "Kitchen 2
                // devices".
                grid.SetBinding(SemanticProperties.DescriptionProperty, new MultiBinding
                {
                    StringFormat = "{0} {1}",
                    Bindings =
                    {
                        new Binding("ZoneName"),
                        new Binding("ZoneSubText")
                    }
                });

                var iconBackground = new Border
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(0),
                    Stroke = Brush.Transparent,
                    InputTransparent = true,
                    WidthRequest = 46,
                    HeightRequest = 46,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(23) }
                };
                // Setting source to the page makes the path resolve against the page's
                // BindingContext rather than the row item. The negating converter shows the circle
                // only while the redesign flag is false.
                iconBackground.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "BindingContext.RedesignFeatureEnabled",
                    converter: (IValueConverter)FindResource("NegateBooleanConverter"),
                    source: this));
                iconBackground.SetBinding(VisualElement.BackgroundColorProperty, "IconColor");
                // Spanning both rows centres the 46-unit circle vertically in the 68-unit row, and
                // the 74-unit column leaves 14 units on each side.
                Grid.SetRowSpan(iconBackground, 2);
                AutomationProperties.SetExcludedWithChildren(iconBackground, true);
                grid.Children.Add(iconBackground);

                var legacyIcon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // This uses the same negated binding as the circle. It is added after the circle,
                // so it draws on top of it in the same cell.
                legacyIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "BindingContext.RedesignFeatureEnabled",
                    converter: (IValueConverter)FindResource("NegateBooleanConverter"),
                    source: this));
                legacyIcon.SetBinding(Image.SourceProperty, "Icon");
                Grid.SetRowSpan(legacyIcon, 2);
                AutomationProperties.SetExcludedWithChildren(legacyIcon, true);
                grid.Children.Add(legacyIcon);

                var icon = new Image
                {
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                // With no converter, this icon is visible exactly when the circle and legacy icon
                // are hidden.
                icon.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    "BindingContext.RedesignFeatureEnabled",
                    source: this));
                icon.SetBinding(Image.SourceProperty, "Icon");
                Grid.SetRowSpan(icon, 2);
                AutomationProperties.SetExcludedWithChildren(icon, true);
                // In the redesign, IconColor tints the icon itself instead of filling the circle
                // behind it.
                var tintBehavior = new IconTintColorBehavior();
                tintBehavior.SetBinding(IconTintColorBehavior.TintColorProperty, "IconColor");
                icon.Behaviors.Add(tintBehavior);
                grid.Children.Add(icon);

                var titleLabel = new Label
                {
                    Style = (Style)FindResource("listTitleText"),
                    Margin = new Thickness(0, 0, 0, 2)
                };
                Grid.SetColumn(titleLabel, 1);
                Grid.SetRow(titleLabel, 0);
                titleLabel.SetBinding(Label.TextProperty, "ZoneName");
                AutomationProperties.SetExcludedWithChildren(titleLabel, true);
                grid.Children.Add(titleLabel);

                // The sub text sits in a stack in row 1, with a 2-unit top margin that mirrors the
                // title's 2-unit bottom margin.
                var subtitleStack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, 2, 0, 0),
                    Spacing = 10
                };
                Grid.SetColumn(subtitleStack, 1);
                Grid.SetRow(subtitleStack, 1);

                var subtitleLabel = new Label
                {
                    Style = (Style)FindResource("listSubtitleText")
                };
                subtitleLabel.SetBinding(Label.TextProperty, "ZoneSubText");
                AutomationProperties.SetExcludedWithChildren(subtitleLabel, true);
                subtitleStack.Children.Add(subtitleLabel);
                grid.Children.Add(subtitleStack);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Looks in the page's own resources first and then the application's, so a page entry
        /// overrides an app-wide one with the same key. It returns null if neither has the key.
        /// </summary>
        private object FindResource(string key)
        {
            // The page's Resources dictionary is checked for null before it is read.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
