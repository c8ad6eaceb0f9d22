/*
 * Builds, in code, a row template for feature toggle groups: a two-row, two-column grid with the
 * group's name and description stacked on the left and a status icon column on the right. The
 * controls bind to each item's Name, Description and IsVisible properties. Two icons share the
 * IsVisible flag, one directly and one through a converter resource. The label style and the
 * converter come from FindResource, which checks the page's resources before the application's.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.Controls;
using FenvoVex.Dependency;
using FenvoVex.ExceptionHandling;
using FenvoVex.Extensions;
using FenvoVex.Helpers;
using FenvoVex.InterfaceTrios;
using FenvoVex.Log;
using FenvoVex.Log.Constants;
using FenvoVex.Model;
using FenvoVex.Models;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using MSAuthentication.Handlers.MsalAb1C;

namespace FenvoVex.Views
{
    public partial class InfoPage : BaseContentPage
    {
        public InfoPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The factory lambda runs once per item, so each row gets its own grid, labels and images,
        /// and the bindings resolve against that row's item as BindingContext.
        /// </summary>
        private DataTemplate CreateFeatureToggleGroupTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    RowSpacing = 0,
                    Padding = new Thickness(0, 15, 0, 15),
                    BackgroundColor = Colors.White,
                    RowDefinitions =
                    {
                        new RowDefinition(GridLength.Auto),
                        new RowDefinition(GridLength.Auto)
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition(GridLength.Star),
                        new ColumnDefinition(GridLength.Auto)
                    }
                };

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("settingsLightColorLabel"),
                    FontAttributes = FontAttributes.Bold
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(FeatureToggleGroup.Name)));
                grid.Add(nameLabel, 0, 0);

                var descriptionLabel = new Label();
                descriptionLabel.SetBinding(Label.TextProperty, new Binding(nameof(FeatureToggleGroup.Description)));
                descriptionLabel.Style = (Style)FindResource("settingsLightColorLabel");
                grid.Add(descriptionLabel, 0, 1);

                var iconLayout = new StackLayout();

                var enabledImage = new Image
                {
                    Source = ImageSource.FromFile("ic_small_email_confirm"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                enabledImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(FeatureToggleGroup.IsVisible)));
                enabledImage.Margin = new Thickness(2);
                iconLayout.Children.Add(enabledImage);

                var disabledImage = new Image
                {
                    Source = ImageSource.FromFile("ic_small_cancel"),
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Binds the same IsVisible value as the enabled icon, passed through the
                // NegateBooleanConverter resource, so one flag drives both icons.
                disabledImage.SetBinding(VisualElement.IsVisibleProperty, new Binding(
                    nameof(FeatureToggleGroup.IsVisible),
                    converter: (IValueConverter)FindResource("NegateBooleanConverter")));
                disabledImage.Margin = new Thickness(2);
                iconLayout.Children.Add(disabledImage);

                grid.Add(iconLayout, 1, 0);
                // Spanning both rows centres the icon beside the name and description together
                // rather than only beside the name row.
                Grid.SetRowSpan(iconLayout, 2);

                return grid;
            });
        }

        /// <summary>
        /// Looks in the page first, so a page resource overrides an application resource with the
        /// same key; returns null when neither holds the key.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // Application.Current is checked first because it can be null, and in that case only
            // page resources are searched.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
