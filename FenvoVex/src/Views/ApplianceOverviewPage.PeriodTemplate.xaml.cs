/*
 * Builds a row template for Period items, where each row is a three-column grid of labels bound to
 * the period's formatted start time, end time and temperature.
 */
using CommunityToolkit.Maui.Markup;
using FenvoVex.Model;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.TabView;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace FenvoVex.Views
{
	public partial class ApplianceOverviewPage : BaseContentPage
	{
		/// <summary>
		/// The factory lambda runs each time the template is instantiated, so every row gets its
		/// own Grid; the two Star columns share the leftover width equally, and the Auto column
		/// fits the temperature text.
		/// </summary>
		private static DataTemplate CreatePeriodTemplate() => new(() => new Grid
		{
			ColumnDefinitions = Columns.Define(Star, Star, Auto),
			Children =
			{
				new Label()
					.Column(0)
					.Bind(Label.TextProperty,
						getter: static (Period period) => period.FormattedStartTime,
						setter: static (Period period, string value) => period.FormattedStartTime = value),
				new Label()
					.Column(1)
					.Bind(Label.TextProperty,
						getter: static (Period period) => period.FormattedEndTime),
				new Label()
					.Column(2)
					.Bind(Label.TextProperty,
						getter: static (Period period) => period.FormattedTemperatureString)
			}
		});
	}
}
