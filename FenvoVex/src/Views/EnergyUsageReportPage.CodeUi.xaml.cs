/*
 * Builds the report page in code: header, range picker, bound column chart, usage summary, item
 * list and error view, shown or hidden through the ShowData and ShowError bindings.
 */
namespace FenvoVex.Views {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    public partial class EnergyUsageReportPage : Xamarin.Forms.ContentPage, Prism.Navigation.INavigationAware, Prism.Navigation.INavigatedAware, Prism.Navigation.INavigatingAware {

        private void InitializeComponent() {
            var resources = new ResourceDictionary();
            Resources = resources;
            resources.Add("ModeToStringConverter", new global::FenvoVex.Common.Converters.ModeToStringConverter());
            resources.Add("ModeToIconConverter", new global::FenvoVex.Common.Converters.ModeToIconConverter());
            resources.Add("NegateBooleanConverter", new global::FenvoVex.Common.Converters.NegateBooleanConverter());
            resources.Add("BoolToSemiOpacityConverter", new global::FenvoVex.Common.Converters.BoolToSemiOpacityConverter());
            resources.Add("BooleanToOpacityConverter", new global::FenvoVex.Common.Converters.BooleanToOpacityConverter());
            resources.Add("TrendIconConverter", new global::FenvoVex.Common.Converters.TrendIconConverter());
            resources.Add("TrendColorConverter", new global::FenvoVex.Common.Converters.TrendColorConverter());
            var chartColors = new global::Syncfusion.SfChart.XForms.ChartColorCollection();
            chartColors.Add(new Color(0.7843137383460999, 0.10980392247438431, 0.364705890417099, 1));
            resources.Add("Colors", chartColors);

            mainLayout = new StackLayout();
            var roundedCornerView = new global::FenvoVex.Controls.RoundedCornerView();
            var safeAreaStack = new StackLayout();
            var pageGrid = new Grid();
            var headerGrid = new Grid();
            var bodyGrid = new Grid();
            var rangeButton = new StackLayout();
            var dataGrid = new Grid();
            chart = new global::Syncfusion.SfChart.XForms.SfChart();
            tooltip = new global::Syncfusion.SfChart.XForms.ChartTooltipBehavior();
            zoomPan = new global::Syncfusion.SfChart.XForms.ChartZoomPanBehavior();
            var chartSeries = new global::Syncfusion.SfChart.XForms.ColumnSeries();
            var listGrid = new Grid();
            scrollview = new global::FenvoVex.Controls.ScrollViewNoBounce();
            var listStack = new StackLayout();
            grdUsageSummary = new Grid();
            lstItems = new global::FenvoVex.Controls.ListViewNoScroll();
            var errorScroll = new ScrollView();
            var errorGrid = new Grid();
            var errorStack = new StackLayout();
            var errorDetailStack = new StackLayout();

            global::Xamarin.Forms.Internals.INameScope nameScope = new global::Xamarin.Forms.Internals.NameScope();
            global::Xamarin.Forms.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("mainLayout", mainLayout);
            if (mainLayout.StyleId == null) mainLayout.StyleId = "mainLayout";
            nameScope.RegisterName("chart", chart);
            if (chart.StyleId == null) chart.StyleId = "chart";
            nameScope.RegisterName("tooltip", tooltip);
            if (tooltip.StyleId == null) tooltip.StyleId = "tooltip";
            nameScope.RegisterName("zoomPan", zoomPan);
            if (zoomPan.StyleId == null) zoomPan.StyleId = "zoomPan";
            nameScope.RegisterName("scrollview", scrollview);
            if (scrollview.StyleId == null) scrollview.StyleId = "scrollview";
            nameScope.RegisterName("grdUsageSummary", grdUsageSummary);
            if (grdUsageSummary.StyleId == null) grdUsageSummary.StyleId = "grdUsageSummary";
            nameScope.RegisterName("lstItems", lstItems);
            if (lstItems.StyleId == null) lstItems.StyleId = "lstItems";

            mainLayout.Style = (Style)FindStaticResource("mainLayout");
            mainLayout.Effects.Add(new global::FenvoVex.Common.Effects.SafeAreaPaddingEffect());

            roundedCornerView.VerticalOptions = LayoutOptions.FillAndExpand;
            roundedCornerView.HorizontalOptions = LayoutOptions.FillAndExpand;
            roundedCornerView.SetValue(Layout.PaddingProperty, new Thickness(0));
            roundedCornerView.SetValue(StackLayout.SpacingProperty, 0d);

            safeAreaStack.Style = (Style)FindStaticResource("fullHeightNoSpacing");
            safeAreaStack.Effects.Add(new global::FenvoVex.Common.Effects.SafeAreaPaddingBottomEffect());

            pageGrid.RowSpacing = 0;
            pageGrid.Padding = new Thickness(0);
            pageGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            pageGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
            pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Header
            headerGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            headerGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            headerGrid.Padding = new Thickness(14, 0, 14, 0);
            headerGrid.RowSpacing = 0;
            headerGrid.ColumnSpacing = 18;
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

            var backButton = new Frame();
            backButton.AutomationId = "btnBack";
            backButton.Style = (Style)FindStaticResource("transparentFrame");
            backButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            backButton.VerticalOptions = LayoutOptions.FillAndExpand;
            backButton.Padding = new Thickness(0);
            backButton.Margin = new Thickness(0, 0, 0, 0);
            var backTap = new TapGestureRecognizer();
            backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
            backButton.GestureRecognizers.Add(backTap);
            var backImage = new global::FFImageLoading.Forms.CachedImage();
            backImage.Source = (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_back");
            backImage.Aspect = Aspect.AspectFit;
            backImage.VerticalOptions = LayoutOptions.Center;
            backImage.HorizontalOptions = LayoutOptions.Start;
            backButton.Content = backImage;
            headerGrid.Children.Add(backButton);

            var titleLabel = new Label();
            titleLabel.AutomationId = "lblTitle";
            Grid.SetColumnSpan(titleLabel, 3);
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.Style = (Style)FindStaticResource("darkColorPageTitle");
            titleLabel.VerticalOptions = LayoutOptions.Center;
            titleLabel.HorizontalOptions = LayoutOptions.Center;
            headerGrid.Children.Add(titleLabel);

            var helpButton = new Frame();
            helpButton.AutomationId = "btnHelp";
            Grid.SetColumn(helpButton, 2);
            helpButton.Style = (Style)FindStaticResource("transparentFrame");
            helpButton.HorizontalOptions = LayoutOptions.FillAndExpand;
            helpButton.VerticalOptions = LayoutOptions.FillAndExpand;
            helpButton.Padding = new Thickness(0);
            helpButton.SetBinding(VisualElement.IsVisibleProperty, "ManualEntry");
            var helpTap = new TapGestureRecognizer();
            helpTap.SetBinding(TapGestureRecognizer.CommandProperty, "HelpCommand");
            helpButton.GestureRecognizers.Add(helpTap);
            var helpImage = new global::FFImageLoading.Forms.CachedImage();
            helpImage.Source = (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_small_help");
            helpImage.Aspect = Aspect.AspectFit;
            helpImage.VerticalOptions = LayoutOptions.Center;
            helpImage.HorizontalOptions = LayoutOptions.Center;
            helpButton.Content = helpImage;
            headerGrid.Children.Add(helpButton);
            pageGrid.Children.Add(headerGrid);

            // Body
            Grid.SetRow(bodyGrid, 1);
            bodyGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            bodyGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            bodyGrid.Padding = new Thickness(0);
            bodyGrid.RowSpacing = 0;
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bodyGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            rangeButton.AutomationId = "btnRange";
            rangeButton.Orientation = StackOrientation.Horizontal;
            rangeButton.HorizontalOptions = LayoutOptions.Center;
            rangeButton.Margin = new Thickness(0, 0, -22, 0);
            rangeButton.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");
            var rangeTap = new TapGestureRecognizer();
            rangeTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenSelectRangeCommand");
            rangeButton.GestureRecognizers.Add(rangeTap);
            var rangeLabel = new Label();
            rangeLabel.AutomationId = "lblRange";
            rangeLabel.SetBinding(Label.TextProperty, "RangeString");
            rangeLabel.Style = (Style)FindStaticResource("lightColorLabel");
            rangeLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            rangeLabel.VerticalOptions = LayoutOptions.Center;
            rangeLabel.HorizontalOptions = LayoutOptions.End;
            rangeButton.Children.Add(rangeLabel);
            var rangeArrow = new global::FFImageLoading.Forms.CachedImage();
            rangeArrow.AutomationId = "lblRangeArrow";
            rangeArrow.Source = (ImageSource)new global::FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString("ic_small_arrow");
            rangeArrow.Margin = new Thickness(-3, 0, 0, 0);
            rangeArrow.InputTransparent = true;
            rangeArrow.Aspect = Aspect.AspectFit;
            rangeArrow.VerticalOptions = LayoutOptions.Center;
            rangeArrow.HorizontalOptions = LayoutOptions.Start;
            rangeButton.Children.Add(rangeArrow);
            bodyGrid.Children.Add(rangeButton);

            Grid.SetRow(dataGrid, 1);
            dataGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            dataGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            dataGrid.Padding = new Thickness(0);
            dataGrid.RowSpacing = 0;
            dataGrid.SetBinding(VisualElement.IsVisibleProperty, "ShowData");
            dataGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });
            dataGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50, GridUnitType.Star) });

            // Chart
            var labelColor = new Color(0.43921568989753723, 0.4431372582912445, 0.4901960790157318, 1);
            chart.AutomationId = "chart";
            chart.VerticalOptions = LayoutOptions.FillAndExpand;
            chart.HorizontalOptions = LayoutOptions.FillAndExpand;
            chart.AreaBackgroundColor = Color.Transparent;
            chart.BackgroundColor = Color.Transparent;

            var chartTitle = new global::Syncfusion.SfChart.XForms.ChartTitle();
            chartTitle.BorderColor = Color.Transparent;
            chartTitle.BackgroundColor = Color.Transparent;
            chartTitle.SetBinding(global::Syncfusion.SfChart.XForms.ChartTitle.TextProperty, "ReportTitle");
            chartTitle.TextColor = labelColor;
            chartTitle.FontSize = 12;
            chartTitle.FontAttributes = FontAttributes.Bold;
            chart.Title = chartTitle;

            var primaryAxis = new global::Syncfusion.SfChart.XForms.CategoryAxis();
            primaryAxis.ShowMajorGridLines = false;
            primaryAxis.AutoScrollingMode = global::Syncfusion.SfChart.XForms.ChartAutoScrollingMode.End;
            primaryAxis.EnableAutoIntervalOnZooming = true;
            primaryAxis.Interval = 1;
            var primaryAxisTitle = new global::Syncfusion.SfChart.XForms.ChartAxisTitle();
            primaryAxisTitle.SetBinding(global::Syncfusion.SfChart.XForms.ChartAxisTitle.TextProperty, "XLabel");
            primaryAxisTitle.TextColor = labelColor;
            primaryAxis.Title = primaryAxisTitle;
            chart.PrimaryAxis = primaryAxis;

            var secondaryAxis = new global::Syncfusion.SfChart.XForms.NumericalAxis();
            secondaryAxis.ShowMajorGridLines = false;
            secondaryAxis.ShowMinorGridLines = false;
            chart.SecondaryAxis = secondaryAxis;

            chartSeries.SetBinding(global::Syncfusion.SfChart.XForms.ChartSeries.ItemsSourceProperty, "ChartData");
            chartSeries.XBindingPath = "XLabel";
            chartSeries.YBindingPath = "Value";
            chartSeries.EnableTooltip = true;
            var colorModel = new global::Syncfusion.SfChart.XForms.ChartColorModel();
            colorModel.Palette = global::Syncfusion.SfChart.XForms.ChartColorPalette.Custom;
            colorModel.CustomBrushes = (IList<Color>)FindStaticResource("Colors");
            chartSeries.ColorModel = colorModel;
            var tooltipLoader = new TooltipTemplateLoader();
            var tooltipTemplate = new DataTemplate(tooltipLoader.LoadDataTemplate);
            tooltipLoader.parentValues = new object[] { tooltipTemplate, chartSeries, chart, dataGrid, bodyGrid, pageGrid, safeAreaStack, roundedCornerView, mainLayout, this };
            tooltipLoader.root = this;
            chartSeries.TooltipTemplate = tooltipTemplate;
            chart.Series.Add(chartSeries);

            tooltip.BackgroundColor = Color.White;
            tooltip.BorderWidth = 1;
            tooltip.BorderColor = Color.Black;
            tooltip.Duration = 10;
            chart.ChartBehaviors.Add(tooltip);
            chart.ChartBehaviors.Add(zoomPan);
            dataGrid.Children.Add(chart);

            // Summary and list
            Grid.SetRow(listGrid, 1);
            listGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            listGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            listGrid.RowSpacing = 0;
            listGrid.Padding = new Thickness(0);
            listGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            scrollview.AutomationId = "scroll";
            Grid.SetRowSpan(scrollview, 2);
            scrollview.HorizontalOptions = LayoutOptions.FillAndExpand;
            scrollview.VerticalOptions = LayoutOptions.FillAndExpand;

            listStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            listStack.VerticalOptions = LayoutOptions.FillAndExpand;
            listStack.Spacing = 7;
            listStack.Padding = new Thickness(0);
            listStack.Margin = new Thickness(0, 7, 0, 0);

            grdUsageSummary.AutomationId = "grdUsageSummary";
            grdUsageSummary.HeightRequest = 80;
            grdUsageSummary.RowSpacing = 10;
            grdUsageSummary.BackgroundColor = new Color(0.9921568632125854, 0.9921568632125854, 0.9921568632125854, 1);
            grdUsageSummary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grdUsageSummary.RowDefinitions.Add(new RowDefinition { Height = new GridLength(35) });
            grdUsageSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grdUsageSummary.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var previousTotalTitle = new Label();
            previousTotalTitle.AutomationId = "lblPreviousTotalTitle";
            Grid.SetRow(previousTotalTitle, 0);
            previousTotalTitle.SetBinding(Label.TextProperty, "PreviousTotalTitle");
            previousTotalTitle.Style = (Style)FindStaticResource("listUsageTitleTextPast");
            grdUsageSummary.Children.Add(previousTotalTitle);

            var previousTotalStack = new StackLayout();
            previousTotalStack.Orientation = StackOrientation.Horizontal;
            Grid.SetRow(previousTotalStack, 1);
            previousTotalStack.HorizontalOptions = LayoutOptions.CenterAndExpand;
            previousTotalStack.VerticalOptions = LayoutOptions.FillAndExpand;
            var previousTotalValue = new Label();
            previousTotalValue.AutomationId = "lblPreviousTotalValue";
            previousTotalValue.SetBinding(Label.TextProperty, "PreviousTotal");
            previousTotalValue.Style = (Style)FindStaticResource("listUsageDetailText");
            previousTotalValue.Opacity = 0.5;
            previousTotalStack.Children.Add(previousTotalValue);
            var previousTotalUnit = new Label();
            previousTotalUnit.AutomationId = "lblPreviousTotalValueKWH";
            previousTotalUnit.Text = (string)((IMarkupExtension)new global::FenvoVex.Common.Utils.TranslateExtension { Text = "kWh" }).ProvideValue(null);
            previousTotalUnit.Style = (Style)FindStaticResource("listUsageDetailText");
            previousTotalUnit.Opacity = 0.5;
            previousTotalStack.Children.Add(previousTotalUnit);
            grdUsageSummary.Children.Add(previousTotalStack);

            var currentTotalTitle = new Label();
            currentTotalTitle.AutomationId = "lblPreviousTotalTitle";
            Grid.SetRow(currentTotalTitle, 0);
            Grid.SetColumn(currentTotalTitle, 1);
            currentTotalTitle.SetBinding(Label.TextProperty, "CurrentTotalTitle");
            currentTotalTitle.Style = (Style)FindStaticResource("listUsageTitleTextPresent");
            grdUsageSummary.Children.Add(currentTotalTitle);

            var currentTotalStack = new StackLayout();
            currentTotalStack.Orientation = StackOrientation.Horizontal;
            Grid.SetRow(currentTotalStack, 1);
            Grid.SetColumn(currentTotalStack, 1);
            currentTotalStack.Margin = new Thickness(-18, 0, 0, 0);
            currentTotalStack.HorizontalOptions = LayoutOptions.CenterAndExpand;
            currentTotalStack.VerticalOptions = LayoutOptions.FillAndExpand;
            var trendImage = new global::FFImageLoading.Forms.CachedImage();
            trendImage.WidthRequest = 16;
            Grid.SetColumn(trendImage, 0);
            trendImage.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, "TrendArrow");
            trendImage.Margin = new Thickness(0, -8, 0, 0);
            trendImage.Aspect = Aspect.AspectFit;
            trendImage.VerticalOptions = LayoutOptions.Center;
            trendImage.HorizontalOptions = LayoutOptions.Center;
            currentTotalStack.Children.Add(trendImage);
            var currentTotalValue = new Label();
            currentTotalValue.AutomationId = "lblCurrentTotalValue";
            currentTotalValue.SetBinding(Label.TextProperty, "CurrentTotal");
            currentTotalValue.Style = (Style)FindStaticResource("listUsageDetailText");
            currentTotalStack.Children.Add(currentTotalValue);
            var currentTotalUnit = new Label();
            currentTotalUnit.AutomationId = "lblCurrentTotalValueKWH";
            currentTotalUnit.Text = (string)((IMarkupExtension)new global::FenvoVex.Common.Utils.TranslateExtension { Text = "kWh" }).ProvideValue(null);
            currentTotalUnit.Style = (Style)FindStaticResource("listUsageDetailText");
            currentTotalStack.Children.Add(currentTotalUnit);
            grdUsageSummary.Children.Add(currentTotalStack);
            listStack.Children.Add(grdUsageSummary);

            lstItems.AutomationId = "lstItems";
            lstItems.HasUnevenRows = true;
            lstItems.SetBinding(ListView.ItemsSourceProperty, "ListItems");
            lstItems.SetBinding(VisualElement.HeightRequestProperty, "ListHeight");
            lstItems.VerticalOptions = LayoutOptions.StartAndExpand;
            lstItems.HorizontalOptions = LayoutOptions.FillAndExpand;
            lstItems.SetBinding(global::FenvoVex.Common.Behaviors.ItemTappedAttached.CommandProperty, "ItemSelectedCommand");
            lstItems.SeparatorColor = new Color(0.9254902005195618, 0.9254902005195618, 0.9254902005195618, 1);
            lstItems.BackgroundColor = new Color(0.9490196108818054, 0.9490196108818054, 0.9647058844566345, 1);
            lstItems.Footer = new Label();
            var itemLoader = new ItemTemplateLoader();
            var itemTemplate = new DataTemplate(itemLoader.LoadDataTemplate);
            itemLoader.parentValues = new object[] { itemTemplate, lstItems, listStack, scrollview, listGrid, dataGrid, bodyGrid, pageGrid, safeAreaStack, roundedCornerView, mainLayout, this };
            itemLoader.root = this;
            lstItems.ItemTemplate = itemTemplate;
            listStack.Children.Add(lstItems);

            scrollview.Content = listStack;
            listGrid.Children.Add(scrollview);
            dataGrid.Children.Add(listGrid);
            bodyGrid.Children.Add(dataGrid);

            // Error state
            Grid.SetRow(errorScroll, 1);
            errorScroll.AutomationId = "scrollError";
            errorScroll.HorizontalOptions = LayoutOptions.FillAndExpand;
            errorScroll.VerticalOptions = LayoutOptions.FillAndExpand;
            errorScroll.SetBinding(VisualElement.IsVisibleProperty, "ShowError");

            errorGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
            errorGrid.VerticalOptions = LayoutOptions.FillAndExpand;
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(45, GridUnitType.Star) });
            errorGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Star) });

            var errorImage = new global::FFImageLoading.Forms.CachedImage();
            errorImage.SetBinding(global::FFImageLoading.Forms.CachedImage.SourceProperty, "ErrorImage");
            errorImage.HorizontalOptions = LayoutOptions.Center;
            errorImage.Aspect = Aspect.AspectFit;
            errorImage.VerticalOptions = LayoutOptions.End;
            errorImage.Margin = new Thickness(0, 0, 0, 15);
            errorGrid.Children.Add(errorImage);

            Grid.SetRow(errorStack, 1);
            errorStack.Padding = new Thickness(25, 0, 25, 0);
            errorStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            errorStack.VerticalOptions = LayoutOptions.FillAndExpand;
            var errorTitle = new Label();
            errorTitle.AutomationId = "lblErrorTitle";
            errorTitle.SetBinding(Label.TextProperty, "ErrorTitle");
            errorTitle.HorizontalOptions = LayoutOptions.Center;
            errorTitle.HorizontalTextAlignment = TextAlignment.Center;
            errorTitle.Style = (Style)FindStaticResource("boldLightColorLabel");
            errorStack.Children.Add(errorTitle);

            errorDetailStack.Spacing = 20;
            errorDetailStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            var errorDetail = new Label();
            errorDetail.AutomationId = "lblErrorDetail";
            errorDetail.SetBinding(Label.TextProperty, "ErrorDetail");
            errorDetail.HorizontalOptions = LayoutOptions.Center;
            errorDetail.HorizontalTextAlignment = TextAlignment.Center;
            errorDetail.Style = (Style)FindStaticResource("lightColorLabel");
            errorDetailStack.Children.Add(errorDetail);
            var needHelpButton = new Label();
            needHelpButton.AutomationId = "btnNeedHelp";
            needHelpButton.Text = (string)((IMarkupExtension)new global::FenvoVex.Common.Utils.TranslateExtension { Text = "NeedHelp" }).ProvideValue(null);
            needHelpButton.SetBinding(VisualElement.IsVisibleProperty, "HasAppliances");
            needHelpButton.HeightRequest = 55;
            needHelpButton.VerticalOptions = LayoutOptions.Center;
            needHelpButton.HorizontalTextAlignment = TextAlignment.Center;
            needHelpButton.VerticalTextAlignment = TextAlignment.Center;
            needHelpButton.Style = (Style)FindStaticResource("boldColouredHyperlink");
            var needHelpTap = new TapGestureRecognizer();
            needHelpTap.SetBinding(TapGestureRecognizer.CommandProperty, "NeedHelpCommand");
            needHelpButton.GestureRecognizers.Add(needHelpTap);
            errorDetailStack.Children.Add(needHelpButton);
            errorStack.Children.Add(errorDetailStack);
            errorGrid.Children.Add(errorStack);
            errorScroll.Content = errorGrid;
            bodyGrid.Children.Add(errorScroll);

            pageGrid.Children.Add(bodyGrid);
            safeAreaStack.Children.Add(pageGrid);
            roundedCornerView.Children.Add(safeAreaStack);
            mainLayout.Children.Add(roundedCornerView);
            Content = mainLayout;
        }

        /// <summary>
        /// Page resources are checked before application resources, so the local Colors palette
        /// added at the top of InitializeComponent resolves here.
        /// </summary>
        private object FindStaticResource(string key) {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            return Application.Current.Resources[key];
        }
    }
}
