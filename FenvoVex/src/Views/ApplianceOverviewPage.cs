using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Carousel;
using FenvoVex.Model;


namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceOverviewPage : BaseContentPage
    {
    }
}
