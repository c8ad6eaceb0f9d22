namespace FenvoVex.Views;

using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using FenvoVex.Communication;
using Syncfusion.Maui.Carousel;
using FenvoVex.Resources.Localization;
using Syncfusion.Maui.TabView;
using System.Reactive.Linq;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HotWaterOverviewPage : BaseContentPage
{
    /// <summary>
    /// Builds the page from its compiled XAML layout; named elements are only usable after this
    /// call.
    /// </summary>
    public HotWaterOverviewPage()
    {
        // InitializeComponent is generated from the XAML and must run before any named element is
        // accessed.
        this.InitializeComponent();
    }
}
