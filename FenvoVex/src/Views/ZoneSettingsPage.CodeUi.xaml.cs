/*
 * Builds the zone settings page in code. InitializeComponent registers two converters in the page
 * resources, then stacks a header, four tappable setting rows and a delete button inside a scroll
 * view. Commands, visibility and locked opacity are bound by name to ZoneSettingsPageViewModel
 * properties and resolve against the page's BindingContext.
 */
using CommunityToolkit.Maui.Converters;
using FenvoVex.Controls;
using FenvoVex.Converters;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;

namespace FenvoVex.Views;

public partial class ZoneSettingsPage : BaseContentPage
{
    private static readonly Color SeparatorColor = Color.FromArgb("#ECECEC");
    private static readonly Color PageBackgroundColor = Color.FromArgb("#F2F2F6");
    private StackLayout mainLayout;

    /// <summary>
    /// Resources is assigned first because every GetStyle call below looks there before the
    /// application resources.
    /// </summary>
    private void InitializeComponent()
    {
        var lockedToOpacity = new BooleanToOpacityConverter { TrueOpacity = 0.6f, FalseOpacity = 1f };
        Resources = new ResourceDictionary
        {
            { "ApplianceLockedToOpacityConverter", lockedToOpacity },
            { "NegateBooleanConverter", new InvertedBoolConverter() }
        };

        mainLayout = new StackLayout { Style = GetStyle("mainLayout") };
        var pageLayout = new StackLayout { Style = GetStyle("fullHeightNoSpacing") };

        // Header
        var header = new Grid
        {
            Padding = new Thickness(14, 0, 14, 0),
            RowDefinitions = { new RowDefinition(60) },
            ColumnDefinitions = { new ColumnDefinition(24), new ColumnDefinition(GridLength.Star), new ColumnDefinition(24) }
        };
        var backImage = new Image
        {
            Source = ImageSource.FromFile("ic_back"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        SemanticProperties.SetDescription(backImage, LanguageResources.BackButton);
        SemanticProperties.SetHint(backImage, LanguageResources.DoubleTapToActivate);
        backImage.GestureRecognizers.Add(CreateTap(nameof(ZoneSettingsPageViewModel.NavigateBackToZoneCommand), "Hubs"));
        header.Children.Add(backImage);

        var titleLabel = new Label();
        titleLabel.SetBinding(Label.TextProperty, nameof(ZoneSettingsPageViewModel.Title));
        Grid.SetColumn(titleLabel, 1);
        titleLabel.Style = GetStyle("darkColorPageTitle");
        header.Children.Add(titleLabel);
        pageLayout.Children.Add(header);

        var content = new StackLayout
        {
            Padding = new Thickness(0),
            Margin = new Thickness(0),
            Spacing = 0
        };

        // Rename zone
        var renameRow = new Grid
        {
            RowSpacing = 0,
            ColumnSpacing = 0,
            BackgroundColor = Colors.White,
            RowDefinitions = { new RowDefinition(1), new RowDefinition(66), new RowDefinition(1) },
            ColumnDefinitions = { new ColumnDefinition(63), new ColumnDefinition(GridLength.Star) }
        };
        SemanticProperties.SetDescription(renameRow, LanguageResources.RenameZone);
        SemanticProperties.SetHint(renameRow, LanguageResources.DoubleTapToActivate);
        renameRow.GestureRecognizers.Add(CreateTap(nameof(ZoneSettingsPageViewModel.RenameZoneCommand)));
        renameRow.Children.Add(CreateSeparator(0, 0, 2));
        var renameIconLayout = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Children = { CreateIcon("ic_small_rename") }
        };
        Grid.SetRow(renameIconLayout, 1);
        renameRow.Children.Add(renameIconLayout);
        var renameTextLayout = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            Children = { CreateSettingsLabel(LanguageResources.RenameZone) }
        };
        Grid.SetRow(renameTextLayout, 1);
        Grid.SetColumn(renameTextLayout, 1);
        renameRow.Children.Add(renameTextLayout);
        renameRow.Children.Add(CreateSeparator(2, 0, 2));
        content.Children.Add(renameRow);

        // Energy usage
        var energyRow = new Grid
        {
            Margin = new Thickness(0, 8, 0, 0),
            ColumnSpacing = 0,
            RowSpacing = 0,
            BackgroundColor = Colors.White,
            RowDefinitions = { new RowDefinition(1), new RowDefinition(66), new RowDefinition(1) },
            ColumnDefinitions = { new ColumnDefinition(63), new ColumnDefinition(GridLength.Star) }
        };
        SemanticProperties.SetDescription(energyRow, LanguageResources.EnergyUsage);
        SemanticProperties.SetHint(energyRow, LanguageResources.DoubleTapToActivate);
        energyRow.GestureRecognizers.Add(CreateTap(nameof(ZoneSettingsPageViewModel.OpenEnergyUsageCommand)));
        energyRow.Children.Add(CreateSeparator(0, 0, 2));
        var energyIcon = CreateIcon("ic_chart");
        energyIcon.WidthRequest = 16;
        energyIcon.HeightRequest = 16;
        var energyIconLayout = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Children = { energyIcon }
        };
        Grid.SetRow(energyIconLayout, 1);
        energyRow.Children.Add(energyIconLayout);
        var energyTextLayout = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            Children = { CreateSettingsLabel(LanguageResources.EnergyUsage) }
        };
        Grid.SetRow(energyTextLayout, 1);
        Grid.SetColumn(energyTextLayout, 1);
        energyRow.Children.Add(energyTextLayout);
        energyRow.Children.Add(CreateSeparator(2, 1, 1));
        var energyLockedSeparator = CreateSeparator(2, 0, 1);
        energyLockedSeparator.SetBinding(IsVisibleProperty, nameof(ZoneSettingsPageViewModel.AllAppliancesLocked));
        energyRow.Children.Add(energyLockedSeparator);
        content.Children.Add(energyRow);

        // Schedules
        var schedulesRow = new Grid
        {
            RowSpacing = 0,
            ColumnSpacing = 0,
            BackgroundColor = Colors.White,
            RowDefinitions = { new RowDefinition(66), new RowDefinition(1) },
            ColumnDefinitions = { new ColumnDefinition(63), new ColumnDefinition(GridLength.Star) }
        };
        schedulesRow.SetBinding(IsVisibleProperty, nameof(ZoneSettingsPageViewModel.IsZoneOptionsVisible));
        schedulesRow.SetBinding(InputTransparentProperty, nameof(ZoneSettingsPageViewModel.AllAppliancesLocked));
        schedulesRow.SetBinding(OpacityProperty, new Binding(nameof(ZoneSettingsPageViewModel.AllAppliancesLocked), converter: lockedToOpacity));
        SemanticProperties.SetDescription(schedulesRow, LanguageResources.Schedules);
        SemanticProperties.SetHint(schedulesRow, LanguageResources.DoubleTapToActivate);
        schedulesRow.GestureRecognizers.Add(CreateTap(nameof(ZoneSettingsPageViewModel.SchedulesCommand)));
        var schedulesIcon = CreateIcon("ic_small_schedule");
        schedulesIcon.SetBinding(OpacityProperty, new Binding(nameof(ZoneSettingsPageViewModel.AllAppliancesLocked), converter: lockedToOpacity));
        var schedulesIconLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Children = { schedulesIcon }
        };
        schedulesRow.Children.Add(schedulesIconLayout);
        var schedulesLabel = CreateSettingsLabel(LanguageResources.Schedules);
        schedulesLabel.SetBinding(OpacityProperty, new Binding(nameof(ZoneSettingsPageViewModel.AllAppliancesLocked), converter: lockedToOpacity));
        var schedulesTextLayout = new StackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            Children = { schedulesLabel }
        };
        Grid.SetRow(schedulesTextLayout, 0);
        Grid.SetColumn(schedulesTextLayout, 1);
        schedulesRow.Children.Add(schedulesTextLayout);
        schedulesRow.Children.Add(CreateSeparator(1, 1, 1));
        var schedulesLockedSeparator = CreateSeparator(1, 0, 1);
        schedulesLockedSeparator.SetBinding(IsVisibleProperty, nameof(ZoneSettingsPageViewModel.AllAppliancesLocked));
        schedulesRow.Children.Add(schedulesLockedSeparator);
        content.Children.Add(schedulesRow);

        // Help
        var helpRow = new Grid
        {
            RowSpacing = 0,
            ColumnSpacing = 0,
            BackgroundColor = Colors.White,
            RowDefinitions = { new RowDefinition(66), new RowDefinition(1) },
            ColumnDefinitions = { new ColumnDefinition(63), new ColumnDefinition(GridLength.Star) }
        };
        SemanticProperties.SetDescription(helpRow, LanguageResources.Help);
        SemanticProperties.SetHint(helpRow, LanguageResources.DoubleTapToActivate);
        helpRow.GestureRecognizers.Add(CreateTap(nameof(ZoneSettingsPageViewModel.NavigateToHelpCommand)));
        var helpIconLayout = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Children = { CreateIcon("ic_small_help_solid") }
        };
        helpRow.Children.Add(helpIconLayout);
        var helpTextLayout = new StackLayout
        {
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.Center,
            Children = { CreateSettingsLabel(LanguageResources.Help) }
        };
        Grid.SetRow(helpTextLayout, 0);
        Grid.SetColumn(helpTextLayout, 1);
        helpRow.Children.Add(helpTextLayout);
        helpRow.Children.Add(CreateSeparator(1, 0, 2));
        content.Children.Add(helpRow);

        // Delete zone
        var deleteRow = new Grid
        {
            Margin = new Thickness(0, 20, 0, 10),
            ColumnSpacing = 0,
            RowSpacing = 0,
            BackgroundColor = Colors.Transparent,
            RowDefinitions = { new RowDefinition(66) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        deleteRow.SetBinding(IsVisibleProperty, nameof(ZoneSettingsPageViewModel.CanDelete));
        var deleteButton = new SfButton
        {
            WidthRequest = 200,
            Style = GetStyle("roundedSolidOutlineButton")
        };
        deleteButton.SetBinding(SfButton.CommandProperty, nameof(ZoneSettingsPageViewModel.DeleteZoneCommand));
        SemanticProperties.SetDescription(deleteButton, LanguageResources.DeleteButton);
        SemanticProperties.SetHint(deleteButton, LanguageResources.DoubleTapToActivate);
        deleteButton.SetValue(SfButton.ContentProperty, new DataTemplate(CreateDeleteButtonContent));
        deleteRow.Children.Add(deleteButton);
        content.Children.Add(deleteRow);

        var scrollView = new CustomScrollView
        {
            Orientation = ScrollOrientation.Vertical,
            BackgroundColor = PageBackgroundColor,
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            Content = content
        };
        pageLayout.Children.Add(scrollView);
        mainLayout.Children.Add(pageLayout);

        Content = mainLayout;
    }

    /// <summary>
    /// Content of the delete button: the "delete zone" text in the outline-button label style.
    /// </summary>
    private object CreateDeleteButtonContent()
    {
        var label = new StaticLabel
        {
            FontAutoScalingEnabled = false,
            Text = LanguageResources.DeleteZoneUppercase,
            Style = GetStyle("roundedSolidOutlineButtonLabel")
        };
        AutomationProperties.SetExcludedWithChildren(label, true);
        return label;
    }

    private Style GetStyle(string key)
    {
        // Page resources win over application resources, and a non-Style value under the key
        // yields null.
        if (Resources.TryGetValue(key, out var value))
            return value as Style;
        if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            return value as Style;
        return null;
    }

    private static TapGestureRecognizer CreateTap(string commandPath, object commandParameter = null)
    {
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
        // Only the back button passes a parameter, the string "Hubs".
        if (commandParameter != null)
            tap.CommandParameter = commandParameter;
        return tap;
    }

    /// <summary>
    /// Separators fill the 1-unit grid rows; a span of 2 runs full width, while column 1 with span
    /// 1 starts after the 63-wide icon column.
    /// </summary>
    private static BoxView CreateSeparator(int row, int column, int columnSpan)
    {
        var separator = new BoxView { BackgroundColor = SeparatorColor };
        Grid.SetRow(separator, row);
        Grid.SetColumn(separator, column);
        Grid.SetColumnSpan(separator, columnSpan);
        return separator;
    }

    private static Image CreateIcon(string file)
    {
        var icon = new Image
        {
            Source = ImageSource.FromFile(file),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        AutomationProperties.SetExcludedWithChildren(icon, true);
        return icon;
    }

    private Label CreateSettingsLabel(string text)
    {
        var label = new Label
        {
            Text = text,
            VerticalOptions = LayoutOptions.Center,
            Style = GetStyle("settingsDarkColorLabel")
        };
        // Hidden from accessibility so only the enclosing row's semantic description is announced.
        AutomationProperties.SetExcludedWithChildren(label, true);
        return label;
    }
}
