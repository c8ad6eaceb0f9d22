/*
 * Builds the notifications tab in code. A header shows either the title and Clear button or the
 * delete-mode controls, switched by InDeleteMode. Below it sit a pull-to-refresh list and an
 * empty-state view. Every binding is by property name, so the BindingContext must expose those
 * names.
 */
using Acr.UserDialogs;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Converters;
using FenvoVex.Controls;
using FenvoVex.Converters;
using FenvoVex.Resx;
using Nager.Country;
using Nager.Country.Translation;
using Newtonsoft.Json;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.PullToRefresh;
using JsonSerializer = System.Text.Json.JsonSerializer;

namespace FenvoVex.Views;

public partial class MainPage_NotificationsTab : StackLayout
{
    // The named elements that InitializeComponent creates (there is no XAML to declare them).
    MainPage_NotificationsTab notificationsTab;
    SfPullToRefresh pullToRefresh;
    ContentView vwNoNotifications;

    private static void EmailClicked() => Launcher.OpenAsync(LanguageResources.Experimental_Contact_Email);

    private void InitializeComponent()
    {
        notificationsTab = this;

        HorizontalOptions = LayoutOptions.FillAndExpand;
        VerticalOptions = LayoutOptions.FillAndExpand;
        BackgroundColor = Color.FromArgb("#F2F2F6");

        var negateBooleanConverter = new InvertedBoolConverter();
        Resources.Add("NegateBooleanConverter", negateBooleanConverter);
        Resources.Add("NotificationReadToColorConverter", new BooleanToColorConverter
        {
            TrueColor = Colors.White,
            FalseColor = Color.FromArgb("#E8EAFD")
        });
        Resources.Add("DateTimeToTimeAgoConverter", new DateTimeToTimeAgoConverter());
        Resources.Add("NotificationReadDateColorConverter", new BooleanToColorConverter
        {
            TrueColor = Color.FromArgb("#AAAAAA"),
            FalseColor = Color.FromArgb("#C81C5D")
        });
        Resources.Add("SelectedToRadioButtonConverter", new BooleanToImageConverter
        {
            TrueImage = "ic_small_radial_on",
            FalseImage = "ic_small_radial_off"
        });
        var itemTappedEventArgsConverter = new ItemTappedEventArgsConverter();
        Resources.Add("ItemTappedEventArgsConverter", itemTappedEventArgsConverter);

        var rootGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowSpacing = 0,
            Padding = new Thickness(0)
        };

        var contentStack = new StackLayout { Spacing = 0 };

        // Header bar
        var headerGrid = new Grid
        {
            Padding = new Thickness(14, 0, 14, 0),
            BackgroundColor = Color.FromArgb("#C81C5D")
        };
        headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(60) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

        var newNotificationsLabel = new Label
        {
            Style = FindStyle("listSubtitleText"),
            TextColor = Colors.White
        };
        newNotificationsLabel.SetBinding(Label.TextProperty, "NewNotifications");
        newNotificationsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("InDeleteMode", converter: negateBooleanConverter));
        headerGrid.Children.Add(newNotificationsLabel);

        var deleteModeStack = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(0),
            Spacing = 6
        };
        deleteModeStack.SetBinding(VisualElement.IsVisibleProperty, "InDeleteMode");

        var backBorder = new Border
        {
            Style = FindStyle("transparentFrame"),
            WidthRequest = 24,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0)
        };
        SemanticProperties.SetDescription(backBorder, LanguageResources.BackButton);
        SemanticProperties.SetHint(backBorder, LanguageResources.DoubleTapToActivate);
        var backTap = new TapGestureRecognizer { CommandParameter = "Notifications" };
        backTap.SetBinding(TapGestureRecognizer.CommandProperty, "CancelDeleteCommand");
        backBorder.GestureRecognizers.Add(backTap);
        var backImage = new Image
        {
            Source = ImageSource.FromFile("ic_back"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Start
        };
        AutomationProperties.SetExcludedWithChildren(backImage, true);
        backImage.Behaviors.Add(new IconTintColorBehavior { TintColor = Colors.White });
        backBorder.Content = backImage;
        deleteModeStack.Children.Add(backBorder);

        var selectedCountLabel = new Label
        {
            Style = FindStyle("listSubtitleText"),
            TextColor = Colors.White
        };
        selectedCountLabel.SetBinding(Label.TextProperty, "NotificationsSelected");
        Grid.SetColumn(selectedCountLabel, 1);
        deleteModeStack.Children.Add(selectedCountLabel);
        headerGrid.Children.Add(deleteModeStack);

        var titleLabel = new Label
        {
            Text = LanguageResources.Notifications,
            Style = FindStyle("whiteColorPageTitle")
        };
        Grid.SetColumnSpan(titleLabel, 2);
        titleLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("InDeleteMode", converter: negateBooleanConverter));
        headerGrid.Children.Add(titleLabel);

        var clearContainerGrid = new Grid
        {
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(clearContainerGrid, 1);
        clearContainerGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("InDeleteMode", converter: negateBooleanConverter));

        var clearButtonGrid = new Grid { Padding = new Thickness(0) };
        clearButtonGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasNoNotifications", converter: negateBooleanConverter));
        SemanticProperties.SetDescription(clearButtonGrid, LanguageResources.ClearNotificationsButton);
        SemanticProperties.SetHint(clearButtonGrid, LanguageResources.DoubleTapToActivate);
        var clearTap = new TapGestureRecognizer();
        clearTap.SetBinding(TapGestureRecognizer.CommandProperty, "EnterDeleteModeCommand");
        clearButtonGrid.GestureRecognizers.Add(clearTap);

        var clearBackground = new SfButton
        {
            WidthRequest = 85,
            HeightRequest = 30,
            Background = Brush.White,
            Opacity = 0.2,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            InputTransparent = true,
            CornerRadius = new CornerRadius(15)
        };
        AutomationProperties.SetExcludedWithChildren(clearBackground, true);
        clearButtonGrid.Children.Add(clearBackground);

        var clearContentGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)),
            Padding = new Thickness(15, 0, 7, 0),
            HorizontalOptions = LayoutOptions.Fill,
            ColumnSpacing = 6
        };
        var clearLabel = new Label
        {
            Text = "Clear",
            Style = FindStyle("listSubtitleText"),
            TextColor = Colors.White,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.Center
        };
        AutomationProperties.SetExcludedWithChildren(clearLabel, true);
        clearContentGrid.Children.Add(clearLabel);
        var clearImage = new Image
        {
            Source = ImageSource.FromFile("ic_small_delete"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(clearImage, 1);
        AutomationProperties.SetExcludedWithChildren(clearImage, true);
        clearImage.Behaviors.Add(new IconTintColorBehavior { TintColor = Colors.White });
        clearContentGrid.Children.Add(clearImage);
        clearButtonGrid.Children.Add(clearContentGrid);
        clearContainerGrid.Children.Add(clearButtonGrid);
        headerGrid.Children.Add(clearContainerGrid);

        var deleteActionsStack = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            Padding = new Thickness(0, 0, 7, 0),
            HorizontalOptions = LayoutOptions.End,
            Spacing = 36
        };
        Grid.SetColumn(deleteActionsStack, 1);
        deleteActionsStack.SetBinding(VisualElement.IsVisibleProperty, "InDeleteMode");

        var selectAllStack = new StackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            Spacing = 6,
            HorizontalOptions = LayoutOptions.End
        };
        SemanticProperties.SetDescription(selectAllStack, LanguageResources.SelectAllButton);
        SemanticProperties.SetHint(selectAllStack, LanguageResources.DoubleTapToActivate);
        var selectAllTap = new TapGestureRecognizer();
        selectAllTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectAllCommand");
        selectAllStack.GestureRecognizers.Add(selectAllTap);
        var selectAllLabel = new Label
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Style = FindStyle("listSubtitleText"),
            TextColor = Colors.White
        };
        selectAllLabel.SetBinding(Label.TextProperty, "SelectAllText");
        AutomationProperties.SetExcludedWithChildren(selectAllLabel, true);
        selectAllStack.Children.Add(selectAllLabel);
        deleteActionsStack.Children.Add(selectAllStack);

        var deleteBorder = new Border
        {
            Style = FindStyle("transparentFrame"),
            HorizontalOptions = LayoutOptions.End,
            Padding = new Thickness(0),
            VerticalOptions = LayoutOptions.FillAndExpand,
            HeightRequest = 30,
            WidthRequest = 30
        };
        SemanticProperties.SetDescription(deleteBorder, LanguageResources.DeleteButton);
        SemanticProperties.SetHint(deleteBorder, LanguageResources.DoubleTapToActivate);
        var deleteTap = new TapGestureRecognizer();
        deleteTap.SetBinding(TapGestureRecognizer.CommandProperty, "DeleteAllSelectedCommand");
        deleteBorder.GestureRecognizers.Add(deleteTap);
        var deleteImage = new Image
        {
            Source = ImageSource.FromFile("ic_small_delete"),
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End
        };
        AutomationProperties.SetExcludedWithChildren(deleteImage, true);
        deleteImage.Behaviors.Add(new IconTintColorBehavior { TintColor = Colors.White });
        deleteBorder.Content = deleteImage;
        deleteActionsStack.Children.Add(deleteBorder);
        headerGrid.Children.Add(deleteActionsStack);
        contentStack.Children.Add(headerGrid);

        // Notification list
        var listContainerGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Color.FromArgb("#F2F2F6"),
            Padding = new Thickness(0, 0, 0, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        pullToRefresh = new SfPullToRefresh
        {
            ProgressColor = Color.FromArgb("#B62A54"),
            ProgressBackground = Brush.White,
            RefreshViewHeight = 50,
            RefreshViewWidth = 50,
            TransitionMode = PullToRefreshTransitionType.Push,
            PullingThreshold = 100,
            RefreshViewThreshold = 40,
            ProgressThickness = 3,
            IsRefreshing = false
        };
        pullToRefresh.SetBinding(SfPullToRefresh.IsRefreshingProperty, "IsNotificationsRefreshing");
        pullToRefresh.SetBinding(SfPullToRefresh.RefreshCommandProperty, "RefreshNotificationsCommand");

        var pullableGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(0),
            RowSpacing = 0
        };

        var listGrid = new Grid
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand
        };

        var notificationsList = new ListView(ListViewCachingStrategy.RecycleElement)
        {
            Margin = new Thickness(0, 7, 0, 0),
            HasUnevenRows = true,
            RowHeight = 68,
            IsPullToRefreshEnabled = false,
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            SeparatorColor = Color.FromArgb("#ECECEC"),
            BackgroundColor = Color.FromArgb("#F2F2F6")
        };
        notificationsList.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedNotification", BindingMode.TwoWay));
        notificationsList.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Notifications");
        var itemTappedBehavior = new EventToCommandBehavior
        {
            EventName = "ItemTapped",
            EventArgsConverter = itemTappedEventArgsConverter
        };
        itemTappedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "NotificationSelectedCommand");
        notificationsList.Behaviors.Add(itemTappedBehavior);
        notificationsList.Footer = new Label();
        notificationsList.ItemTemplate = new DataTemplate(new NotificationItemTemplate(this).LoadDataTemplate);
        listGrid.Children.Add(notificationsList);
        pullableGrid.Children.Add(listGrid);

        // Empty state
        vwNoNotifications = new ContentView
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        vwNoNotifications.SetBinding(VisualElement.IsVisibleProperty, "HasNoNotifications");

        var noNotificationsGrid = new Grid();
        noNotificationsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
        noNotificationsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

        var noNotificationsImage = new Image
        {
            Source = ImageSource.FromFile("gr_no_not"),
            HorizontalOptions = LayoutOptions.Center,
            Aspect = Aspect.AspectFit,
            VerticalOptions = LayoutOptions.End,
            Margin = new Thickness(0, 0, 0, 40)
        };
        AutomationProperties.SetExcludedWithChildren(noNotificationsImage, true);
        noNotificationsGrid.Children.Add(noNotificationsImage);

        var noNotificationsStack = new StackLayout
        {
            Padding = new Thickness(50, 0, 50, 0),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(noNotificationsStack, 1);
        noNotificationsStack.Children.Add(new Label
        {
            Text = LanguageResources.NothingNew,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = FindStyle("boldLightColorLabel")
        });
        noNotificationsStack.Children.Add(new Label
        {
            Text = LanguageResources.NoNotificationsDetail,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
            Style = FindStyle("lightColorLabel")
        });
        noNotificationsGrid.Children.Add(noNotificationsStack);
        vwNoNotifications.Content = noNotificationsGrid;
        pullableGrid.Children.Add(vwNoNotifications);

        pullToRefresh.PullableContent = pullableGrid;
        listContainerGrid.Children.Add(pullToRefresh);
        contentStack.Children.Add(listContainerGrid);
        rootGrid.Children.Add(contentStack);

        // Environment watermark
        var environmentGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(new ColumnDefinition(GridLength.Auto)),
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
        rootGrid.Children.Add(environmentGrid);

        Children.Add(rootGrid);
    }

    private Style FindStyle(string key)
    {
        // Looks in this view's resources first, then the application's, and returns null when the
        // key is missing or holds something other than a Style.
        if (Resources.TryGetValue(key, out var value) || (Application.Current?.Resources.TryGetValue(key, out value) ?? false))
            return value as Style;

        return null;
    }
}
