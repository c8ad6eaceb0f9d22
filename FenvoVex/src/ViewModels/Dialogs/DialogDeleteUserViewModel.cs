/*
 * Backs a confirmation popup for removing a hub user's access. The view binds CancelCommand and
 * RemoveAccessCommand, and each hands the user's choice back to whoever opened the popup through
 * ClosePopupAction: false for cancel, true for remove. HubUser supplies the hub and user ids
 * written into every log line, and DetailText holds display text. Both commands share the
 * CanNavigate flag, so taps made while a close is being awaited are ignored. The opener assigns
 * ClosePopupAction; this class never sets it.
 */
using System;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels.Dialogs
{
    public class DialogDeleteUserViewModel : ObservableObject
    {
        /// <summary>
        /// Only false (cancel) and true (remove access) are passed from here. The returned task is
        /// awaited, so the guard stays down until the opener finishes closing.
        /// </summary>
        public Func<bool?, System.Threading.Tasks.Task> ClosePopupAction;


        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
            set
            {
                // Reassigning the same command object raises no PropertyChanged, so bindings are
                // not refreshed for nothing.
                if (Equals(_cancelCommand, value)) return;
                _cancelCommand = value;
                OnPropertyChanged(nameof(CancelCommand));
            }
        }

        private ICommand _removeAccessCommand;

        public ICommand RemoveAccessCommand
        {
            get { return _removeAccessCommand; }
            set
            {
                if (Equals(_removeAccessCommand, value)) return;
                _removeAccessCommand = value;
                OnPropertyChanged(nameof(RemoveAccessCommand));
            }
        }


        private HubUser _hubUser;

        public HubUser HubUser
        {
            get { return _hubUser; }
            set
            {
                if (Equals(_hubUser, value)) return;
                _hubUser = value;
                OnPropertyChanged(nameof(HubUser));
            }
        }

        private string _detailText;

        public string DetailText
        {
            get { return _detailText; }
            set
            {
                if (string.Equals(_detailText, value, StringComparison.Ordinal)) return;
                _detailText = value;
                OnPropertyChanged(nameof(DetailText));
            }
        }

        /// <summary>
        /// Starts true so the first tap is accepted. It is cleared for the length of one close,
        /// then restored.
        /// </summary>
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

        public DialogDeleteUserViewModel()
        {
            CancelCommand = new Command(ExecuteCancelCommand);
            RemoveAccessCommand = new Command(ExecuteRemoveAccessCommand);
        }

        /// <summary>
        /// This is async void because Command cannot await its delegate, so any exception from the
        /// close must be caught here. The catch logs it instead of letting it escape.
        /// </summary>
        private async void ExecuteCancelCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed on the cancel button. Hub Id: {HubUser?.HubId} User Id: {HubUser?.UserId}");

            // A second tap while the guard is down still writes the log line above, but it does
            // not close the popup a second time.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent($"Navigating back from {nameof(DialogDeleteUserViewModel)}. Hub Id: {HubUser?.HubId} User Id: {HubUser?.UserId}");
                    await ClosePopupAction?.Invoke(false);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Restored after both success and a logged failure, so the buttons respond
                    // again if the popup stays open.
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Same flow as cancel, but it reports true so the opener goes on with removing access.
        /// </summary>
        private async void ExecuteRemoveAccessCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed on the remove access button. Hub Id: {HubUser?.HubId} User Id: {HubUser?.UserId}");

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    Logger.LogEvent(
                        $"Navigating back from {nameof(DialogDeleteUserViewModel)}. Hub Id: {HubUser?.HubId} User Id: {HubUser?.UserId}");
                    await ClosePopupAction?.Invoke(true);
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
