using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// The hubs tab of MainPage and MainPageService: the user's hubs and, once one is opened, its
/// zones and products.
/// </summary>
public partial class MainPage_HubsTab : ContentView
{
    public MainPage_HubsTab()
    {
        InitializeComponent();
    }

    void OnBackToHubsClicked(object sender, EventArgs e)
    {
        (BindingContext as MainPageViewModel)?.ExecuteBackToHubsList();
    }
}
