/*
 * Initializes the dialog and gives its view model a callback that closes the dialog with a given
 * result.
 */
namespace FenvoVex.Views.Dialogs;

public partial class DialogDeleteAccount
{
    public DialogDeleteAccount()
    {
        InitializeComponent();

        // With any other binding context, or none, no close callback is set.
        if (BindingContext is ViewModels.Dialogs.DialogDeleteAccountViewModel dialogDeleteAccountViewModel)
        {
            dialogDeleteAccountViewModel.ClosePopupAction = async (param) =>
            {
                await this.CloseAsync(param);
            };
        }
    }
}
