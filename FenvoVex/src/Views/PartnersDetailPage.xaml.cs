using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class PartnersDetailPage : BaseContentPage
{
    public PartnersDetailPage(PartnersDetailPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
