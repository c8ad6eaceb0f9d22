/*
 * Page whose constructor binds the injected view model; Close hands closing off to that view
 * model's close command.
 */
using FenvoVex.Model;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ServiceTestHub : BaseContentPage
{
    public ServiceTestHub(ServiceTestHubViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    public void Close()
    {
        // Close does nothing if the binding context is no longer this view model type or its
        // command is null.
        if (BindingContext is ServiceTestHubViewModel vm)
            vm.CloseCommand?.Execute(null);
    }
}
