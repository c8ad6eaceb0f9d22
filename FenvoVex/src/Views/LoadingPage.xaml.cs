using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// The Shell's first page: shown while its view model decides where the start goes.
/// </summary>
public partial class LoadingPage : BaseContentPage
{
    public LoadingPage(LoadingPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
