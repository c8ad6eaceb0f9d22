/*
 * Builds the page's XAML-defined controls, then uses the view model passed to the constructor as
 * the page's binding source.
 */
using FenvoVex.ViewModels;
using Microsoft.Maui.Layouts;

namespace FenvoVex.Views;

public partial class SelectBoostModeSettings : BaseContentPage
{
	public SelectBoostModeSettings(SelectBoostModeSettingsViewModel vm)
	{
		InitializeComponent();
		BindingContext = vm;
    }
}
