/*
 * Builds the test summary page in code. A grouped list bound to TestSummary and a no-data panel
 * shown by HasNoData share one grid row beneath a 60-unit header, which has a back button bound to
 * BackCommand. Styles are looked up by key in the application's resources.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Core;
using FenvoVex.Common.Util;
using FenvoVex.Controls;
using FenvoVex.Converters;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using ServiceTestSummary = FenvoVex.Model.ServiceTestSummary;
using iOSListView = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.ListView;
using iOSGroupHeaderStyle = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.GroupHeaderStyle;

namespace FenvoVex.Views;

public partial class ServiceTestDetail : BaseContentPage
{
    private ServiceTestDetail Page;
    private StackLayout mainLayout;
    private ListView lstResults;
    private ContentView vwNoData;
    private Grid grdHeader;

    public ServiceTestDetail(ServiceTestDetailViewModel serviceTestDetailViewModel)
    {
        // The view is built before the view model is assigned, so every binding resolves against
        // it once set.
        InitializeComponent();
        BindingContext = serviceTestDetailViewModel;
    }

    private void InitializeComponent()
    {
        Page = this;

        Resources = new ResourceDictionary
        {
            { "NegateBooleanConverter", new InvertedBoolConverter() },
            { "DaySelectedToTextColorConverter", new CompareToColorConverter() }
        };

        var pageBackground = Color.FromRgb(242, 242, 246);

        lstResults = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            Margin = new Thickness(0, -45, 0, 0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            HasUnevenRows = true,
            SeparatorColor = Color.FromRgb(236, 236, 236),
            BackgroundColor = pageBackground,
            IsGroupingEnabled = true,
            Footer = new Label(),
            GroupHeaderTemplate = new DataTemplate(LoadGroupHeaderTemplate),
            ItemTemplate = LoadDataTemplate()
        };
        lstResults.SetBinding(ListView.ItemsSourceProperty, nameof(ServiceTestDetailViewModel.TestSummary));
        lstResults.SetValue(iOSListView.GroupHeaderStyleProperty, iOSGroupHeaderStyle.Grouped);

        var tipsGrid = new Grid
        {
            Padding = new Thickness(10, 0, 10, 0),
            HorizontalOptions = LayoutOptions.Center,
            RowSpacing = 0,
            ColumnSpacing = 6,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            }
        };
        AddTip(tipsGrid, 0, LanguageResources.ThingsToTryBullet1);
        AddTip(tipsGrid, 1, LanguageResources.ThingsToTryBullet2);
        AddTip(tipsGrid, 2, LanguageResources.ThingsToTryBullet3);
        AddTip(tipsGrid, 3, LanguageResources.ThingsToTryBullet4);

        var detailLayout = new StackLayout
        {
            Spacing = 20,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Children =
            {
                new Label
                {
                    Text = LanguageResources.CouldNotRetrieveDataDetail,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = GetStyle("lightColorLabel")
                },
                tipsGrid,
                new Label
                {
                    Text = LanguageResources.IfTheProblemPersists,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = GetStyle("lightColorLabel")
                },
                new Label
                {
                    Text = LanguageResources.NeedHelp,
                    HeightRequest = 55,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Style = GetStyle("boldColouredHyperlink")
                }
            }
        };

        var messageLayout = new StackLayout
        {
            Padding = new Thickness(25, 0, 25, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Children =
            {
                new Label
                {
                    Text = LanguageResources.CouldNotRetrieveDataUppercase,
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = GetStyle("boldLightColorLabel")
                },
                detailLayout
            }
        };
        Grid.SetRow(messageLayout, 1);

        var noDataGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(35, GridUnitType.Star)),
                new RowDefinition(new GridLength(65, GridUnitType.Star))
            },
            Children =
            {
                new Image
                {
                    Source = ImageSource.FromFile("gr_no_data"),
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.End,
                    Margin = new Thickness(0, 0, 0, 15)
                },
                messageLayout
            }
        };

        var noDataScroll = new CustomScrollView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = noDataGrid
        };
        Grid.SetRow(noDataScroll, 1);

        vwNoData = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = noDataScroll
        };
        vwNoData.SetBinding(VisualElement.IsVisibleProperty, nameof(ServiceTestDetailViewModel.HasNoData));

        var contentGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Children = { lstResults, vwNoData }
        };
        Grid.SetRow(contentGrid, 1);

        var backTap = new TapGestureRecognizer();
        backTap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ServiceTestDetailViewModel.BackCommand));

        var backButton = new Border
        {
            Style = GetStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0),
            Content = new Image
            {
                Source = ImageSource.FromFile("ic_back"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            }
        };
        backButton.GestureRecognizers.Add(backTap);

        var titleLayout = new StackLayout
        {
            Padding = new Thickness(0),
            Spacing = 2,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Children =
            {
                new Label
                {
                    Text = LanguageResources.TestSummary,
                    Style = GetStyle("darkColorPageTitle")
                }
            }
        };
        Grid.SetColumnSpan(titleLayout, 4);

        grdHeader = new Grid
        {
            Padding = new Thickness(14, 0, 14, 0),
            ColumnSpacing = 18,
            BackgroundColor = pageBackground,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(60))
            },
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(24)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(24))
            },
            Children = { backButton, titleLayout }
        };

        var pageGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowSpacing = 0,
            RowDefinitions =
            {
                new RowDefinition(new GridLength(60)),
                new RowDefinition(GridLength.Star)
            },
            Children = { contentGrid, grdHeader }
        };

        var fullHeightLayout = new StackLayout
        {
            Style = GetStyle("fullHeightNoSpacing"),
            Children = { pageGrid }
        };

        mainLayout = new StackLayout
        {
            Style = GetStyle("mainLayout"),
            Children = { fullHeightLayout }
        };

        Content = mainLayout;
    }

    private static void AddTip(Grid grid, int row, string text)
    {
        // The bullet sits in the Auto-width column 0 and the tip text in the Star column 1.
        grid.Add(new Label
        {
            Text = "•",
            Style = GetStyle("lightColorLabel")
        }, 0, row);

        grid.Add(new Label
        {
            Text = text,
            HorizontalOptions = LayoutOptions.Start,
            HorizontalTextAlignment = TextAlignment.Start,
            Style = GetStyle("lightColorLabel")
        }, 1, row);
    }

    /// <summary>
    /// Group header row: the group's key.
    /// </summary>
    private static object LoadGroupHeaderTemplate()
    {
        var header = new Label { Style = GetStyle("boldLightColorLabel"), Padding = new Thickness(16, 20, 16, 6) };
        // Each group in TestSummary supplies its header text through a Key property.
        header.SetBinding(Label.TextProperty, "Key");
        return new ViewCell { View = header };
    }

    private static Style GetStyle(string key) => (Style)Application.Current.Resources[key];
}
