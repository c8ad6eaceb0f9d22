/*
 * Backs a context menu popup for a hub in the service engineer's list. Whether the release option
 * is enabled comes from App.CurrentHubInServiceMode, unless the opener overrides it. Tapping an
 * item closes the popup by going back with a serviceHubContextResult code for Hub Settings,
 * Release Hub, Test Hub or Cancel. The base class CanNavigate flag is cleared during the back
 * navigation, so repeated taps start only one.
 */
namespace FenvoVex.ViewModels
{
    using Common.Constants;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogServiceHubContextViewModel : BaseViewModel
    {
        #region - Public Properties -

        /// <summary>
        /// Returns the id of the context item that was tapped
        /// </summary>
        public ICommand ContextItemTappedCommand { get; set; }





        /// <summary>
        /// Read once, when the view model is created, as the negation of
        /// App.CurrentHubInServiceMode; release is disabled while the current hub is in service
        /// mode.
        /// </summary>
        private bool _CanReleaseHub = !App.CurrentHubInServiceMode;

        public bool CanReleaseHub
        {
            get
            {
                return _CanReleaseHub;
            }
            set
            {
                SetProperty(ref _CanReleaseHub, value);
            }
        }


        #endregion - Public Properties -

        #region - Constructors -

        public DialogServiceHubContextViewModel(INavigationService navigationService) : base(navigationService)
        {
            ContextItemTappedCommand = new Command(ExecuteContextItemTappedCommand);
        }

        /// <summary>
        /// A canReleaseHub parameter, when present, replaces the default taken from App.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            if (parameters.ContainsKey("canReleaseHub"))
                CanReleaseHub = parameters.GetValue<bool>("canReleaseHub");
        }

        #endregion - Constructors -
        #region - Private Helpers -

        /// <summary>
        /// Turns the tapped menu index into a result code and returns it to the opener.
        /// </summary>
        private async void ExecuteContextItemTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Accepts the index as a boxed number or a numeric string such as "3".
                    int tappedItem = Convert.ToInt32(obj);

                    NavigationParameters parms = null;

                    // Indexes 0 to 3 map to HubSettings, ReleaseHub, TestHub and Cancel, so Cancel
                    // also returns a code. Any other index leaves parms null, and it is passed to
                    // GoBackAsync as it is.
                    switch (tappedItem)
                    {
                        case 0: // Hub Settings
                            parms = new NavigationParameters
                            {
                                {"serviceHubContextResult", ServiceHubContextResultCodes.HubSettings }
                            };
                            break;
                        case 1: // Release Hub
                            parms = new NavigationParameters
                            {
                                {"serviceHubContextResult", ServiceHubContextResultCodes.ReleaseHub }
                            };
                            break;
                        case 2: // Test Hub
                            parms = new NavigationParameters
                            {
                                {"serviceHubContextResult", ServiceHubContextResultCodes.TestHub }
                            };
                            break;
                        case 3: // Cancel
                            parms = new NavigationParameters
                            {
                                {"serviceHubContextResult", ServiceHubContextResultCodes.Cancel }
                            };
                            break;

                    }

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
