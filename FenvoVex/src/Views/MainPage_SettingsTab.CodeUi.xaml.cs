/*
 * Builds the settings tab's visual tree in code: a header with a sign-out link, a curved
 * background, an initials avatar and the user's name and e-mail, then a scrolling list of menu
 * rows, a delete-account button and a faint rotated environment watermark. Nearly every value
 * comes from the inherited BindingContext by property path: labels bind to user fields, visibility
 * to flags, and taps and the button to commands, so the view holds no data of its own.
 * InitializeComponent composes everything with CreateMenuRow, CreateReportsWifiOnlyRow and
 * CreateTap. Styles and colors are read from application resources through FindResource, so those
 * keys must exist before the first instance is built.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using FenvoVex.Controls;
using FenvoVex.Resx;
using Microsoft.Maui.Controls.Shapes;
using Syncfusion.Maui.Buttons;
using System.Diagnostics.CodeAnalysis;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MainPage_SettingsTab : StackLayout
{
	/// <summary>
	/// Shared by the curved image tint, the fill below it, the avatar's inner circle, the name
	/// block and the scroll background, so they read as one surface.
	/// </summary>
	static readonly Color LightBackgroundColor = Color.FromArgb("#F2F2F6");
	static readonly Color DividerColor = Color.FromArgb("#ECECEC");

	static MainPage_SettingsTab _instance;

	/// <summary>
	/// Created lazily on first access and then reused; the public constructor still lets callers
	/// build separate instances that are not cached here.
	/// </summary>
	public static MainPage_SettingsTab Instance => _instance ??= new MainPage_SettingsTab();

	MainPage_SettingsTab settingsTab;

	public MainPage_SettingsTab()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Registers this element as "settingsTab" in a name scope, reusing an existing scope if there
	/// is one. The header grid's rows are 60, 140 and Auto. Both avatar circles span the first two
	/// rows, so they are centered at 100 of 200 units. The 115 circle minus the 105 circle leaves a
	/// 5-unit white ring. The -40 top margin pulls the name block up under the avatar.
	/// </summary>
	[MemberNotNull(nameof(settingsTab))]
	void InitializeComponent()
	{
		var nameScope = Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new Microsoft.Maui.Controls.Internals.NameScope();
		Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
		nameScope.RegisterName("settingsTab", this);
		if (StyleId == null)
			StyleId = "settingsTab";
		settingsTab = this;

		HorizontalOptions = LayoutOptions.FillAndExpand;
		VerticalOptions = LayoutOptions.FillAndExpand;
		Resources.Add("InvertedBoolConverter", new InvertedBoolConverter());

		var outerGrid = new Grid
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			RowSpacing = 0,
			Padding = new Thickness(0)
		};

		var contentStack = new StackLayout
		{
			Spacing = 0,
			Padding = new Thickness(0),
			VerticalOptions = LayoutOptions.FillAndExpand,
			HorizontalOptions = LayoutOptions.FillAndExpand
		};

		var headerStack = new StackLayout
		{
			Padding = new Thickness(0, 0, 0, 0),
			VerticalOptions = LayoutOptions.Fill
		};

		var headerGrid = new Grid
		{
			Padding = new Thickness(0),
			RowSpacing = 0,
			RowDefinitions =
			{
				new RowDefinition(new GridLength(60)),
				new RowDefinition(new GridLength(140)),
				new RowDefinition(GridLength.Auto)
			}
		};

		// Sign out link in the top right corner
		var signOutGrid = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto) },
			ColumnSpacing = 6,
			Padding = new Thickness(0, 5, 15, 0),
			HorizontalOptions = LayoutOptions.End,
			VerticalOptions = LayoutOptions.StartAndExpand
		};

		var signOutLabel = new Label
		{
			Style = FindResource<Style>("darkColorLabel"),
			VerticalOptions = LayoutOptions.Center,
			TextColor = Colors.White,
			Text = LanguageResources.SignOut,
			HorizontalOptions = LayoutOptions.EndAndExpand
		};
		signOutLabel.GestureRecognizers.Add(CreateTap("SignOutCommand", "SignOut"));
		signOutGrid.Children.Add(signOutLabel);

		var signOutImage = new Image
		{
			HorizontalOptions = LayoutOptions.End,
			Source = ImageSource.FromFile("ic_small_privacy"),
			Aspect = Aspect.AspectFit,
			VerticalOptions = LayoutOptions.Center,
			Behaviors = { new IconTintColorBehavior { TintColor = Colors.White } }
		};
		Grid.SetColumn(signOutImage, 1);
		SemanticProperties.SetDescription(signOutImage, LanguageResources.SignOutButton);
		SemanticProperties.SetHint(signOutImage, LanguageResources.DoubleTapToActivate);
		signOutGrid.Children.Add(signOutImage);
		headerGrid.Children.Add(signOutGrid);

		// Curved background behind the avatar
		var backgroundStack = new StackLayout
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			VerticalOptions = LayoutOptions.FillAndExpand,
			Spacing = 0,
			Padding = new Thickness(0)
		};
		Grid.SetRow(backgroundStack, 1);
		AutomationProperties.SetExcludedWithChildren(backgroundStack, true);

		var circleImage = new Image
		{
			HorizontalOptions = LayoutOptions.FillAndExpand,
			Source = ImageSource.FromFile("temp_circle"),
			Aspect = Aspect.Fill,
			VerticalOptions = LayoutOptions.Start,
			Behaviors = { new IconTintColorBehavior { TintColor = LightBackgroundColor } }
		};
		backgroundStack.Children.Add(circleImage);

		var fillStack = new StackLayout
		{
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.FillAndExpand,
			BackgroundColor = LightBackgroundColor,
			Orientation = StackOrientation.Vertical,
			Padding = new Thickness(0, 0, 0, 0)
		};
		backgroundStack.Children.Add(fillStack);
		headerGrid.Children.Add(backgroundStack);

		// Avatar with the user's initials
		var outerBorder = new Border
		{
			Padding = new Thickness(0),
			Margin = new Thickness(0),
			Stroke = Brush.Transparent,
			WidthRequest = 115,
			HeightRequest = 115,
			BackgroundColor = Colors.White,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			InputTransparent = true,
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(58) }
		};
		Grid.SetRowSpan(outerBorder, 2);
		headerGrid.Children.Add(outerBorder);

		var innerBorder = new Border
		{
			Padding = new Thickness(0),
			Margin = new Thickness(0),
			Stroke = Brush.Transparent,
			WidthRequest = 105,
			HeightRequest = 105,
			BackgroundColor = LightBackgroundColor,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center,
			InputTransparent = true,
			StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(53) }
		};
		Grid.SetRowSpan(innerBorder, 2);
		headerGrid.Children.Add(innerBorder);

		var initialsLabel = new Label
		{
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
			Style = FindResource<Style>("bigInitialLabel")
		};
		Grid.SetRowSpan(initialsLabel, 2);
		initialsLabel.SetBinding(Label.TextProperty, "UsersInitials");
		SemanticProperties.SetDescription(initialsLabel, LanguageResources.UserInitials);
		headerGrid.Children.Add(initialsLabel);

		// User name and e-mail
		var userInfoStack = new StackLayout
		{
			HorizontalOptions = LayoutOptions.Fill,
			VerticalOptions = LayoutOptions.Fill,
			BackgroundColor = LightBackgroundColor,
			Margin = new Thickness(0, -40, 0, 0),
			Orientation = StackOrientation.Vertical,
			Padding = new Thickness(0, 0, 0, 10)
		};
		Grid.SetRow(userInfoStack, 2);

		var nameLabel = new Label
		{
			HorizontalOptions = LayoutOptions.Center,
			Style = FindResource<Style>("settingsDarkColorLabel")
		};
		nameLabel.SetBinding(Label.TextProperty, "UsersName");
		userInfoStack.Children.Add(nameLabel);

		var emailLabel = new Label
		{
			HorizontalOptions = LayoutOptions.Center,
			HorizontalTextAlignment = TextAlignment.Center,
			Style = FindResource<Style>("settingsLightColorLabel")
		};
		emailLabel.SetBinding(Label.TextProperty, "UsersEmail");
		userInfoStack.Children.Add(emailLabel);

		headerGrid.Children.Add(userInfoStack);
		headerStack.Children.Add(headerGrid);
		contentStack.Children.Add(headerStack);

		var scrollView = new CustomScrollView
		{
			Orientation = ScrollOrientation.Vertical,
			BackgroundColor = LightBackgroundColor,
			Padding = new Thickness(0, 10, 0, 0),
			VerticalOptions = LayoutOptions.FillAndExpand
		};

		var menuStack = new StackLayout
		{
			Padding = new Thickness(0, 0, 0, 0),
			Margin = new Thickness(0, 0, 0, 0),
			Spacing = 0
		};

		menuStack.Children.Add(CreateMenuRow(LanguageResources.EditProfile, "ic_small_profile", 63,
			CreateTap("EditProfileCommand", "EditProfie")));

		var changePhoneRow = CreateMenuRow(LanguageResources.ChangePhoneNumber, "ic_small_rename", 68,
			CreateTap("ChangePhoneNumber"));
		changePhoneRow.SetBinding(VisualElement.IsVisibleProperty, "IsMobileUser");
		menuStack.Children.Add(changePhoneRow);

		var resetPasswordRow = CreateMenuRow(LanguageResources.ResetPassword, "ic_small_password", 63,
			CreateTap("ChangePasswordCommand", "ChangePassword"));
		resetPasswordRow.SetBinding(VisualElement.IsVisibleProperty, "ShowForgotPassword");
		menuStack.Children.Add(resetPasswordRow);

		menuStack.Children.Add(CreateReportsWifiOnlyRow());

		menuStack.Children.Add(CreateMenuRow(LanguageResources.Legal, "ic_small_privacy", 63,
			CreateTap("PrivacyAndTermsCommand", "PrivacyTerms")));

		var infoRow = CreateMenuRow(LanguageResources.Info, "ic_small_info", 63,
			CreateTap("NavigateToInfoCommand", "Info"));
		infoRow.Margin = new Thickness(0, 10, 0, 10);
		menuStack.Children.Add(infoRow);

		menuStack.Children.Add(CreateMenuRow(LanguageResources.Support, "ic_small_help_solid", 63,
			CreateTap("NavigateToHelpCommand", "Help"), excludeDivider: false));

		menuStack.Children.Add(CreateMenuRow(LanguageResources.RelatedProductsAndServices, "icon_relatedproducts", 63,
			CreateTap("RelatedProductsAndServicesCommand"), iconSize: 16, textSpacing: 15));

		// Delete account button
		var deleteAccountGrid = new Grid
		{
			Margin = new Thickness(0, 20, 0, 10),
			RowSpacing = 0,
			BackgroundColor = Colors.Transparent,
			RowDefinitions = { new RowDefinition(GridLength.Auto) },
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
		};
		deleteAccountGrid.SetBinding(VisualElement.IsVisibleProperty, "CanDeleteAccount");

		var deleteAccountButton = new SfButton
		{
			WidthRequest = 180,
			Style = FindResource<Style>("roundedSolidOutlineButton")
		};
		deleteAccountButton.SetBinding(SfButton.CommandProperty, "DeleteAccountCommand");
		SemanticProperties.SetDescription(deleteAccountButton, LanguageResources.DeleteAccountUppercase);
		SemanticProperties.SetHint(deleteAccountButton, LanguageResources.DoubleTapToActivate);
		deleteAccountButton.Text = LanguageResources.DeleteAccountUppercase;
		deleteAccountGrid.Children.Add(deleteAccountButton);
		menuStack.Children.Add(deleteAccountGrid);

		scrollView.Content = menuStack;
		contentStack.Children.Add(scrollView);
		outerGrid.Children.Add(contentStack);

		// Watermark showing the current environment
		var environmentGrid = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(GridLength.Auto) },
			HorizontalOptions = LayoutOptions.Center,
			VerticalOptions = LayoutOptions.Center,
			InputTransparent = true
		};
		environmentGrid.SetBinding(VisualElement.IsVisibleProperty, "EnvironmentVisible");

		var environmentLabel = new Label
		{
			LineBreakMode = LineBreakMode.NoWrap,
			InputTransparent = true,
			FontSize = 100,
			Rotation = 315,
			TextColor = Colors.Black,
			Opacity = 0.05,
			VerticalOptions = LayoutOptions.CenterAndExpand,
			HorizontalOptions = LayoutOptions.CenterAndExpand
		};
		environmentLabel.SetBinding(Label.TextProperty, "Environment");
		AutomationProperties.SetExcludedWithChildren(environmentLabel, true);
		environmentGrid.Children.Add(environmentLabel);
		outerGrid.Children.Add(environmentGrid);

		Children.Add(outerGrid);
	}

	/// <summary>
	/// Uses the same 66-high row and 1-high divider layout as CreateMenuRow, but has no tap
	/// handler; the switch in the second column is the control.
	/// </summary>
	Grid CreateReportsWifiOnlyRow()
	{
		var row = new Grid
		{
			RowSpacing = 0,
			BackgroundColor = Colors.White,
			RowDefinitions = { new RowDefinition(new GridLength(66)), new RowDefinition(new GridLength(1)) },
			ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) }
		};

		// The fixed 63 column lines this icon up with the 63-wide icon columns of the other rows.
		var descriptionGrid = new Grid
		{
			ColumnDefinitions = { new ColumnDefinition(new GridLength(63)), new ColumnDefinition(GridLength.Star) },
			HorizontalOptions = LayoutOptions.FillAndExpand
		};
		// The grid carries the spoken text, and the icon and label are excluded, so a screen
		// reader announces it once.
		SemanticProperties.SetDescription(descriptionGrid, LanguageResources.ReportsWifiOnly);

		var iconStack = new StackLayout
		{
			BackgroundColor = Colors.White,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		var icon = new Image
		{
			Source = ImageSource.FromFile("ic_chart"),
			WidthRequest = 16,
			HeightRequest = 16,
			Aspect = Aspect.AspectFit,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		AutomationProperties.SetExcludedWithChildren(icon, true);
		iconStack.Children.Add(icon);
		descriptionGrid.Children.Add(iconStack);

		var label = new Label
		{
			Text = LanguageResources.ReportsWifiOnly,
			LineBreakMode = LineBreakMode.WordWrap,
			VerticalOptions = LayoutOptions.Center,
			Style = FindResource<Style>("settingsDarkColorLabel")
		};
		Grid.SetRow(label, 0);
		Grid.SetColumn(label, 1);
		AutomationProperties.SetExcludedWithChildren(label, true);
		descriptionGrid.Children.Add(label);
		row.Children.Add(descriptionGrid);

		var wifiOnlySwitch = new Switch
		{
			OnColor = FindResource<Color>("PrimaryColor"),
			VerticalOptions = LayoutOptions.Center,
			Margin = new Thickness(0, 0, 20, 0),
			HorizontalOptions = LayoutOptions.EndAndExpand
		};
		Grid.SetColumn(wifiOnlySwitch, 1);
		wifiOnlySwitch.SetBinding(Switch.IsToggledProperty, "EnergyReportsWifiOnly");
		SemanticProperties.SetDescription(wifiOnlySwitch, LanguageResources.ReportsWifiOnly);

		// This trigger and the next one swap the accessibility hint with the bound state, so the
		// hint says what a double tap will do.
		var onTrigger = new DataTrigger(typeof(Switch))
		{
			Binding = new Binding("EnergyReportsWifiOnly"),
			Value = "True"
		};
		onTrigger.Setters.Add(new Setter { Property = SemanticProperties.HintProperty, Value = LanguageResources.CurrentlyOnDoubleTapToSwitchOff });
		wifiOnlySwitch.Triggers.Add(onTrigger);

		var offTrigger = new DataTrigger(typeof(Switch))
		{
			Binding = new Binding("EnergyReportsWifiOnly"),
			Value = "False"
		};
		offTrigger.Setters.Add(new Setter { Property = SemanticProperties.HintProperty, Value = LanguageResources.CurrentlyOffDoubleTapToSwitchOn });
		wifiOnlySwitch.Triggers.Add(offTrigger);
		row.Children.Add(wifiOnlySwitch);

		var divider = new BoxView { BackgroundColor = DividerColor };
		Grid.SetRow(divider, 1);
		Grid.SetColumnSpan(divider, 2);
		AutomationProperties.SetExcludedWithChildren(divider, true);
		row.Children.Add(divider);

		return row;
	}

	/// <summary>
	/// iconSize and textSpacing apply only when given; otherwise the image and stack keep their
	/// defaults. The divider is hidden from accessibility unless excludeDivider is false, as it is
	/// for the Support row.
	/// </summary>
	static Grid CreateMenuRow(string text, string iconFile, double iconColumnWidth, TapGestureRecognizer tap,
		double? iconSize = null, double? textSpacing = null, bool excludeDivider = true)
	{
		var row = new Grid
		{
			RowSpacing = 0,
			BackgroundColor = Colors.White,
			RowDefinitions = { new RowDefinition(new GridLength(66)), new RowDefinition(new GridLength(1)) },
			ColumnDefinitions = { new ColumnDefinition(new GridLength(iconColumnWidth)), new ColumnDefinition(GridLength.Star) }
		};
		// The whole row is both the tap target and the single accessible element; its icon and
		// label are excluded below.
		SemanticProperties.SetDescription(row, text);
		SemanticProperties.SetHint(row, LanguageResources.DoubleTapToActivate);
		row.GestureRecognizers.Add(tap);

		var iconStack = new StackLayout
		{
			BackgroundColor = Colors.White,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		var icon = new Image
		{
			Source = ImageSource.FromFile(iconFile),
			Aspect = Aspect.AspectFit,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		if (iconSize.HasValue)
		{
			icon.WidthRequest = iconSize.Value;
			icon.HeightRequest = iconSize.Value;
		}
		AutomationProperties.SetExcludedWithChildren(icon, true);
		iconStack.Children.Add(icon);
		row.Children.Add(iconStack);

		var textStack = new StackLayout
		{
			BackgroundColor = Colors.White,
			VerticalOptions = LayoutOptions.Center
		};
		if (textSpacing.HasValue)
			textStack.Spacing = textSpacing.Value;
		Grid.SetRow(textStack, 0);
		Grid.SetColumn(textStack, 1);

		var label = new Label
		{
			Text = text,
			VerticalOptions = LayoutOptions.Center,
			Style = FindResource<Style>("settingsDarkColorLabel")
		};
		AutomationProperties.SetExcludedWithChildren(label, true);
		textStack.Children.Add(label);
		row.Children.Add(textStack);

		var divider = new BoxView { BackgroundColor = DividerColor };
		Grid.SetRow(divider, 1);
		Grid.SetColumnSpan(divider, 2);
		if (excludeDivider)
			AutomationProperties.SetExcludedWithChildren(divider, true);
		row.Children.Add(divider);

		return row;
	}

	static TapGestureRecognizer CreateTap(string commandPath, string commandParameter = null)
	{
		var tap = new TapGestureRecognizer();
		// The path resolves against the BindingContext the recognizer inherits; a null parameter
		// leaves CommandParameter unset.
		tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
		if (commandParameter != null)
			tap.CommandParameter = commandParameter;
		return tap;
	}

	/// <summary>
	/// Throws InvalidCastException if the stored resource is not a T.
	/// </summary>
	static T FindResource<T>(string key) => (T)Application.Current.Resources[key];
}
