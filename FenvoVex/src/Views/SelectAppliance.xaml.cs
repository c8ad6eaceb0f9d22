/*
 * Builds the appliance-selection page in code: a header with a close image, a profiles row, then
 * either the grouped appliance list with a save bar or an empty-state view, shown by opposite
 * values of HasNoAppliances.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views {
    [global::Microsoft.Maui.Controls.Xaml.XamlFilePathAttribute("Views/SelectAppliance.xaml")]
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class SelectAppliance : global::FenvoVex.Views.BaseContentPage {
        
        /// <summary>
        /// Named elements are created and registered first, so the fields marked MemberNotNull are
        /// set before the layout below uses them.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("page")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("mainLayout")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("lstAppliances")]
        [global::System.Diagnostics.CodeAnalysis.MemberNotNullAttribute("vwNoAppliances")]
        private void InitializeComponent() {
            var negateBooleanConverter = new global::CommunityToolkit.Maui.Converters.InvertedBoolConverter();
            var itemTappedEventArgsConverter = new global::CommunityToolkit.Maui.Converters.ItemTappedEventArgsConverter();
            var fullHeightLayout = new global::Microsoft.Maui.Controls.StackLayout();
            var headLayout = new global::Microsoft.Maui.Controls.Grid();
            var headRow = new global::Microsoft.Maui.Controls.RowDefinition();
            var closeCol = new global::Microsoft.Maui.Controls.ColumnDefinition();
            var titleCol = new global::Microsoft.Maui.Controls.ColumnDefinition();
            var emptyCol = new global::Microsoft.Maui.Controls.ColumnDefinition();
            var title = new global::Microsoft.Maui.Controls.Label();
            var close = new global::Microsoft.Maui.Controls.Image();
            var closeTapRecognizer = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
            var mainContent = new global::Microsoft.Maui.Controls.StackLayout();
            var profilesButton = new global::Microsoft.Maui.Controls.Grid();
            var profilesPresetsSelectionRow1 = new global::Microsoft.Maui.Controls.RowDefinition();
            var profilesPresetsSelectionRow2 = new global::Microsoft.Maui.Controls.RowDefinition();
            var profilesPresetsSelectionRow3 = new global::Microsoft.Maui.Controls.RowDefinition();
            var profilesButtonIconCol = new global::Microsoft.Maui.Controls.ColumnDefinition();
            var profilesButtonLabelCol = new global::Microsoft.Maui.Controls.ColumnDefinition();
            var profilesButtonGrid = new global::Microsoft.Maui.Controls.Grid();
            var profileButtonIconBorder = new global::Microsoft.Maui.Controls.Border();
            var profileButtonTapGestureRecognizer = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
            var profileButtonIconImage = new global::Microsoft.Maui.Controls.Image();
            var profileButtonLabel = new global::Microsoft.Maui.Controls.StackLayout();
            var profileButtonLabelTapGestureRecognizer = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
            var profileButtonLabelText = new global::Microsoft.Maui.Controls.Label();
            var divider = new global::Microsoft.Maui.Controls.BoxView();
            var listAndPresetsContainer = new global::Microsoft.Maui.Controls.Grid();
            var listAndPresetsRow0 = new global::Microsoft.Maui.Controls.RowDefinition();
            var listAndPresetsRow1 = new global::Microsoft.Maui.Controls.RowDefinition();
            var listAndPresetsRow2 = new global::Microsoft.Maui.Controls.RowDefinition();
            var subtitleLayout = new global::Microsoft.Maui.Controls.StackLayout();
            var subtitleLabel = new global::Microsoft.Maui.Controls.Label();
            var listHolder = new global::Microsoft.Maui.Controls.Grid();
            var itemTappedEventBehavior = new global::CommunityToolkit.Maui.Behaviors.EventToCommandBehavior();
            var footer = new global::Microsoft.Maui.Controls.Label();
            var presetsButton = new global::Microsoft.Maui.Controls.StackLayout();
            var presetsButtonTapGestureRecognizer = new global::Microsoft.Maui.Controls.TapGestureRecognizer();
            var presetsLabel = new global::Microsoft.Maui.Controls.Label();
            var noAppliancesRelativeLayout = new global::Microsoft.Maui.Controls.Grid();
            var noAppliancesRow0 = new global::Microsoft.Maui.Controls.RowDefinition();
            var noAppliancesRow1 = new global::Microsoft.Maui.Controls.RowDefinition();
            var noAppliancesRelativeLayoutImage = new global::Microsoft.Maui.Controls.Image();
            var noAppliancesLayoutMinor1 = new global::Microsoft.Maui.Controls.StackLayout();
            var noAppliancesTitle = new global::Microsoft.Maui.Controls.Label();
            var noAppliancesSubtitle = new global::Microsoft.Maui.Controls.Label();

            global::Microsoft.Maui.Controls.Internals.INameScope nameScope = global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
            global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("page", ((global::Microsoft.Maui.Controls.Element)(this)));
            if (((global::Microsoft.Maui.Controls.Element)(this)).StyleId is null) ((global::Microsoft.Maui.Controls.Element)(this)).StyleId = "page";
            nameScope.RegisterName("mainLayout", this.mainLayout = new global::Microsoft.Maui.Controls.StackLayout());
            if (((global::Microsoft.Maui.Controls.Element)(this.mainLayout)).StyleId is null) ((global::Microsoft.Maui.Controls.Element)(this.mainLayout)).StyleId = "mainLayout";
            nameScope.RegisterName("lstAppliances", this.lstAppliances = new global::Microsoft.Maui.Controls.ListView(ListViewCachingStrategy.RecycleElement));
            if (((global::Microsoft.Maui.Controls.Element)(this.lstAppliances)).StyleId is null) ((global::Microsoft.Maui.Controls.Element)(this.lstAppliances)).StyleId = "lstAppliances";
            nameScope.RegisterName("vwNoAppliances", this.vwNoAppliances = new global::Microsoft.Maui.Controls.ContentView());
            if (((global::Microsoft.Maui.Controls.Element)(this.vwNoAppliances)).StyleId is null) ((global::Microsoft.Maui.Controls.Element)(this.vwNoAppliances)).StyleId = "vwNoAppliances";
            this.page = this;

            ((global::Microsoft.Maui.Controls.VisualElement)page).Resources = new global::Microsoft.Maui.Controls.ResourceDictionary();
            ((global::Microsoft.Maui.Controls.VisualElement)page).Resources.Add("SelectedToRadioButtonConverter", new global::FenvoVex.Converters.BooleanToImageConverter() {TrueImage = "ic_small_radial_on", FalseImage = "ic_small_radial_off"});
            ((global::Microsoft.Maui.Controls.VisualElement)page).Resources.Add("NegateBooleanConverter", negateBooleanConverter);
            ((global::Microsoft.Maui.Controls.VisualElement)page).Resources.Add("ItemTappedEventArgsConverter", itemTappedEventArgsConverter);
            ((global::Microsoft.Maui.Controls.NavigableElement)mainLayout).Style = GetStaticStyle("mainLayout");
            ((global::Microsoft.Maui.Controls.NavigableElement)fullHeightLayout).Style = GetStaticStyle("fullHeightNoSpacing");
            ((global::Microsoft.Maui.Controls.Grid)headLayout).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(14, 0, 14, 0));
            ((global::Microsoft.Maui.Controls.RowDefinition)headRow).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, new global::Microsoft.Maui.GridLength(60, global::Microsoft.Maui.GridUnitType.Absolute));
            headLayout.RowDefinitions.Add(headRow);
            ((global::Microsoft.Maui.Controls.ColumnDefinition)closeCol).SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, new global::Microsoft.Maui.GridLength(24, global::Microsoft.Maui.GridUnitType.Absolute));
            headLayout.ColumnDefinitions.Add(closeCol);
            ((global::Microsoft.Maui.Controls.ColumnDefinition)titleCol).SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, global::Microsoft.Maui.GridLength.Star);
            headLayout.ColumnDefinitions.Add(titleCol);
            ((global::Microsoft.Maui.Controls.ColumnDefinition)emptyCol).SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, new global::Microsoft.Maui.GridLength(24, global::Microsoft.Maui.GridUnitType.Absolute));
            headLayout.ColumnDefinitions.Add(emptyCol);
            ((global::Microsoft.Maui.Controls.Label)title).SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("Title"));
            ((global::Microsoft.Maui.Controls.Label)title).SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
            ((global::Microsoft.Maui.Controls.NavigableElement)title).Style = GetStaticStyle("darkColorPageTitle");
            ((global::Microsoft.Maui.Controls.Grid)headLayout).Children.Add(title);
            ((global::Microsoft.Maui.Controls.Image)close).SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 2);
            ((global::Microsoft.Maui.Controls.Image)close).SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_close"));
            ((global::Microsoft.Maui.Controls.Image)close).SetValue(global::Microsoft.Maui.Controls.Image.AspectProperty, global::Microsoft.Maui.Aspect.AspectFit);
            ((global::Microsoft.Maui.Controls.Image)close).SetValue(global::Microsoft.Maui.Controls.Image.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.Image)close).SetValue(global::Microsoft.Maui.Controls.Image.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Start);
            ((global::Microsoft.Maui.Controls.Image)close).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.DescriptionProperty, global::FenvoVex.Resx.LanguageResources.CloseButton);
            ((global::Microsoft.Maui.Controls.Image)close).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.HintProperty, global::FenvoVex.Resx.LanguageResources.DoubleTapToActivate);
            ((global::Microsoft.Maui.Controls.TapGestureRecognizer)closeTapRecognizer).SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, new global::Microsoft.Maui.Controls.Binding("CloseCommand"));
            ((global::Microsoft.Maui.Controls.View)close).GestureRecognizers.Add(closeTapRecognizer);
            ((global::Microsoft.Maui.Controls.Grid)headLayout).Children.Add(close);
            ((global::Microsoft.Maui.Controls.Layout)fullHeightLayout).Children.Add(headLayout);
            ((global::Microsoft.Maui.Controls.BindableObject)mainContent).SetValue(global::Microsoft.Maui.Controls.StackBase.SpacingProperty, 30d);
            ((global::Microsoft.Maui.Controls.BindableObject)mainContent).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(0));
            ((global::Microsoft.Maui.Controls.BindableObject)mainContent).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Grid)profilesButton).SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(0, 20, 0, 0));
            ((global::Microsoft.Maui.Controls.Grid)profilesButton).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(0, 0, 0, 0));
            ((global::Microsoft.Maui.Controls.Grid)profilesButton).SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, new global::Microsoft.Maui.Graphics.Color(1f, 1f, 1f, 1f));
            ((global::Microsoft.Maui.Controls.Grid)profilesButton).SetValue(global::Microsoft.Maui.Controls.Grid.RowSpacingProperty, 0d);
            ((global::Microsoft.Maui.Controls.RowDefinition)profilesPresetsSelectionRow1).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, new global::Microsoft.Maui.GridLength(1, global::Microsoft.Maui.GridUnitType.Absolute));
            profilesButton.RowDefinitions.Add(profilesPresetsSelectionRow1);
            ((global::Microsoft.Maui.Controls.RowDefinition)profilesPresetsSelectionRow2).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, new global::Microsoft.Maui.GridLength(66, global::Microsoft.Maui.GridUnitType.Absolute));
            profilesButton.RowDefinitions.Add(profilesPresetsSelectionRow2);
            ((global::Microsoft.Maui.Controls.RowDefinition)profilesPresetsSelectionRow3).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, new global::Microsoft.Maui.GridLength(1, global::Microsoft.Maui.GridUnitType.Absolute));
            profilesButton.RowDefinitions.Add(profilesPresetsSelectionRow3);
            ((global::Microsoft.Maui.Controls.ColumnDefinition)profilesButtonIconCol).SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, new global::Microsoft.Maui.GridLength(81, global::Microsoft.Maui.GridUnitType.Absolute));
            profilesButton.ColumnDefinitions.Add(profilesButtonIconCol);
            ((global::Microsoft.Maui.Controls.ColumnDefinition)profilesButtonLabelCol).SetValue(global::Microsoft.Maui.Controls.ColumnDefinition.WidthProperty, global::Microsoft.Maui.GridLength.Star);
            profilesButton.ColumnDefinitions.Add(profilesButtonLabelCol);
            ((global::Microsoft.Maui.Controls.Grid)profilesButtonGrid).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(0d));
            ((global::Microsoft.Maui.Controls.Grid)profilesButtonGrid).SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
            ((global::Microsoft.Maui.Controls.Grid)profilesButtonGrid).SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(0d, 0d, 0d, 0d));
            ((global::Microsoft.Maui.Controls.Grid)profilesButtonGrid).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Grid)profilesButtonGrid).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.NavigableElement)profileButtonIconBorder).Style = GetStaticStyle("transparentFrame");
            ((global::Microsoft.Maui.Controls.View)profileButtonIconBorder).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.View)profileButtonIconBorder).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Border)profileButtonIconBorder).SetValue(global::Microsoft.Maui.Controls.Border.PaddingProperty, new global::Microsoft.Maui.Thickness(0d));
            ((global::Microsoft.Maui.Controls.Border)profileButtonIconBorder).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.DescriptionProperty, global::FenvoVex.Resx.LanguageResources.Profiles);
            ((global::Microsoft.Maui.Controls.Border)profileButtonIconBorder).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.HintProperty, global::FenvoVex.Resx.LanguageResources.ButtonDoubleTapToActivate);
            ((global::Microsoft.Maui.Controls.TapGestureRecognizer)profileButtonTapGestureRecognizer).SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, new global::Microsoft.Maui.Controls.Binding("ProfilesCommand"));
            ((global::Microsoft.Maui.Controls.View)profileButtonIconBorder).GestureRecognizers.Add(profileButtonTapGestureRecognizer);
            ((global::Microsoft.Maui.Controls.Image)profileButtonIconImage).SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_preset"));
            ((global::Microsoft.Maui.Controls.Image)profileButtonIconImage).SetValue(global::Microsoft.Maui.Controls.Image.AspectProperty, global::Microsoft.Maui.Aspect.AspectFit);
            ((global::Microsoft.Maui.Controls.Image)profileButtonIconImage).SetValue(global::Microsoft.Maui.Controls.Image.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.CenterAndExpand);
            ((global::Microsoft.Maui.Controls.Image)profileButtonIconImage).SetValue(global::Microsoft.Maui.Controls.Image.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.Image)profileButtonIconImage).SetValue(global::Microsoft.Maui.Controls.Image.MarginProperty, new global::Microsoft.Maui.Thickness(0, 0, 0, 0));
            ((global::Microsoft.Maui.Controls.Image)profileButtonIconImage).SetValue(global::Microsoft.Maui.Controls.AutomationProperties.ExcludedWithChildrenProperty, true);
            ((global::Microsoft.Maui.Controls.Border)profileButtonIconBorder).SetValue(global::Microsoft.Maui.Controls.Border.ContentProperty, profileButtonIconImage);
            ((global::Microsoft.Maui.Controls.Grid)profilesButtonGrid).Children.Add(profileButtonIconBorder);
            ((global::Microsoft.Maui.Controls.Grid)profilesButton).Children.Add(profilesButtonGrid);
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).SetValue(global::Microsoft.Maui.Controls.Grid.ColumnProperty, 1);
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(0, 0, 5, 0));
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(0d));
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.DescriptionProperty, global::FenvoVex.Resx.LanguageResources.Profiles);
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.HintProperty, global::FenvoVex.Resx.LanguageResources.ButtonDoubleTapToActivate);
            ((global::Microsoft.Maui.Controls.TapGestureRecognizer)profileButtonLabelTapGestureRecognizer).SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, new global::Microsoft.Maui.Controls.Binding("ProfilesCommand"));
            ((global::Microsoft.Maui.Controls.View)profileButtonLabel).GestureRecognizers.Add(profileButtonLabelTapGestureRecognizer);
            ((global::Microsoft.Maui.Controls.Label)profileButtonLabelText).SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, global::FenvoVex.Resx.LanguageResources.Profiles);
            ((global::Microsoft.Maui.Controls.Label)profileButtonLabelText).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.NavigableElement)profileButtonLabelText).Style = GetStaticStyle("settingsDarkColorLabel");
            ((global::Microsoft.Maui.Controls.Label)profileButtonLabelText).SetValue(global::Microsoft.Maui.Controls.Label.TextColorProperty, new global::Microsoft.Maui.Graphics.Color(0.15686275f, 0.15686275f, 0.15686275f, 1f));
            ((global::Microsoft.Maui.Controls.Label)profileButtonLabelText).SetValue(global::Microsoft.Maui.Controls.Label.FontAttributesProperty, global::Microsoft.Maui.Controls.FontAttributes.Bold);
            ((global::Microsoft.Maui.Controls.Label)profileButtonLabelText).SetValue(global::Microsoft.Maui.Controls.AutomationProperties.ExcludedWithChildrenProperty, true);
            ((global::Microsoft.Maui.Controls.StackLayout)profileButtonLabel).Children.Add(profileButtonLabelText);
            ((global::Microsoft.Maui.Controls.Grid)profilesButton).Children.Add(profileButtonLabel);
            ((global::Microsoft.Maui.Controls.BoxView)divider).SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, new global::Microsoft.Maui.Graphics.Color(0.9254902f, 0.9254902f, 0.9254902f, 1f));
            ((global::Microsoft.Maui.Controls.BoxView)divider).SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 2);
            ((global::Microsoft.Maui.Controls.BoxView)divider).SetValue(global::Microsoft.Maui.Controls.Grid.ColumnSpanProperty, 2);
            ((global::Microsoft.Maui.Controls.Grid)profilesButton).Children.Add(divider);
            ((global::Microsoft.Maui.Controls.Layout)mainContent).Children.Add(profilesButton);
            ((global::Microsoft.Maui.Controls.Grid)listAndPresetsContainer).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Grid)listAndPresetsContainer).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Grid)listAndPresetsContainer).SetValue(global::Microsoft.Maui.Controls.Grid.RowSpacingProperty, 0d);
            ((global::Microsoft.Maui.Controls.Grid)listAndPresetsContainer).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(0d));
            ((global::Microsoft.Maui.Controls.BindableObject)listAndPresetsContainer).SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("HasNoAppliances", converter: negateBooleanConverter));
            ((global::Microsoft.Maui.Controls.RowDefinition)listAndPresetsRow0).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, new global::Microsoft.Maui.GridLength(86, global::Microsoft.Maui.GridUnitType.Absolute));
            listAndPresetsContainer.RowDefinitions.Add(listAndPresetsRow0);
            ((global::Microsoft.Maui.Controls.RowDefinition)listAndPresetsRow1).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Star);
            listAndPresetsContainer.RowDefinitions.Add(listAndPresetsRow1);
            ((global::Microsoft.Maui.Controls.RowDefinition)listAndPresetsRow2).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Auto);
            listAndPresetsContainer.RowDefinitions.Add(listAndPresetsRow2);
            ((global::Microsoft.Maui.Controls.StackLayout)subtitleLayout).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(40, 0, 40, 0));
            ((global::Microsoft.Maui.Controls.StackLayout)subtitleLayout).SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 86d);
            ((global::Microsoft.Maui.Controls.StackLayout)subtitleLayout).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.Label)subtitleLabel).SetBinding(global::Microsoft.Maui.Controls.Label.TextProperty, new global::Microsoft.Maui.Controls.Binding("Subtitle"));
            ((global::Microsoft.Maui.Controls.BindableObject)subtitleLabel).SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("ShowTitle"));
            ((global::Microsoft.Maui.Controls.NavigableElement)subtitleLabel).Style = GetStaticStyle("lightColorLabel");
            ((global::Microsoft.Maui.Controls.Label)subtitleLabel).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Label)subtitleLabel).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Label)subtitleLabel).SetValue(global::Microsoft.Maui.Controls.Label.VerticalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
            ((global::Microsoft.Maui.Controls.Label)subtitleLabel).SetValue(global::Microsoft.Maui.Controls.Label.HorizontalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
            ((global::Microsoft.Maui.Controls.StackLayout)subtitleLayout).Children.Add(subtitleLabel);
            ((global::Microsoft.Maui.Controls.Grid)listAndPresetsContainer).Children.Add(subtitleLayout);
            ((global::Microsoft.Maui.Controls.Grid)listHolder).SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
            ((global::Microsoft.Maui.Controls.Grid)listHolder).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Grid)listHolder).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.ListView.RowHeightProperty, 68);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetBinding(global::Microsoft.Maui.Controls.ListView.SelectedItemProperty, new global::Microsoft.Maui.Controls.Binding("SelectedAppliance", global::Microsoft.Maui.Controls.BindingMode.TwoWay));
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.ListView.HasUnevenRowsProperty, true);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetBinding(global::Microsoft.Maui.Controls.ItemsView<global::Microsoft.Maui.Controls.Cell>.ItemsSourceProperty, new global::Microsoft.Maui.Controls.Binding("AppliancesGrouped"));
            ((global::Microsoft.Maui.Controls.View)lstAppliances).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.View)lstAppliances).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.ListView.IsGroupingEnabledProperty, true);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.ListView.SeparatorColorProperty, new global::Microsoft.Maui.Graphics.Color(0.9254902f, 0.9254902f, 0.9254902f, 1f));
            ((global::Microsoft.Maui.Controls.VisualElement)lstAppliances).SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, new global::Microsoft.Maui.Graphics.Color(0.9490196f, 0.9490196f, 0.9647059f, 1f));
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.ListView.GroupHeaderStyleProperty, global::Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.GroupHeaderStyle.Grouped);
            ((global::CommunityToolkit.Maui.Behaviors.EventToCommandBehavior)itemTappedEventBehavior).SetValue(global::CommunityToolkit.Maui.Behaviors.EventToCommandBehavior.EventNameProperty, "ItemTapped");
            ((global::CommunityToolkit.Maui.Behaviors.EventToCommandBehavior)itemTappedEventBehavior).SetBinding(global::CommunityToolkit.Maui.Behaviors.EventToCommandBehavior.CommandProperty, new global::Microsoft.Maui.Controls.Binding("ApplianceSelectedCommand"));
            ((global::CommunityToolkit.Maui.Behaviors.EventToCommandBehavior)itemTappedEventBehavior).EventArgsConverter = itemTappedEventArgsConverter;
            ((global::Microsoft.Maui.Controls.VisualElement)lstAppliances).Behaviors.Add(itemTappedEventBehavior);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.ListView.FooterProperty, footer);
            var groupHeaderTemplate = new global::Microsoft.Maui.Controls.DataTemplate(new GroupHeaderTemplateLoader { root = this }.LoadDataTemplate);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.ListView.GroupHeaderTemplateProperty, groupHeaderTemplate);
            var applianceTemplate = new global::Microsoft.Maui.Controls.DataTemplate(new ApplianceTemplateLoader { root = this }.LoadDataTemplate);
            ((global::Microsoft.Maui.Controls.ListView)lstAppliances).SetValue(global::Microsoft.Maui.Controls.ItemsView<global::Microsoft.Maui.Controls.Cell>.ItemTemplateProperty, applianceTemplate);
            ((global::Microsoft.Maui.Controls.Grid)listHolder).Children.Add(lstAppliances);
            ((global::Microsoft.Maui.Controls.Grid)listAndPresetsContainer).Children.Add(listHolder);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 2);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).SetValue(global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, global::Microsoft.Maui.Graphics.Colors.White);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).SetValue(global::Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 56d);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.End);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.DescriptionProperty, global::FenvoVex.Resx.LanguageResources.Save);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.HintProperty, global::FenvoVex.Resx.LanguageResources.ButtonDoubleTapToActivate);
            ((global::Microsoft.Maui.Controls.TapGestureRecognizer)presetsButtonTapGestureRecognizer).SetBinding(global::Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, new global::Microsoft.Maui.Controls.Binding("SaveCommand"));
            ((global::Microsoft.Maui.Controls.View)presetsButton).GestureRecognizers.Add(presetsButtonTapGestureRecognizer);
            ((global::Microsoft.Maui.Controls.Label)presetsLabel).SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, global::FenvoVex.Resx.LanguageResources.Save);
            ((global::Microsoft.Maui.Controls.NavigableElement)presetsLabel).Style = GetStaticStyle("boldPurpleBottomButtonLabel");
            ((global::Microsoft.Maui.Controls.Label)presetsLabel).SetValue(global::Microsoft.Maui.Controls.AutomationProperties.ExcludedWithChildrenProperty, true);
            ((global::Microsoft.Maui.Controls.StackLayout)presetsButton).Children.Add(presetsLabel);
            ((global::Microsoft.Maui.Controls.Grid)listAndPresetsContainer).Children.Add(presetsButton);
            ((global::Microsoft.Maui.Controls.Layout)mainContent).Children.Add(listAndPresetsContainer);
            ((global::Microsoft.Maui.Controls.ContentView)vwNoAppliances).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.ContentView)vwNoAppliances).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.BindableObject)vwNoAppliances).SetBinding(global::Microsoft.Maui.Controls.VisualElement.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("HasNoAppliances"));
            ((global::Microsoft.Maui.Controls.RowDefinition)noAppliancesRow0).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Star);
            noAppliancesRelativeLayout.RowDefinitions.Add(noAppliancesRow0);
            ((global::Microsoft.Maui.Controls.RowDefinition)noAppliancesRow1).SetValue(global::Microsoft.Maui.Controls.RowDefinition.HeightProperty, global::Microsoft.Maui.GridLength.Star);
            noAppliancesRelativeLayout.RowDefinitions.Add(noAppliancesRow1);
            ((global::Microsoft.Maui.Controls.Image)noAppliancesRelativeLayoutImage).SetValue(global::Microsoft.Maui.Controls.Image.SourceProperty, global::Microsoft.Maui.Controls.ImageSource.FromFile("ic_add_product"));
            ((global::Microsoft.Maui.Controls.View)noAppliancesRelativeLayoutImage).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.Image)noAppliancesRelativeLayoutImage).SetValue(global::Microsoft.Maui.Controls.Image.AspectProperty, global::Microsoft.Maui.Aspect.AspectFit);
            ((global::Microsoft.Maui.Controls.Image)noAppliancesRelativeLayoutImage).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.End);
            ((global::Microsoft.Maui.Controls.Image)noAppliancesRelativeLayoutImage).SetValue(global::Microsoft.Maui.Controls.View.MarginProperty, new global::Microsoft.Maui.Thickness(0));
            ((global::Microsoft.Maui.Controls.Image)noAppliancesRelativeLayoutImage).SetValue(global::Microsoft.Maui.Controls.SemanticProperties.DescriptionProperty, global::FenvoVex.Resx.LanguageResources.Image);
            ((global::Microsoft.Maui.Controls.Grid)noAppliancesRelativeLayout).Children.Add(noAppliancesRelativeLayoutImage);
            ((global::Microsoft.Maui.Controls.StackLayout)noAppliancesLayoutMinor1).SetValue(global::Microsoft.Maui.Controls.Grid.RowProperty, 1);
            ((global::Microsoft.Maui.Controls.StackLayout)noAppliancesLayoutMinor1).SetValue(global::Microsoft.Maui.Controls.Layout.PaddingProperty, new global::Microsoft.Maui.Thickness(50, 0, 50, 0));
            ((global::Microsoft.Maui.Controls.StackLayout)noAppliancesLayoutMinor1).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.StackLayout)noAppliancesLayoutMinor1).SetValue(global::Microsoft.Maui.Controls.View.VerticalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.FillAndExpand);
            ((global::Microsoft.Maui.Controls.Label)noAppliancesTitle).SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, global::FenvoVex.Resx.LanguageResources.NoAppliancesUppercase);
            ((global::Microsoft.Maui.Controls.View)noAppliancesTitle).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.Label)noAppliancesTitle).SetValue(global::Microsoft.Maui.Controls.Label.HorizontalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
            ((global::Microsoft.Maui.Controls.NavigableElement)noAppliancesTitle).Style = GetStaticStyle("boldLightColorLabel");
            ((global::Microsoft.Maui.Controls.StackLayout)noAppliancesLayoutMinor1).Children.Add(noAppliancesTitle);
            ((global::Microsoft.Maui.Controls.Label)noAppliancesSubtitle).SetValue(global::Microsoft.Maui.Controls.Label.TextProperty, global::FenvoVex.Resx.LanguageResources.NoOtherAppliancesOnThisHub);
            ((global::Microsoft.Maui.Controls.View)noAppliancesSubtitle).SetValue(global::Microsoft.Maui.Controls.View.HorizontalOptionsProperty, global::Microsoft.Maui.Controls.LayoutOptions.Center);
            ((global::Microsoft.Maui.Controls.Label)noAppliancesSubtitle).SetValue(global::Microsoft.Maui.Controls.Label.HorizontalTextAlignmentProperty, global::Microsoft.Maui.TextAlignment.Center);
            ((global::Microsoft.Maui.Controls.NavigableElement)noAppliancesSubtitle).Style = GetStaticStyle("lightColorLabel");
            ((global::Microsoft.Maui.Controls.StackLayout)noAppliancesLayoutMinor1).Children.Add(noAppliancesSubtitle);
            ((global::Microsoft.Maui.Controls.Grid)noAppliancesRelativeLayout).Children.Add(noAppliancesLayoutMinor1);
            ((global::Microsoft.Maui.Controls.ContentView)vwNoAppliances).SetValue(global::Microsoft.Maui.Controls.ContentView.ContentProperty, noAppliancesRelativeLayout);
            ((global::Microsoft.Maui.Controls.Layout)mainContent).Children.Add(vwNoAppliances);
            ((global::Microsoft.Maui.Controls.Layout)fullHeightLayout).Children.Add(mainContent);
            ((global::Microsoft.Maui.Controls.Layout)mainLayout).Children.Add(fullHeightLayout);
            ((global::Microsoft.Maui.Controls.ContentPage)page).SetValue(global::Microsoft.Maui.Controls.ContentPage.ContentProperty, mainLayout);
        }

        /// <summary>
        /// Page resources take precedence over application resources; a missing key or a non-Style
        /// value gives null, leaving the element unstyled.
        /// </summary>
        private global::Microsoft.Maui.Controls.Style GetStaticStyle(string key) {
            if (Resources.TryGetValue(key, out var value))
                return value as global::Microsoft.Maui.Controls.Style;
            var application = global::Microsoft.Maui.Controls.Application.Current;
            if (application != null && application.Resources.TryGetValue(key, out value))
                return value as global::Microsoft.Maui.Controls.Style;
            return null;
        }
    }
}
