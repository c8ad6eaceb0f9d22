namespace FenvoVex.Views;

using FenvoVex.Model;
using FenvoVex.Panels.Generated;
using FenvoVex.ViewModels;
using FenvoVex.WalkThroughs;
using Syncfusion.Maui.Carousel;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ApplianceOverviewPage : BaseContentPage
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ApplianceOverviewPage"/> class.
	/// </summary>
	public ApplianceOverviewPage()
	{
		this.InitializeComponent();
		this.BindingContextChanged += this.ApplianceOverviewPage_BindingContextChanged;
		// installerPanel and the name and add-appliance frames get this.ViewModel at construction;
		// SetViewModel later replaces the page's BindingContext, so whether they follow it depends
		// on how ViewModel is resolved.
		this.installerPanel.BindingContext = this.ViewModel;
		this.menuButton.Clicked += this.MenuButtonClicked;
		this.setNameFrame.BindingContext = this.ViewModel;
		this.installerPanel.CloseInstallerMode += this.InstallerPanel_CloseInstallerMode;
		// Closing the set-name panel reuses the installer-mode close handler, so both hide through
		// HideInstallerModePanelView.
		this.CloseSetName += this.InstallerPanel_CloseInstallerMode;
		this.carousel.SelectionChanged += this.Carousel_SelectionChanged;
		this.addNewApplainceFrame.BindingContext = this.ViewModel;
	}

	/// <summary>
	/// Sets the view model instance. If set to null, a new instance will be used.
	/// </summary>
	/// <param name="viewModel">View model instance.</param>
	public void SetViewModel(ApplianceOverviewPageViewModel viewModel = null)
	{
		this.BindingContext = viewModel ?? new ApplianceOverviewPageViewModel(this.Navigation);
		this.ViewModel.CarouselView = this.carousel;
		this.ViewModel.ApplianceList = ApplianceList.Create();
	}

	/// <summary>
	/// invoke when close button from installer needed popup closed.
	/// </summary>
	/// <param name="sender">sender.</param>
	/// <param name="e">e.</param>
	private async void InstallerPanel_CloseInstallerMode(object sender, EventArgs e)
	{
		await this.HideInstallerModePanelView();
	}

	/// <summary>
	/// Carousel_SelectionChanged method.
	/// </summary>
	/// <param name="sender">Appliance.</param>
	/// <param name="e">Index Value.</param>
	private void Carousel_SelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		this.ViewModel.UpdateApplianceListUsingJson();
		// The bounds check skips the name copy when the refreshed list is shorter than the
		// carousel index, and nothing is copied when no appliance is selected.
		if (e.Index < this.ViewModel.ApplianceList.Count && this.ViewModel.SelectedAppliance != null)
		{
			this.ViewModel.SelectedAppliance.FriendlyName = this.ViewModel.ApplianceList[e.Index].FriendlyName;
		}

		// A selection change ends any pull-to-refresh indicator still showing.
		if (this.ViewModel.IsRefreshing == true)
		{
			this.ViewModel.IsRefreshing = false;
		}
	}
}
