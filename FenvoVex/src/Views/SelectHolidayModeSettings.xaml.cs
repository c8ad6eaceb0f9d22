/*
 * Builds a MAUI page from its XAML markup and binds it to the holiday-mode settings view model
 * passed to the constructor.
 */
using FenvoVex.Controls;
using FenvoVex.Resx;
using FenvoVex.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;

using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Inputs;

namespace FenvoVex.Views;

public partial class SelectHolidayModeSettings : BaseContentPage
{

	public SelectHolidayModeSettings(SelectHolidayModeSettingsViewModel vm)
	{
		InitializeComponent();
        // Runs after InitializeComponent, so the bindings declared in markup already exist and
        // resolve against this view model.
        BindingContext = vm;
	}
}
