/*
 * Shows one notification in a popup: the constructor gives the notification to the view model that
 * the XAML creates, and gives it a callback that closes the popup with a result.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Views;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.ViewModels.Dialogs;
namespace FenvoVex.Views.Dialogs;
public partial class DialogNotification : Popup
{
public DialogNotification( Notification notification )
{
InitializeComponent();
// The view model only exists after InitializeComponent has run; if the binding context is another
// type, nothing is set up.
if ( base.BindingContext is DialogNotificationViewModel vm )
{
vm.Notification = notification;

            // The invitation buttons are only visible for hub invitations
            vm.ShowInvitationButtons = vm.Notification.NotificationType == NotificationType.HubInvitation;

            // Lets the view model close the popup and pass popupResult out without holding a
            // reference to this view.
            vm.ClosePopupAction = async (popupResult) =>
            {
                await CloseAsync(popupResult);
            };
        }
    }
}
