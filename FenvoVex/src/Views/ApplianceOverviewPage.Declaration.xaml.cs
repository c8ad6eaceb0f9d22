using FenvoVex.ViewModels;
using FenvoVex.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplianceOverviewPage : BaseContentPage
    {
    }
}
