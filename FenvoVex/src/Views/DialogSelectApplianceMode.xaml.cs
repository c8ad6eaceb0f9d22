/*
 * Code-behind for a popup page whose layout comes entirely from its XAML, compiled at build time.
 */
using FenvoVex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogSelectApplianceMode : CustomPopupPage
    {
        public DialogSelectApplianceMode()
        {
            // Builds the XAML-declared elements; named elements stay null until this call.
            InitializeComponent();
        }
    }
}
