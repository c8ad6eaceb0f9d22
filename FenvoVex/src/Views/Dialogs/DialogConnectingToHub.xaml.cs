/*
 * Popup that passes its dialog type and optional network settings to its view model, then gives
 * that view model a callback for closing the popup with a result.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using System.Diagnostics.CodeAnalysis;

namespace FenvoVex.Views.Dialogs;

[SuppressMessage("Usage", "CA2000:Elemente richtig verwerfen", Justification = "<Ausstehend>")]
public partial class DialogConnectingToHub : Popup
{
    public DialogConnectingToHub(EConnectToHubDialogType connectToHubDialogType, HubNetworkSettings networkSettings = null)
    {
        InitializeComponent();

        // If the binding context is any other type, the view model is not set up and no close
        // callback is attached.
        if (BindingContext is ViewModels.Dialogs.DialogConnectingToHubViewModel cvm)
        {
            cvm.OnNavigatedTo(connectToHubDialogType, networkSettings);
            // The view model's argument becomes the popup's result.
            cvm.ClosePopupAction = async param =>
            {
                await this.CloseAsync(param);
            };
        }
    }
}
