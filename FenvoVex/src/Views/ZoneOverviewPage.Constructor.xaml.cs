using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// A zone: its temperature, a zone-wide mode for all its appliances, and the list of its appliances.
/// </summary>
public partial class ZoneOverviewPage : BaseContentPage
{
    public ZoneOverviewPage(ZoneOverviewPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
