using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddHubTakeOwnership : BaseContentPage
{
    public AddHubTakeOwnership(AddHubTakeOwnershipViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
