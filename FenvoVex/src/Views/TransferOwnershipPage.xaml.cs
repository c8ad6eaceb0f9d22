using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class TransferOwnershipPage : BaseContentPage
{
    public TransferOwnershipPage(TransferOwnershipPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
