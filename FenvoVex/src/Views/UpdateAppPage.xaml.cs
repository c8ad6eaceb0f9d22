using FenvoVex.ViewModels;

namespace FenvoVex.Views;

/// <summary>
/// Shown when the app is older than the minimum version; its button opens the app store.
/// </summary>
public partial class UpdateAppPage : BaseContentPage
{
    public UpdateAppPage(UpdateAppPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
