/*
 * Loads the XAML-defined popup and connects its view model so it can initialize and close the
 * popup.
 */
using CommunityToolkit.Maui.Views;
using FenvoVex.ViewModels.Dialogs;

namespace FenvoVex.Views.Dialogs;

public partial class DialogAddAppliance : Popup
{
    public DialogAddAppliance()
	{
		InitializeComponent();

		if (BindingContext is DialogAddApplianceViewModel viewModel)
		{
			viewModel.OnNavigatedTo();
			// Invoking this delegate closes the popup with the given result.
			viewModel.ClosePopupAction = async (result) =>
			{
				await CloseAsync(result!);
			};
		}
	}
}
