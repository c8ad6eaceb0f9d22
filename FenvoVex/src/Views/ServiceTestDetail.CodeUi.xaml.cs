/*
 * Builds the row template for a list of service test results, where each cell shows an item's
 * title and subtitle on the left and its value right-aligned on the right. The page constructor
 * loads the XAML-declared controls. LoadDataTemplate then returns a factory that builds a fresh
 * grid and labels for each cell, with each label's text bound by name to a property of the item
 * that cell shows.
 */
using FenvoVex.Controls;
using FenvoVex.Model;

namespace FenvoVex.Views;

public partial class ServiceTestDetail : BaseContentPage
{
    public ServiceTestDetail()
    {
        // This loads the controls declared in the XAML half of this partial class, so it must run
        // before any of them are used.
        InitializeComponent();
    }

    private DataTemplate LoadDataTemplate()
    {
        // The lambda runs each time a cell is created, so every cell gets its own grid and labels
        // instead of sharing one view tree.
        return new DataTemplate(() =>
        {
            //
            // Create a grid
            //
            Grid g = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromRgba(1f, 1f, 1f, 1f),
                Padding = new Thickness(10, 15, 10, 15),
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                },
            };

            // Title and sub-title grid
            Grid titleGrid = new Grid
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0),
                ColumnSpacing = 6,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                },
            };

            // Title label
            Label name = new Label
            {
                Style = GetStyle("darkColorLabel"),
            };
            // Bind title and subtitle data to display data
            name.SetBinding(Label.TextProperty, "Title");
            // The title sits in the Auto column and is sized to its text, while the subtitle in
            // the Star column takes whatever width is left.
            Grid.SetColumn(name, 0);

            // Sub-Title label
            Label subTitle = new Label
            {
                Style = GetStyle("lightColorLabel"),
            };
            subTitle.SetBinding(Label.TextProperty, "Subtitle");
            Grid.SetColumn(subTitle, 1);

            titleGrid.Children.Add(name);
            titleGrid.Children.Add(subTitle);
            // No column is set for titleGrid, so it lands in column 0 by default; with two Star
            // columns, it and valueLayout split the width evenly.
            g.Children.Add(titleGrid);

            // Value layout
            StackLayout valueLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(0),
                Spacing = 6,
            };
            Grid.SetColumn(valueLayout, 1);

            // Value label
            Label value = new Label
            {
                Style = GetStyle("lightColorLabel"),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HorizontalTextAlignment = TextAlignment.End,
            };
            // The paths "Title", "Subtitle" and "Value" are looked up by name on the cell's
            // binding context, so the bound items must expose properties with those names.
            value.SetBinding(Label.TextProperty, "Value");

            valueLayout.Children.Add(value);
            g.Children.Add(valueLayout);

            //return a CustomViewCell that displays the data-bound grid
            return new CustomViewCell { View = g };
        });
    }
}
