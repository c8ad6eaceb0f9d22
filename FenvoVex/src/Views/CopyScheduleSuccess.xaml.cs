using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class CopyScheduleSuccess : BaseContentPage
{
    public CopyScheduleSuccess(CopyScheduleSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
