/*
 * View model for one step of adding a hub. It reads the hub id from the navigation query
 * parameters and offers two commands. Take ownership moves on to the "AddHubSelectConnection"
 * page. Close asks for confirmation, then discards the cached add-hub request and goes back. Both
 * commands share the base class CanNavigate flag, so presses that arrive while a navigation or
 * dialog is in progress are ignored.
 */
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Input;

namespace FenvoVex.ViewModels
{
    public class AddHubTakeOwnershipViewModel : BaseViewModel
    {
        #region Fields

        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set only from the "hubId" query parameter and used here only in log messages; while it
        /// is null, concatenation logs nothing after the label.
        /// </summary>
        private string _hubId;

        #endregion Fields

        #region Properties

        public ICommand CloseCommand
        {
            get
            {
                return _closeCommand;
            }
            set
            {
                // Reassigning the same command instance raises no change notification.
                if (Equals(_closeCommand, value))
                    return;

                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public ICommand TakeOwnershipCommand
        {
            get
            {
                return _takeOwnershipCommand;
            }
            set
            {
                if (Equals(_takeOwnershipCommand, value))
                    return;

                _takeOwnershipCommand = value;
                OnPropertyChanged(nameof(TakeOwnershipCommand));
            }
        }

        #endregion Properties

        #region Constructors

        public AddHubTakeOwnershipViewModel(INavigationService navigationService, IPopupService popupService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            CloseCommand = new Command(ExecuteCloseCommand);
            TakeOwnershipCommand = new Command(ExecuteTakeOwnershipCommand);
        }

        #endregion Constructors

        #region Public Methods

        public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                // When the key is absent, any id from an earlier call is kept.
                if (parameters.ContainsKey("hubId"))
                {
                    _hubId = parameters.GetValue<string>("hubId");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Runs in finally, so the dictionary is emptied whether or not reading the id
                // threw.
                parameters.Clear();
            }
        }

        #endregion Public Methods

        #region Private Methods

        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button. Hub Id: " + _hubId);
            // Guard flag: it is cleared before any await, so a second press during the dialog
            // finds it false and does nothing.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DialogConfig confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureCancelAddHubDetail);
                    List<ButtonConfig> confirmCancelButtons = new List<ButtonConfig>();
                    // The "No" button has no action, so choosing it changes nothing.
                    confirmCancelButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.No,
                    });
                    confirmCancelButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.Yes,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = async () =>
                        {
                            // The Yes action sets the flag itself rather than relying on the outer
                            // method's state, which its own finally may already have reset.
                            CanNavigate = false;
                            try
                            {
                                Logger.LogEvent("User has canceled adding hub.");
                                // Removes every AddHubRequest held in the in-memory cache,
                                // dropping data gathered earlier in the add-hub flow before
                                // leaving.
                                await BlobCache.InMemory.InvalidateAllObjects<AddHubRequest>();
                                Logger.LogEvent("Navigating back from AddHubTakeOwnershipViewModel. Hub Id: " + _hubId);
                                await NavigationService.GoBackAsync();
                            }
                            finally
                            {
                                // Restored even if invalidation or navigation throws; the
                                // exception itself is not caught here.
                                CanNavigate = true;
                            }
                        }

                }
                    );
                    confirmCancelDialog.Buttons = confirmCancelButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
                }
                finally
                {
                    // Re-enables navigation once ShowPopupAsync returns, whatever the popup's
                    // outcome.
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteTakeOwnershipCommand(object obj)
        {
            Logger.LogEvent("User has pressed the take ownership button. Hub Id: " + _hubId);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Navigation is by route name; being an async void handler, errors are caught
                    // and logged below instead of escaping to the caller.
                    await NavigationService.NavigateAsync("AddHubSelectConnection");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                finally
                {
                    // Always re-enabled, so a failed navigation does not leave both commands
                    // blocked.
                    CanNavigate = true;
                }
            }
        }

        #endregion Private Methods

        #region Private Fields

        /// <summary>
        /// Backing fields for the command properties, assigned once in the constructor through the
        /// notifying setters.
        /// </summary>
        private ICommand _closeCommand;
        private ICommand _takeOwnershipCommand;

        #endregion Private Fields
    }
}
