/*
 * Builds a Xamarin.Forms page from its compiled XAML layout and hides the navigation bar.
 */
using FenvoVex.AppSettings;
using FenvoVex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenvoVex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HubsPage : ContentPage
    {
        public HubsPage()
        {
            InitializeComponent();

            // This takes effect only when the page is hosted in a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
