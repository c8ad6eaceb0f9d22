using FenvoVex.GridItems.Detailed;
using FenvoVex.GridItems.Overview;
using FenvoVex.GridItems.Overview.Sg;
using FenvoVex.Helper;
using FenvoVex.Models;
using FenvoVex.ViewModels;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using Syncfusion.Maui.Core;

namespace FenvoVex.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class HeatPumpHwcOverviewPage : BaseContentPage
{

}
