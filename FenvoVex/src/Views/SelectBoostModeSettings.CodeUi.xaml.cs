/*
 * Builds the boost-mode page in code: a gradient header with a close button, a carousel bound
 * two-way to SelectedTemperatureIndex, five duration circles whose highlight and text color follow
 * SelectedDuration, and cancel and boost buttons, each wired to a view-model command by binding
 * path.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using FenvoVex.Converters;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Carousel;

namespace FenvoVex.Views;

public partial class SelectBoostModeSettings : BaseContentPage
{
    private SfCarousel carousel;

    public SelectBoostModeSettings(SelectBoostModeSettingsViewModel vm) : base(vm)
    {
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        var boostDurationToTextColorConverter = new CompareToColorConverter();
        Resources = new ResourceDictionary
        {
            { "NegateBooleanConverter", new InvertedBoolConverter() },
            { "BoostDurationToTextColorConverter", boostDurationToTextColorConverter }
        };
        SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor", BindingMode.TwoWay));

        var startStop = new GradientStop { Offset = 0.1f };
        startStop.SetBinding(GradientStop.ColorProperty, "StartColor");
        var endStop = new GradientStop { Offset = 1f };
        endStop.SetBinding(GradientStop.ColorProperty, "EndColor");
        var background = new LinearGradientBrush();
        background.GradientStops.Add(startStop);
        background.GradientStops.Add(endStop);

        var rootGrid = new Grid
        {
            RowSpacing = 0,
            Padding = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Background = background,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(60)),
                new RowDefinition(GridLength.Star)
            }
        };

        // Header with title and close button
        var headerGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(14, 0, 14, 0),
            RowSpacing = 0,
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(24)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(24))
            }
        };

        var titleLabel = new Label
        {
            Text = LanguageResources.Boost,
            Style = FindStyle("whiteColorPageTitle"),
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(titleLabel, 1);
        headerGrid.Children.Add(titleLabel);

        var closeIcon = new Image
        {
            Source = ImageSource.FromFile("ic_close"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        AutomationProperties.SetExcludedWithChildren(closeIcon, true);
        closeIcon.Behaviors.Add(new IconTintColorBehavior { TintColor = Colors.White });

        var closeButton = new Border
        {
            Style = FindStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0),
            Margin = new Thickness(0, 0, 0, 0),
            Content = closeIcon
        };
        Grid.SetColumn(closeButton, 2);
        SemanticProperties.SetDescription(closeButton, LanguageResources.CloseButton);
        SemanticProperties.SetHint(closeButton, LanguageResources.DoubleTapToActivate);
        closeButton.GestureRecognizers.Add(CreateTapGesture("CancelCommand"));
        headerGrid.Children.Add(closeButton);

        rootGrid.Children.Add(headerGrid);

        // Body
        var bodyGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0),
            RowSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(300))
            }
        };
        Grid.SetRow(bodyGrid, 1);

        var temperatureOuterGrid = new Grid
        {
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowSpacing = 0,
            RowDefinitions = { new RowDefinition(GridLength.Star) }
        };

        var temperatureGrid = new Grid
        {
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            RowSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };

        var temperatureLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            Text = LanguageResources.SelectABoostModeTemperature,
            Style = FindStyle("whiteColorLabel"),
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };
        temperatureGrid.Children.Add(temperatureLabel);

        var carouselGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(0)
        };
        Grid.SetRow(carouselGrid, 1);

        carousel = new SfCarousel
        {
            AutomationId = "carousel",
            SelectedItemOffset = 100,
            ScaleOffset = 1f,
            Offset = 100f,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        carousel.SetBinding(SfCarousel.ItemsSourceProperty, "CollectionOfItems");
        carousel.SelectionChanged += carousel_SelectionChanged;
        carousel.SetBinding(SfCarousel.SelectedIndexProperty, new Binding("SelectedTemperatureIndex", BindingMode.TwoWay));
        carousel.ItemWidth = 130;
        carousel.ItemHeight = 130;
        carousel.RotationAngle = 0;
        carouselGrid.Children.Add(carousel);

        temperatureGrid.Children.Add(carouselGrid);
        temperatureOuterGrid.Children.Add(temperatureGrid);
        bodyGrid.Children.Add(temperatureOuterGrid);

        // Duration panel and bottom buttons
        var bottomStack = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0),
            Spacing = 8
        };
        Grid.SetRow(bottomStack, 1);

        var durationStack = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(15, 31, 15, 0),
            BackgroundColor = Colors.White
        };

        var durationTitleStack = new StackLayout
        {
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 31,
            Padding = new Thickness(0)
        };

        var durationTitleLabel = new Label
        {
            Text = LanguageResources.BoostDuration,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = FindStyle("darkColorLabel"),
            FontAttributes = FontAttributes.Bold
        };
        durationTitleStack.Children.Add(durationTitleLabel);

        var durationSubtitleLabel = new Label
        {
            Text = LanguageResources.BoostDurationSubtitle,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = FindStyle("darkColorLabel")
        };
        durationTitleStack.Children.Add(durationSubtitleLabel);
        durationStack.Children.Add(durationTitleStack);

        var durationGrid = new Grid
        {
            Padding = new Thickness(0),
            ColumnSpacing = 12,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            RowDefinitions = { new RowDefinition(new GridLength(46)) }
        };

        string[] durationTexts =
        {
            LanguageResources.Duration30Mins,
            LanguageResources.Duration1Hour,
            LanguageResources.Duration2Hours,
            LanguageResources.Duration3Hours,
            LanguageResources.Duration4Hours
        };

        for (int index = 0; index < durationTexts.Length; index++)
        {
            durationGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(46)));
        }

        // Highlight circles shown behind the selected duration
        for (int index = 0; index < durationTexts.Length; index++)
        {
            var highlight = new Border
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                Stroke = Brush.Transparent,
                WidthRequest = 46,
                HeightRequest = 46,
                BackgroundColor = Colors.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true,
                StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(23) }
            };
            Grid.SetColumn(highlight, index);
            AutomationProperties.SetExcludedWithChildren(highlight, true);

            var selectedTrigger = new DataTrigger(typeof(Border))
            {
                Binding = new Binding("SelectedDuration"),
                Value = index.ToString()
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Color.FromArgb("#FFC81C5D")
            });
            highlight.Triggers.Add(selectedTrigger);

            durationGrid.Children.Add(highlight);
        }

        // Duration texts
        for (int index = 0; index < durationTexts.Length; index++)
        {
            var durationLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                Style = FindStyle("darkColorLabel"),
                HorizontalOptions = LayoutOptions.Center,
                Text = durationTexts[index],
                FontSize = 13
            };
            Grid.SetColumn(durationLabel, index);
            durationLabel.SetBinding(Label.TextColorProperty, new Binding(
                "SelectedDuration",
                converter: boostDurationToTextColorConverter,
                converterParameter: index.ToString()));
            AutomationProperties.SetExcludedWithChildren(durationLabel, true);

            durationGrid.Children.Add(durationLabel);
        }

        // Tap areas selecting a duration
        for (int index = 0; index < durationTexts.Length; index++)
        {
            var durationButton = new Border
            {
                Style = FindStyle("transparentFrame"),
                WidthRequest = 46,
                HeightRequest = 38,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(durationButton, index);
            SemanticProperties.SetDescription(durationButton, durationTexts[index]);
            SemanticProperties.SetHint(durationButton, LanguageResources.ButtonDoubleTapToActivate);
            durationButton.GestureRecognizers.Add(CreateTapGesture("DurationSelectedCommand", index.ToString()));

            durationGrid.Children.Add(durationButton);
        }

        durationStack.Children.Add(durationGrid);
        bottomStack.Children.Add(durationStack);

        var buttonsGrid = new Grid
        {
            Padding = new Thickness(0),
            ColumnSpacing = 0,
            HeightRequest = 56,
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            InputTransparent = false,
            BackgroundColor = Colors.White,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(3)),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var cancelLabel = new Label
        {
            Text = LanguageResources.Cancel,
            Style = FindStyle("popupButtonLabel")
        };
        Grid.SetColumn(cancelLabel, 0);
        SemanticProperties.SetDescription(cancelLabel, LanguageResources.Cancel);
        SemanticProperties.SetHint(cancelLabel, LanguageResources.ButtonDoubleTapToActivate);
        cancelLabel.GestureRecognizers.Add(CreateTapGesture("CancelCommand"));
        buttonsGrid.Children.Add(cancelLabel);

        var boostLabel = new Label
        {
            Text = LanguageResources.Boost,
            Style = FindStyle("boldPurpleContextBottomButtonLabel")
        };
        Grid.SetColumn(boostLabel, 2);
        SemanticProperties.SetDescription(boostLabel, LanguageResources.Boost);
        SemanticProperties.SetHint(boostLabel, LanguageResources.ButtonDoubleTapToActivate);
        boostLabel.GestureRecognizers.Add(CreateTapGesture("ConfirmBoostCommand"));
        buttonsGrid.Children.Add(boostLabel);

        bottomStack.Children.Add(buttonsGrid);
        bodyGrid.Children.Add(bottomStack);
        rootGrid.Children.Add(bodyGrid);

        Content = rootGrid;
    }

    /// <summary>
    /// Looks in the page resources first, then in the application's; a missing key or a non-Style
    /// value gives null.
    /// </summary>
    private Style? FindStyle(string key)
    {
        if (Resources.TryGetValue(key, out var pageValue))
        {
            return pageValue as Style;
        }

        object? appValue = null;
        Application.Current?.Resources.TryGetValue(key, out appValue);
        return appValue as Style;
    }

    private static TapGestureRecognizer CreateTapGesture(string commandPath, string? commandParameter = null)
    {
        var tapGesture = new TapGestureRecognizer();
        tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        if (commandParameter != null)
        {
            // The parameter is the duration's column index as text, for example "2", the same form
            // the highlight trigger and color converter compare against.
            tapGesture.CommandParameter = commandParameter;
        }

        return tapGesture;
    }
    
    /// <summary>
    /// Sends the carousel's new index to the view model, which reads it as the temperature position.
    /// </summary>
    private void carousel_SelectionChanged(object? sender, Syncfusion.Maui.Core.Carousel.SelectionChangedEventArgs e)
    {
        if (BindingContext is SelectBoostModeSettingsViewModel vm)
        {
            // Runs alongside the two-way SelectedIndex binding; index 3 is sent as "3".
            vm.TemperatureChangedCommand?.Execute(e.CurrentIndex.ToString());
        }
    }
}
