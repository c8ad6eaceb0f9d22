/*
 * Supplies a blank placeholder row for the service test detail page: a custom cell holding an
 * empty, padded, light-grey stack layout 68 units tall.
 */
using FenvoVex.Controls;
using FenvoVex.Models;
using FenvoVex.Services;
using FenvoVex.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Syncfusion.Maui.Charts;
using VerticalStackLayout = Microsoft.Maui.Controls.VerticalStackLayout;
using Grid = Microsoft.Maui.Controls.Grid;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ServiceTestDetail : BaseContentPage
{
	/// <summary>
	/// Each call constructs a fresh cell and layout, and nothing is cached between calls.
	/// </summary>
	private static object LoadDataTemplate() =>
			new CustomViewCell()
				{
					View = new StackLayout
					{
						HeightRequest = 68,
						Padding = new Thickness(16, 0, 16, 0),
						BackgroundColor = Color.FromRgb(242, 242, 246),
						VerticalOptions = LayoutOptions.FillAndExpand
					}
				};
}
