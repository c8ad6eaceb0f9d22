/*
 * Backs a popup that shows one notification passed in by the opener. For hub invitations it also
 * offers Accept and Reject buttons. Each of its three commands closes the popup by going back.
 * Cancel returns no result, while delete, accept and reject return a NotificationPopupResult under
 * the notificationPopupResult key. Every command uses the same CanNavigate guard, and any
 * exception is logged rather than rethrown, so a failed navigation leaves the popup open and
 * usable.
 */
namespace FenvoVex.ViewModels
{
    using Common.Constants;
    using Common.Utils;
    using Model;
    using Prism.Navigation;
    using System;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogNotificationViewModel : BaseViewModel
    {
        #region - Public Properties -

        /// <summary>
        /// Closes the popup without doing anything
        /// </summary>
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Returns the button selected when showing invitation buttons
        /// </summary>
        public ICommand InvitationButtonTappedCommand { get; set; }

        /// <summary>
        /// Closes the popup and returns a request to delete the selected notification
        /// </summary>
        public ICommand CloseAndDeleteCommand { get; set; }

        /// <summary>
        /// Filled from the notification navigation parameter before the page appears; it stays null
        /// if the opener omits that key.
        /// </summary>
        private Notification _Notification;

        /// <summary>
        /// The notification item
        /// </summary>
        public Notification Notification
        {
            get
            {
                return _Notification;
            }
            set
            {
                SetProperty(ref _Notification, value);
            }
        }

        /// <summary>
        /// Derived from the notification type in OnNavigatingTo; the XAML binds to it to decide
        /// whether the invitation buttons appear.
        /// </summary>
        private bool _ShowInvitationButtons;

        /// <summary>
        /// True if the Accept and Reject buttons should be shown
        /// </summary>
        public bool ShowInvitationButtons
        {
            get
            {
                return _ShowInvitationButtons;
            }
            set
            {
                SetProperty(ref _ShowInvitationButtons, value);
            }
        }


        #endregion - Public Properties -

        #region - Constructors -

        public DialogNotificationViewModel(INavigationService navigationService) : base(navigationService)
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            InvitationButtonTappedCommand = new Command(ExecuteInvitationButtonTappedCommand);
            CloseAndDeleteCommand = new Command(ExecuteCloseAndDeleteCommand);
        }

        /// <summary>
        /// Reads the notification and decides from its type whether this is an invitation.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("notification"))
                {
                    Notification = parameters.GetValue<Notification>("notification");
                    // True only for NotificationType.HubInvitation; every other type hides the
                    // Accept and Reject buttons.
                    ShowInvitationButtons = (Notification.NotificationType == NotificationType.HubInvitation);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatingTo", typeof(DialogNotificationViewModel).ToString());
            }
        }

        #endregion - Constructors -
        #region - Private Helpers -

        /// <summary>
        /// Goes back with no parameters, so the opener receives no notificationPopupResult and
        /// should treat the popup as dismissed.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            if (CanNavigate)
            {
                // Cleared before the await and restored in finally, so repeated taps during the
                // back navigation start no second one.
                CanNavigate = false;
                try
                {
                    await NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCancelCommand", typeof(DialogNotificationViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Closes the popup and asks the opener to delete the notification by returning
        /// NotificationPopupResult.Delete.
        /// </summary>
        private async void ExecuteCloseAndDeleteCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    NavigationParameters prm = new NavigationParameters
                    {
                        {"notificationPopupResult", NotificationPopupResult.Delete }
                    };
                    await NavigationService.GoBackAsync(prm);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCloseAndDeleteCommand", typeof(DialogNotificationViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter names the tapped button, and the exact text decides which
        /// invitation answer is returned.
        /// </summary>
        private async void ExecuteInvitationButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // A null parameter makes ToString throw; the exception is caught and logged,
                    // and the popup stays open.
                    string buttonTapped = obj.ToString();

                    NavigationParameters prm;
                    // The comparison is exact and case-sensitive: "Accept" returns AcceptInvite,
                    // "Reject" returns RejectInvite, and any other text, such as "accept",
                    // navigates nowhere.
                    if (buttonTapped == "Accept")
                    {
                        prm = new NavigationParameters
                        {
                            {"notificationPopupResult", NotificationPopupResult.AcceptInvite }
                        };
                        await NavigationService.GoBackAsync(prm);
                    }
                    else if (buttonTapped == "Reject")
                    {
                        prm = new NavigationParameters
                        {
                            {"notificationPopupResult", NotificationPopupResult.RejectInvite }
                        };
                        await NavigationService.GoBackAsync(prm);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteInvitationButtonTappedCommand", typeof(DialogNotificationViewModel).ToString());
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
