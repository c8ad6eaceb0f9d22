namespace FenvoVex.Views;

/// <summary>
/// View of the Heat Pump HWC settings page.
/// </summary>
public partial class HeatPumpHwcSettingsPage : BaseContentPage
{
	// Elements the code-built InitializeComponent creates and keeps.
	private StackLayout mainLayout;
	private Label lblScheduleTitle;
	private Label lblSchedulesDetails;
	private Label lblHygieneTitle;
	private Label lblHygieneDetails;
}
