/*
 * Builds, in code, the visual tree for one row of a service test list, bound to an item that
 * carries Icon, Title, Subtitle, Result and IsHub. LoadDataTemplate first finds the element named
 * "page" and passes it to GetResource, which looks up styles and value converters in that page's
 * resources and then in the application's. The row is a three-column grid: an icon on the left,
 * title and subtitle stacked in the middle, and a status cell on the right whose border, icon and
 * activity indicator are each driven by Result. Tapping the row runs the page's
 * ApplianceSelectedCommand with the item as its parameter.
 */
namespace FenvoVex.Views {
    using Microsoft.Maui;
    using Microsoft.Maui.Controls;
    using Microsoft.Maui.Controls.Internals;
    using Microsoft.Maui.Controls.Shapes;
    using Microsoft.Maui.Graphics;
    
    
    public partial class ServiceTestHub : FenvoVex.Views.BaseContentPage {
        
        private sealed partial class er {
            
            internal object LoadDataTemplate() {
                // The page element serves two purposes: it is the binding source for the tap
                // command, and it is the first place resource lookups search.
                object page = ((INameScope)_scope0).FindByName("page");
                
                Grid rootGrid = new Grid();
                // Giving each row its own name scope keeps any named elements in one row from
                // clashing with those in other rows built from the same template.
                NameScope.SetNameScope(rootGrid, new NameScope());
                rootGrid.HorizontalOptions = LayoutOptions.FillAndExpand;
                rootGrid.BackgroundColor = new Color(1f, 1f, 1f, 1f);
                rootGrid.Padding = new Thickness(0, 0, 0, 0);
                rootGrid.RowSpacing = 0;
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The two outer columns are fixed at 74 and the middle column takes what remains;
                // on a row 374 wide, the text gets 374 - 148 = 226.
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(74) });
                
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // The command path starts at the page's BindingContext, not at the row, so the
                // command comes from the page's view model while each row stays bound to its own
                // item.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.ApplianceSelectedCommand", source: page));
                // The "." path passes the whole row item as the parameter, which tells the command
                // which entry was tapped.
                tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
                rootGrid.GestureRecognizers.Add(tapGestureRecognizer);
                
                Image iconImage = new Image();
                iconImage.SetBinding(Image.SourceProperty, new Binding("Icon"));
                iconImage.Aspect = Aspect.AspectFit;
                iconImage.VerticalOptions = LayoutOptions.Center;
                iconImage.HorizontalOptions = LayoutOptions.Center;
                // With no column set, the icon sits in column 0 and spans the title and subtitle
                // rows, so it stays centred beside both.
                Grid.SetRowSpan(iconImage, 2);
                rootGrid.Children.Add(iconImage);
                
                StackLayout titleStack = new StackLayout();
                Grid.SetColumn(titleStack, 1);
                Grid.SetRow(titleStack, 0);
                // The 15 of top padding here pairs with the 15 of bottom padding on the subtitle
                // stack, which frames the two text lines evenly.
                titleStack.Padding = new Thickness(0, 15, 0, 0);
                Label titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                // If the key is found nowhere, GetResource returns null and the label keeps its
                // default style.
                titleLabel.Style = (Style)GetResource(page, "listTitleText");
                titleLabel.Margin = new Thickness(0, 0, 0, 2);
                titleStack.Children.Add(titleLabel);
                rootGrid.Children.Add(titleStack);
                
                StackLayout subtitleStack = new StackLayout();
                Grid.SetColumn(subtitleStack, 1);
                Grid.SetRow(subtitleStack, 1);
                subtitleStack.VerticalOptions = LayoutOptions.FillAndExpand;
                subtitleStack.Margin = new Thickness(0, 2, 0, 0);
                subtitleStack.Spacing = 10;
                subtitleStack.Padding = new Thickness(0, 0, 0, 15);
                Label subtitleLabel = new Label();
                subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));
                Grid.SetColumn(subtitleLabel, 1);
                Grid.SetRow(subtitleLabel, 1);
                subtitleLabel.Style = (Style)GetResource(page, "listSubtitleText");
                subtitleLabel.LineBreakMode = LineBreakMode.WordWrap;
                subtitleStack.Children.Add(subtitleLabel);
                rootGrid.Children.Add(subtitleStack);
                
                Grid statusGrid = new Grid();
                Grid.SetColumn(statusGrid, 2);
                Grid.SetRowSpan(statusGrid, 2);
                statusGrid.Margin = new Thickness(0, 0, 0, 0);
                statusGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;
                statusGrid.VerticalOptions = LayoutOptions.FillAndExpand;
                
                // Children of statusGrid are stacked in the order they are added, so the border is
                // drawn first, the result icon over it, and the activity indicator on top.
                Border resultBorder = new Border();
                // Making the border input transparent keeps it from taking the tap itself.
                resultBorder.InputTransparent = true;
                resultBorder.WidthRequest = 23;
                resultBorder.HeightRequest = 23;
                resultBorder.SetBinding(Border.StrokeProperty, new Binding("Result", converter: (IValueConverter)GetResource(page, "ServiceTestToResultBorderColorConverter")));
                resultBorder.SetBinding(VisualElement.BackgroundColorProperty, new Binding("Result", converter: (IValueConverter)GetResource(page, "ServiceTestToResultColorConverter")));
                Grid.SetRowSpan(resultBorder, 2);
                resultBorder.VerticalOptions = LayoutOptions.Center;
                resultBorder.HorizontalOptions = LayoutOptions.Center;
                resultBorder.Padding = new Thickness(0);
                // A corner radius of 12 on a 23 by 23 border is at least half of each side (11.5),
                // so the outline is drawn as a circle.
                resultBorder.StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(12) };
                statusGrid.Children.Add(resultBorder);
                
                Image resultImage = new Image();
                resultImage.SetBinding(Image.SourceProperty, new Binding("Result", converter: (IValueConverter)GetResource(page, "ServiceTestToResultIconConverter")));
                resultImage.Aspect = Aspect.AspectFit;
                resultImage.VerticalOptions = LayoutOptions.Center;
                resultImage.HorizontalOptions = LayoutOptions.Center;
                Grid.SetRowSpan(resultImage, 2);
                statusGrid.Children.Add(resultImage);
                
                ActivityIndicator activityIndicator = new ActivityIndicator();
                activityIndicator.Style = (Style)GetResource(page, "ActivityIndicator");
                // Running and visibility use two separate converters of the same Result, so the
                // spinner can be stopped and hidden on its own terms.
                activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("Result", converter: (IValueConverter)GetResource(page, "ServiceTestToResultActivityRunningConverter")));
                Grid.SetRowSpan(activityIndicator, 2);
                activityIndicator.SetBinding(VisualElement.IsVisibleProperty, new Binding("Result", converter: (IValueConverter)GetResource(page, "ServiceTestToResultActivityVisibleConverter")));
                statusGrid.Children.Add(activityIndicator);
                rootGrid.Children.Add(statusGrid);
                
                BoxView separator = new BoxView();
                separator.BackgroundColor = new Color(0.9490196f, 0.9490196f, 0.9647059f, 1f);
                Grid.SetRow(separator, 3);
                separator.HeightRequest = 10;
                Grid.SetColumnSpan(separator, 3);
                Grid.SetColumn(separator, 0);
                // The separator is shown only for items whose IsHub is true.
                separator.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsHub"));
                rootGrid.Children.Add(separator);
                
                return rootGrid;
            }
            
            /// <summary>
            /// Searches the page's own resources first, so a key defined there takes precedence
            /// over the same key in the application resources. A non-VisualElement page skips that
            /// step. A key found in neither place gives null, which the casts at the call sites
            /// accept without throwing.
            /// </summary>
            private static object GetResource(object page, string key) {
                if (page is VisualElement element && element.Resources.TryGetValue(key, out object value))
                    return value;
                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                    return value;
                return null;
            }
        }
    }
}
