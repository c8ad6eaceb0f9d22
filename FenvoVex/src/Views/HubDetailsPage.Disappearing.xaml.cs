/*
 * Disposes the page's view model when the page disappears.
 */
using Acr.UserDialogs;
using FenvoVex.Helper;
using FenvoVex.Localization.Texts;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Handlers;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HubDetailsPage : BaseContentPage
{
	/// <summary>
	/// The as-cast with ?. skips disposal, without throwing, when the binding context is null or
	/// not a HubDetailsPageViewModel.
	/// </summary>
	private void HubDetailsPage_DisappearingEvent(object sender, EventArgs e)
	{
		(this.BindingContext as HubDetailsPageViewModel)?.Dispose();
	}
}
