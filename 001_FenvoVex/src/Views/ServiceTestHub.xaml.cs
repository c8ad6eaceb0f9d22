using FenvoVex.Exceptions;
using FenvoVex.Model;
using FenvoVex.Plugins.Bluetooth;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ServiceTestHub : BaseContentPage
{
    public ServiceTestHub()
    {
        InitializeComponent();
        LoadData();
    }

    public void LoadData()
    {
        // DependencyService.Get returns a shared instance, so reopening this page reuses the same
        // view model and its state.
        BindingContext = DependencyService.Get<ServiceTestHubViewModel>();
    }

    protected override async void OnDisappearing()
    {
        if (this.BindingContext is ServiceTestHubViewModel vm)
        {
            // Cleanup is awaited before base.OnDisappearing runs, so the base handler only runs
            // after the view model has finished tearing down.
            await vm.CleanUpAsync();
        }
        
        base.OnDisappearing();
    }

    public void Close()
    {
        if (BindingContext is ServiceTestHubViewModel vm)
            vm.CloseCommand?.Execute(null);
    }
}
