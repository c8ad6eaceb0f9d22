using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class TransferOwnershipSuccess : BaseContentPage
{
    public TransferOwnershipSuccess(TransferOwnershipSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
