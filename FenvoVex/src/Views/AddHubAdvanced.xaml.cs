using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddHubAdvanced : BaseContentPage
{
    public AddHubAdvanced(AddHubAdvancedViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;

        // Tapping the static IP title opens or closes the static IP fields.
        vm.StaticIPTitleTappedAction = () =>
        {
            vm.IsStaticIPVisible = !vm.IsStaticIPVisible;
            stkStaticIP.Opacity = vm.IsStaticIPVisible ? 1 : 0;
            stkStaticIP.HeightRequest = vm.IsStaticIPVisible ? -1 : 0;
        };
    }
}
