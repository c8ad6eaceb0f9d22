/*
 * Declares the parameterless constructor for a compiled XAML content page that takes part in Prism
 * navigation through INavigationAware.
 */
using System.Reactive.Linq;
using FenvoVex.Services;
using FenvoVex.ViewModels;
using Prism.Navigation;
using Syncfusion.SfChart.XForms;
using TimeZoneConverter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnergyUsageReportPage : ContentPage, INavigationAware
    {
        /// <summary>
        /// The body runs no statements, so constructing the page performs no setup here.
        /// </summary>
        public EnergyUsageReportPage()
        {
        }
    }
}
