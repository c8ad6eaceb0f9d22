/*
 * Builds the page's XAML view, then binds it to the given view model.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddHubVerifyPage : BaseContentPage
{
    public AddHubVerifyPage(AddHubVerifyPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
