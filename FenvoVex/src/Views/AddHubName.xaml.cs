/*
 * Builds a two-step "add hub" page in code: a header, a hub-name step and an address step, each
 * shown or hidden by view model flags. Taps on buttons, links and picker overlays reach view model
 * commands through bindings. The step buttons pass "Step1" or "Step2", and the picker overlays
 * pass "Country" or "Timezone". The optional address fields start collapsed, and the view model
 * reveals them by invoking MoreFieldsAction, which runs Toggled(true).
 */
using System.Collections.Generic;
using FenvoVex.ViewModels;
using static FenvoVex.ViewModels.AddHubNameViewModel;
using FenvoVex.Controls;
using FenvoVex.Converters;
using FenvoVex.Resx;

namespace FenvoVex.Views
{
    public partial class AddHubName : BaseContentPage
    {
        private StackLayout mainLayout;
        private Grid grdHeader;
        /// <summary>
        /// Starts with opacity 0 and height 0, so it takes no space until Toggled expands it.
        /// </summary>
        private StackLayout stkMoreFields;

        private Entry friendlyNameEntry;
        private Entry postcodeEntry;
        private Entry countryEntry;
        private Entry addressLine1Entry;
        private Entry addressLine2Entry;
        private Entry countyEntry;
        private Entry timezoneEntry;

        public AddHubName(AddHubNameViewModel vm)
        {
            // This must run before the view model is wired up, because it creates stkMoreFields.
            InitializeComponent();
            BindingContext = vm;
            // Every call from the view model passes true, so this only opens the extra fields.
            // Nothing on this page collapses them again.
            vm.MoreFieldsAction = () => Toggled(true);
        }

        private void InitializeComponent()
        {
            var negateBooleanConverter = new CommunityToolkit.Maui.Converters.InvertedBoolConverter();
            var firstErrorToPlaceholderColorConverter = new BooleanToColorConverter
            {
                TrueColor = Color.FromArgb("#C81C5D"),
                FalseColor = Color.FromArgb("#AAAAAA")
            };
            Resources = new ResourceDictionary
            {
                { "NegateBooleanConverter", negateBooleanConverter },
                { "FirstErrorToPlaceholderColorConverter", firstErrorToPlaceholderColorConverter }
            };
            HideSoftInputOnTapped = true;

            // Header
            var titleLabel = new Label { Style = GetStyle("darkColorPageTitle") };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Grid.SetColumn(titleLabel, 1);

            grdHeader = new Grid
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
            grdHeader.Children.Add(CreateHeaderButton("ic_back", 0, "IsBackVisible", "BackCommand", LanguageResources.BackButton));
            grdHeader.Children.Add(titleLabel);
            grdHeader.Children.Add(CreateHeaderButton("ic_close", 2, "IsStep1Visible", "CloseCommand", LanguageResources.CloseButton));
            grdHeader.Children.Add(CreateHeaderButton("ic_small_help", 2, "IsStep2Visible", "InfoCommand", LanguageResources.HelpButton));

            // Step 1: hub name
            var instructionsLabel = new Label
            {
                Text = LanguageResources.NameYourHubInstructions,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("lightColorLabel")
            };
            var instructionsLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(22, 0, 22, 0),
                Children = { instructionsLabel }
            };

            friendlyNameEntry = CreateEntry("AddHubRequest.HubDetails.FriendlyName", LanguageResources.EnterACustomName, "AddHubRequest.HubDetails.Errors[FriendlyName]", firstErrorToPlaceholderColorConverter);
            friendlyNameEntry.MaxLength = 20;

            var hubNameLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                Padding = new Thickness(0),
                Children = { CreateInputLayout(LanguageResources.HubName, "AddHubRequest.HubDetails.Errors[FriendlyName]", friendlyNameEntry) }
            };

            var step1Scroll = new CustomScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(28, 0, 28, 0),
                    Spacing = 40,
                    Children = { instructionsLayout, hubNameLayout }
                }
            };

            var saveNameLabel = new Label
            {
                Text = LanguageResources.SaveName,
                Style = GetStyle("boldPurpleBottomButtonLabel")
            };
            AutomationProperties.SetExcludedWithChildren(saveNameLabel, true);

            var saveNameButton = new StackLayout
            {
                BackgroundColor = Colors.White,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Children = { saveNameLabel }
            };
            SemanticProperties.SetDescription(saveNameButton, LanguageResources.SaveName);
            SemanticProperties.SetHint(saveNameButton, LanguageResources.ButtonDoubleTapToActivate);
            saveNameButton.GestureRecognizers.Add(CreateTapGesture("NextCommand", "Step1"));

            var step1View = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 40, 0, 0),
                    Spacing = 0,
                    Children = { step1Scroll, saveNameButton }
                }
            };
            step1View.SetBinding(IsVisibleProperty, "IsStep1Visible");

            // Step 2: address
            postcodeEntry = CreateEntry("AddHubRequest.HubDetails.Postcode", LanguageResources.PostalCode, "AddHubRequest.HubDetails.Errors[Postcode]", firstErrorToPlaceholderColorConverter);
            var postcodeLayout = CreateInputLayout(LanguageResources.PostalCodeHint, "AddHubRequest.HubDetails.Errors[Postcode]", postcodeEntry);

            countryEntry = CreateEntry("AddHubRequest.HubDetails.Country", LanguageResources.Country, "AddHubRequest.HubDetails.Errors[Country]", firstErrorToPlaceholderColorConverter);
            AutomationProperties.SetExcludedWithChildren(countryEntry, true);
            var countryLayout = CreateInputLayout(LanguageResources.CountryHint, "AddHubRequest.HubDetails.Errors[Country]", countryEntry);
            AutomationProperties.SetExcludedWithChildren(countryLayout, true);
            countryLayout.InputTransparent = true;

            var countryGrid = new Grid
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
                Children = { countryLayout, CreatePickerOverlay(LanguageResources.Country, "Country") }
            };

            var moreFieldsLabel = new Label
            {
                Text = LanguageResources.MoreFieldsHyperlink,
                HeightRequest = 55,
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Style = GetStyle("boldColouredHyperlink")
            };
            SemanticProperties.SetDescription(moreFieldsLabel, LanguageResources.MoreFieldsHyperlink);
            SemanticProperties.SetHint(moreFieldsLabel, LanguageResources.ButtonDoubleTapToActivate);
            moreFieldsLabel.GestureRecognizers.Add(CreateTapGesture("MoreFieldsCommand", null));

            var moreFieldsLinkLayout = new StackLayout
            {
                Margin = new Thickness(0, 15, 0, 0),
                Padding = new Thickness(0),
                Spacing = 0,
                Children = { moreFieldsLabel }
            };
            moreFieldsLinkLayout.SetBinding(IsVisibleProperty, new Binding("MoreFieldsVisible", converter: negateBooleanConverter));

            addressLine1Entry = CreateEntry("AddHubRequest.HubDetails.AddressLine1", LanguageResources.AddressLine1, null, null);
            addressLine2Entry = CreateEntry("AddHubRequest.HubDetails.AddressLine2", LanguageResources.AddressLine2, null, null);
            countyEntry = CreateEntry("AddHubRequest.HubDetails.County", LanguageResources.County, null, null);

            timezoneEntry = CreateEntry("AddHubRequest.HubDetails.Timezone", LanguageResources.Timezone, null, null);
            AutomationProperties.SetExcludedWithChildren(timezoneEntry, true);
            var timezoneLayout = CreateInputLayout(LanguageResources.TimezoneHint, null, timezoneEntry);
            timezoneLayout.InputTransparent = true;

            var timezoneGrid = new Grid
            {
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.Center,
                ColumnDefinitions = { new ColumnDefinition(GridLength.Star) },
                Children = { timezoneLayout, CreatePickerOverlay(LanguageResources.Timezone, "Timezone") }
            };

            stkMoreFields = new StackLayout
            {
                Opacity = 0,
                Spacing = 15,
                Padding = new Thickness(0),
                HeightRequest = 0,
                Children =
                {
                    CreateInputLayout(LanguageResources.AddressLine1Hint, null, addressLine1Entry),
                    CreateInputLayout(LanguageResources.AddressLine2Hint, null, addressLine2Entry),
                    CreateInputLayout(LanguageResources.CountyHint, null, countyEntry),
                    timezoneGrid
                }
            };

            var addressLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(28, 0, 28, 0),
                Spacing = 15,
                Children = { postcodeLayout, countryGrid, moreFieldsLinkLayout, stkMoreFields }
            };

            var saveAddressLabel = new Label { Style = GetStyle("boldPurpleBottomButtonLabel") };
            saveAddressLabel.SetBinding(Label.TextProperty, "SaveAddressButtonText");

            var saveAddressButton = new StackLayout
            {
                BackgroundColor = Colors.White,
                HeightRequest = 56,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Children = { saveAddressLabel }
            };
            saveAddressButton.SetBinding(SemanticProperties.DescriptionProperty, "SaveAddressButtonText");
            SemanticProperties.SetHint(saveAddressButton, LanguageResources.ButtonDoubleTapToActivate);
            saveAddressButton.GestureRecognizers.Add(CreateTapGesture("NextCommand", "Step2"));

            var step2View = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new CustomScrollView
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(0, 40, 0, 0),
                        Spacing = 0,
                        Children = { addressLayout, saveAddressButton }
                    }
                }
            };
            step2View.SetBinding(IsVisibleProperty, "IsStep2Visible");

            mainLayout = new StackLayout
            {
                Style = GetStyle("mainLayout"),
                Children =
                {
                    new StackLayout
                    {
                        Style = GetStyle("fullHeightNoSpacing"),
                        Children = { grdHeader, step1View, step2View }
                    }
                }
            };

            Content = mainLayout;
        }

        private Style GetStyle(string key)
        {
            // The page dictionary holds only the two converters, so every style key used here
            // resolves from the application resources. A key found in neither dictionary throws.
            if (Resources.TryGetValue(key, out var value) || Application.Current.Resources.TryGetValue(key, out value))
                return (Style)value;
            throw new KeyNotFoundException(key);
        }

        private TapGestureRecognizer CreateTapGesture(string commandPath, string commandParameter)
        {
            var tapGesture = new TapGestureRecognizer();
            tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            // A null parameter leaves CommandParameter unset, so the command runs with no
            // argument.
            if (commandParameter != null)
                tapGesture.CommandParameter = commandParameter;
            return tapGesture;
        }

        /// <summary>
        /// Both the close and help buttons go in column 2. IsStep1Visible and IsStep2Visible decide
        /// which one shows.
        /// </summary>
        private Border CreateHeaderButton(string icon, int column, string visiblePath, string commandPath, string description)
        {
            var button = new Border
            {
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            Grid.SetColumn(button, column);
            button.SetBinding(IsVisibleProperty, visiblePath);
            SemanticProperties.SetDescription(button, description);
            SemanticProperties.SetHint(button, LanguageResources.DoubleTapToActivate);
            button.GestureRecognizers.Add(CreateTapGesture(commandPath, null));

            var image = new Image
            {
                Source = ImageSource.FromFile(icon),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            // Keeps the icon out of the accessibility tree, so the Border's description is the
            // only thing read aloud.
            AutomationProperties.SetExcludedWithChildren(image, true);
            button.Content = image;
            return button;
        }

        private Entry CreateEntry(string textPath, string placeholder, string errorPath, IValueConverter errorColorConverter)
        {
            var entry = new Entry
            {
                Placeholder = placeholder,
                VerticalOptions = LayoutOptions.Center
            };
            entry.SetBinding(Entry.TextProperty, textPath);
            // The converter turns a true error flag into #C81C5D and false into #AAAAAA. Entries
            // with no error path keep the placeholder colour from their style.
            if (errorPath != null)
                entry.SetBinding(Entry.PlaceholderColorProperty, new Binding(errorPath, converter: errorColorConverter));
            entry.Style = GetStyle("roundedEntry");
            return entry;
        }

        private Syncfusion.Maui.Core.SfTextInputLayout CreateInputLayout(string hint, string errorPath, Entry entry)
        {
            var inputLayout = new Syncfusion.Maui.Core.SfTextInputLayout { Hint = hint };
            // Binding HasError to the same error path as the entry keeps the frame and placeholder
            // in step. For example, a FriendlyName error turns both red.
            if (errorPath != null)
                inputLayout.SetBinding(Syncfusion.Maui.Core.SfTextInputLayout.HasErrorProperty, errorPath);
            inputLayout.Style = GetStyle("sfRoundedEntry");
            inputLayout.Content = entry;
            return inputLayout;
        }

        /// <summary>
        /// The overlay shares a one-column grid cell with an input layout that is InputTransparent.
        /// Taps therefore land here and open the named picker rather than focusing the read-only
        /// entry.
        /// </summary>
        private Border CreatePickerOverlay(string description, string pickerName)
        {
            var overlay = new Border
            {
                Style = GetStyle("transparentFrame"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            SemanticProperties.SetDescription(overlay, description);
            SemanticProperties.SetHint(overlay, LanguageResources.PickerDoubleTapToOpen);
            overlay.GestureRecognizers.Add(CreateTapGesture("OpenPickerCommand", pickerName));
            return overlay;
        }

        /// <summary>
        /// Shows or hides the optional address fields and the link that opens them.
        /// </summary>
        private void Toggled(bool isToggled)
        {
            ((AddHubNameViewModel)BindingContext).MoreFieldsVisible = isToggled;
            stkMoreFields.Opacity = isToggled ? 1 : 0;
            // A HeightRequest of -1 clears the explicit height, so the stack sizes to its four
            // children. A HeightRequest of 0 collapses it.
            stkMoreFields.HeightRequest = isToggled ? -1 : 0;
        }
    }
}
