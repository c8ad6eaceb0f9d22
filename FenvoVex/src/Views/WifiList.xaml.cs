/*
 * Builds the Wi-Fi list page entirely in code and binds its labels, list and tap commands to
 * data-context properties by name. Page resources are assigned before any FindStyle call, so local
 * keys resolve first.
 */
using FenvoVex.ViewModels;
using FenvoVex.Helpers;
using FenvoVex.Common;
using FenvoVex.Common.Enums;
using FenvoVex.Controls;
using FenvoVex.Converters;
using FenvoVex.Resx;
using CommunityToolkit.Maui.Extensions;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WifiList : BaseContentPage
{
    private WifiList Page;
    private StackLayout mainLayout;
    private Image icoRefresh;
    private ActivityIndicator busyindicator1;

    public WifiList()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The refresh icon and busy indicator share header column 2, both bound to IsRefreshing with
    /// opposite converter parameters.
    /// </summary>
    private void InitializeComponent()
    {
        Page = this;

        var booleanToOpacityConverter = new BooleanToOpacityConverter();
        var resources = new ResourceDictionary();
        resources.Add("NegateBooleanConverter", new CommunityToolkit.Maui.Converters.InvertedBoolConverter());
        resources.Add("ItemTappedEventArgsConverter", new CommunityToolkit.Maui.Converters.ItemTappedEventArgsConverter());
        resources.Add("BooleanToOpacityConverter", booleanToOpacityConverter);
        resources.Add("WifiFrequencyConverter", new WifiFrequencyConverter
        {
            FrequencyTwoG = LanguageResources.Frequency2_4,
            FrequencyFiveG = LanguageResources.Frequency5_0
        });
        resources.Add("BoolToSemiOpacityConverter", new BooleanToOpacityConverter
        {
            TrueOpacity = 1f,
            FalseOpacity = 0.5f
        });
        resources.Add("SignalStrengthConverter", new SignalStrengthConverter());
        Resources = resources;

        mainLayout = new StackLayout
        {
            Style = FindStyle("mainLayout")
        };

        var contentLayout = new StackLayout
        {
            Style = FindStyle("fullHeightNoSpacing")
        };

        // Header with back button, title and refresh button
        var header = new Grid
        {
            Padding = new Thickness(14, 0, 14, 0)
        };
        header.RowDefinitions.Add(new RowDefinition(new GridLength(60)));
        header.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(24)));
        header.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        header.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(24)));

        var backButton = new Border
        {
            Style = FindStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        SemanticProperties.SetDescription(backButton, LanguageResources.BackButton);
        SemanticProperties.SetHint(backButton, LanguageResources.DoubleTapToActivate);
        var backTap = new TapGestureRecognizer();
        backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
        backButton.GestureRecognizers.Add(backTap);
        backButton.Content = new Image
        {
            Source = ImageSource.FromFile("ic_back"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        header.Children.Add(backButton);

        var title = new Label
        {
            Text = LanguageResources.WiFiList,
            Style = FindStyle("darkColorPageTitle")
        };
        Grid.SetColumn(title, 1);
        header.Children.Add(title);

        var refreshButton = new Border
        {
            Style = FindStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(refreshButton, 2);
        refreshButton.SetBinding(VisualElement.OpacityProperty, new Binding("IsRefreshing", converter: booleanToOpacityConverter, converterParameter: "True"));
        SemanticProperties.SetDescription(refreshButton, LanguageResources.RefreshButton);
        SemanticProperties.SetHint(refreshButton, LanguageResources.DoubleTapToActivate);
        var refreshTap = new TapGestureRecognizer();
        refreshTap.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshCommand");
        refreshButton.GestureRecognizers.Add(refreshTap);
        icoRefresh = new Image
        {
            Source = ImageSource.FromFile("ic_refresh"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        AutomationProperties.SetExcludedWithChildren(icoRefresh, true);
        refreshButton.Content = icoRefresh;
        header.Children.Add(refreshButton);

        busyindicator1 = new ActivityIndicator
        {
            Style = FindStyle("ActivityIndicator"),
            Color = Color.FromArgb("#282831"),
            HeightRequest = 20,
            WidthRequest = 20
        };
        Grid.SetColumn(busyindicator1, 2);
        busyindicator1.SetBinding(ActivityIndicator.IsRunningProperty, "IsRefreshing");
        busyindicator1.SetBinding(VisualElement.OpacityProperty, new Binding("IsRefreshing", converter: booleanToOpacityConverter, converterParameter: "False"));
        AutomationProperties.SetExcludedWithChildren(busyindicator1, true);
        header.Children.Add(busyindicator1);

        contentLayout.Children.Add(header);

        var pageScrollView = new CustomScrollView
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        var bodyGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Auto)),
            Padding = new Thickness(0)
        };

        // Status text and link to the device Wi-Fi settings
        var statusLayout = new StackLayout
        {
            Padding = new Thickness(30, 20, 30, 20),
            HorizontalOptions = LayoutOptions.Center
        };

        var subtitle = new Label
        {
            Style = FindStyle("lightColorLabel"),
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
        subtitle.SetBinding(Label.TextProperty, "Subtitle");
        subtitle.SetBinding(Label.TextColorProperty, "SubtitleColor");
        statusLayout.Children.Add(subtitle);

        var settingsLink = new Label
        {
            Text = LanguageResources.OpenWiFiSettings,
            HeightRequest = 55,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Style = FindStyle("boldColouredHyperlink")
        };
        settingsLink.SetBinding(VisualElement.IsVisibleProperty, "ShowSettingsLink");
        SemanticProperties.SetDescription(settingsLink, LanguageResources.OpenWiFiSettings);
        SemanticProperties.SetHint(settingsLink, LanguageResources.ButtonDoubleTapToActivate);
        var settingsTap = new TapGestureRecognizer();
        settingsTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenWiFiSettingsCommand");
        settingsLink.GestureRecognizers.Add(settingsTap);
        statusLayout.Children.Add(settingsLink);

        bodyGrid.Children.Add(statusLayout);

        // List of found networks
        var networksContainer = new StackLayout
        {
            Padding = new Thickness(0),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(networksContainer, 1);

        var networksScrollView = new CustomScrollView
        {
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        networksScrollView.SetBinding(VisualElement.IsVisibleProperty, "IsWiFiEnabled");

        var networksList = new StackLayout
        {
            Spacing = 0,
            Padding = new Thickness(0, 0, 0, 0),
            BackgroundColor = Color.FromArgb("#F2F2F6"),
            VerticalOptions = LayoutOptions.Start
        };
        networksList.SetBinding(BindableLayout.ItemsSourceProperty, "WiFiNetworks");
        BindableLayout.SetItemTemplate(networksList, new DataTemplate(LoadWifiNetworkTemplate));

        networksScrollView.Content = networksList;
        networksContainer.Children.Add(networksScrollView);
        bodyGrid.Children.Add(networksContainer);

        var notListedLayout = new StackLayout
        {
            Spacing = 15,
            Padding = new Thickness(30, 15, 30, 10)
        };
        Grid.SetRow(notListedLayout, 2);

        var notListedLabel = new Label
        {
            Text = LanguageResources.IfYourNetworkIsNotListedEnterItManually,
            Style = FindStyle("darkColorLabel"),
            HorizontalTextAlignment = TextAlignment.Center,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        notListedLayout.Children.Add(notListedLabel);
        bodyGrid.Children.Add(notListedLayout);

        pageScrollView.Content = bodyGrid;
        contentLayout.Children.Add(pageScrollView);

        // Manual entry link at the bottom
        var manualEntryLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.End,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 15,
            Padding = new Thickness(30, 15, 30, 10)
        };

        var manualEntryLink = new Label
        {
            Text = LanguageResources.EnterNetworkNameManually,
            HeightRequest = 55,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalTextAlignment = TextAlignment.Center,
            Style = FindStyle("boldColouredHyperlink")
        };
        SemanticProperties.SetDescription(manualEntryLink, LanguageResources.SkipToManualEnterButton);
        SemanticProperties.SetHint(manualEntryLink, LanguageResources.ButtonDoubleTapToActivate);
        var manualEntryTap = new TapGestureRecognizer();
        manualEntryTap.SetBinding(TapGestureRecognizer.CommandProperty, "SkipToManualEnterCommand");
        manualEntryLink.GestureRecognizers.Add(manualEntryTap);
        manualEntryLayout.Children.Add(manualEntryLink);

        contentLayout.Children.Add(manualEntryLayout);
        mainLayout.Children.Add(contentLayout);

        Content = mainLayout;
    }

    private Style FindStyle(string key)
    {
        // Looks in page resources, then application resources, and returns null if neither has the
        // key; a non-Style value throws on cast.
        if (Resources.TryGetValue(key, out var value))
            return (Style)value;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return (Style)value;
        return null;
    }
}
