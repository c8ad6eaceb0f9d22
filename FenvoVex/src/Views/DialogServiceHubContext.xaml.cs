/*
 * Popup page whose layout is declared in XAML, which is compiled at build time.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogServiceHubContext : Controls.CustomPopupPage
    {
        public DialogServiceHubContext()
        {
            // Creates the controls declared in the XAML; the page stays empty without this call.
            InitializeComponent();
        }
    }
}
