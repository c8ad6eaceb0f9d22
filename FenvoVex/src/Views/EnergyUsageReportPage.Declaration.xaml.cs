using FenvoVex.Controls;
using FenvoVex.Models;
using FenvoVex.ViewModels;
using Prism.Navigation;
using Syncfusion.SfChart.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnergyUsageReportPage : ContentPage, INavigationAware
    {
    }
}
