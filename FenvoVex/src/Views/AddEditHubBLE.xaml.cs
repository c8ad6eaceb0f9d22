/*
 * Builds a three-step hub setup page in code, whose step panels appear through view-model
 * visibility flags and send their step name to one shared next command.
 */
using FenvoVex.Common;
using FenvoVex.Controls;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Syncfusion.Maui.Buttons;

namespace FenvoVex.Views;

/// <summary>
/// AddEditHubBLE
/// </summary>
public partial class AddEditHubBLE : BaseContentPage
{
    private StackLayout mainLayout;
    private Grid grdHeader;

    public AddEditHubBLE(AddEditHubBLEViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    private void InitializeComponent()
    {
        mainLayout = new StackLayout { StyleId = "mainLayout", Style = GetStyle("mainLayout") };
        var pageLayout = new StackLayout { Style = GetStyle("fullHeightNoSpacing") };

        grdHeader = new Grid
        {
            StyleId = "grdHeader",
            Padding = new Thickness(14, 0, 14, 0),
            RowDefinitions = { new RowDefinition(new GridLength(60)) },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(24)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(24))
            }
        };

        // Header: back button
        var backButton = new Border
        {
            Style = GetStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        backButton.SetBinding(VisualElement.IsVisibleProperty, nameof(AddEditHubBLEViewModel.IsBackVisible));
        SemanticProperties.SetDescription(backButton, LanguageResources.BackButton);
        SemanticProperties.SetHint(backButton, LanguageResources.DoubleTapToActivate);
        var backTap = new TapGestureRecognizer();
        backTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AddEditHubBLEViewModel.BackCommand));
        backButton.GestureRecognizers.Add(backTap);
        var backImage = new Image
        {
            Source = ImageSource.FromFile("ic_back"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        AutomationProperties.SetExcludedWithChildren(backImage, true);
        backButton.Content = backImage;
        grdHeader.Children.Add(backButton);

        // Header: title
        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, nameof(AddEditHubBLEViewModel.Title));
        Grid.SetColumn(titleLabel, 1);
        titleLabel.Style = GetStyle("darkColorPageTitle");
        grdHeader.Children.Add(titleLabel);

        // Header: close button
        var closeButton = new Border
        {
            Style = GetStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(closeButton, 2);
        SemanticProperties.SetDescription(closeButton, LanguageResources.CloseButton);
        SemanticProperties.SetHint(closeButton, LanguageResources.DoubleTapToActivate);
        var closeTap = new TapGestureRecognizer();
        closeTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AddEditHubBLEViewModel.CloseCommand));
        closeButton.GestureRecognizers.Add(closeTap);
        var closeImage = new Image
        {
            Source = ImageSource.FromFile("ic_close"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        AutomationProperties.SetExcludedWithChildren(closeImage, true);
        closeButton.Content = closeImage;
        grdHeader.Children.Add(closeButton);

        pageLayout.Children.Add(grdHeader);

        // Step 0: enable location services
        var step0View = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        step0View.SetBinding(VisualElement.IsVisibleProperty, nameof(AddEditHubBLEViewModel.IsStep0Visible));
        var step0Scroll = new CustomScrollView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var step0Grid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(40, GridUnitType.Star)),
                new RowDefinition(new GridLength(60, GridUnitType.Star))
            }
        };
        var step0Image = new Image
        {
            Source = ImageSource.FromFile("gr_location"),
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 0, 0)
        };
        SemanticProperties.SetDescription(step0Image, LanguageResources.Image);
        step0Grid.Children.Add(step0Image);
        var step0Body = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(step0Body, 1);
        var step0Texts = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(35, 0, 35, 0),
            Spacing = 10
        };
        step0Texts.Children.Add(new Label
        {
            Text = LanguageResources.EnableLocationServices,
            Style = GetStyle("boldLightColorLabel"),
            HorizontalTextAlignment = TextAlignment.Center
        });
        step0Texts.Children.Add(new Label
        {
            Text = LanguageResources.EnableLocationServicesSetupDetail,
            Style = GetStyle("lightColorLabel"),
            HorizontalTextAlignment = TextAlignment.Center
        });
        step0Body.Children.Add(step0Texts);
        var step0ButtonLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var step0Button = new SfButton { Style = GetStyle("roundedSolidButton") };
        step0Button.SetBinding(SfButton.CommandProperty, nameof(AddEditHubBLEViewModel.NextCommand));
        step0Button.CommandParameter = "Step0";
        step0Button.WidthRequest = 200;
        SemanticProperties.SetDescription(step0Button, LanguageResources.NextButton);
        SemanticProperties.SetHint(step0Button, LanguageResources.DoubleTapToActivate);
        step0Button.Content = new DataTemplate(() => new StaticLabel { Text = LanguageResources.NextUppercase, Style = GetStyle("roundedSolidButtonLabel") });
        step0ButtonLayout.Children.Add(step0Button);
        step0Body.Children.Add(step0ButtonLayout);
        step0Grid.Children.Add(step0Body);
        step0Scroll.Content = step0Grid;
        step0View.Content = step0Scroll;
        pageLayout.Children.Add(step0View);

        // Step 1: press the hub's Bluetooth button
        var step1View = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        step1View.SetBinding(VisualElement.IsVisibleProperty, nameof(AddEditHubBLEViewModel.IsStep1Visible));
        var step1Scroll = new CustomScrollView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var step1Grid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(40, GridUnitType.Star)),
                new RowDefinition(new GridLength(60, GridUnitType.Star))
            }
        };
        var step1Image = new Image
        {
            Source = ImageSource.FromFile("gr_hub_discovery"),
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 0, 0)
        };
        SemanticProperties.SetDescription(step1Image, LanguageResources.Image);
        step1Grid.Children.Add(step1Image);
        var step1Body = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(step1Body, 1);
        var step1Texts = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(35, 0, 35, 0),
            Spacing = 10
        };
        step1Texts.Children.Add(new Label
        {
            Text = LanguageResources.BLEBeforeYouBeginTitle,
            Style = GetStyle("boldLightColorLabel"),
            HorizontalTextAlignment = TextAlignment.Center
        });
        var step1Detail = new Label();
        step1Detail.SetBinding(Label.TextProperty, nameof(AddEditHubBLEViewModel.Step1Detail));
        step1Detail.Style = GetStyle("lightColorLabel");
        step1Detail.HorizontalTextAlignment = TextAlignment.Center;
        step1Texts.Children.Add(step1Detail);
        step1Body.Children.Add(step1Texts);
        var step1ButtonLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var step1Button = new SfButton { WidthRequest = 308, Style = GetStyle("roundedSolidButton"), CommandParameter = "Step1" };
        step1Button.SetBinding(SfButton.CommandProperty, nameof(AddEditHubBLEViewModel.NextCommand));
        SemanticProperties.SetDescription(step1Button, LanguageResources.IPressedTheBluetoohButtonUppercase);
        SemanticProperties.SetHint(step1Button, LanguageResources.DoubleTapToActivate);
        step1Button.Content = new DataTemplate(() => new StaticLabel { Text = LanguageResources.NextUppercase, Style = GetStyle("roundedSolidButtonLabel") });
        step1ButtonLayout.Children.Add(step1Button);
        step1Body.Children.Add(step1ButtonLayout);
        step1Grid.Children.Add(step1Body);
        step1Scroll.Content = step1Grid;
        step1View.Content = step1Scroll;
        pageLayout.Children.Add(step1View);

        // Step 2: wait for the lights
        var step2View = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        step2View.SetBinding(VisualElement.IsVisibleProperty, nameof(AddEditHubBLEViewModel.IsStep2Visible));
        var step2Scroll = new CustomScrollView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var step2Grid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(40, GridUnitType.Star)),
                new RowDefinition(new GridLength(60, GridUnitType.Star))
            }
        };
        var step2Image = new Image
        {
            Source = ImageSource.FromFile("gr_hub_wait"),
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(0, 0, 0, 0)
        };
        SemanticProperties.SetDescription(step2Image, LanguageResources.Image);
        step2Grid.Children.Add(step2Image);
        var step2Body = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(step2Body, 1);
        var step2Texts = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(35, 0, 35, 0),
            Spacing = 10
        };
        step2Texts.Children.Add(new Label
        {
            Text = LanguageResources.WaitForTheLightsUppercase,
            Style = GetStyle("boldLightColorLabel"),
            HorizontalTextAlignment = TextAlignment.Center
        });
        step2Texts.Children.Add(new Label
        {
            Text = LanguageResources.WaitForTheLightsBLEDetail,
            Style = GetStyle("lightColorLabel"),
            HorizontalTextAlignment = TextAlignment.Center
        });
        var lightsImage = new Image
        {
            Source = ImageSource.FromFile("gr_lights"),
            Margin = new Thickness(0, 10, 0, 0),
            Aspect = Aspect.AspectFit,
            HorizontalOptions = LayoutOptions.Center
        };
        SemanticProperties.SetDescription(lightsImage, LanguageResources.Image);
        step2Texts.Children.Add(lightsImage);
        var notBlueLabel = new Label
        {
            Text = LanguageResources.HelpMyLightIsNotBlue,
            HeightRequest = 55,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Style = GetStyle("boldColouredHyperlink")
        };
        SemanticProperties.SetDescription(notBlueLabel, LanguageResources.HelpMyLightIsNotBlue);
        SemanticProperties.SetHint(notBlueLabel, LanguageResources.ButtonDoubleTapToActivate);
        var notBlueTap = new TapGestureRecognizer();
        notBlueTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(AddEditHubBLEViewModel.MyLightIsNotBlueCommand));
        notBlueLabel.GestureRecognizers.Add(notBlueTap);
        step2Texts.Children.Add(notBlueLabel);
        step2Body.Children.Add(step2Texts);
        var step2ButtonLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var step2Button = new SfButton { WidthRequest = 308, Style = GetStyle("roundedSolidButton") };
        step2Button.SetBinding(SfButton.CommandProperty, nameof(AddEditHubBLEViewModel.NextCommand));
        step2Button.CommandParameter = "Step2";
        SemanticProperties.SetDescription(step2Button, LanguageResources.YesTheLightIsSolidBlueUppercase);
        SemanticProperties.SetHint(step2Button, LanguageResources.ButtonDoubleTapToActivate);
        step2Button.Content = new DataTemplate(() => new StaticLabel { Text = LanguageResources.NextUppercase, Style = GetStyle("roundedSolidButtonLabel") });
        step2ButtonLayout.Children.Add(step2Button);
        step2Body.Children.Add(step2ButtonLayout);
        step2Grid.Children.Add(step2Body);
        step2Scroll.Content = step2Grid;
        step2View.Content = step2Scroll;
        pageLayout.Children.Add(step2View);

        mainLayout.Children.Add(pageLayout);
        Content = mainLayout;
    }

    /// <summary>
    /// Looks styles up in the app-wide resources by key, so each key must exist there.
    /// </summary>
    private static Style GetStyle(string key) => (Style)Application.Current.Resources[key];
}
