/*
 * Backs a popup that shows a Notification and turns the user's choice into a
 * NotificationPopupResult passed to ClosePopupAction. The possible results are Cancel, Delete, and
 * AcceptInvite or RejectInvite from the invitation buttons. Notification and ShowInvitationButtons
 * are bindable values that the opener fills in; this class never sets them. The three commands
 * share CanNavigate, so taps made while a close is being awaited are ignored. Each command logs
 * and swallows exceptions from the close.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs
{
    public class DialogNotificationViewModel : ObservableObject
    {
        /// <summary>
        /// Each command passes exactly one NotificationPopupResult member. The opener decides what
        /// to do with it, for example deleting the notification on Delete.
        /// </summary>
        public Func<NotificationPopupResult?, System.Threading.Tasks.Task> ClosePopupAction;

        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private ICommand _invitationButtonTappedCommand;

        public ICommand InvitationButtonTappedCommand
        {
            get { return _invitationButtonTappedCommand; }
            set
            {
                if (Equals(_invitationButtonTappedCommand, value)) return;
                _invitationButtonTappedCommand = value;
                OnPropertyChanged(nameof(InvitationButtonTappedCommand));
            }
        }

        private ICommand _closeAndDeleteCommand;

        public ICommand CloseAndDeleteCommand
        {
            get { return _closeAndDeleteCommand; }
            set
            {
                if (Equals(_closeAndDeleteCommand, value)) return;
                _closeAndDeleteCommand = value;
                OnPropertyChanged(nameof(CloseAndDeleteCommand));
            }
        }

        private Notification _notification;

        public Notification Notification
        {
            get { return _notification; }
            set
            {
                if (Equals(_notification, value)) return;
                _notification = value;
                OnPropertyChanged(nameof(Notification));
            }
        }

        /// <summary>
        /// Lets the view show the accept and reject buttons only for invitation notifications. The
        /// value comes from outside this class.
        /// </summary>
        private bool _showInvitationButtons;

        public bool ShowInvitationButtons
        {
            get => _showInvitationButtons;
            set
            {
                if (_showInvitationButtons == value)
                    return;

                _showInvitationButtons = value;
                OnPropertyChanged();
            }
        }

        private bool canNavigate = true;

        public bool CanNavigate
        {
            get => canNavigate;
            set
            {
                if (canNavigate == value)
                    return;

                canNavigate = value;
                OnPropertyChanged();
            }
        }

        public DialogNotificationViewModel()
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            InvitationButtonTappedCommand = new Command(ExecuteInvitationButtonTappedCommand);
            CloseAndDeleteCommand = new Command(ExecuteCloseAndDeleteCommand);
        }

        /// <summary>
        /// async void is needed because Command cannot await. The catch keeps a failed close from
        /// escaping as an unhandled exception.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent("User has pressed the cancel button.");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"Navigating back from {nameof(DialogNotificationViewModel)}");
                    await ClosePopupAction?.Invoke(NotificationPopupResult.Cancel);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Reports Delete, which tells the opener to remove the notification as well as close the
        /// popup.
        /// </summary>
        private async void ExecuteCloseAndDeleteCommand(object obj)
        {
            Logger.LogEvent("Executing ExecuteCloseAndDeleteCommand.");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await ClosePopupAction?.Invoke(NotificationPopupResult.Delete);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Unlike the other commands, this one logs only after the guard is passed, so ignored
        /// repeat taps leave no log line.
        /// </summary>
        private async void ExecuteInvitationButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The view's CommandParameter picks the result. A null parameter makes
                    // ToString throw NullReferenceException, which the catch below logs.
                    var invitationType = obj.ToString();

                    Logger.LogEvent($"User has pressed the {invitationType} invitation button");

                    // The match is ordinal and case-sensitive. For example, "accept" or any other
                    // text matches no case, so nothing is closed and only the log line above is
                    // written.
                    switch (invitationType)
                    {
                        case "Accept":
                            await ClosePopupAction?.Invoke(NotificationPopupResult.AcceptInvite);
                            break;
                        case "Reject":
                            await ClosePopupAction?.Invoke(NotificationPopupResult.RejectInvite);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
