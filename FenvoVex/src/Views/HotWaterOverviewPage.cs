namespace FenvoVex.Views;

using FenvoVex.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HotWaterOverviewPage : BaseContentPage
{
    /// <summary>
    /// Builds the page from its compiled XAML layout and binds it to the injected view model.
    /// </summary>
    public HotWaterOverviewPage(HotWaterOverviewPageViewModel viewModel)
    {
        // InitializeComponent is generated from the XAML and must run before any named element is
        // accessed.
        this.InitializeComponent();
        BindingContext = viewModel;
    }
}
