/*
 * Builds the hot-water settings page in code as stacked tappable rows, each bound by name to
 * properties and commands of the page's binding context.
 */
using System.Diagnostics.CodeAnalysis;
using FenvoVex.Controls;
using FenvoVex.Resx;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;

namespace FenvoVex.Views
{
	public partial class HotWaterSettingsPage : BaseContentPage
	{
		/// <summary>
		/// Each row's screen-reader description joins its label texts through a multi-binding, so
		/// those labels are created before that binding.
		/// </summary>
		[MemberNotNull("mainLayout")]
		[MemberNotNull("lblTempTitle")]
		[MemberNotNull("lblTempDetails")]
		[MemberNotNull("lblBoostTempTitle")]
		[MemberNotNull("lblBoostTempDetails")]
		[MemberNotNull("lblHygieneFreqTitle")]
		[MemberNotNull("lblHygieneFreqDetails")]
		[MemberNotNull("lblFreqValue")]
		private void InitializeComponent()
		{
			Color dividerColor = new Color(0.9254902f, 0.9254902f, 0.9254902f, 1f);
			Color rowColor = new Color(1f, 1f, 1f, 1f);

			mainLayout = new StackLayout();
			mainLayout.Style = FindStyle("mainLayout");

			StackLayout pageLayout = new StackLayout();
			pageLayout.Style = FindStyle("fullHeightNoSpacing");

			// Header
			Grid headerGrid = new Grid { Padding = new Thickness(14, 0, 14, 0) };
			headerGrid.RowDefinitions.Add(new RowDefinition(new GridLength(60)));
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(24)));
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(24)));

			Image backImage = new Image
			{
				Source = ImageSource.FromFile("ic_back"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};
			SemanticProperties.SetDescription(backImage, LanguageResources.BackButton);
			SemanticProperties.SetHint(backImage, LanguageResources.DoubleTapToActivate);
			TapGestureRecognizer backTap = new TapGestureRecognizer();
			backTap.SetBinding(TapGestureRecognizer.CommandProperty, "BackCommand");
			backImage.GestureRecognizers.Add(backTap);
			headerGrid.Children.Add(backImage);

			Label titleLabel = new Label { Text = LanguageResources.WaterCylinderSettings };
			Grid.SetColumn(titleLabel, 1);
			titleLabel.Style = FindStyle("darkColorPageTitle");
			AutomationProperties.SetExcludedWithChildren(titleLabel, true);
			headerGrid.Children.Add(titleLabel);
			pageLayout.Children.Add(headerGrid);

			// Scrollable content
			CustomScrollView scrollView = new CustomScrollView
			{
				Orientation = ScrollOrientation.Vertical,
				BackgroundColor = new Color(0.9490196f, 0.9490196f, 0.9647059f, 1f),
				Margin = new Thickness(0),
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			scrollView.SetValue(Microsoft.Maui.Controls.Compatibility.Layout.PaddingProperty, new Thickness(0));

			StackLayout contentLayout = new StackLayout
			{
				Padding = new Thickness(0),
				Margin = new Thickness(0),
				Spacing = 0
			};

			StackLayout editableSettings = new StackLayout
			{
				Spacing = 0,
				Padding = new Thickness(0)
			};
			editableSettings.SetBinding(VisualElement.IsVisibleProperty, "ApplianceSettingsCanBeEdited");

			// Normal temperature
			lblTempTitle = new Label();
			lblTempDetails = new Label();

			Grid normalTempGrid = new Grid
			{
				RowSpacing = 0,
				Margin = new Thickness(0),
				BackgroundColor = rowColor
			};
			SemanticProperties.SetHint(normalTempGrid, LanguageResources.DoubleTapToEdit);
			MultiBinding normalTempDescription = new MultiBinding { StringFormat = "{0}{1}" };
			normalTempDescription.Bindings.Add(new Binding("Text", source: lblTempTitle));
			normalTempDescription.Bindings.Add(new Binding("Text", source: lblTempDetails));
			normalTempGrid.SetBinding(SemanticProperties.DescriptionProperty, normalTempDescription);
			normalTempGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			normalTempGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			normalTempGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			normalTempGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			normalTempGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			normalTempGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			TapGestureRecognizer normalTempTap = new TapGestureRecognizer();
			normalTempTap.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeNormalTemperatureCommand");
			normalTempGrid.GestureRecognizers.Add(normalTempTap);

			BoxView normalTempTopDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetColumnSpan(normalTempTopDivider, 3);
			normalTempGrid.Children.Add(normalTempTopDivider);

			StackLayout normalTempIconLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(normalTempIconLayout, 1);
			Image normalTempIcon = new Image
			{
				Source = ImageSource.FromFile("ic_small_temp_solid"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			AutomationProperties.SetExcludedWithChildren(normalTempIcon, true);
			normalTempIconLayout.Children.Add(normalTempIcon);
			normalTempGrid.Children.Add(normalTempIconLayout);

			StackLayout normalTempTitleLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(normalTempTitleLayout, 1);
			Grid.SetColumn(normalTempTitleLayout, 1);
			lblTempTitle.Text = LanguageResources.NormalTemperature;
			lblTempTitle.VerticalOptions = LayoutOptions.Center;
			lblTempTitle.Style = FindStyle("settingsDarkColorLabel");
			AutomationProperties.SetExcludedWithChildren(lblTempTitle, true);
			normalTempTitleLayout.Children.Add(lblTempTitle);
			normalTempGrid.Children.Add(normalTempTitleLayout);

			StackLayout normalTempValueLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				Padding = new Thickness(0, 0, 14, 0)
			};
			Grid.SetRow(normalTempValueLayout, 1);
			Grid.SetColumn(normalTempValueLayout, 2);
			lblTempDetails.SetBinding(Label.TextProperty, "NormalTemp");
			lblTempDetails.VerticalOptions = LayoutOptions.Center;
			lblTempDetails.Style = FindStyle("settingsLightColorLabel");
			AutomationProperties.SetExcludedWithChildren(lblTempDetails, true);
			normalTempValueLayout.Children.Add(lblTempDetails);
			normalTempGrid.Children.Add(normalTempValueLayout);

			BoxView normalTempBottomDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetColumn(normalTempBottomDivider, 1);
			Grid.SetRow(normalTempBottomDivider, 2);
			Grid.SetColumnSpan(normalTempBottomDivider, 2);
			normalTempGrid.Children.Add(normalTempBottomDivider);
			editableSettings.Children.Add(normalTempGrid);

			// Boost temperature
			lblBoostTempTitle = new Label();
			lblBoostTempDetails = new Label();

			Grid boostTempGrid = new Grid
			{
				RowSpacing = 0,
				Margin = new Thickness(0),
				BackgroundColor = rowColor
			};
			SemanticProperties.SetHint(boostTempGrid, LanguageResources.DoubleTapToEdit);
			MultiBinding boostTempDescription = new MultiBinding { StringFormat = "{0}{1}" };
			boostTempDescription.Bindings.Add(new Binding("Text", source: lblBoostTempTitle));
			boostTempDescription.Bindings.Add(new Binding("Text", source: lblBoostTempDetails));
			boostTempGrid.SetBinding(SemanticProperties.DescriptionProperty, boostTempDescription);
			boostTempGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			boostTempGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			boostTempGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			boostTempGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			boostTempGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			TapGestureRecognizer boostTempTap = new TapGestureRecognizer();
			boostTempTap.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeBoostTemperatureCommand");
			boostTempGrid.GestureRecognizers.Add(boostTempTap);

			StackLayout boostTempIconLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(boostTempIconLayout, 0);
			Image boostTempIcon = new Image
			{
				Source = ImageSource.FromFile("ic_small_boost"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			AutomationProperties.SetExcludedWithChildren(boostTempIcon, true);
			boostTempIconLayout.Children.Add(boostTempIcon);
			boostTempGrid.Children.Add(boostTempIconLayout);

			StackLayout boostTempTitleLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(boostTempTitleLayout, 0);
			Grid.SetColumn(boostTempTitleLayout, 1);
			lblBoostTempTitle.Text = LanguageResources.BoostTemperature;
			lblBoostTempTitle.VerticalOptions = LayoutOptions.Center;
			lblBoostTempTitle.Style = FindStyle("settingsDarkColorLabel");
			AutomationProperties.SetExcludedWithChildren(lblBoostTempTitle, true);
			boostTempTitleLayout.Children.Add(lblBoostTempTitle);
			boostTempGrid.Children.Add(boostTempTitleLayout);

			StackLayout boostTempValueLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				Padding = new Thickness(0, 0, 14, 0)
			};
			Grid.SetColumn(boostTempValueLayout, 2);
			Grid.SetRow(boostTempValueLayout, 0);
			lblBoostTempDetails.SetBinding(Label.TextProperty, "BoostTemp");
			lblBoostTempDetails.VerticalOptions = LayoutOptions.Center;
			lblBoostTempDetails.Style = FindStyle("settingsLightColorLabel");
			AutomationProperties.SetExcludedWithChildren(lblBoostTempDetails, true);
			boostTempValueLayout.Children.Add(lblBoostTempDetails);
			boostTempGrid.Children.Add(boostTempValueLayout);

			BoxView boostTempDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetRow(boostTempDivider, 1);
			Grid.SetColumnSpan(boostTempDivider, 3);
			boostTempGrid.Children.Add(boostTempDivider);
			editableSettings.Children.Add(boostTempGrid);

			// Hygiene settings
			lblHygieneFreqTitle = new Label();
			lblHygieneFreqDetails = new Label();
			lblFreqValue = new Label();

			Grid hygieneGrid = new Grid
			{
				RowSpacing = 0,
				Margin = new Thickness(0, 8, 0, 0),
				BackgroundColor = rowColor
			};
			SemanticProperties.SetHint(hygieneGrid, LanguageResources.DoubleTapToEdit);
			MultiBinding hygieneDescription = new MultiBinding { StringFormat = "{0}{1}{2}" };
			hygieneDescription.Bindings.Add(new Binding("Text", source: lblHygieneFreqTitle));
			hygieneDescription.Bindings.Add(new Binding("Text", source: lblHygieneFreqDetails));
			hygieneDescription.Bindings.Add(new Binding("Text", source: lblFreqValue));
			hygieneGrid.SetBinding(SemanticProperties.DescriptionProperty, hygieneDescription);
			hygieneGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			hygieneGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			hygieneGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			hygieneGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			hygieneGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			hygieneGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			TapGestureRecognizer hygieneTap = new TapGestureRecognizer();
			hygieneTap.SetBinding(TapGestureRecognizer.CommandProperty, "ChangeHygieneSettingsCommand");
			hygieneGrid.GestureRecognizers.Add(hygieneTap);

			BoxView hygieneTopDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetColumnSpan(hygieneTopDivider, 3);
			hygieneGrid.Children.Add(hygieneTopDivider);

			StackLayout hygieneIconLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(hygieneIconLayout, 1);
			Image hygieneIcon = new Image
			{
				Source = ImageSource.FromFile("ic_small_temp_solid"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			AutomationProperties.SetExcludedWithChildren(hygieneIcon, true);
			hygieneIconLayout.Children.Add(hygieneIcon);
			hygieneGrid.Children.Add(hygieneIconLayout);

			StackLayout hygieneTitleLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(hygieneTitleLayout, 1);
			Grid.SetColumn(hygieneTitleLayout, 1);
			lblHygieneFreqTitle.Text = LanguageResources.HygieneTemperature;
			lblHygieneFreqTitle.VerticalOptions = LayoutOptions.Center;
			lblHygieneFreqTitle.Style = FindStyle("settingsDarkColorLabel");
			AutomationProperties.SetExcludedWithChildren(lblHygieneFreqTitle, true);
			hygieneTitleLayout.Children.Add(lblHygieneFreqTitle);
			lblHygieneFreqDetails.SetBinding(Label.TextProperty, "HygieneFrequency");
			lblHygieneFreqDetails.VerticalOptions = LayoutOptions.Center;
			lblHygieneFreqDetails.Style = FindStyle("settingsLightColorLabel");
			AutomationProperties.SetExcludedWithChildren(lblHygieneFreqDetails, true);
			hygieneTitleLayout.Children.Add(lblHygieneFreqDetails);
			hygieneGrid.Children.Add(hygieneTitleLayout);

			StackLayout hygieneValueLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.End,
				Padding = new Thickness(0, 0, 14, 0)
			};
			Grid.SetRow(hygieneValueLayout, 1);
			Grid.SetColumn(hygieneValueLayout, 2);
			lblFreqValue.SetBinding(Label.TextProperty, "HygieneTemp");
			lblFreqValue.VerticalOptions = LayoutOptions.Center;
			lblFreqValue.Style = FindStyle("settingsLightColorLabel");
			AutomationProperties.SetExcludedWithChildren(lblFreqValue, true);
			hygieneValueLayout.Children.Add(lblFreqValue);
			hygieneGrid.Children.Add(hygieneValueLayout);

			BoxView hygieneBottomDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetColumn(hygieneBottomDivider, 1);
			Grid.SetRow(hygieneBottomDivider, 2);
			Grid.SetColumnSpan(hygieneBottomDivider, 2);
			hygieneGrid.Children.Add(hygieneBottomDivider);
			editableSettings.Children.Add(hygieneGrid);
			contentLayout.Children.Add(editableSettings);

			// Rename appliance
			Grid renameGrid = new Grid
			{
				RowSpacing = 0,
				Margin = new Thickness(0, 8, 0, 0),
				BackgroundColor = rowColor
			};
			SemanticProperties.SetDescription(renameGrid, LanguageResources.RenameAppliance);
			SemanticProperties.SetHint(renameGrid, LanguageResources.ButtonDoubleTapToActivate);
			renameGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			renameGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			renameGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			renameGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			renameGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			TapGestureRecognizer renameTap = new TapGestureRecognizer();
			renameTap.SetBinding(TapGestureRecognizer.CommandProperty, "RenameApplianceCommand");
			renameGrid.GestureRecognizers.Add(renameTap);

			BoxView renameTopDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetRow(renameTopDivider, 0);
			Grid.SetColumnSpan(renameTopDivider, 2);
			renameGrid.Children.Add(renameTopDivider);

			StackLayout renameIconLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(renameIconLayout, 1);
			Image renameIcon = new Image
			{
				Source = ImageSource.FromFile("ic_small_rename"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			AutomationProperties.SetExcludedWithChildren(renameIcon, true);
			renameIconLayout.Children.Add(renameIcon);
			renameGrid.Children.Add(renameIconLayout);

			StackLayout renameTitleLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(renameTitleLayout, 1);
			Grid.SetColumn(renameTitleLayout, 1);
			Label renameLabel = new Label
			{
				Text = LanguageResources.RenameAppliance,
				VerticalOptions = LayoutOptions.Center
			};
			renameLabel.Style = FindStyle("settingsDarkColorLabel");
			AutomationProperties.SetExcludedWithChildren(renameLabel, true);
			renameTitleLayout.Children.Add(renameLabel);
			renameGrid.Children.Add(renameTitleLayout);

			BoxView renameBottomDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetRow(renameBottomDivider, 2);
			Grid.SetColumnSpan(renameBottomDivider, 2);
			renameGrid.Children.Add(renameBottomDivider);
			contentLayout.Children.Add(renameGrid);

			// Energy usage
			Grid energyUsageGrid = new Grid
			{
				Margin = new Thickness(0, 8, 0, 0),
				RowSpacing = 0,
				BackgroundColor = rowColor
			};
			SemanticProperties.SetDescription(energyUsageGrid, LanguageResources.EnergyUsage);
			SemanticProperties.SetHint(energyUsageGrid, LanguageResources.ButtonDoubleTapToActivate);
			energyUsageGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			energyUsageGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			energyUsageGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			energyUsageGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			energyUsageGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			TapGestureRecognizer energyUsageTap = new TapGestureRecognizer();
			energyUsageTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenEnergyUsageCommand");
			energyUsageTap.CommandParameter = "EnergyUsage";
			energyUsageGrid.GestureRecognizers.Add(energyUsageTap);

			BoxView energyUsageTopDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetRow(energyUsageTopDivider, 0);
			Grid.SetColumnSpan(energyUsageTopDivider, 2);
			energyUsageGrid.Children.Add(energyUsageTopDivider);

			StackLayout energyUsageIconLayout = new StackLayout
			{
				BackgroundColor = rowColor,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetRow(energyUsageIconLayout, 1);
			Image energyUsageIcon = new Image
			{
				Source = ImageSource.FromFile("ic_chart"),
				WidthRequest = 16,
				HeightRequest = 16,
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			AutomationProperties.SetExcludedWithChildren(energyUsageIcon, true);
			energyUsageIconLayout.Children.Add(energyUsageIcon);
			energyUsageGrid.Children.Add(energyUsageIconLayout);

			StackLayout energyUsageTitleLayout = new StackLayout
			{
				BackgroundColor = rowColor,
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetRow(energyUsageTitleLayout, 1);
			Grid.SetColumn(energyUsageTitleLayout, 1);
			Label energyUsageLabel = new Label
			{
				Text = LanguageResources.EnergyUsage,
				VerticalOptions = LayoutOptions.Center
			};
			energyUsageLabel.Style = FindStyle("settingsDarkColorLabel");
			AutomationProperties.SetExcludedWithChildren(energyUsageLabel, true);
			energyUsageTitleLayout.Children.Add(energyUsageLabel);
			energyUsageGrid.Children.Add(energyUsageTitleLayout);

			BoxView energyUsageBottomDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetRow(energyUsageBottomDivider, 2);
			Grid.SetColumn(energyUsageBottomDivider, 1);
			energyUsageGrid.Children.Add(energyUsageBottomDivider);
			contentLayout.Children.Add(energyUsageGrid);

			// Appliance details
			Grid detailsGrid = new Grid
			{
				RowSpacing = 0,
				BackgroundColor = rowColor
			};
			SemanticProperties.SetDescription(detailsGrid, LanguageResources.ApplianceDetails);
			SemanticProperties.SetHint(detailsGrid, LanguageResources.ButtonDoubleTapToActivate);
			detailsGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			detailsGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			detailsGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			TapGestureRecognizer detailsTap = new TapGestureRecognizer();
			detailsTap.SetBinding(TapGestureRecognizer.CommandProperty, "NavigateToApplianceDetailsCommand");
			detailsGrid.GestureRecognizers.Add(detailsTap);

			StackLayout detailsIconLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Image detailsIcon = new Image
			{
				Source = ImageSource.FromFile("ic_small_info"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			AutomationProperties.SetExcludedWithChildren(detailsIcon, true);
			detailsIconLayout.Children.Add(detailsIcon);
			detailsGrid.Children.Add(detailsIconLayout);

			StackLayout detailsTitleLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(detailsTitleLayout, 0);
			Grid.SetColumn(detailsTitleLayout, 1);
			Label detailsLabel = new Label
			{
				Text = LanguageResources.ApplianceDetails,
				VerticalOptions = LayoutOptions.Center
			};
			detailsLabel.Style = FindStyle("settingsDarkColorLabel");
			AutomationProperties.SetExcludedWithChildren(detailsLabel, true);
			detailsTitleLayout.Children.Add(detailsLabel);
			detailsGrid.Children.Add(detailsTitleLayout);

			BoxView detailsDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetRow(detailsDivider, 1);
			Grid.SetColumn(detailsDivider, 1);
			detailsGrid.Children.Add(detailsDivider);
			contentLayout.Children.Add(detailsGrid);

			// Help
			Grid helpGrid = new Grid
			{
				RowSpacing = 0,
				Margin = new Thickness(0),
				BackgroundColor = rowColor
			};
			SemanticProperties.SetDescription(helpGrid, LanguageResources.Help);
			SemanticProperties.SetHint(helpGrid, LanguageResources.ButtonDoubleTapToActivate);
			helpGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			helpGrid.RowDefinitions.Add(new RowDefinition(new GridLength(1)));
			helpGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(63)));
			helpGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
			TapGestureRecognizer helpTap = new TapGestureRecognizer();
			helpTap.SetBinding(TapGestureRecognizer.CommandProperty, "HelpCommand");
			helpGrid.GestureRecognizers.Add(helpTap);

			StackLayout helpIconLayout = new StackLayout
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			Image helpIcon = new Image
			{
				Source = ImageSource.FromFile("ic_small_help_solid"),
				Aspect = Aspect.AspectFit,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center
			};
			helpIconLayout.Children.Add(helpIcon);
			helpGrid.Children.Add(helpIconLayout);

			StackLayout helpTitleLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
			Grid.SetRow(helpTitleLayout, 0);
			Grid.SetColumn(helpTitleLayout, 1);
			Label helpLabel = new Label
			{
				Text = LanguageResources.Help,
				VerticalOptions = LayoutOptions.Center
			};
			helpLabel.Style = FindStyle("settingsDarkColorLabel");
			helpTitleLayout.Children.Add(helpLabel);
			helpGrid.Children.Add(helpTitleLayout);

			BoxView helpDivider = new BoxView { BackgroundColor = dividerColor };
			Grid.SetRow(helpDivider, 1);
			Grid.SetColumnSpan(helpDivider, 2);
			helpGrid.Children.Add(helpDivider);
			contentLayout.Children.Add(helpGrid);

			// Delete appliance
			Grid deleteGrid = new Grid
			{
				Margin = new Thickness(0, 20, 0, 10),
				RowSpacing = 0,
				BackgroundColor = Colors.Transparent
			};
			deleteGrid.SetBinding(VisualElement.IsVisibleProperty, "CanDelete");
			deleteGrid.RowDefinitions.Add(new RowDefinition(new GridLength(66)));
			deleteGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

			SfButton deleteButton = new SfButton { WidthRequest = 250 };
			deleteButton.Style = FindStyle("roundedSolidOutlineButton");
			deleteButton.SetBinding(Syncfusion.Maui.Core.ButtonBase.CommandProperty, "DeleteApplianceCommand");
			SemanticProperties.SetDescription(deleteButton, LanguageResources.DeleteHotWaterAppliance);
			SemanticProperties.SetHint(deleteButton, LanguageResources.ButtonDoubleTapToActivate);

			deleteButton.SetValue(SfButton.ContentProperty, CreateDeleteHotWaterApplianceTemplate());
			deleteGrid.Children.Add(deleteButton);
			contentLayout.Children.Add(deleteGrid);

			scrollView.Content = contentLayout;
			pageLayout.Children.Add(scrollView);
			mainLayout.Children.Add(pageLayout);
			Content = mainLayout;
		}

		private Style FindStyle(string key)
		{
			// Page resources are checked first, so a page-level style overrides an application
			// style with the same key.
			if (Resources.TryGetValue(key, out object value))
			{
				return (Style)value;
			}

			return (Style)Application.Current.Resources[key];
		}
	}
}
