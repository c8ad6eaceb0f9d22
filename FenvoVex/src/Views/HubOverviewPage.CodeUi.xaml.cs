/*
 * Builds the hub overview page's view tree in code: a header with toolbar icons and two tabs, and
 * a content area whose overview and appliances panes are shown or hidden by binding to
 * FirstTabSelected. Toolbar, tab and add-button taps reach view-model commands through
 * AddTapCommand, and styles come from GetStyle.
 */
using FenvoVex.Common.Behaviors;
using FenvoVex.Common.Converters;
using FenvoVex.Common.Effects;
using FenvoVex.Common.Utils;
using FenvoVex.Controls;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Prism.Navigation;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HubOverviewPage : ContentPage, INavigationAware, INavigatedAware, INavigatingAware
    {
        public HubOverviewPage()
        {
            InitializeComponent();

            // Clearing SelectedItem after a tap drops the row highlight, and the two-way binding
            // then writes null back to SelectedZone.
            lstHeatingZones.ItemTapped += (sender, e) =>
            {
                if (sender is ListView lstHeatingZones)
                {
                    lstHeatingZones.SelectedItem = null;
                }
            };

            lstAppliances.ItemTapped += (sender, e) =>
            {
                if (sender is ListView lstAppliances)
                {
                    lstAppliances.SelectedItem = null;
                }
            };
        }

        private void InitializeComponent()
        {
            var numberOfAppliancesToStringConverter = new NumberOfAppliancesToStringConverter();
            var modeToStringConverter = new ModeToStringConverter();
            var modeToIconConverter = new ModeToIconConverter();
            var negateBooleanConverter = new NegateBooleanConverter();
            var boolToFontAttributeConverter = new BoolToFontAttributeConverter();
            var zoneErrorToBoolConverter = new ZoneErrorToBoolConverter();
            var showExtraDetailsConverter = new ShowExtraDetailsConverter();
            var booleanToOpacityConverter = new BooleanToOpacityConverter();
            var zoneErrorToIconConverter = new ZoneErrorToIconConverter();
            var negateAndFontAttributeGroupConverter = new ValueConverterGroup();
            negateAndFontAttributeGroupConverter.Add(new NegateBooleanConverter());
            negateAndFontAttributeGroupConverter.Add(new BoolToFontAttributeConverter());

            var resources = new ResourceDictionary();
            resources.Add("NumberOfAppliancesToStringConverter", numberOfAppliancesToStringConverter);
            resources.Add("ModeToStringConverter", modeToStringConverter);
            resources.Add("ModeToIconConverter", modeToIconConverter);
            resources.Add("NegateBooleanConverter", negateBooleanConverter);
            resources.Add("BoolToFontAttributeConverter", boolToFontAttributeConverter);
            resources.Add("ZoneErrorToBoolConverter", zoneErrorToBoolConverter);
            resources.Add("ShowExtraDetailsConverter", showExtraDetailsConverter);
            resources.Add("BooleanToOpacityConverter", booleanToOpacityConverter);
            resources.Add("ZoneErrorToIconConverter", zoneErrorToIconConverter);
            resources.Add("NegateAndFontAttributeGroupConverter", negateAndFontAttributeGroupConverter);
            Resources = resources;

            // Root
            var rootGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0,
                Padding = new Thickness(0)
            };

            var backgroundImage = new CachedImage
            {
                Source = ToImageSource("bg_solid"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFill,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.Children.Add(backgroundImage);

            var mainGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(90) },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            mainGrid.Effects.Add(new SafeAreaPaddingEffect());

            // Header
            var headerGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(45) },
                    new RowDefinition { Height = new GridLength(45) }
                }
            };

            var toolbarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(14, 0, 14, 0),
                ColumnSpacing = 18,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = new GridLength(24) },
                    new ColumnDefinition { Width = new GridLength(24) },
                    new ColumnDefinition { Width = new GridLength(24) },
                    new ColumnDefinition { Width = new GridLength(24) }
                }
            };

            var hubNameLabel = new Label { AutomationId = "lblHubName" };
            hubNameLabel.SetBinding(Label.TextProperty, "SelectedHub.FriendlyName");
            hubNameLabel.Style = GetStyle("mediumWhiteLabel");
            toolbarGrid.Children.Add(hubNameLabel);

            var addHubImage = new CachedImage
            {
                AutomationId = "btnAddHub",
                Source = ToImageSource("ic_add_hub_white"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(addHubImage, 1);
            addHubImage.SetBinding(IsVisibleProperty, new Binding("UserIsService", converter: negateBooleanConverter));
            AddTapCommand(addHubImage, "OpenAddHubCommand");
            toolbarGrid.Children.Add(addHubImage);

            icoRefresh = new CachedImage();
            icoRefresh.SetBinding(OpacityProperty, new Binding("IsRefreshing", converter: booleanToOpacityConverter, converterParameter: "True"));
            icoRefresh.AutomationId = "btnRefresh";
            Grid.SetColumn(icoRefresh, 2);
            icoRefresh.Source = ToImageSource("ic_refresh");
            icoRefresh.Aspect = Aspect.AspectFit;
            icoRefresh.VerticalOptions = LayoutOptions.Center;
            icoRefresh.HorizontalOptions = LayoutOptions.Center;
            icoRefresh.Margin = new Thickness(0);
            icoRefresh.Transformations.Add(new TintTransformation { HexColor = "#FFFFFF", EnableSolidColor = true });
            AddTapCommand(icoRefresh, "RefreshCommand");
            toolbarGrid.Children.Add(icoRefresh);

            busyindicator = new SfBusyIndicator
            {
                ViewBoxHeight = 18,
                ViewBoxWidth = 18,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(busyindicator, 2);
            busyindicator.SetBinding(SfBusyIndicator.IsBusyProperty, "IsRefreshing");
            busyindicator.SetBinding(OpacityProperty, new Binding("IsRefreshing", converter: booleanToOpacityConverter, converterParameter: "False"));
            if (Device.RuntimePlatform == Device.iOS)
            {
                busyindicator.AnimationType = AnimationTypes.SingleCircle;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                busyindicator.AnimationType = AnimationTypes.SlicedCircle;
            }
            toolbarGrid.Children.Add(busyindicator);

            var energyUsageImage = new CachedImage
            {
                AutomationId = "btnEnergyUsage",
                Source = ToImageSource("ic_chart_white"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(energyUsageImage, 3);
            AddTapCommand(energyUsageImage, "OpenEnergyUsageCommand");
            toolbarGrid.Children.Add(energyUsageImage);

            var hubSettingsImage = new CachedImage
            {
                AutomationId = "btnHubSettings",
                Source = ToImageSource("ic_dots_white"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(0)
            };
            Grid.SetColumn(hubSettingsImage, 4);
            AddTapCommand(hubSettingsImage, "OpenHubSettingsCommand");
            toolbarGrid.Children.Add(hubSettingsImage);

            headerGrid.Children.Add(toolbarGrid);

            // Tabs
            Tabs = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(45) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(Tabs, 1);

            var tabsSeparator = new BoxView
            {
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.FromHex("#FDFDFD"),
                HeightRequest = 1,
                Opacity = 0.3
            };
            Grid.SetColumnSpan(tabsSeparator, 2);
            Tabs.Children.Add(tabsSeparator);

            var overviewTabFrame = new Frame { Style = GetStyle("topTabFrame"), AutomationId = "tabOverview" };
            Grid.SetColumn(overviewTabFrame, 0);
            AddTapCommand(overviewTabFrame, "TabTappedCommand", "0");
            var overviewTabStack = new StackLayout { Spacing = 0 };
            var overviewTabLabel = new Label
            {
                Text = (string)new TranslateExtension { Text = "OverviewUppercase" }.ProvideValue(null),
                Style = GetStyle("topTabText")
            };
            overviewTabLabel.SetBinding(Label.FontAttributesProperty, new Binding("FirstTabSelected", converter: boolToFontAttributeConverter));
            overviewTabStack.Children.Add(overviewTabLabel);
            var overviewTabUnderline = new BoxView { Style = GetStyle("topTabUnderline") };
            overviewTabUnderline.SetBinding(IsVisibleProperty, "FirstTabSelected");
            overviewTabStack.Children.Add(overviewTabUnderline);
            overviewTabFrame.Content = overviewTabStack;
            Tabs.Children.Add(overviewTabFrame);

            var appliancesTabFrame = new Frame { Style = GetStyle("topTabFrame"), AutomationId = "tabAppliances" };
            Grid.SetColumn(appliancesTabFrame, 1);
            AddTapCommand(appliancesTabFrame, "TabTappedCommand", "1");
            var appliancesTabStack = new StackLayout { Spacing = 0 };
            var appliancesTabLabel = new Label();
            appliancesTabLabel.SetBinding(Label.TextProperty, "AppliancesTabText");
            appliancesTabLabel.Style = GetStyle("topTabText");
            appliancesTabLabel.SetBinding(Label.FontAttributesProperty, new Binding("FirstTabSelected", converter: negateAndFontAttributeGroupConverter));
            appliancesTabStack.Children.Add(appliancesTabLabel);
            var appliancesTabUnderline = new BoxView { Style = GetStyle("topTabUnderline") };
            appliancesTabUnderline.SetBinding(IsVisibleProperty, new Binding("FirstTabSelected", converter: negateBooleanConverter));
            appliancesTabStack.Children.Add(appliancesTabUnderline);
            appliancesTabFrame.Content = appliancesTabStack;
            Tabs.Children.Add(appliancesTabFrame);

            headerGrid.Children.Add(Tabs);
            mainGrid.Children.Add(headerGrid);

            // Content
            var contentGrid = new Grid
            {
                BackgroundColor = Color.FromHex("#F2F2F6"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(contentGrid, 1);

            // Overview tab
            var overviewTabContent = new ContentView { AutomationId = "contOverviewTab" };
            overviewTabContent.SetBinding(IsVisibleProperty, "FirstTabSelected");
            overviewTabContent.VerticalOptions = LayoutOptions.FillAndExpand;

            var zonesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lstHeatingZones = new ListView { AutomationId = "lstZones" };
            lstHeatingZones.SetBinding(ListView.SelectedItemProperty, "SelectedZone", BindingMode.TwoWay);
            lstHeatingZones.HasUnevenRows = true;
            lstHeatingZones.SetBinding(ListView.ItemsSourceProperty, "ZonesGrouped");
            lstHeatingZones.HorizontalOptions = LayoutOptions.FillAndExpand;
            lstHeatingZones.SetBinding(ItemTappedAttached.CommandProperty, "ZoneSelectedCommand");
            lstHeatingZones.IsGroupingEnabled = true;
            lstHeatingZones.SeparatorColor = Color.FromHex("#ECECEC");
            lstHeatingZones.BackgroundColor = Color.FromHex("#F2F2F6");
            lstHeatingZones.Footer = new Label { HeightRequest = 63 };

            var zoneGroupHeaderLoader = new ak { root = this };
            var zoneGroupHeaderTemplate = new DataTemplate(zoneGroupHeaderLoader.LoadDataTemplate);
            zoneGroupHeaderLoader.parentValues = new object[] { zoneGroupHeaderTemplate, lstHeatingZones, zonesGrid, overviewTabContent, contentGrid, mainGrid, rootGrid, this };
            lstHeatingZones.GroupHeaderTemplate = zoneGroupHeaderTemplate;

            var zoneItemLoader = new al { root = this };
            var zoneItemTemplate = new DataTemplate(zoneItemLoader.LoadDataTemplate);
            zoneItemLoader.parentValues = new object[] { zoneItemTemplate, lstHeatingZones, zonesGrid, overviewTabContent, contentGrid, mainGrid, rootGrid, this };
            lstHeatingZones.ItemTemplate = zoneItemTemplate;

            zonesGrid.Children.Add(lstHeatingZones);

            vwNoZones = new ContentView
            {
                AutomationId = "contNoZones",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            vwNoZones.SetBinding(IsVisibleProperty, "HasNoZones");

            var noZonesGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            noZonesGrid.Children.Add(new CachedImage
            {
                Source = ToImageSource("ic_add_zone"),
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 40)
            });

            var noZonesStack = new StackLayout
            {
                Padding = new Thickness(50, 0, 50, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(noZonesStack, 1);
            noZonesStack.Children.Add(new Label
            {
                AutomationId = "lblNoZonesTitle",
                Text = (string)new TranslateExtension { Text = "NoZonesSetUppercase" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("boldLightColorLabel")
            });
            noZonesStack.Children.Add(new Label
            {
                AutomationId = "lblNoZonesDetail",
                Text = (string)new TranslateExtension { Text = "NoZonesSetDetail" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("lightColorLabel")
            });
            noZonesGrid.Children.Add(noZonesStack);
            vwNoZones.Content = noZonesGrid;
            zonesGrid.Children.Add(vwNoZones);

            overviewTabContent.Content = zonesGrid;
            contentGrid.Children.Add(overviewTabContent);

            // Appliances tab
            var appliancesTabContent = new ContentView { AutomationId = "contAppliancesTab" };
            appliancesTabContent.SetBinding(IsVisibleProperty, new Binding("FirstTabSelected", converter: negateBooleanConverter));
            appliancesTabContent.VerticalOptions = LayoutOptions.FillAndExpand;

            var appliancesGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            lstAppliances = new ListView(ListViewCachingStrategy.RecycleElement) { AutomationId = "lstAppliances" };
            lstAppliances.SetBinding(ListView.SelectedItemProperty, "SelectedAppliance", BindingMode.TwoWay);
            lstAppliances.HasUnevenRows = true;
            lstAppliances.SetBinding(ListView.ItemsSourceProperty, "AppliancesGrouped");
            lstAppliances.HorizontalOptions = LayoutOptions.FillAndExpand;
            lstAppliances.SetBinding(ItemTappedAttached.CommandProperty, "ApplianceSelectedCommand");
            lstAppliances.IsGroupingEnabled = true;
            lstAppliances.SeparatorColor = Color.FromHex("#ECECEC");
            lstAppliances.BackgroundColor = Color.FromHex("#F2F2F6");
            lstAppliances.Footer = new Label { HeightRequest = 63 };

            var applianceGroupHeaderLoader = new am { root = this };
            var applianceGroupHeaderTemplate = new DataTemplate(applianceGroupHeaderLoader.LoadDataTemplate);
            applianceGroupHeaderLoader.parentValues = new object[] { applianceGroupHeaderTemplate, lstAppliances, appliancesGrid, appliancesTabContent, contentGrid, mainGrid, rootGrid, this };
            lstAppliances.GroupHeaderTemplate = applianceGroupHeaderTemplate;

            var applianceItemLoader = new an { root = this };
            var applianceItemTemplate = new DataTemplate(applianceItemLoader.LoadDataTemplate);
            applianceItemLoader.parentValues = new object[] { applianceItemTemplate, lstAppliances, appliancesGrid, appliancesTabContent, contentGrid, mainGrid, rootGrid, this };
            lstAppliances.ItemTemplate = applianceItemTemplate;

            appliancesGrid.Children.Add(lstAppliances);

            vwNoAppliances = new ContentView
            {
                AutomationId = "contNoAppliances",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            vwNoAppliances.SetBinding(IsVisibleProperty, "HasNoAppliances");

            var noAppliancesGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };
            noAppliancesGrid.Children.Add(new CachedImage
            {
                Source = ToImageSource("ic_add_product"),
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(0, 0, 0, 40)
            });

            var noAppliancesStack = new StackLayout
            {
                Padding = new Thickness(50, 0, 50, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(noAppliancesStack, 1);
            noAppliancesStack.Children.Add(new Label
            {
                AutomationId = "lblNoAppliancesTitle",
                Text = (string)new TranslateExtension { Text = "NoProductsAddedUppercase" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("boldLightColorLabel")
            });
            noAppliancesStack.Children.Add(new Label
            {
                AutomationId = "lblNoAppliancesDetail",
                Text = (string)new TranslateExtension { Text = "NoProductsAddedDetail" }.ProvideValue(null),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = GetStyle("lightColorLabel")
            });
            noAppliancesGrid.Children.Add(noAppliancesStack);
            vwNoAppliances.Content = noAppliancesGrid;
            appliancesGrid.Children.Add(vwNoAppliances);

            appliancesTabContent.Content = appliancesGrid;
            contentGrid.Children.Add(appliancesTabContent);

            // Add product or zone button
            var addProductOrZoneGrid = new Grid
            {
                AutomationId = "btnAddProductOrZone",
                Padding = new Thickness(0, 0, 25, 25),
                WidthRequest = 46,
                HeightRequest = 46,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            AddTapCommand(addProductOrZoneGrid, "AddProductZoneCommand");
            addProductOrZoneGrid.Children.Add(new RoundedButton
            {
                WidthRequest = 46,
                HeightRequest = 46,
                BackgroundColor = Color.FromHex("#C81C5D"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                InputTransparent = true
            });
            addProductOrZoneGrid.Children.Add(new CachedImage
            {
                Source = ToImageSource("ic_small_add"),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            });
            contentGrid.Children.Add(addProductOrZoneGrid);

            mainGrid.Children.Add(contentGrid);
            rootGrid.Children.Add(mainGrid);

            // Environment watermark
            var environmentLabel = new Label();
            environmentLabel.SetBinding(Label.TextProperty, "Environment");
            environmentLabel.LineBreakMode = LineBreakMode.NoWrap;
            environmentLabel.InputTransparent = true;
            environmentLabel.FontSize = 100;
            environmentLabel.Rotation = 315;
            environmentLabel.TextColor = Color.Black;
            environmentLabel.Opacity = 0.05;
            environmentLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            environmentLabel.HorizontalOptions = LayoutOptions.CenterAndExpand;
            rootGrid.Children.Add(environmentLabel);

            Content = rootGrid;
        }

        private Style GetStyle(string key)
        {
            // Page resources hold only converters, so style keys fall through to the application's
            // resources.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return (Style)value;
            }

            return (Style)Application.Current?.Resources[key];
        }

        private static ImageSource ToImageSource(string value)
        {
            // Turns a plain name such as "ic_refresh" into an image source, as XAML would.
            return (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(value);
        }

        private static void AddTapCommand(View view, string commandPath, string commandParameter = null)
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The binding resolves against the view's inherited BindingContext, so commandPath
            // names a view-model property.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // Only the tabs pass a parameter, the string "0" or "1", to TabTappedCommand.
            if (commandParameter != null)
            {
                tapGestureRecognizer.CommandParameter = commandParameter;
            }

            view.GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
