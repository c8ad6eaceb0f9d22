/*
 * Code-behind for a popup page whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogWifiOrLanContext : FenvoVex.Controls.CustomPopupPage
    {
        public DialogWifiOrLanContext ()
        {
            // Builds the XAML-declared elements, so it must precede any use of them.
            InitializeComponent ();
        }
    }
}
