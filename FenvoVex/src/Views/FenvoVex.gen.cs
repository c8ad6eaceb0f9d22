/*
 * Builds, in code, the list cell for one appliance row: a grid with two rows and three columns,
 * whose icons, name, model, setpoint and mode texts are bound by property name to the cell's
 * binding context. Converters and styles are fetched by key through FindResource, which searches
 * parentValues and then the application resources. Any key that neither holds makes FindResource
 * throw, and the throw ends the cell's construction partway. Three of the bindings use
 * HasTelemetry: the warning image goes through a converter, and the two status stacks in column 2
 * bind it directly.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using Prism.Navigation;
using Xamarin.Forms;

namespace FenvoVex.Views {

    public partial class HubOverviewPage : ContentPage, INavigationAware, INavigatedAware, INavigatingAware {
        private sealed partial class an {

            /// <summary>
            /// Each call creates a new ViewCell with its own controls, so no control is shared
            /// between rows. The method returns it as object, with the grid as its View.
            /// </summary>
            internal object LoadDataTemplate() {
                  ViewCell view = new ViewCell();
                  Grid grid = new Grid();
                  grid.AutomationId = "applianceListItem";
                  grid.HorizontalOptions = LayoutOptions.FillAndExpand;
                  grid.BackgroundColor = Color.White;
                  grid.RowSpacing = 0;
                  // Two fixed rows of 34 give a grid height of 68. The columns are a fixed 74 for
                  // the icon, a star column that takes the remaining width for the texts, and an
                  // Auto column sized to the status content.
                  grid.RowDefinitions.Add(new RowDefinition { Height = 34 });
                  grid.RowDefinitions.Add(new RowDefinition { Height = 34 });
                  grid.ColumnDefinitions.Add(new ColumnDefinition { Width = 74 });
                  grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                  grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                  CachedImage cachedimage = new CachedImage();
                  cachedimage.AutomationId = "imgApplianceIcon";
                  cachedimage.SetBinding(CachedImage.SourceProperty, "Icon");
                  cachedimage.Aspect = Aspect.AspectFit;
                  cachedimage.VerticalOptions = LayoutOptions.Center;
                  cachedimage.HorizontalOptions = LayoutOptions.Center;
                  // No column is set, so the icon sits in column 0 and spans both rows.
                  Grid.SetRowSpan(cachedimage, 2);
                  grid.Children.Add(cachedimage);

                  CachedImage cachedimage1 = new CachedImage();
                  cachedimage1.AutomationId = "imgApplianceError";
                  // The image name is turned into an ImageSource once with SetValue; unlike the
                  // other images, it is not bound.
                  cachedimage1.SetValue(CachedImage.SourceProperty, new ImageSourceConverter().ConvertFromInvariantString("ic_warning_yellow"));
                  // This image shares the icon's cell and is added after it, so it is drawn on top
                  // of it. Its visibility comes from HasTelemetry passed through the
                  // NegateBooleanConverter resource.
                  cachedimage1.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasTelemetry", converter: (IValueConverter)FindResource("NegateBooleanConverter")));
                  cachedimage1.Aspect = Aspect.AspectFit;
                  cachedimage1.VerticalOptions = LayoutOptions.Center;
                  cachedimage1.HorizontalOptions = LayoutOptions.Center;
                  Grid.SetRowSpan(cachedimage1, 2);
                  grid.Children.Add(cachedimage1);

                  Label label = new Label();
                  label.AutomationId = "lblApplianceName";
                  Grid.SetColumn(label, 1);
                  Grid.SetRow(label, 0);
                  label.SetBinding(Label.TextProperty, "FriendlyName");
                  // FindResource throws KeyNotFoundException for a missing key. The cast to Style
                  // throws if the resource under that key is some other type.
                  label.Style = (Style)FindResource("listTitleText");
                  grid.Children.Add(label);

                  StackLayout stackLayout = new StackLayout();
                  stackLayout.Orientation = StackOrientation.Horizontal;
                  Grid.SetColumn(stackLayout, 1);
                  Grid.SetRow(stackLayout, 1);
                  stackLayout.VerticalOptions = LayoutOptions.FillAndExpand;
                  // The bottom margin of 15 pulls the model text up within the second 34-unit row.
                  stackLayout.Margin = new Thickness(0, 0, 0, 15);
                  stackLayout.Spacing = 10;
                  Label label1 = new Label();
                  label1.AutomationId = "lblApplianceModel";
                  label1.SetBinding(Label.TextProperty, "ApplianceModel");
                  // This label's parent is the stack layout, not the grid. Its place in the grid
                  // therefore comes from the stack's own column 1 and row 1 settings.
                  Grid.SetColumn(label1, 1);
                  Grid.SetRow(label1, 1);
                  label1.Style = (Style)FindResource("listSubtitleText");
                  stackLayout.Children.Add(label1);
                  grid.Children.Add(stackLayout);

                  StackLayout stackLayout1 = new StackLayout();
                  stackLayout1.Orientation = StackOrientation.Horizontal;
                  Grid.SetColumn(stackLayout1, 2);
                  Grid.SetRow(stackLayout1, 0);
                  stackLayout1.Margin = new Thickness(0, 0, 15, 0);
                  stackLayout1.HorizontalOptions = LayoutOptions.End;
                  stackLayout1.VerticalOptions = LayoutOptions.FillAndExpand;
                  stackLayout1.Spacing = 0;
                  // The row-0 status stack is shown only while HasTelemetry is true. It holds the
                  // mode icon and the setpoint text side by side.
                  stackLayout1.SetBinding(VisualElement.IsVisibleProperty, "HasTelemetry");
                  CachedImage cachedimage2 = new CachedImage();
                  cachedimage2.AutomationId = "imgApplianceMode";
                  // The image source is produced from ModeToDisplay by the ModeToIconConverter
                  // resource, so the same mode value also drives the text in row 1.
                  cachedimage2.SetBinding(CachedImage.SourceProperty, new Binding("ModeToDisplay", converter: (IValueConverter)FindResource("ModeToIconConverter")));
                  cachedimage2.VerticalOptions = LayoutOptions.End;
                  cachedimage2.Margin = new Thickness(0, 0, 0, 2);
                  cachedimage2.HorizontalOptions = LayoutOptions.End;
                  cachedimage2.Aspect = Aspect.AspectFit;
                  stackLayout1.Children.Add(cachedimage2);
                  Frame frame = new Frame();
                  frame.Style = (Style)FindResource("transparentFrame");
                  frame.Margin = new Thickness(0);
                  frame.Padding = new Thickness(0);
                  frame.HorizontalOptions = LayoutOptions.End;
                  // The frame reserves a fixed width of 40 for the setpoint text, and that width
                  // counts toward the Auto width of column 2.
                  frame.WidthRequest = 40;
                  frame.VerticalOptions = LayoutOptions.FillAndExpand;
                  Label label2 = new Label();
                  label2.AutomationId = "lblApplianceTemp";
                  label2.SetBinding(Label.TextProperty, "SetpointToDisplay");
                  label2.Style = (Style)FindResource("listTemperatureText");
                  label2.HorizontalOptions = LayoutOptions.End;
                  frame.Content = label2;
                  stackLayout1.Children.Add(frame);
                  grid.Children.Add(stackLayout1);

                  StackLayout stackLayout2 = new StackLayout();
                  stackLayout2.Orientation = StackOrientation.Horizontal;
                  Grid.SetColumn(stackLayout2, 2);
                  Grid.SetRow(stackLayout2, 1);
                  stackLayout2.Margin = new Thickness(0, 0, 15, 0);
                  stackLayout2.HorizontalOptions = LayoutOptions.End;
                  stackLayout2.VerticalOptions = LayoutOptions.FillAndExpand;
                  stackLayout2.SetBinding(VisualElement.IsVisibleProperty, "HasTelemetry");
                  Label label3 = new Label();
                  label3.AutomationId = "lblApplianceMode";
                  // CharacterWrap lets a long mode text break at any character instead of widening
                  // the Auto column further.
                  label3.LineBreakMode = LineBreakMode.CharacterWrap;
                  // The text comes from the same ModeToDisplay value as the mode icon, converted
                  // to a string by ModeToStringConverter.
                  label3.SetBinding(Label.TextProperty, new Binding("ModeToDisplay", converter: (IValueConverter)FindResource("ModeToStringConverter")));
                  label3.Style = (Style)FindResource("listSubtitleText");
                  label3.HorizontalOptions = LayoutOptions.End;
                  label3.VerticalOptions = LayoutOptions.FillAndExpand;
                  label3.TextColor = Color.FromHex("#70717D");
                  label3.HorizontalTextAlignment = TextAlignment.End;
                  label3.VerticalTextAlignment = TextAlignment.Start;
                  stackLayout2.Children.Add(label3);
                  Label label4 = new Label();
                  label4.AutomationId = "lblApplianceModeExtra";
                  label4.SetBinding(Label.TextProperty, "ExtraModeDetailsToDisplay");
                  // The text and the visibility of this label both come from
                  // ExtraModeDetailsToDisplay. Visibility is converted by the
                  // ShowExtraDetailsConverter resource.
                  label4.SetBinding(VisualElement.IsVisibleProperty, new Binding("ExtraModeDetailsToDisplay", converter: (IValueConverter)FindResource("ShowExtraDetailsConverter")));
                  label4.Style = (Style)FindResource("listSubtitleText");
                  label4.HorizontalOptions = LayoutOptions.End;
                  label4.VerticalOptions = LayoutOptions.FillAndExpand;
                  label4.TextColor = Color.FromHex("#70717D");
                  label4.HorizontalTextAlignment = TextAlignment.End;
                  label4.VerticalTextAlignment = TextAlignment.Start;
                  stackLayout2.Children.Add(label4);
                  grid.Children.Add(stackLayout2);

                  view.View = grid;
                  return view;
            }

            /// <summary>
            /// Searches parentValues in order and returns the first match. It checks only providers
            /// whose IsResourcesCreated is true. Because the first match wins, a key defined both
            /// in a parent and in the application resolves to the parent's value.
            /// </summary>
            private object FindResource(string key) {
                  foreach (object parent in parentValues) {
                        if (parent is IResourcesProvider provider && provider.IsResourcesCreated && provider.Resources.TryGetValue(key, out object value))
                              return value;
                  }
                  // If no parent holds the key, the application resources are the fallback. When
                  // Application.Current is null, this step is skipped and the method goes straight
                  // to the throw.
                  if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object appValue))
                        return appValue;
                  // The exception message includes the missing key. The exception is not caught
                  // anywhere in LoadDataTemplate, so it leaves that method as well.
                  throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
