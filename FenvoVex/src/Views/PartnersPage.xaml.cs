using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class PartnersPage : BaseContentPage
{
    public PartnersPage(PartnersPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
