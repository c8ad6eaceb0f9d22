/*
 * Builds the page, handing the injected view model to the base constructor.
 */
using FenvoVex.Common.Constants;
using FenvoVex.ViewModels;


namespace FenvoVex.Views;

public partial class WifiList : BaseContentPage
{
    public WifiList(WifiListViewModel vm) : base(vm)
    {
        // Loads the controls declared in the page's XAML.
        InitializeComponent();
    }
}
