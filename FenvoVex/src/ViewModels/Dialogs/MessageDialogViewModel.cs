/*
 * View model for a message popup that holds a dialog configuration and body text for binding and
 * exposes two commands. When an action button is pressed, the press is logged, ClosePopupAction is
 * awaited if one is set, and then the button's own ButtonAction is awaited. Cancel logs the press
 * and only closes the popup. The host assigns ClosePopupAction; while it is null, neither command
 * closes anything. Each property setter raises a change notification only when the new value
 * differs from the stored one.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Model.Common;
using Microsoft.Maui.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace FenvoVex.ViewModels.Dialogs
{
    public class MessageDialogViewModel : ObservableObject
    {
        /// <summary>
        /// Public field, not a property, so assigning it raises no change notification.
        /// </summary>
        public Func<Task> ClosePopupAction;

        private DialogConfig dialogConfig;
        private string text;
        private ICommand actionSelectedCommand;
        private ICommand cancelCommand;

        /// <inheritdoc />
        public MessageDialogViewModel()
        {
            // The ButtonConfig argument comes from the command parameter supplied by the binding.
            ActionSelectedCommand = new Command<ButtonConfig>(async (selected) => await ExecuteActionSelected(selected));
            CancelCommand = new Command(ExecuteCancelCommand);
        }

        public DialogConfig DialogConfig
        {
            get => this.dialogConfig;
            set
            {
                if (Equals(this.dialogConfig, value))
                {
                    return;
                }

                this.dialogConfig = value;
                this.OnPropertyChanged(nameof(this.DialogConfig));
            }
        }

        public string Text
        {
            get => this.text;
            set
            {
                // Two nulls count as equal, so setting null again raises nothing.
                if (string.Equals(this.text, value))
                {
                    return;
                }

                this.text = value;
                this.OnPropertyChanged(nameof(this.Text));
            }
        }

        public ICommand ActionSelectedCommand
        {
            get => this.actionSelectedCommand;
            // Private setter; the constructor assigns it once.
            private set
            {
                if (Equals(this.actionSelectedCommand, value))
                {
                    return;
                }

                this.actionSelectedCommand = value;
                this.OnPropertyChanged(nameof(this.ActionSelectedCommand));
            }
        }

        public ICommand CancelCommand
        {
            get => this.cancelCommand;
            private set
            {
                if (Equals(this.cancelCommand, value))
                {
                    return;
                }

                this.cancelCommand = value;
                this.OnPropertyChanged(nameof(this.CancelCommand));
            }
        }

        /// <summary>
        /// Called when the action bottom in the popup is selected.
        /// </summary>
        /// <param name="selected">
        /// The selected action
        /// </param>
        private async Task ExecuteActionSelected(ButtonConfig selected)
        {
            try
            {
                Logger.LogEvent($"User pressed button - {selected?.Text}.", this);
                // Closing happens before the button's action, so the action runs after the popup
                // has been dismissed.
                if (this.ClosePopupAction != null)
                {
                    await this.ClosePopupAction.Invoke();
                }

                // A null button or a button without an action just closes the popup.
                if (selected?.ButtonAction != null)
                {
                    await selected.ButtonAction.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Exceptions from closing or from the button action are logged here and do not
                // leave the command.
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// The cancel command was selected.
        /// </summary>
        /// <param name="obj">
        /// The command.
        /// </param>
        private async void ExecuteCancelCommand(object obj)
        {
            // The command parameter is ignored, and no button action runs on this path.
            Logger.LogEvent("User pressed the cancel button.", this);
            if (this.ClosePopupAction != null)
            {
                await this.ClosePopupAction.Invoke();
            }
        }
    }
}
