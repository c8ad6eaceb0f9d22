/*
 * Backs a notification context menu popup. It takes an optional alreadyRead flag when opened. When
 * an item is tapped, it closes itself by going back with a notificationContextResult code for More
 * Info, Mark As Read or Delete. The base class CanNavigate flag is cleared while the back
 * navigation is awaited and restored in finally, so taps made while the popup is closing are
 * ignored.
 */
namespace FenvoVex.ViewModels
{
    using Common.Constants;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogNotificationOptionsViewModel : BaseViewModel
    {
        #region - Public Properties -

        /// <summary>
        /// Returns the id of the context item that was tapped
        /// </summary>
        public ICommand ContextItemTappedCommand { get; set; }

        private bool _AlreadyRead;

        /// <summary>
        /// Stays false unless the opener passes an alreadyRead parameter.
        /// </summary>
        public bool AlreadyRead
        {
            get
            {
                return _AlreadyRead;
            }
            set
            {
                SetProperty(ref _AlreadyRead, value);
            }
        }


        #endregion - Public Properties -

        #region - Constructors -

        public DialogNotificationOptionsViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
        }

        /// <summary>
        /// Only a present alreadyRead key changes the flag, so opening without it keeps the default
        /// of false.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("alreadyRead"))
                AlreadyRead = parameters.GetValue<bool>("alreadyRead");
        }

        #endregion - Constructors -
        #region - Private Helpers -

        /// <summary>
        /// Tapping a menu entry closes the popup and hands the chosen action back to the page that
        /// opened it.
        /// </summary>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            // A tap while an earlier back navigation is still awaited finds CanNavigate false and
            // is ignored.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The command parameter is the menu index, either as a boxed number or as a
                    // numeric string such as "1", which Convert.ToInt32 also accepts.
                    int tappedItem = Convert.ToInt32(obj);

                    NavigationParameters parms = null;

                    // Index 0 maps to Open, 1 to MarkAsRead and 2 to Delete; any other index
                    // leaves parms null, and it is passed to GoBackAsync as it is.
                    switch (tappedItem)
                    {
                        case 0: // More Info
                            parms = new NavigationParameters
                            {
                                {"notificationContextResult", NotificationContextResultCodes.Open }
                            };
                            break;
                        case 1: // Mark As Read
                            parms = new NavigationParameters
                            {
                                {"notificationContextResult", NotificationContextResultCodes.MarkAsRead }
                            };
                            break;
                        case 2: // Delete
                            parms = new NavigationParameters
                            {
                                {"notificationContextResult", NotificationContextResultCodes.Delete }
                            };
                            break;
                    }

                    // The opener reads the chosen code from the notificationContextResult
                    // parameter when this page is popped.
                    await NavigationService.GoBackAsync(parms);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion - Private Helpers -
    }
}
