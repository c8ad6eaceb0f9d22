using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class RenameHubPage : BaseContentPage
{
    public RenameHubPage(RenameHubPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
