/*
 * View model for the hubs navigation page; it only passes the navigation service to its base.
 */
using Prism.Navigation;

namespace FenvoVex.ViewModels
{
    public class HubsNavigationPageViewModel : BaseViewModel
    {
        public HubsNavigationPageViewModel(INavigationService navigationService)
            : base(navigationService)
        {
        }
    }
}
