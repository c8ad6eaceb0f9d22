using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ApplyProfileSuccess : BaseContentPage
{
    public ApplyProfileSuccess(ApplyProfileSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
