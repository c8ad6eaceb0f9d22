/*
 * Code-behind for the main page's notifications tab, plus the code that builds the visual cell for
 * each notification row. The nested template class is created with the tab as its owner. Each call
 * to LoadDataTemplate builds a new cell whose per-row bindings read the notification item. The
 * delete-mode and options-command bindings instead point at the owner's notificationsTab element,
 * so they read the page-level BindingContext. Converters and styles are found by key through
 * FindResource, which searches the owner's element tree before the application's resources.
 */
namespace FenvoVex.Views;

using FenvoVex.Controls;
using FenvoVex.Model;
using FenvoVex.Resx;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Buttons;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainPage_NotificationsTab : StackLayout
{
    public MainPage_NotificationsTab()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Keeps the tab as owner so that the cells it builds can bind against the tab's context and
    /// resolve resources from the tab's element tree.
    /// </summary>
    private sealed class NotificationItemTemplate
    {
        private readonly MainPage_NotificationsTab owner;

        public NotificationItemTemplate(MainPage_NotificationsTab owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Builds one row and returns it as a CustomViewCell wrapping an outer grid, which holds
        /// the content grid and the options button. Every element is created fresh on each call, so
        /// no row shares view instances with another.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var selectionImage = new Image
            {
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };
            // The item's IsSelected flag goes through the converter to choose the radio image, so
            // the picture follows selection changes.
            selectionImage.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: (IValueConverter)this.FindResource("SelectedToRadioButtonConverter")));
            selectionImage.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);

            var selectionLayout = new StackLayout
            {
                Padding = new Thickness(0),
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.CenterAndExpand,
            };
            // The source is the tab, not the item, so "BindingContext.InDeleteMode" reads the
            // page's flag. The selection column shows on every row only while delete mode is on.
            selectionLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.InDeleteMode", source: this.owner.notificationsTab));
            selectionLayout.Children.Add(selectionImage);

            // A corner radius of 23 on a 45 by 45 box is just over half the side (22.5), which
            // draws the avatar background as a circle.
            var initialBorder = new Border
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Stroke = Brush.Transparent,
                WidthRequest = 45,
                HeightRequest = 45,
                BackgroundColor = Color.FromRgb(242, 242, 246),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(23) },
            };
            Grid.SetColumn(initialBorder, 1);
            // The avatar circle and its initial bind IsSystem through the negating converter,
            // while the system logo binds IsSystem directly. All three sit in column 1, so one
            // shows while the other is hidden.
            initialBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSystem", converter: (IValueConverter)this.FindResource("NegateBooleanConverter")));
            initialBorder.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);

            var initialLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetColumn(initialLabel, 1);
            initialLabel.SetBinding(Label.TextProperty, new Binding("Initial"));
            initialLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSystem", converter: (IValueConverter)this.FindResource("NegateBooleanConverter")));
            initialLabel.Style = (Style)this.FindResource("smallInitialLabel");
            initialLabel.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);

            var systemLogo = new Image
            {
                Source = ImageSource.FromFile("message_logo"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                WidthRequest = 60,
                HeightRequest = 60,
            };
            Grid.SetColumn(systemLogo, 1);
            systemLogo.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSystem"));
            systemLogo.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);

            // Tail truncation keeps long text to one line in the star column, so the date column
            // is not pushed out of view.
            var textLabel = new Label
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                Style = (Style)this.FindResource("listSubtitleText"),
            };
            textLabel.SetBinding(Label.TextProperty, new Binding("ListDisplayedText"));
            textLabel.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);

            var textLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 0, 0, 0),
            };
            Grid.SetColumn(textLayout, 2);
            textLayout.Children.Add(textLabel);

            var dateLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = (Style)this.FindResource("darkColorLabel"),
            };
            // Shows CreatedOn as relative time-ago text, and colours the date by the item's IsRead
            // state.
            dateLabel.SetBinding(Label.TextProperty, new Binding("CreatedOn", converter: (IValueConverter)this.FindResource("DateTimeToTimeAgoConverter")));
            dateLabel.SetBinding(Label.TextColorProperty, new Binding("IsRead", converter: (IValueConverter)this.FindResource("NotificationReadDateColorConverter")));
            dateLabel.LineBreakMode = LineBreakMode.NoWrap;
            dateLabel.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);

            var dateLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
            };
            Grid.SetColumn(dateLayout, 3);
            dateLayout.Children.Add(dateLabel);

            // The single row is fixed at 68, which leaves room for the 60 by 60 system logo.
            // Column 0 sizes to the selection layout, column 1 is a fixed 60 for the avatar or
            // logo, column 2 takes the remaining width for the text, and column 3 sizes to the
            // date.
            var contentGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnSpacing = 3,
                Padding = new Thickness(0, 0, 0, 0),
                RowDefinitions =
                {
                    new RowDefinition(new GridLength(68)),
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(60)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto),
                },
            };
            // Background follows the read state. The outer grid uses the same converter, so the
            // options area matches the content.
            contentGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsRead", converter: (IValueConverter)this.FindResource("NotificationReadToColorConverter")));
            SemanticProperties.SetHint(contentGrid, LanguageResources.DoubleTapToActivate);
            // The spoken description places ListDisplayedText and the raw CreatedOn value directly
            // after one another. It does not use the time-ago text shown on screen.
            contentGrid.SetBinding(SemanticProperties.DescriptionProperty, new MultiBinding
            {
                StringFormat = "{0}{1}",
                Bindings =
                {
                    new Binding("ListDisplayedText"),
                    new Binding("CreatedOn"),
                },
            });
            // selectionLayout has no column set, so it defaults to column 0.
            contentGrid.Children.Add(selectionLayout);
            contentGrid.Children.Add(initialBorder);
            contentGrid.Children.Add(initialLabel);
            contentGrid.Children.Add(systemLogo);
            contentGrid.Children.Add(textLayout);
            contentGrid.Children.Add(dateLayout);

            var optionsTap = new TapGestureRecognizer();
            // The command comes from the page's context, and the "." parameter passes the bound
            // notification itself, so the command knows which row was tapped.
            optionsTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.NotificationOptionsCommand", source: this.owner.notificationsTab));
            optionsTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

            var optionsImage = new Image
            {
                Source = ImageSource.FromFile("ic_small_dots"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 0, 0),
            };
            optionsImage.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);

            var optionsBorder = new Border
            {
                Style = (Style)this.FindResource("transparentFrame"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = 50,
                Padding = new Thickness(0),
            };
            // This is the inverse of the selection column: the options button hides while delete
            // mode is on.
            optionsBorder.SetBinding(VisualElement.IsVisibleProperty, new Binding("BindingContext.InDeleteMode", converter: (IValueConverter)this.FindResource("NegateBooleanConverter"), source: this.owner.notificationsTab));
            // Column 1 here belongs to rowGrid, not contentGrid. The button sits to the right of
            // the whole content area, and contentGrid stays in column 0 by default.
            Grid.SetColumn(optionsBorder, 1);
            SemanticProperties.SetDescription(optionsBorder, LanguageResources.Options);
            SemanticProperties.SetHint(optionsBorder, LanguageResources.ButtonDoubleTapToActivate);
            optionsBorder.GestureRecognizers.Add(optionsTap);
            optionsBorder.Content = optionsImage;

            var rowGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto),
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 0, 0, 0),
            };
            rowGrid.SetBinding(VisualElement.BackgroundColorProperty, new Binding("IsRead", converter: (IValueConverter)this.FindResource("NotificationReadToColorConverter")));
            rowGrid.SetValue(AutomationProperties.ExcludedWithChildrenProperty, true);
            rowGrid.Children.Add(contentGrid);
            rowGrid.Children.Add(optionsBorder);

            return new CustomViewCell
            {
                View = rowGrid,
            };
        }

        /// <summary>
        /// Returns the resource for a key, or null when the key is not found along the owner's
        /// ancestors and there is no current application.
        /// </summary>
        private object FindResource(string key)
        {
            // Walks from the owning tab up through its parents, so the nearest dictionary defining
            // the key wins over one further up.
            for (Element element = this.owner; element != null; element = element.Parent)
            {
                // Only VisualElement ancestors have their Resources checked here; any other
                // ancestor is passed over on the way up.
                if (element is VisualElement visual && visual.Resources.TryGetValue(key, out object value))
                {
                    return value;
                }
            }

            // Falls back to the application-wide dictionary. The null-conditional yields null when
            // Application.Current is null.
            return Application.Current?.Resources[key];
        }
    }
}
