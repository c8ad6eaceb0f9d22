using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddHubSelectConnection : BaseContentPage
{
    public AddHubSelectConnection(AddHubSelectConnectionViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
