using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class HelpPage : BaseContentPage
{
    public HelpPage(HelpPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
