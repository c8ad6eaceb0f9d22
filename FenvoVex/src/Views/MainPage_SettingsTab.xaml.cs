/*
 * Code-behind for a settings tab that lays out its XAML-defined content vertically.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace FenvoVex.Views;

public partial class MainPage_SettingsTab : StackLayout
{
	public MainPage_SettingsTab()
	{
		// Builds the XAML children; named elements are null until this runs.
		InitializeComponent();
	}
}
