using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Creates a zone (name, colour, icon), or renames one in edit mode.
/// </summary>
public partial class AddZone : BaseContentPage
{
    public AddZone(AddZoneViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
