using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// The service engineer's main page: hubs (with the control-hub command and the hub context
/// menu), notifications and more, at tab indexes 0, 1 and 2.
/// </summary>
public partial class MainPageService : BaseContentPage
{
    private readonly MainPageViewModel _vm;

    public MainPageService(MainPageViewModel vm)
    {
        InitializeComponent();
        vm.UserIsService = true;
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
        notificationsTab.IsVisible = _vm.SelectedTab == 1;
        settingsTab.IsVisible = _vm.SelectedTab == 2;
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
