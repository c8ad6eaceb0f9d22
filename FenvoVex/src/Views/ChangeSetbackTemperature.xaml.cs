using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Sets an appliance's setback temperature within its allowed range.
/// </summary>
public partial class ChangeSetbackTemperature : BaseContentPage
{
    public ChangeSetbackTemperature(ChangeSetbackTemperatureViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
