/*
 * Runs a three-step wizard for adding a hub over LAN. Three visibility flags select the step
 * shown, and every transition here sets all three so only one step is visible at a time. Next
 * moves forward and Back moves backward. On the last step, Next checks the hub connection in a
 * popup, then either continues to naming or offers recovery choices. Query parameters supply the
 * hub id and may open info cards first. Each command shares the inherited CanNavigate flag so only
 * one navigation runs at a time.
 */
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// View model for the LAN add-hub page. Navigation and popups go through the services passed to
    /// the base class.
    /// </summary>
    public class AddHubLanPageViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        /// <summary>
        /// Set only from the "hubId" query parameter, so it stays null if none was ever supplied.
        /// It is written into log lines and forwarded to the AddEditHubBLE page.
        /// </summary>
        private string _hubId;
        private ICommand _closeCommand;
        private ICommand _nextCommand;
        private ICommand _helpInternetLightIsRedCommand;
        /// <summary>
        /// Starts true so the page opens on step 1, with steps 2 and 3 hidden.
        /// </summary>
        private bool _isStep1Visible = true;
        private bool _isStep2Visible;
        private bool _isStep3Visible;

        /// <summary>
        /// The commands are created once here. Their setters still raise change notifications if a
        /// command is replaced later.
        /// </summary>
        public AddHubLanPageViewModel(INavigationService navigationService, IPopupService popupService, DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;

            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            HelpInternetLightIsRedCommand = new Command(ExecuteHelpInternetLightIsRedCommand);
        }
        #region Commands

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                // Skips the notification when the same command instance is assigned again, so
                // bindings are not refreshed for no change.
                if (Equals(_closeCommand, value))
                    return;

                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public ICommand NextCommand
        {
            get => _nextCommand;
            set
            {
                if (Equals(_nextCommand, value))
                    return;

                _nextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }

        public ICommand HelpInternetLightIsRedCommand
        {
            get => _helpInternetLightIsRedCommand;
            set
            {
                if (Equals(_helpInternetLightIsRedCommand, value))
                    return;

                _helpInternetLightIsRedCommand = value;
                OnPropertyChanged(nameof(HelpInternetLightIsRedCommand));
            }
        }

        #endregion Commands

        #region Properties

        public bool IsStep1Visible
        {
            get => _isStep1Visible;
            set
            {
                // Raises IsStep1Visible only on a real change. For example, setting it to false
                // while it is already false does nothing.
                if(_isStep1Visible == value)
                    return;

                _isStep1Visible = value;
                OnPropertyChanged(nameof(IsStep1Visible));
            }
        }

        public bool IsStep2Visible
        {
            get => _isStep2Visible;
            set
            {
                if(_isStep2Visible == value)
                    return;

                _isStep2Visible = value;
                OnPropertyChanged(nameof(IsStep2Visible));
            }
        }

        public bool IsStep3Visible
        {
            get => _isStep3Visible;
            set
            {
                if(_isStep3Visible == value)
                    return;

                _isStep3Visible = value;
                OnPropertyChanged(nameof(IsStep3Visible));
            }
        }
        #endregion Properties

        #region Overridden Methods

        /// <summary>
        /// Async void, so nothing awaits this method. Every failure is caught and logged here
        /// instead of reaching the caller.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object?> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                // A missing key leaves any earlier _hubId in place rather than clearing it.
                if (parameters.ContainsKey("hubId"))
                {
                    _hubId = parameters.GetValue<string>("hubId");
                }

                if (parameters.ContainsKey("displayInfo"))
                {
                    var displayInfo = parameters.GetValue<bool>("displayInfo");
                    // The info cards are pushed on top of this page, so going back from them
                    // returns to the wizard.
                    if (displayInfo)
                    {
                        var param = new Dictionary<string, object?>
                        {
                            { "cardsList", InfoCardLists.AddHubInfoCards }
                        };

                        Logger.LogEvent("Navigating to InfoCardPageViewModel Info card type: AddHubInfoCards.", this);
                        await NavigationService.NavigateAsync("InfoCardPage", param, animate: true);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Runs after success or failure. The entries are removed, so this dictionary
                // cannot feed the same hub id or info-card request in again.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Walks the wizard backward one step: step 3 goes to 2, and step 2 goes to 1. Only a back
        /// press on step 1 leaves the page.
        /// </summary>
        public override async void ExecuteBackCommandAsync(object? obj)
        {
            Logger.LogEvent($"User has pressed the back button. HubId: {_hubId}", this);
            // Acts as a reentrancy guard. A second press while an await is pending finds
            // CanNavigate false and does nothing. The finally block restores it even after an
            // exception.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (IsStep3Visible)
                    {
                        Logger.LogEvent($"Displaying step 2 to the user. HubId: {_hubId}", this);

                        IsStep3Visible = false;
                        IsStep2Visible = true;
                        IsStep1Visible = false;
                    }
                    else if (IsStep2Visible)
                    {
                        Logger.LogEvent($"Displaying step 1 to the user. HubId: {_hubId}", this);

                        IsStep2Visible = false;
                        IsStep1Visible = true;
                        IsStep3Visible = false;
                    }
                    else if (IsStep1Visible)
                    {
                        Logger.LogEvent($"Navigating back from AddHubLanPageViewModel. HubId: {_hubId}", this);

                        await NavigationService.GoBackAsync();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        #endregion  Overridden Methods

        #region Command Methods

        /// <summary>
        /// Asks for confirmation before abandoning the flow. "No" has no action, so it only
        /// dismisses the dialog. "Yes" discards the cached request and returns to the root page on
        /// the hubs tab.
        /// </summary>
        private async void ExecuteCloseCommand(object? obj)
        {
            Logger.LogEvent($"User has pressed the close button.  HubId: {_hubId}", this);
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureCancelAddHubDetail);
                    var confirmCancelButtons = new List<ButtonConfig> {
                        new ButtonConfig { Text = LanguageResources.No },
                        new ButtonConfig { Text = LanguageResources.Yes, ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                            {
                                Logger.LogEvent($"User has canceled adding hub. HubId: {_hubId}", this);

                                // Removes every AddHubRequest object from Akavache's in-memory
                                // cache, dropping whatever has been gathered for this hub so far.
                                // It runs before navigation, so the root page never sees the
                                // partial request.
                                await BlobCache.InMemory.InvalidateAllObjects<AddHubRequest>();

                                Logger.LogEvent($"Going back to root", this);

                                // Passes the tab index as an int, because the receiving page reads
                                // "selectedTab" from an object-valued dictionary.
                                await NavigationService.GoBackToRootAsync(new Dictionary<string, object?> { { "selectedTab", (int)HubTabs.Hubs } });
                            }
                        }
                    };
                    confirmCancelDialog.Buttons = confirmCancelButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The command parameter names the step the user is finishing. Step1 shows step 2, and
        /// Step2 shows step 3. Step3 performs the connection check. Any other text matches no case
        /// and leaves the wizard unchanged.
        /// </summary>
        private async void ExecuteNextCommand(object? obj)
        {
            Logger.LogEvent($"User has pressed the next button.  HubId: {_hubId}", this);
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var commandParam = obj.ToString();
                    switch (commandParam)
                    {
                        case "Step1":
                            Logger.LogEvent($"Displaying step 2 to the user. HubId: {_hubId}", this);
                            IsStep1Visible = false;
                            IsStep2Visible = true;
                            IsStep3Visible = false;
                            break;

                        case "Step2":
                            Logger.LogEvent($"Displaying step 3 to the user HubId: {_hubId}", this);
                            IsStep1Visible = false;
                            IsStep2Visible = false;
                            IsStep3Visible = true;
                            break;

                        case "Step3":
                            // Shows the connecting dialog in CheckIfHubConnected mode and casts
                            // whatever it returns to the connect result type.
                            var connectionResult = (ConnectToHubPopupResult?)await _popupService.ShowPopupAsync(new DialogConnectingToHub(EConnectToHubDialogType.CheckIfHubConnected));
                            // Returning here still runs the finally block below, so CanNavigate is
                            // restored and the user can press Next again.
                            if(connectionResult == null)
                            {
                                //this should not occur.  However if a result is not returned from popup we will just return
                                return;
                            }

                            // Only ConnectionSucceeded counts as success. Every other result value
                            // falls through to the network error dialog.
                            if (connectionResult.Result == EConnectToHubResult.ConnectionSucceeded)
                            {
                                Logger.LogEvent($"Connection to hub was successful. Hub Id: {_hubId}", this);

                                var param = new Dictionary<string, object?>
                                {
                                    { "loadFromCache", true }
                                };
                                // Opens the naming page with "loadFromCache" set to true.
                                await NavigationService.NavigateAsync("AddHubName", param, animate: true);
                            }
                            else
                            {
                                // The whole result object is written into the log message, not
                                // only its Result field.
                                Logger.LogEvent($"Connection to hub was unsuccessful. ConnectionResult: {connectionResult}  Hub Id: {_hubId}", this);

                                var dialogConfig = new DialogConfig(LanguageResources.NetworkError, LanguageResources.NetworkErrorDetail);
                                dialogConfig.Image = "adv";

                                // Offers three choices. The first goes back one page so the user
                                // can pick another connection mode. The second opens the advanced
                                // page with this hub id and the AddHubLan page type. "Try Again"
                                // has no action, so it only closes the dialog and leaves step 3
                                // showing for another Next press.
                                var buttons = new List<ButtonConfig>
                                {
                                    new ButtonConfig
                                    {
                                        Text = LanguageResources.ChangeConnectionModeUppercase,
                                        ButtonAction = async () =>
                                        {
                                            Logger.LogEvent($"Going back so user can change connection mode. HubId: {_hubId}", this);
                                            await NavigationService.GoBackAsync();
                                        }
                                    },
                                    new ButtonConfig
                                    {
                                        Text = LanguageResources.SkipToLanAdvancedOption,
                                        ButtonAction = async () =>
                                        {
                                            var param = new Dictionary<string, object?>
                                            {
                                                { "pageType", AddEditHubBLEPageType.AddHubLan },
                                                { "hubId", _hubId }
                                            };
                                            // Uses the _hubId current when the button is pressed,
                                            // not when the dialog was built, because the lambda
                                            // captures the field.
                                            await NavigationService.NavigateAsync("AddEditHubBLE", param, animate: true);
                                        }
                                    },
                                    new ButtonConfig
                                    {
                                        Text = LanguageResources.TryAgain,
                                        ButtonStyle = EButtonStyleType.Primary
                                    }
                                };
                                dialogConfig.Buttons = buttons;
                                await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(dialogConfig));
                            }
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Opens the info-card page with the help cards for a red LAN light. It is guarded by
        /// CanNavigate the same way as the other commands.
        /// </summary>
        private async void ExecuteHelpInternetLightIsRedCommand(object? obj)
        {
            Logger.LogEvent($"User pressed 'Help internet light is red'. HubId: {_hubId}", this);
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object?>
                    {
                        { "cardsList", InfoCardLists.HelpLanRedLight }
                    };

                    Logger.LogEvent("Navigating to InfoCardPageViewModel Info card type: HelpLanRedLight.", this);
                    await NavigationService.NavigateAsync("InfoCardPage", param, animate: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
                finally
                {
                    // Re-enabled even if navigation throws, so a failed attempt does not lock
                    // every button on the page.
                    CanNavigate = true;
                }
            }
        }

        #endregion Command Methods

    }
}
