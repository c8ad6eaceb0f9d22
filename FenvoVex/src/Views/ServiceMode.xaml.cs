using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class ServiceMode : BaseContentPage
{
    public ServiceMode(ServiceModeViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// The switch passes its new state to the view model, which ignores a state it already has.
    /// </summary>
    private void OnServiceModeToggled(object sender, ToggledEventArgs e)
    {
        if (BindingContext is ServiceModeViewModel vm)
        {
            vm.ToggleServiceModeCommand.Execute(e.Value);
        }
    }
}
