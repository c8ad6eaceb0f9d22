using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddHubSuccess : BaseContentPage
{
    public AddHubSuccess(AddHubSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
