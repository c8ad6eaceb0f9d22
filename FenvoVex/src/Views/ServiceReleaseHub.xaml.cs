using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ServiceReleaseHub : BaseContentPage
{
    public ServiceReleaseHub(ServiceReleaseHubViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
