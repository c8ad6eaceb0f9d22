/*
 * Builds a popup whose view model gets a hub user, detail text formatted from that user's names,
 * and a callback that closes the popup.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Resx;
using FenvoVex.ViewModels.Dialogs;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views.Dialogs;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DialogTransferOwnership : Popup
{
    public DialogTransferOwnership(Model.HubUser hubUser)
    {
        InitializeComponent();

        // This only runs after InitializeComponent; if the binding context isn't this view model
        // type, nothing is set.
        if (BindingContext is DialogTransferOwnershipViewModel viewModel)
        {
            viewModel.HubUser = hubUser;
            viewModel.DetailText = string.Format(LanguageResources.TransferOwnershipDetail,
                viewModel.HubUser.FullName, viewModel.HubUser.HubFriendlyName);
            // This lets the view model close the popup and pass a result back through CloseAsync.
            viewModel.ClosePopupAction = async param => await CloseAsync(param);
        }
    }
}
