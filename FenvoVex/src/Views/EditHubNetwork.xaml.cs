/*
 * Binds the view model and lets its static IP title action toggle the static IP stack.
 */
using FenvoVex.Common.Constants;
using FenvoVex.ViewModels;
using Syncfusion.Maui.TabView;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditHubNetwork : BaseContentPage
    {
        public EditHubNetwork(EditHubNetworkViewModel vm)
        {
            InitializeComponent();
            BindingContext = vm;

            // Tapping the static IP title opens or closes the static IP fields.
            vm.StaticIPTitleTappedAction = () =>
            {
                vm.IsStaticIPVisible = !vm.IsStaticIPVisible;
                stkStaticIP.Opacity = vm.IsStaticIPVisible ? 1 : 0;
                // A HeightRequest of -1 restores automatic sizing; 0 collapses the stack so hidden
                // fields leave no gap.
                stkStaticIP.HeightRequest = vm.IsStaticIPVisible ? -1 : 0;
            };
        }
    }

}
