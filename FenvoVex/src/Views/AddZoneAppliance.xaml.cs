using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Chooser: add a zone or add a product (appliance) to the hub.
/// </summary>
public partial class AddZoneAppliance : BaseContentPage
{
    public AddZoneAppliance(AddZoneApplianceViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
