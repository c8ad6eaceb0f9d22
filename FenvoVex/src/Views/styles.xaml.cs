using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HotWaterSettingsPage : BaseContentPage
    {
        // Elements the code-built InitializeComponent creates and keeps.
        private StackLayout mainLayout;
        private Label lblTempTitle;
        private Label lblTempDetails;
        private Label lblBoostTempTitle;
        private Label lblBoostTempDetails;
        private Label lblHygieneFreqTitle;
        private Label lblHygieneFreqDetails;
        private Label lblFreqValue;

        /// <summary>
        /// The view model is injected and becomes the binding context; the code-built layout binds
        /// every row and command to it by name.
        /// </summary>
        public HotWaterSettingsPage(HotWaterSettingsPageViewModel viewModel)
        {
            this.InitializeComponent();
            BindingContext = viewModel;
        }
    }
}
