using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Picks the appliances a schedule is copied to.
/// </summary>
public partial class SelectAppliance : BaseContentPage
{
    public SelectAppliance(SelectApplianceViewModel vm)
    {
        InitializeComponent();
        // Each group (a zone) is headed by its key, the zone name.
        lstAppliances.GroupDisplayBinding = new Binding(nameof(Common.Util.Grouping<string, Model.Appliance>.Key));
        BindingContext = vm;
    }
}
