/*
 * Shows a message popup by passing the given config and a close callback to its binding context
 * view model.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Model.Common;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs;

public partial class MessageDialog : Popup
{
    public MessageDialog(DialogConfig config)
    {
        InitializeComponent();

        // Runs after InitializeComponent; if the binding context is another type, the config and
        // close callback are never assigned.
        if (BindingContext is MessageDialogViewModel vm)
        {
            vm.DialogConfig = config;
            vm.ClosePopupAction = async () => await CloseAsync();
        }
    }
}
