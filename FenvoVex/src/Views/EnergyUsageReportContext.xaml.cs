/*
 * Code-behind for a popup page whose layout comes from compiled XAML; it adds no behavior beyond
 * loading that markup.
 */
using FenvoVex.Common.Effects;
using FenvoVex.Common.Utils;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnergyUsageReportContext : Controls.CustomPopupPage
    {
        public EnergyUsageReportContext()
        {
            // Builds the XAML-declared elements; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
