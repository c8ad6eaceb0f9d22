using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ApplyProfileToPage : BaseContentPage
{
    public ApplyProfileToPage(ApplyProfileToPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
