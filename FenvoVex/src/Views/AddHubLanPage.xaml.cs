/*
 * Builds the page's XAML-defined layout and binds it to the view model passed into the
 * constructor.
 */
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddHubLanPage : BaseContentPage
    {
        public AddHubLanPage(AddHubLanPageViewModel vm)
        {
            InitializeComponent();
            // XAML bindings on this page resolve against vm.
            BindingContext = vm;
        }
    }
}
