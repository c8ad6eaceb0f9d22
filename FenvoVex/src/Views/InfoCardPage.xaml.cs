using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class InfoCardPage : BaseContentPage
{
    public InfoCardPage(InfoCardPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
