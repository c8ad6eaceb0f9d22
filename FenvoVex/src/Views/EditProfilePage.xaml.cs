/*
 * Shows the profile-editing screen bound to an injected view model and routes the hardware back
 * button through that view model's command.
 */
using FenvoVex.Resx;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class EditProfilePage : BaseContentPage
{
    public EditProfilePage(EditProfilePageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override bool OnBackButtonPressed()
    {
        if (BindingContext is EditProfilePageViewModel vm)
        {
            vm.NavigateBackToSettingsCommand.Execute(null);
        }

        // Returning true marks the press handled, so the default back navigation does not also
        // run.
        return true;
    }
}
