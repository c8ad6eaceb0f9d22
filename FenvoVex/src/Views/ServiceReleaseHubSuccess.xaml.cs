using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ServiceReleaseHubSuccess : BaseContentPage
{
    public ServiceReleaseHubSuccess(ServiceReleaseHubSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
