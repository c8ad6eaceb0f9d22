using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Confirms that appliances were moved to another zone.
/// </summary>
public partial class MoveApplianceSuccess : BaseContentPage
{
    public MoveApplianceSuccess(MoveApplianceSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
