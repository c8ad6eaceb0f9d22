using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// The householder's main page; its tabs (index as in HubTabs) are hubs with the selected hub's
/// zones and products, users, notifications and more (settings).
/// </summary>
public partial class MainPage : BaseContentPage
{
    private readonly MainPageViewModel _vm;

    public MainPage(MainPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = _vm = vm;
        vm.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(MainPageViewModel.SelectedTab))
                ShowSelectedTab();
        };
        ShowSelectedTab();
    }

    private void ShowSelectedTab()
    {
        hubsTab.IsVisible = _vm.SelectedTab == 0;
        usersTab.IsVisible = _vm.SelectedTab == 1;
        notificationsTab.IsVisible = _vm.SelectedTab == 2;
        settingsTab.IsVisible = _vm.SelectedTab == 3;
    }

    /// <summary>
    /// Selects the tapped tab and has the view model load what that tab shows.
    /// </summary>
    private void OnTabClicked(object sender, EventArgs e)
    {
        _vm.SelectedTab = int.Parse((string)((Button)sender).CommandParameter);
        _vm.SetupDisplay(_vm.SelectedTab);
    }

    /// <summary>
    /// Back closes an open hub overview (back to the hub list) rather than leaving the page.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        _vm.ExecuteBackCommand();
        return true;
    }
}
