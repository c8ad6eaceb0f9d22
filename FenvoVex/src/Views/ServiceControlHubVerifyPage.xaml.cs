using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ServiceControlHubVerifyPage : BaseContentPage
{
    public ServiceControlHubVerifyPage(ServiceControlHubVerifyPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
