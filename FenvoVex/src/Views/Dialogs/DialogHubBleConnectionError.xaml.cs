/*
 * Shows a connection-error popup and hands its view model a way to close it with a result.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs;

public partial class DialogHubBleConnectionError : Popup
{
    public DialogHubBleConnectionError()
    {
        InitializeComponent();

        // Must follow InitializeComponent; any other context type leaves the view model unable to
        // close the popup.
        if (this.BindingContext is DialogApplianceConnectionErrorViewModel epvm)
        {
            epvm.ClosePopupAction = async (param) => await CloseAsync(param);
        }
    }
}
