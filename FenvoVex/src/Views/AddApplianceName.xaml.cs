/*
 * Builds a two-step page in code: step 1 shows the appliance icon, model and name entry, and step
 * 2 lists heating zones to assign. View-model flags IsStep1Visible and HasNoZones switch the
 * steps, header buttons and empty-zones view. Taps call view-model commands, and the save tap
 * passes "Step1" to NextCommand.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using FenvoVex.Controls;
using FenvoVex.Converters;
using FenvoVex.Resx;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AddApplianceName : BaseContentPage
{
    private AddApplianceName page;
    private StackLayout mainLayout;
    private Grid grdHeader;
    private ListView lstHeatingZones;
    private ContentView vwNoZones;

    public AddApplianceName(AddApplianceNameViewModel viewModel) : base(viewModel)
    {
        InitializeComponent();
    }

    /// <summary>
    /// Close and help share header column 2, but only one shows at a time because their visibility
    /// binds to IsStep1Visible and to its inverse.
    /// </summary>
    private void InitializeComponent()
    {
        var negateBooleanConverter = new InvertedBoolConverter();
        var itemTappedEventArgsConverter = new ItemTappedEventArgsConverter();
        var firstErrorToPlaceholderColorConverter = new BooleanToColorConverter
        {
            TrueColor = Color.FromArgb("#C81C5D"),
            FalseColor = Color.FromArgb("#AAAAAA")
        };

        page = this;
        Resources = new ResourceDictionary
        {
            { "NegateBooleanConverter", negateBooleanConverter },
            { "ItemTappedEventArgsConverter", itemTappedEventArgsConverter },
            { "FirstErrorToPlaceholderColorConverter", firstErrorToPlaceholderColorConverter }
        };
        HideSoftInputOnTapped = true;

        mainLayout = new StackLayout { Style = GetStaticStyle("mainLayout") };
        var pageLayout = new StackLayout { Style = GetStaticStyle("fullHeightNoSpacing") };

        // Header
        grdHeader = new Grid { Padding = new Thickness(14, 0, 14, 0) };
        grdHeader.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
        grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });
        grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        grdHeader.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(24) });

        var backButton = new Border
        {
            Style = GetStaticStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        backButton.SetBinding(IsVisibleProperty, new Binding("IsStep1Visible", converter: negateBooleanConverter));
        SemanticProperties.SetDescription(backButton, LanguageResources.BackButton);
        SemanticProperties.SetHint(backButton, LanguageResources.DoubleTapToActivate);
        var backTap = new TapGestureRecognizer();
        backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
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

        var titleLabel = new Label { Style = GetStaticStyle("darkColorPageTitle") };
        titleLabel.SetBinding(Label.TextProperty, "Title");
        Grid.SetColumn(titleLabel, 1);
        grdHeader.Children.Add(titleLabel);

        var closeButton = new Border
        {
            Style = GetStaticStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(closeButton, 2);
        closeButton.SetBinding(IsVisibleProperty, "IsStep1Visible");
        SemanticProperties.SetDescription(closeButton, LanguageResources.CloseButton);
        SemanticProperties.SetHint(closeButton, LanguageResources.DoubleTapToActivate);
        var closeTap = new TapGestureRecognizer();
        closeTap.SetBinding(TapGestureRecognizer.CommandProperty, "CloseCommand");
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

        var helpButton = new Border
        {
            Style = GetStaticStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(helpButton, 2);
        helpButton.SetBinding(IsVisibleProperty, new Binding("IsStep1Visible", converter: negateBooleanConverter));
        SemanticProperties.SetDescription(helpButton, LanguageResources.HelpButton);
        SemanticProperties.SetHint(helpButton, LanguageResources.DoubleTapToActivate);
        var helpTap = new TapGestureRecognizer();
        helpTap.SetBinding(TapGestureRecognizer.CommandProperty, "ZoneHelpCommand");
        helpButton.GestureRecognizers.Add(helpTap);
        var helpImage = new Image
        {
            Source = ImageSource.FromFile("ic_small_help"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        AutomationProperties.SetExcludedWithChildren(helpImage, true);
        helpButton.Content = helpImage;
        grdHeader.Children.Add(helpButton);

        pageLayout.Children.Add(grdHeader);

        // Step 1: appliance name
        var step1View = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        step1View.SetBinding(IsVisibleProperty, "IsStep1Visible");
        var step1Layout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0, 40, 0, 0),
            Spacing = 0
        };

        var step1Scroll = new CustomScrollView { VerticalOptions = LayoutOptions.FillAndExpand };
        var step1Content = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(28, 0, 28, 0),
            Spacing = 40
        };

        var applianceLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 10,
            Padding = new Thickness(0)
        };
        var applianceImage = new Image
        {
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        applianceImage.SetBinding(Image.SourceProperty, "AddApplianceRequest.Icon");
        AutomationProperties.SetExcludedWithChildren(applianceImage, true);
        applianceLayout.Children.Add(applianceImage);

        var modelGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)),
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Padding = new Thickness(0),
            ColumnSpacing = 5
        };
        var modelCaption = new Label
        {
            Text = LanguageResources.Model,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = GetStaticStyle("boldLightColorLabel")
        };
        modelGrid.Children.Add(modelCaption);
        var modelLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            Style = GetStaticStyle("boldLightColorLabel")
        };
        Grid.SetColumn(modelLabel, 1);
        modelLabel.SetBinding(Label.TextProperty, "AddApplianceRequest.ApplianceModel");
        modelGrid.Children.Add(modelLabel);
        applianceLayout.Children.Add(modelGrid);
        step1Content.Children.Add(applianceLayout);

        var instructionsLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.Start,
            Padding = new Thickness(22, 0, 22, 0)
        };
        var instructionsLabel = new Label
        {
            HorizontalTextAlignment = TextAlignment.Center,
            VerticalOptions = LayoutOptions.Start,
            VerticalTextAlignment = TextAlignment.Center,
            Style = GetStaticStyle("lightColorLabel")
        };
        instructionsLabel.SetBinding(Label.TextProperty, "Instructions");
        instructionsLayout.Children.Add(instructionsLabel);
        step1Content.Children.Add(instructionsLayout);

        var nameLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 5,
            Padding = new Thickness(0)
        };
        var nameInputLayout = new Syncfusion.Maui.Core.SfTextInputLayout
        {
            Hint = LanguageResources.ApplianceName,
            Style = GetStaticStyle("sfRoundedEntry")
        };
        nameInputLayout.SetBinding(Syncfusion.Maui.Core.SfTextInputLayout.HasErrorProperty, "AddApplianceRequest.Errors[ApplianceFriendlyName]");
        var nameEntry = new Entry
        {
            Placeholder = LanguageResources.EnterACustomName,
            VerticalOptions = LayoutOptions.Center,
            Style = GetStaticStyle("roundedEntry"),
            MaxLength = 20
        };
        nameEntry.SetBinding(Entry.TextProperty, "AddApplianceRequest.ApplianceFriendlyName");
        nameEntry.SetBinding(Entry.PlaceholderColorProperty, new Binding("AddApplianceRequest.Errors[ApplianceFriendlyName]", converter: firstErrorToPlaceholderColorConverter));
        nameInputLayout.Content = nameEntry;
        nameLayout.Children.Add(nameInputLayout);
        step1Content.Children.Add(nameLayout);

        step1Scroll.Content = step1Content;
        step1Layout.Children.Add(step1Scroll);

        var saveNameButton = new StackLayout
        {
            BackgroundColor = Colors.White,
            HeightRequest = 56,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.End
        };
        SemanticProperties.SetDescription(saveNameButton, LanguageResources.SaveName);
        SemanticProperties.SetHint(saveNameButton, LanguageResources.DoubleTapToActivate);
        var saveNameTap = new TapGestureRecognizer { CommandParameter = "Step1" };
        saveNameTap.SetBinding(TapGestureRecognizer.CommandProperty, "NextCommand");
        saveNameButton.GestureRecognizers.Add(saveNameTap);
        var saveNameLabel = new Label
        {
            Text = LanguageResources.SaveName,
            Style = GetStaticStyle("boldPurpleBottomButtonLabel")
        };
        AutomationProperties.SetExcludedWithChildren(saveNameLabel, true);
        saveNameButton.Children.Add(saveNameLabel);
        step1Layout.Children.Add(saveNameButton);

        step1View.Content = step1Layout;
        pageLayout.Children.Add(step1View);

        // Step 2: zone assignment
        var step2View = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        step2View.SetBinding(IsVisibleProperty, "IsStep2Visible");
        var step2Layout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0, 40, 0, 10),
            Spacing = 19
        };

        var assignLayout = new StackLayout { Padding = new Thickness(28, 0, 28, 0) };
        assignLayout.SetBinding(IsVisibleProperty, new Binding("HasNoZones", converter: negateBooleanConverter));
        var assignLabel = new Label
        {
            Text = LanguageResources.AssignApplianceToZone,
            Style = GetStaticStyle("lightColorLabel"),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = TextAlignment.Center,
            HorizontalTextAlignment = TextAlignment.Center
        };
        assignLayout.Children.Add(assignLabel);
        step2Layout.Children.Add(assignLayout);

        var zonesGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };
        var zonesListGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0),
            RowSpacing = 0
        };

        lstHeatingZones = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            HasUnevenRows = true,
            IsPullToRefreshEnabled = false,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            SeparatorColor = Color.FromArgb("#ECECEC"),
            BackgroundColor = Color.FromArgb("#F2F2F6"),
            RowHeight = 68,
            Footer = new Label(),
            ItemTemplate = CreateZoneItemTemplate()
        };
        lstHeatingZones.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedZone", BindingMode.TwoWay));
        lstHeatingZones.SetBinding(ListView.ItemsSourceProperty, "AvailableZones");
        var zoneTappedBehavior = new EventToCommandBehavior
        {
            EventName = "ItemTapped",
            EventArgsConverter = itemTappedEventArgsConverter
        };
        zoneTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "ZoneSelectedCommand");
        lstHeatingZones.Behaviors.Add(zoneTappedBehavior);
        zonesListGrid.Children.Add(lstHeatingZones);
        zonesGrid.Children.Add(zonesListGrid);

        vwNoZones = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        vwNoZones.SetBinding(IsVisibleProperty, "HasNoZones");
        var noZonesGrid = new Grid();
        noZonesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        noZonesGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        var noZonesImage = new Image
        {
            Source = ImageSource.FromFile("ic_add_zone"),
            HorizontalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 40)
        };
        AutomationProperties.SetExcludedWithChildren(noZonesImage, true);
        noZonesGrid.Children.Add(noZonesImage);
        var noZonesTextLayout = new StackLayout
        {
            Padding = new Thickness(50, 0, 50, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(noZonesTextLayout, 1);
        noZonesTextLayout.Children.Add(new Label
        {
            Text = LanguageResources.NoZonesSetUppercase,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = GetStaticStyle("boldLightColorLabel")
        });
        noZonesTextLayout.Children.Add(new Label
        {
            Text = LanguageResources.NoZonesSetDetailAddAppliance,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = GetStaticStyle("lightColorLabel")
        });
        noZonesGrid.Children.Add(noZonesTextLayout);
        vwNoZones.Content = noZonesGrid;
        zonesGrid.Children.Add(vwNoZones);
        step2Layout.Children.Add(zonesGrid);

        var addZoneLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.End
        };
        var addZoneButton = new Syncfusion.Maui.Buttons.SfButton
        {
            Style = GetStaticStyle("roundedSolidButton"),
            Content = new DataTemplate(LoadAddZoneButtonContent)
        };
        addZoneButton.SetBinding(Syncfusion.Maui.Buttons.SfButton.CommandProperty, "AddAZoneCommand");
        SemanticProperties.SetDescription(addZoneButton, LanguageResources.AddANewZoneUppercase);
        SemanticProperties.SetHint(addZoneButton, LanguageResources.DoubleTapToActivate);
        addZoneLayout.Children.Add(addZoneButton);
        step2Layout.Children.Add(addZoneLayout);

        step2View.Content = step2Layout;
        pageLayout.Children.Add(step2View);

        mainLayout.Children.Add(pageLayout);
        Content = mainLayout;
    }

    /// <summary>
    /// Content of the add-zone button: its text in the solid-button label style.
    /// </summary>
    private object LoadAddZoneButtonContent()
    {
        var label = new StaticLabel
        {
            FontAutoScalingEnabled = false,
            Text = LanguageResources.AddANewZoneUppercase,
            Style = GetStaticStyle("roundedSolidButtonLabel")
        };
        AutomationProperties.SetExcludedWithChildren(label, true);
        return label;
    }

    private static Style GetStaticStyle(string key)
    {
        // Styles come from the application-level resources, not from this page's Resources, which
        // hold only the converters.
        return (Style)Application.Current.Resources[key];
    }
}
