/*
 * Builds the page from its XAML and makes the constructor-supplied view model its binding source.
 */
using CommunityToolkit.Maui.Converters;
using FenvoVex.Common.Effects;
using FenvoVex.Converters;
using FenvoVex.Resx;
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

public partial class AddEditSchedulePeriodHpHwc : BaseContentPage
{
	public AddEditSchedulePeriodHpHwc(AddEditSchedulePeriodHpHwcViewModel vm)
	{
		InitializeComponent();
		// XAML bindings without their own source resolve against this view model.
		BindingContext = vm;
	}
}
