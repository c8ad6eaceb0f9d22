/*
 * Builds the page's XAML, then binds the page to a view model obtained from the resolver.
 */
using FenvoVex.ViewModels;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeatPumpHwcOverviewPage : BaseContentPage
{
	public HeatPumpHwcOverviewPage()
	{
		InitializeComponent();

		var heatPumpHwcOverviewResolver = Resolver.Resolve<HeatPumpHwcOverviewPageViewModel>();
		// When the resolver returns null, the binding context is left unchanged.
		if (heatPumpHwcOverviewResolver != null)
		{
			BindingContext = heatPumpHwcOverviewResolver;
		}
	}
    
}
