/*
 * Page that takes its view model through the constructor and exposes it through a typed ViewModel
 * property.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class HubDetailsPage : BaseContentPage
{
    /// <summary>
    /// The cast throws if BindingContext is later set to anything other than a
    /// HubDetailsPageViewModel.
    /// </summary>
    private HubDetailsPageViewModel ViewModel => (HubDetailsPageViewModel)BindingContext;

    public HubDetailsPage(HubDetailsPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
