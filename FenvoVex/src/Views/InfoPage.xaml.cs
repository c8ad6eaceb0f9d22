/*
 * Builds the compiled XAML page and binds it to the view model passed in by the caller.
 */
using FenvoVex.ViewModels;

using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InfoPage : BaseContentPage
{
    public InfoPage(InfoPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
