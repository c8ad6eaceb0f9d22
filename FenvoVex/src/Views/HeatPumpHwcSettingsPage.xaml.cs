/*
 * Builds a water cylinder settings page in code: a header with back button and title over a
 * scrolling list of tappable rows, whose commands and visibility bind by name to the view model.
 */
using FenvoVex.Controls;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Buttons;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeatPumpHwcSettingsPage : BaseContentPage
{
	/// <summary>
	/// Builds the settings rows in code; each row's tap command binds by name to the page's binding
	/// context, the injected view model.
	/// </summary>
	public HeatPumpHwcSettingsPage(HeatPumpHwcSettingsPageViewModel viewModel)
	{
		InitializeComponent();
		BindingContext = viewModel;
	}

	/// <summary>
	/// Looks up styles in page resources first, then application resources; schedule and hygiene
	/// rows show only while ApplianceSettingsCanBeEdited is true, and the delete row only while
	/// CanDelete is true.
	/// </summary>
	private void InitializeComponent()
	{
		var separatorColor = Color.FromArgb("#ECECEC");

		Style FindStyle(string key) =>
			(Style)(Resources.TryGetValue(key, out var value) ? value : Application.Current.Resources[key]);

		BoxView CreateSeparator() => new BoxView { BackgroundColor = separatorColor };

		Image CreateIcon(string file)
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

		Label CreateSettingsLabel(string styleKey)
		{
			var label = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				Style = FindStyle(styleKey)
			};
			AutomationProperties.SetExcludedWithChildren(label, true);
			return label;
		}

		void AddTapCommand(View view, string commandPath)
		{
			var tap = new TapGestureRecognizer();
			tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
			view.GestureRecognizers.Add(tap);
		}

		mainLayout = new StackLayout { Style = FindStyle("mainLayout") };
		var pageLayout = new StackLayout { Style = FindStyle("fullHeightNoSpacing") };

		var header = new Grid
		{
			Padding = new Thickness(14, 0, 14, 0),
			RowDefinitions = { new RowDefinition(new GridLength(60)) },
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(24)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(24))
			}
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
		AddTapCommand(backImage, "BackCommand");
		header.Children.Add(backImage);
		var titleLabel = new Label
		{
			Text = LanguageResources.WaterCylinderSettings,
			Style = FindStyle("darkColorPageTitle")
		};
		Grid.SetColumn(titleLabel, 1);
		header.Children.Add(titleLabel);
		pageLayout.Children.Add(header);

		var scrollView = new CustomScrollView
		{
			Orientation = ScrollOrientation.Vertical,
			BackgroundColor = Color.FromArgb("#F2F2F6"),
			Padding = new Thickness(0),
			Margin = new Thickness(0),
			VerticalOptions = LayoutOptions.FillAndExpand
		};
		var contentLayout = new StackLayout
		{
			Padding = new Thickness(0),
			Margin = new Thickness(0),
			Spacing = 0
		};

		var editableSettingsLayout = new StackLayout { Spacing = 0, Padding = new Thickness(0) };
		editableSettingsLayout.SetBinding(VisualElement.IsVisibleProperty, "ApplianceSettingsCanBeEdited");

		// Timer schedule
		var scheduleRow = new Grid
		{
			RowSpacing = 0,
			BackgroundColor = Colors.White,
			RowDefinitions =
			{
				new RowDefinition(new GridLength(1)),
				new RowDefinition(new GridLength(38)),
				new RowDefinition(new GridLength(38)),
				new RowDefinition(new GridLength(1))
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(63)),
				new ColumnDefinition(GridLength.Star)
			}
		};
		SemanticProperties.SetHint(scheduleRow, LanguageResources.ButtonDoubleTapToActivate);
		lblScheduleTitle = CreateSettingsLabel("settingsDarkColorLabel");
		lblScheduleTitle.Text = LanguageResources.TimerSchedule;
		lblSchedulesDetails = CreateSettingsLabel("settingsLightColorLabel");
		lblSchedulesDetails.Text = LanguageResources.SetupYourTimerSchedule;
		scheduleRow.SetBinding(SemanticProperties.DescriptionProperty, new MultiBinding
		{
			StringFormat = "{0}{1}",
			Bindings =
			{
				new Binding("Text", source: lblScheduleTitle),
				new Binding("Text", source: lblSchedulesDetails)
			}
		});
		AddTapCommand(scheduleRow, "ScheduleCommand");

		var scheduleTopSeparator = CreateSeparator();
		Grid.SetColumnSpan(scheduleTopSeparator, 2);
		scheduleRow.Children.Add(scheduleTopSeparator);

		var scheduleIconLayout = new StackLayout
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		Grid.SetRow(scheduleIconLayout, 1);
		Grid.SetRowSpan(scheduleIconLayout, 2);
		scheduleIconLayout.Children.Add(CreateIcon("ic_schedule"));
		scheduleRow.Children.Add(scheduleIconLayout);

		var scheduleTextLayout = new StackLayout
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.Center,
			Orientation = StackOrientation.Vertical
		};
		Grid.SetRow(scheduleTextLayout, 1);
		Grid.SetColumn(scheduleTextLayout, 1);
		Grid.SetRowSpan(scheduleTextLayout, 2);
		scheduleTextLayout.Children.Add(lblScheduleTitle);
		scheduleTextLayout.Children.Add(lblSchedulesDetails);
		scheduleRow.Children.Add(scheduleTextLayout);

		var scheduleBottomSeparator = CreateSeparator();
		Grid.SetRow(scheduleBottomSeparator, 3);
		Grid.SetColumn(scheduleBottomSeparator, 1);
		Grid.SetColumnSpan(scheduleBottomSeparator, 1);
		scheduleRow.Children.Add(scheduleBottomSeparator);
		editableSettingsLayout.Children.Add(scheduleRow);

		// Hygiene recurrence
		var hygieneRow = new Grid
		{
			RowSpacing = 0,
			Margin = new Thickness(0, 0, 0, 8),
			BackgroundColor = Colors.White,
			RowDefinitions =
			{
				new RowDefinition(new GridLength(66)),
				new RowDefinition(new GridLength(1))
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(63)),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(new GridLength(80))
			}
		};
		SemanticProperties.SetHint(hygieneRow, LanguageResources.ButtonDoubleTapToActivate);
		lblHygieneTitle = CreateSettingsLabel("settingsDarkColorLabel");
		lblHygieneTitle.Text = LanguageResources.HygieneRecurrence;
		lblHygieneDetails = CreateSettingsLabel("settingsLightColorLabel");
		lblHygieneDetails.SetBinding(Label.TextProperty, "HygieneFrequency");
		hygieneRow.SetBinding(SemanticProperties.DescriptionProperty, new MultiBinding
		{
			StringFormat = "{0}{1}",
			Bindings =
			{
				new Binding("Text", source: lblHygieneTitle),
				new Binding("Text", source: lblHygieneDetails)
			}
		});
		AddTapCommand(hygieneRow, "ChangeHygieneSettingsCommand");

		var hygieneIconLayout = new StackLayout
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		hygieneIconLayout.Children.Add(CreateIcon("ic_small_time"));
		hygieneRow.Children.Add(hygieneIconLayout);

		var hygieneTitleLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
		Grid.SetColumn(hygieneTitleLayout, 1);
		hygieneTitleLayout.Children.Add(lblHygieneTitle);
		hygieneRow.Children.Add(hygieneTitleLayout);

		var hygieneDetailsLayout = new StackLayout
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.End,
			Padding = new Thickness(0, 0, 14, 0)
		};
		Grid.SetColumn(hygieneDetailsLayout, 2);
		hygieneDetailsLayout.Children.Add(lblHygieneDetails);
		hygieneRow.Children.Add(hygieneDetailsLayout);

		var hygieneSeparator = CreateSeparator();
		Grid.SetRow(hygieneSeparator, 1);
		Grid.SetColumnSpan(hygieneSeparator, 3);
		hygieneRow.Children.Add(hygieneSeparator);
		editableSettingsLayout.Children.Add(hygieneRow);

		contentLayout.Children.Add(editableSettingsLayout);

		// Rename appliance
		var renameRow = new Grid
		{
			RowSpacing = 0,
			Margin = new Thickness(0),
			BackgroundColor = Colors.White,
			RowDefinitions =
			{
				new RowDefinition(new GridLength(1)),
				new RowDefinition(new GridLength(66)),
				new RowDefinition(new GridLength(1))
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(63)),
				new ColumnDefinition(GridLength.Star)
			}
		};
		SemanticProperties.SetDescription(renameRow, LanguageResources.RenameAppliance);
		SemanticProperties.SetHint(renameRow, LanguageResources.ButtonDoubleTapToActivate);
		AddTapCommand(renameRow, "RenameApplianceCommand");

		var renameTopSeparator = CreateSeparator();
		Grid.SetRow(renameTopSeparator, 0);
		Grid.SetColumnSpan(renameTopSeparator, 2);
		renameRow.Children.Add(renameTopSeparator);

		var renameIconLayout = new StackLayout
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		Grid.SetRow(renameIconLayout, 1);
		renameIconLayout.Children.Add(CreateIcon("ic_small_rename"));
		renameRow.Children.Add(renameIconLayout);

		var renameTextLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
		Grid.SetRow(renameTextLayout, 1);
		Grid.SetColumn(renameTextLayout, 1);
		var renameLabel = CreateSettingsLabel("settingsDarkColorLabel");
		renameLabel.Text = LanguageResources.RenameAppliance;
		renameTextLayout.Children.Add(renameLabel);
		renameRow.Children.Add(renameTextLayout);

		var renameBottomSeparator = CreateSeparator();
		Grid.SetRow(renameBottomSeparator, 2);
		Grid.SetColumnSpan(renameBottomSeparator, 2);
		renameRow.Children.Add(renameBottomSeparator);
		contentLayout.Children.Add(renameRow);

		// Appliance details
		var detailsRow = new Grid
		{
			Margin = new Thickness(0, 8, 0, 0),
			RowSpacing = 0,
			BackgroundColor = Colors.White,
			RowDefinitions =
			{
				new RowDefinition(new GridLength(1)),
				new RowDefinition(new GridLength(66)),
				new RowDefinition(new GridLength(1))
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(63)),
				new ColumnDefinition(GridLength.Star)
			}
		};
		SemanticProperties.SetDescription(detailsRow, LanguageResources.ApplianceDetails);
		SemanticProperties.SetHint(detailsRow, LanguageResources.ButtonDoubleTapToActivate);
		AddTapCommand(detailsRow, "NavigateToApplianceDetailsCommand");

		var detailsTopSeparator = CreateSeparator();
		Grid.SetRow(detailsTopSeparator, 0);
		Grid.SetColumnSpan(detailsTopSeparator, 2);
		detailsRow.Children.Add(detailsTopSeparator);

		var detailsIconLayout = new StackLayout
		{
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		Grid.SetRow(detailsIconLayout, 1);
		detailsIconLayout.Children.Add(CreateIcon("ic_small_info"));
		detailsRow.Children.Add(detailsIconLayout);

		var detailsTextLayout = new StackLayout { VerticalOptions = LayoutOptions.Center };
		Grid.SetRow(detailsTextLayout, 1);
		Grid.SetColumn(detailsTextLayout, 1);
		var detailsLabel = CreateSettingsLabel("settingsDarkColorLabel");
		detailsLabel.Text = LanguageResources.ApplianceDetails;
		detailsTextLayout.Children.Add(detailsLabel);
		detailsRow.Children.Add(detailsTextLayout);

		var detailsBottomSeparator = CreateSeparator();
		Grid.SetRow(detailsBottomSeparator, 2);
		Grid.SetColumn(detailsBottomSeparator, 1);
		detailsRow.Children.Add(detailsBottomSeparator);
		contentLayout.Children.Add(detailsRow);

		// Help
		var helpRow = new Grid
		{
			RowSpacing = 0,
			BackgroundColor = Colors.White,
			RowDefinitions =
			{
				new RowDefinition(new GridLength(66)),
				new RowDefinition(new GridLength(1))
			},
			ColumnDefinitions =
			{
				new ColumnDefinition(new GridLength(63)),
				new ColumnDefinition(GridLength.Star)
			}
		};
		SemanticProperties.SetDescription(helpRow, LanguageResources.Help);
		SemanticProperties.SetHint(helpRow, LanguageResources.ButtonDoubleTapToActivate);
		AddTapCommand(helpRow, "HelpCommand");

		var helpIconLayout = new StackLayout
		{
			BackgroundColor = Colors.White,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		Grid.SetRow(helpIconLayout, 0);
		helpIconLayout.Children.Add(CreateIcon("ic_small_help_solid"));
		helpRow.Children.Add(helpIconLayout);

		var helpTextLayout = new StackLayout
		{
			BackgroundColor = Colors.White,
			VerticalOptions = LayoutOptions.Center
		};
		Grid.SetRow(helpTextLayout, 0);
		Grid.SetColumn(helpTextLayout, 1);
		var helpLabel = CreateSettingsLabel("settingsDarkColorLabel");
		helpLabel.Text = LanguageResources.Help;
		helpTextLayout.Children.Add(helpLabel);
		helpRow.Children.Add(helpTextLayout);

		var helpSeparator = CreateSeparator();
		Grid.SetRow(helpSeparator, 1);
		Grid.SetColumnSpan(helpSeparator, 2);
		helpRow.Children.Add(helpSeparator);
		contentLayout.Children.Add(helpRow);

		// Delete appliance
		var deleteRow = new Grid
		{
			Margin = new Thickness(0, 20, 0, 10),
			RowSpacing = 0,
			BackgroundColor = Colors.Transparent,
			RowDefinitions = { new RowDefinition(new GridLength(66)) },
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
		};
		deleteRow.SetBinding(VisualElement.IsVisibleProperty, "CanDelete");

		var deleteButton = new SfButton
		{
			WidthRequest = 250,
			Style = FindStyle("roundedSolidOutlineButton")
		};
		deleteButton.SetBinding(SfButton.CommandProperty, "DeleteApplianceCommand");
		SemanticProperties.SetDescription(deleteButton, LanguageResources.DeleteHotWaterAppliance);
		SemanticProperties.SetHint(deleteButton, LanguageResources.ButtonDoubleTapToActivate);
		deleteButton.Content = CreateDeleteHotWaterApplianceTemplate();
		deleteRow.Children.Add(deleteButton);
		contentLayout.Children.Add(deleteRow);

		scrollView.Content = contentLayout;
		pageLayout.Children.Add(scrollView);
		mainLayout.Children.Add(pageLayout);
		Content = mainLayout;
	}
}
