/*
 * A settings page whose three switches pass their new on/off values to matching toggle commands on
 * the view model given to the constructor.
 */
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceSettingsPage : BaseContentPage
    {
        public ApplianceSettingsPage(ApplianceSettingsPageViewModel vm)
        {
            InitializeComponent();
            // The toggle handlers read the view model back from BindingContext, so if it is later
            // replaced by another type, the cast yields null and switch changes are silently
            // ignored.
            BindingContext = vm;
        }

        // Each switch hands its new value to the view model's toggle command, which applies it.
        private void OnSetbackToggled(object sender, ToggledEventArgs e) => (BindingContext as ApplianceSettingsPageViewModel)?.ToggleSetbackCommand.Execute(e.Value);

        private void OnEcoStartToggled(object sender, ToggledEventArgs e) => (BindingContext as ApplianceSettingsPageViewModel)?.ToggleEcoStartCommand.Execute(e.Value);

        private void OnOpenWindowToggled(object sender, ToggledEventArgs e) => (BindingContext as ApplianceSettingsPageViewModel)?.ToggleOpenWindowCommand.Execute(e.Value);
    }
}
