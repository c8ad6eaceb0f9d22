using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Confirms a new product (appliance); offers to add another.
/// </summary>
public partial class AddApplianceSuccess : BaseContentPage
{
    public AddApplianceSuccess(AddApplianceSuccessViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
