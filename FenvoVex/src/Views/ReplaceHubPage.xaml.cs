/*
 * Builds the page from compiled markup and binds it to the given view model.
 */
#pragma warning disable CS8669

using FenvoVex.Controls;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Syncfusion.Maui.Buttons;
using Syncfusion.Maui.Core;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ReplaceHubPage : BaseContentPage
{
	public ReplaceHubPage(ReplaceHubPageViewModel vm)
	{
		InitializeComponent();
		// Child elements inherit this context.
		BindingContext = vm;
	}
}
