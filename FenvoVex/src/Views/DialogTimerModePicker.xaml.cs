using FenvoVex.Controls;
using Prism.Unity;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogTimerModePicker :  CustomPopupPage
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogTimerModePicker"/> class.
        /// </summary>
        public DialogTimerModePicker()
        {
            // Builds the XAML-defined options; each one sends its mode number (0, 1, 2, or 3 for
            // cancel) through ContextItemTappedCommand.
            InitializeComponent();
        }
    }
}
