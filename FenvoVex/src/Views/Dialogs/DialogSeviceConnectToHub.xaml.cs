/*
 * Creates a popup that passes the hub id and pin to its view model and lets that view model close
 * the popup with a result.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.Model;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs;

public partial class DialogServiceConnectToHub : Popup
{
	public DialogServiceConnectToHub(string hubId, string pin)
	{
		InitializeComponent();

		// Skipped unless the binding context is this view model, leaving the arguments unused and
		// no close action set.
		if(BindingContext is DialogServiceConnectToHubViewModel vm ) {
			vm.OnNavigatedTo(hubId, pin);
            vm.ClosePopupAction = async (ServiceConnectToHubPopupResult param) => {
                await CloseAsync(param);
            };
		}

    }
}
