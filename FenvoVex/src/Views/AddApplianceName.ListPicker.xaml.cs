/*
 * Builds the page in code as a name step and a zone step, each shown or hidden by its own bound
 * visibility flag.
 */
using CommunityToolkit.Maui.Converters;
using Microsoft.Maui.Controls;
using Syncfusion.Maui.Inputs;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddApplianceName : BaseContentPage
{
	public AddApplianceName()
	{
		this.InitializeComponent();
		// A null or differently typed binding context skips the new-appliance initialization.
		var viewmodel = this.BindingContext as AddApplianceNameViewModel;
		viewmodel?.InitWithNewAppliance();
	}
	private void OnListPickerShowing(object? sender, ShowingEventArgs e)
	{
	}

	private void InitializeComponent()
	{
		var inverter = new InvertedBoolConverter();

		var backButton = new Button { Text = "<" };
		backButton.SetBinding(IsVisibleProperty, "IsStep1Visible");
		backButton.SetBinding(Button.CommandProperty, "BackCommand");

		var titleLabel = new Label { HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
		titleLabel.SetBinding(Label.TextProperty, "Title");

		var closeButton = new Button { Text = "X" };
		closeButton.SetBinding(IsVisibleProperty, "IsStep1Visible");
		closeButton.SetBinding(Button.CommandProperty, "CloseCommand");

		var zoneHelpButton = new Button { Text = "?" };
		zoneHelpButton.SetBinding(IsVisibleProperty, "IsStep1Visible");
		zoneHelpButton.SetBinding(Button.CommandProperty, "ZoneHelpCommand");

		var header = new Grid
		{
			ColumnDefinitions =
			{
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Star),
				new ColumnDefinition(GridLength.Auto),
				new ColumnDefinition(GridLength.Auto),
			}
		};
		header.Add(backButton, 0, 0);
		header.Add(titleLabel, 1, 0);
		header.Add(zoneHelpButton, 2, 0);
		header.Add(closeButton, 3, 0);

		var applianceIcon = new Image { HeightRequest = 80, HorizontalOptions = LayoutOptions.Center };
		applianceIcon.SetBinding(Image.SourceProperty, "AddApplianceRequest.Icon");

		var modelLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
		modelLabel.SetBinding(Label.TextProperty, "AddApplianceRequest.ApplianceModel");

		var instructionsLabel = new Label();
		instructionsLabel.SetBinding(Label.TextProperty, "Instructions");

		var nameErrorTrigger = new DataTrigger(typeof(Border))
		{
			Binding = new Binding("AddApplianceRequest.Errors[ApplianceFriendlyName]"),
			Value = true,
		};
		nameErrorTrigger.Setters.Add(new Setter { Property = Border.StrokeProperty, Value = Colors.Red });

		var friendlyNameEntry = new Entry();
		friendlyNameEntry.SetBinding(Entry.TextProperty, "AddApplianceRequest.ApplianceFriendlyName");

		var friendlyNameBorder = new Border { Content = friendlyNameEntry };
		friendlyNameBorder.Triggers.Add(nameErrorTrigger);

		var nameErrorLabel = new Label { TextColor = Colors.Red };
		nameErrorLabel.SetBinding(IsVisibleProperty, "AddApplianceRequest.Errors[ApplianceFriendlyName]");

		var nextButton = new Button { Text = "Next" };
		nextButton.SetBinding(Button.CommandProperty, "NextCommand");

		var step1 = new VerticalStackLayout
		{
			Spacing = 10,
			Children =
			{
				applianceIcon,
				modelLabel,
				instructionsLabel,
				friendlyNameBorder,
				nameErrorLabel,
				nextButton,
			}
		};
		step1.SetBinding(IsVisibleProperty, "IsStep1Visible");

		var zonesList = new CollectionView
		{
			SelectionMode = SelectionMode.Single,
			ItemTemplate = new DataTemplate(() =>
			{
				var zoneLabel = new Label { Padding = new Thickness(10) };
				zoneLabel.SetBinding(Label.TextProperty, ".");
				return zoneLabel;
			}),
		};
		zonesList.SetBinding(IsVisibleProperty, new Binding("HasNoZones", converter: inverter));
		zonesList.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedZone");
		zonesList.SetBinding(ItemsView.ItemsSourceProperty, "AvailableZones");
		zonesList.SetBinding(SelectableItemsView.SelectionChangedCommandProperty, "ZoneSelectedCommand");

		var addZoneButton = new Button { Text = "+" };
		addZoneButton.SetBinding(IsVisibleProperty, "HasNoZones");
		addZoneButton.SetBinding(Button.CommandProperty, "AddAZoneCommand");

		var step2 = new VerticalStackLayout
		{
			Spacing = 10,
			Children =
			{
				zonesList,
				addZoneButton,
			}
		};
		step2.SetBinding(IsVisibleProperty, "IsStep2Visible");

		this.Content = new ScrollView
		{
			Content = new VerticalStackLayout
			{
				Padding = new Thickness(20),
				Spacing = 10,
				Children =
				{
					header,
					step1,
					step2,
				}
			}
		};
	}
}
