/*
 * A view model for the no-internet popup. It passes the navigation service to the base class and
 * also keeps its own reference to it, set once in the constructor.
 */
using Prism.Navigation;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// PopupNoInternetViewModel
    /// 
    /// </summary>
    ///<seealso cref="FenvoVex.ViewModels.BaseViewModel" />
    public class PopupNoInternetViewModel : BaseViewModel
    {
        private INavigationService _navigationService { get; }

        public PopupNoInternetViewModel(INavigationService navigationService)
            : base(navigationService)
        {
            _navigationService = navigationService;
        }
    }
}
