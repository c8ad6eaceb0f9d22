/*
 * Builds the hub settings page in code: a header with a back button and a bound title, above a
 * scrolling list of buttons bound by property path to view-model commands.
 */
using Microsoft.Maui.Controls;
using FenvoVex.ViewModels;

namespace FenvoVex.Views
{
    public partial class HubSettingsPage : BaseContentPage
    {
        public HubSettingsPage()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var backButton = new Button { Text = "Back" };
            backButton.SetBinding(Button.CommandProperty, nameof(HubSettingsPageViewModel.NavigateBackToHubsCommand));

            var titleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                VerticalOptions = LayoutOptions.Center
            };
            titleLabel.SetBinding(Label.TextProperty, nameof(HubSettingsPageViewModel.Title));

            var header = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Star)
                },
                ColumnSpacing = 12,
                Padding = new Thickness(16, 8)
            };
            header.Add(backButton, 0, 0);
            header.Add(titleLabel, 1, 0);

            var settings = new VerticalStackLayout
            {
                Spacing = 8,
                Padding = new Thickness(16),
                Children =
                {
                    CreateSettingsButton("Hub details", nameof(HubSettingsPageViewModel.NavigateToHubDetailsCommand)),
                    CreateSettingsButton("Hub users", nameof(HubSettingsPageViewModel.NavigateToHubUsersCommand)),
                    CreateSettingsButton("Rename hub", nameof(HubSettingsPageViewModel.NavigateToRenameHubCommand)),
                    CreateSettingsButton("Transfer ownership", nameof(HubSettingsPageViewModel.NavigateToTransferOwnershipCommand), nameof(HubSettingsPageViewModel.IsPrimaryUser)),
                    CreateSettingsButton("Replace hub", nameof(HubSettingsPageViewModel.NavigateToReplaceHubCommand), nameof(HubSettingsPageViewModel.IsServiceOrPrimaryUser)),
                    CreateSettingsButton("Change hub connection", nameof(HubSettingsPageViewModel.NavigateToChangeHubConnectionCommand)),
                    CreateSettingsButton("Service mode", nameof(HubSettingsPageViewModel.NavigateToServiceModeCommand), nameof(HubSettingsPageViewModel.UserIsService)),
                    CreateSettingsButton("Energy usage", nameof(HubSettingsPageViewModel.NavigateToEnergyUsageCommand), nameof(HubSettingsPageViewModel.FromOverview)),
                    CreateSettingsButton("Help", nameof(HubSettingsPageViewModel.NavigateToHelpCommand)),
                    CreateSettingsButton("Delete hub", nameof(HubSettingsPageViewModel.DeleteHubCommand), nameof(HubSettingsPageViewModel.CanDelete))
                }
            };

            var page = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Star)
                }
            };
            page.Add(header, 0, 0);
            page.Add(new ScrollView { Content = settings }, 0, 1);

            Content = page;
        }

        private static Button CreateSettingsButton(string text, string commandPath, string? isVisiblePath = null)
        {
            var button = new Button { Text = text };
            button.SetBinding(Button.CommandProperty, commandPath);
            // Without a visibility path, IsVisible keeps its default of true and the button shows.
            if (isVisiblePath != null)
            {
                button.SetBinding(VisualElement.IsVisibleProperty, isVisiblePath);
            }
            return button;
        }
    }
}
