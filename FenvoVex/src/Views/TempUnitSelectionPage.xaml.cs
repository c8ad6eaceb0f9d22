using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class TempUnitSelectionPage : BaseContentPage
{
    public TempUnitSelectionPage(TempUnitSelectionPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
