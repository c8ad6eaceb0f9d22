/*
 * Runs the sign-in/sign-up screen. The sign-in command makes sure a country is cached, asking
 * through a picker if it is not. It then clears any earlier MSAL session and cached data, signs in
 * interactively and syncs the account through UpdateUserInfo, which stores the user, hubs and
 * feature toggles and reads the minimum app version. The returned user's status and terms flag
 * decide what happens next: register for notifications, start background prefetches and navigate
 * through DoNavigation, or show a dialog and sign out. Every user-triggered handler shares the
 * base-class CanNavigate flag, returning at once while it is cleared and restoring it in finally.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.Identity.Client;
using System.Windows.Input;
using Syncfusion.Maui.Calendar;
using FenvoVex.Common.Util;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using FenvoVex.MsalClient;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Storage;
using FenvoVex.Model.Common;
using FenvoVex.Views.Dialogs;
using FenvoVex.Resx;
using CommunityToolkit.Mvvm.Messaging;
using Akavache;
using System.Reactive.Linq;


namespace FenvoVex.ViewModels
{
    public class LoginSignupViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private readonly IFeatureTogglesService _featureTogglesService;
        /// <summary>
        /// Set only by UpdateUserInfo. If fetching or parsing fails, the field keeps its earlier
        /// value, which is null on first use, and then DoNavigation skips the version check.
        /// </summary>
        private System.Version _minAppVersion;
        private ICommand _userSignInSignUpCommand;
        private ICommand _infoCardsCommand;
        private ICommand _needHelpCommand;

        public LoginSignupViewModel(
            INavigationService navigationService,
            IPopupService popupService,
            IAPIService apiService,
            DialogMessages dialogMessages,
            IFeatureTogglesService featureTogglesService) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;
            _featureTogglesService = featureTogglesService;

            _apiService = apiService;
            // Each command wraps an async void handler that catches its own exceptions, so
            // failures are logged or shown as dialogs instead of escaping to the UI thread.
            NeedHelpCommand = new Command(ExecuteNeedHelpCommand);
            UserSignInSignUpCommand = new Command(ExecuteUserSignInSignUpCommand);
            InfoCardsCommand = new Command(ExecuteInfoCardsCommand);

            // Defaults to showing the environment overlay whenever no preference is stored, for
            // example after SignOut clears all preferences. PrefetchFeatureToggleData later writes
            // the stored value from a toggle.
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
        }


        public ICommand UserSignInSignUpCommand
        {
            get => _userSignInSignUpCommand;
            set
            {
                // Assigning the same instance again raises no PropertyChanged. The same pattern is
                // used by the other two command properties.
                if (Equals(_userSignInSignUpCommand, value)) return;
                _userSignInSignUpCommand = value;
                OnPropertyChanged(nameof(UserSignInSignUpCommand));
            }
        }


        public ICommand InfoCardsCommand
        {
            get => _infoCardsCommand;
            set
            {
                if (Equals(_infoCardsCommand, value)) return;
                _infoCardsCommand = value;
                OnPropertyChanged(nameof(InfoCardsCommand));
            }
        }


        public ICommand NeedHelpCommand
        {
            get => _needHelpCommand;
            set
            {
                if (Equals(_needHelpCommand, value)) return;
                _needHelpCommand = value;
                OnPropertyChanged(nameof(NeedHelpCommand));
            }
        }

        /// <summary>
        /// Syncs the freshly authenticated account with the backend and persists the result. The ID
        /// token is parsed before the API call. The user is cached before the optional sections,
        /// and a null hubs or toggles section is simply skipped. The caller reads role and status
        /// from the returned user.
        /// </summary>
        public async Task<User> UpdateUserInfo(AuthenticationResult ar)
        {
            Logger.LogEvent($"Executing UpdateUserInfo", this);
            Authentication.ParseIdToken(ar.IdToken);

            Logger.LogEvent("Calling Api to login user.", this);
            // The whole authentication result is sent. A response without a user sets
            // CurrentUserId to null and still caches that null user.
            var response = await _apiService.SyncUserDetails(ar);

            ((App)Application.Current).CurrentUserId = response.User?.Id;
            Logger.LogEvent("Storing current user details to local storage", this);
            await Authentication.UpdateUserInCache(response.User);
            Logger.LogEvent("Local storage updated successfully", this);

            // send logging/data toggles
            await Analytics.SetEnabledAsync(response.User?.AgreedToLogging ?? true);
            // Crash reporting follows the same flag as analytics above. A null user or a null flag
            // counts as agreement, so only an explicit false turns both off.
            await Crashes.SetEnabledAsync(response.User?.AgreedToLogging ?? true);

            if (response.Hubs != null)
            {
                Logger.LogEvent("Storing current user hub details to local storage", this);
                // Hubs go into the LocalMachine cache under the "Hubs" key, which the sign-in flow
                // cleared just before signing in.
                await BlobCache.LocalMachine.InsertObject("Hubs", response.Hubs);
                Logger.LogEvent("Local storage updated successfully.", this);
            }

            if (response.FeatureToggles != null)
            {
                Logger.LogEvent("Adding feature toggles", this);
                await _featureTogglesService.UpdateWithToggles(response.FeatureToggles);
                Logger.LogEvent("Feature toggles added to local storage successfully.", this);
            }

            // A failed version fetch or parse is logged and swallowed so sign-in still completes.
            // For example, "3.1" parses but "3" or "3.x" makes System.Version throw.
            try
            {
                Logger.LogEvent("Calling Api to get minimum app version.", this);
                var minVersionString = await _apiService.GetMinimumAppVersionByMobileAppName();
                _minAppVersion = new System.Version(minVersionString);
                Logger.LogEvent($"Successfully received minimum app version. Version: {_minAppVersion}.", this);
                
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }

            return response.User;
        }


        /// <summary>
        /// Checks for and then gets device id to send to Apns - to register device in order
        /// to receive notifications
        /// </summary>
        public async Task RegisterForNotifications()
        {
            Logger.LogEvent("Executing RegisterForNotifications", this);

            try
            {
                try
                {
                    // Reads the user back from the cache rather than taking it as a parameter, so
                    // it relies on UpdateUserInfo having stored it. An empty or whitespace Id
                    // registers nothing.
                    User currentUser = await Authentication.GetUserFromCache();

                    if (!string.IsNullOrWhiteSpace(currentUser.Id))
                    {
                        (App.Current as App).SubscribeToMessageCenterMessages();

                        Logger.LogEvent("Calling dependancy service to register for notifications", this);
                        // Message-center subscription happens first, then platform-specific push
                        // registration; both are skipped for users without an Id.
                        PartialMethods.NotificationHelper.RegisterForPushNotifications();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Method executed when user pressed on the info button
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteInfoCardsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the info card button", this);

            // Guard against double taps: while another handler holds CanNavigate false, this
            // returns without logging beyond the tap event.
            if (!CanNavigate) return;

            CanNavigate = false;

            try
            {
                // The navigation target receives the intro card list under the "cardsList" key.
                var param = new Dictionary<string, object>
                {
                    {"cardsList", InfoCardLists.IntroCards}
                };
                Logger.LogEvent("Navigating to InfoCardPageViewModel" +
                                        $" Info card type: {InfoCardLists.IntroCards}.", this);
                await NavigationService.NavigateAsync("InfoCardPage", param, true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Restored in finally so a failed navigation does not leave every button disabled.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Method executed when user pressed on the sign in sign up button
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteUserSignInSignUpCommand(object obj)
        {

            Logger.LogEvent("User has pressed the sign in sign up button", this);

            if (!CanNavigate) return;

            CanNavigate = false;

            try
            {
                IsBusy = true;
                // A cached country whose Name is null or empty counts as missing and triggers the
                // automatic picker.
                var currentCountryInCache = await FenvoVex.Common.Util.Authentication.GetUserCountryFromCache();

                if (string.IsNullOrEmpty(currentCountryInCache?.Name))
                {
                    currentCountryInCache = null;
                    var countryResult = await FenvoVex.Common.Util.Authentication.GetUserCountryFromCache();
                    var country = countryResult;

                    DialogCountryPicker? dialog = new DialogCountryPicker(FenvoVex.Common.Constants.eSelectCountryMode.AutoPopup,
                                              country);

                    // A dismissed picker yields null, which leaves the cache unchanged; sign-in
                    // continues either way.
                    var userCountry = (CountryListItem)(await _popupService.ShowPopupAsync(dialog));
                    if (userCountry != null)
                    {
                        await Common.Util.Authentication.UpdateUserCountryInCache(userCountry);
                    }
                }

                // The earlier MSAL session, every LocalMachine entry and the CurrentUser entry in
                // the separate UserAccount cache are all cleared before the new sign-in. That way
                // nothing from a previous account remains when UpdateUserInfo repopulates them.
                await PublicClientSingleton.Instance.SignOutAsync();
                await BlobCache.LocalMachine.InvalidateAll();
                await BlobCache.UserAccount.Invalidate("CurrentUser");

                // Interactive sign-in. If the user cancels, MSAL throws, and the exception is
                // handled by the catch blocks below rather than here.
                var userContext = await PublicClientSingleton.Instance.SignInAsync();
                var currentUser = await UpdateUserInfo(userContext.AuthenticationResult);
                (Application.Current as App).UserIsService = currentUser.UserRole == "Service";

                // IsActive is an int matched against UserStatus values. Any other number throws,
                // and the general catch reports it and signs out.
                switch (currentUser.IsActive)
                {
                    case (int)UserStatus.Active:
                        Logger.LogEvent($"User status: {UserStatus.Active}", this);

                        // Order matters here: notifications need the cached user, and the
                        // prefetches run in the background, so DoNavigation starts without waiting
                        // for them.
                        if (currentUser.TermsAccepted)
                        {
                            await RegisterForNotifications();
                            PrefetchData();
                            PrefetchFeatureToggleData();
                            await DoNavigation();
                        }
                        else
                        {
                            Logger.LogEvent("User has not yet accepted terms - show terms popup", this);

                            var accepted =
                                await _popupService.ShowPopupAsync(new DialogMessageTerms());

                            // The popup result is treated as a bool. True repeats the accepted
                            // path above, while false signs the user out without navigating.
                            if ((bool)accepted)
                            {
                                IsBusy = true;
                                await RegisterForNotifications();
                                PrefetchData();
                                PrefetchFeatureToggleData();
                                await DoNavigation();
                            }
                            else
                            {
                                Logger.LogEvent("User rejected terms - signing out", this);

                                await SignOut();
                            }
                        }

                        break;
                    case (int)UserStatus.Blocked:

                        Logger.LogEvent($"User status: {UserStatus.Blocked}", this);

                        // Either button closes the dialog. Contact support also opens the support
                        // page in the browser, and the user is signed out afterwards whichever
                        // button was chosen.
                        var contextDialogConfigBlocked = new DialogConfig();
                        contextDialogConfigBlocked.Title = LanguageResources.AccountBlocked;
                        contextDialogConfigBlocked.Detail = LanguageResources.AccountBlockedDetail;

                        contextDialogConfigBlocked.Image = "gr_pop_error";
                        
                        var dialogItemsBlocked = new List<ButtonConfig>
                            {
                                new ButtonConfig
                                {
                                    Text = LanguageResources.ContactSupport,
                                    ButtonAction = async () =>
                                    {
                                       await Browser.OpenAsync(new Uri("https://support.example/iot/Contact"));
                                    }
                                },
                                new ButtonConfig{ Text = LanguageResources.TryAgainUppercase}
                            };

                        contextDialogConfigBlocked.Buttons = dialogItemsBlocked;


                        await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(contextDialogConfigBlocked));
                        await SignOut();
                        break;
                    default:
                        Logger.LogEvent($"User status: Invalid", this);
                        throw new Exception($"User status not valid: {currentUser.IsActive}");
                }
            }
            catch (SystemBrowserNotAvailableException)
            {
                // Raised when no system browser is available for the interactive sign-in; the user
                // gets a specific message and the half-finished session is cleared.
                Logger.LogEvent("User does not have browser with custom tabs - so popup",
                    this);

                await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingInNoSystemBrowser);
                await SignOut();
            }
            catch (Exception ex)
            {
                // The inline comment marks this error code as the password-reset request. It is
                // detected in the message text, and after a 500 ms pause the reset flow runs; that
                // flow's finally clears IsBusy.
                if (ex.Message.Contains("AADB2C90118")) //password reset
                {
                    await Task.Delay(500);
                    await OnPasswordReset();
                }
                else if ((ex as MsalException)?.ErrorCode != "authentication_canceled"
                    && (ex as MsalException)?.ErrorCode != "access_denied")
                {
                    // Also reached by non-MSAL exceptions, because their null ErrorCode differs
                    // from both strings. For example, the invalid-status exception above ends
                    // here, gets logged, shows the generic error and signs out.
                    Logger.LogException(ex, this);
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorLoggingIn);
                    await SignOut();
                }
                else
                {
                    // A cancelled or denied sign-in is treated as the user backing out: no dialog
                    // and no sign-out, only the busy indicator is cleared.
                    IsBusy = false;
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Method executed when user pressed on the 'need help' button.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteNeedHelpCommand(object obj)
        {
            if (!CanNavigate) return;

            CanNavigate = false;

            try
            {
                // Builds the help menu in display order: change country first, then the phone and
                // password options when allowed, then contact support last.
                var contextDialogConfig = new DialogConfig();
                List<ButtonConfig> dialogItems = new List<ButtonConfig>();

                // Add the 'Change country' context button
                dialogItems.Add(new ButtonConfig
                {
                    Text = LanguageResources.ChangeCountry, ButtonAction = async () =>
                    {
                        // The currently cached country, possibly null, is passed to the picker in
                        // manual mode; a null result means nothing was chosen and the cache stays
                        // as it is.
                        var currentCountryInCache =
                            await FenvoVex.Common.Util.Authentication.GetUserCountryFromCache();
                        var countryResult =
                            (CountryListItem)await _popupService.ShowPopupAsync(new DialogCountryPicker(FenvoVex.Common.Constants.eSelectCountryMode.ManualPopup, currentCountryInCache));

                        if (countryResult != null)
                        {
                            await FenvoVex.Common.Util.Authentication.UpdateUserCountryInCache(countryResult);
                        }

                    }
                });
                
                // Accounts limited to social login get no phone-number or password-reset options,
                // because those flows belong to the local-account policies.
                if (!((App)Application.Current).SocialLoginOnly)
                {
                    dialogItems.Add(new ButtonConfig
                    {
                        Text = LanguageResources.ChangePhoneNumber, ButtonAction = async () => { await ChangePhoneNumber(); }
                    });

                    dialogItems.Add(new ButtonConfig
                    {
                        Text = LanguageResources.ForgotPassword, ButtonAction = async () => { await OnPasswordReset(); }
                    });
                }

                dialogItems.Add(new ButtonConfig
                {
                    Text = LanguageResources.ContactSupportContext, ButtonAction = async () => await ContactUs()
                });

                contextDialogConfig.Buttons = dialogItems;

                await _popupService.ShowPopupAsync(new ContextDialog(contextDialogConfig));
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

        /// <summary>
        /// With a known minimum, compares it against the installed version. For example, installed
        /// "1.4.0" against minimum "1.5" compares minor 4 &lt; 5 and goes to UpdateAppPage.
        /// Installed "1.5.0" against "1.5" is not lower, because the missing build part of "1.5"
        /// counts as below 0.
        /// </summary>
        private async Task DoNavigation()
        {
            Logger.LogEvent("Executing DoNavigation", this);

            if (_minAppVersion != null && new System.Version(AppInfo.VersionString) < _minAppVersion)
            {
                await NavigationService.NavigateAsync("//UpdateAppPage", null, true);
            }
            else
            {
                // UserIsService was set from the "Service" role during sign-in; both main routes
                // open on tab 0.
                if (((App)Application.Current).UserIsService)
                {
                    await NavigationService.NavigateAsync("//MainPageService", new Dictionary<string, object>
                    {
                        { "selectedTab", 0 }
                    }, true);
                }
                else
                {
                    await NavigationService.NavigateAsync("//MainPage", new Dictionary<string, object>
                    {
                        { "selectedTab", 0 }
                    }, true);
                }
            }
        }

        private async Task SignOut()
        {
            Logger.LogEvent("Executing SignOut", this);
            try
            {
                IsBusy = false;

                // Clears every stored preference, including the overlay setting, so the
                // constructor's default of true applies again.
                Preferences.Clear();

                try
                {
                    // Failures from the MSAL sign-out are ignored so the cache invalidation below
                    // still runs.
                    await PublicClientSingleton.Instance.SignOutAsync();
                }
                catch
                {
                    // ignored
                }

                BlobCache.LocalMachine.InvalidateAll();
                BlobCache.UserAccount.Invalidate("CurrentUser");
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Starts the password-reset flow. Errors are logged, and IsBusy is cleared in finally so a
        /// spinner started by the sign-in flow stops.
        /// </summary>
        private async Task OnPasswordReset()
        {
            Logger.LogEvent("Executing OnPasswordReset", this);
            try
            {
                await PublicClientSingleton.Instance.ResetPasswordAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);

            }
            finally
            {
                IsBusy = false;
            }
        }



        /// <summary>
        /// Same shape as OnPasswordReset for the phone-number reset flow, but errors are discarded
        /// without logging.
        /// </summary>
        private async Task OnPhoneNumberReset()
        {
            try
            {
                await PublicClientSingleton.Instance.ResetPhoneNumberAsync();
            }
            catch
            {
                // ignored
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Guarded wrapper around OnPasswordReset using the shared CanNavigate flag.
        /// </summary>
        private async void ForgotPassword()
        {
            if (!CanNavigate) return;

            CanNavigate = false;
            try
            {
                await OnPasswordReset();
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

        /// <summary>
        /// Guarded wrapper around OnPhoneNumberReset; a call while CanNavigate is false does
        /// nothing.
        /// </summary>
        private async Task ChangePhoneNumber()
        {
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                await OnPhoneNumberReset();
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

        /// <summary>
        /// Opens the support page; a browser failure is logged and the guard is still restored.
        /// </summary>
        private async Task ContactUs()
        {
            if (!CanNavigate) return;

            CanNavigate = false;

            try
            {
                Logger.LogEvent("User selected contact us button", this);
                await Browser.OpenAsync(new Uri("https://support.example/iot/Contact"));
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

        private void PrefetchData()
        {
            Logger.LogEvent("Executing PrefetchData", this);
            // Fire-and-forget: the task is not awaited, so the caller moves on to navigation while
            // this runs in the background. Failures are only logged and leave the cache without
            // these entries.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    var cache = BlobCache.LocalMachine;

                    // Get all users who are in a role which could have hubs registered
                    var allUsers = await _apiService.GetAllUsersForHubs();

                    // Users who may have hubs are cached under "HubUsers" for later screens to
                    // read without another API call.
                    await cache.InsertObject("HubUsers", allUsers);

                    var notificationList = await _apiService.GetNotifications();

                    ((App)Application.Current).CheckForNotificiations();

                    // Sorted newest first by CreatedOn. For example, items created at 10 and 20
                    // are stored as 20, then 10.
                    var notifications = notificationList.OrderByDescending(item => item.CreatedOn);
                    await BlobCache.LocalMachine.InsertObject("Notifications", notifications.ToList());
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
            });
        }

        private void PrefetchFeatureToggleData()
        {
            Logger.LogEvent("Executing PrefetchFeatureToggleData", this);
            // Runs in the background like PrefetchData. Toggles are refreshed before any status is
            // read, so the values below come from the latest fetch.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await _featureTogglesService.RefreshAsync();

                    var status = await _featureTogglesService.GetStatusAsync("HideEnvironmentOverlay");

                    // An Unknown status leaves the stored preference and the overlay as they are.
                    if (status != EToggleStatus.Unknown)
                    {
                        // The toggle hides the overlay, so Active stores false for
                        // ShowEnvironmentOverlay. The message carries the same value so open
                        // screens update at once, not only on next construction.
                        var hide = status == EToggleStatus.Active;
                        Preferences.Set("ShowEnvironmentOverlay", !hide);
                        WeakReferenceMessenger.Default.Send(
                            new MessengerTypes.ShowHideEnvironmentMessage(!hide));
                    }

                    status = await _featureTogglesService.GetStatusAsync("ConnectionStateByTelem");

                    if (status != EToggleStatus.Unknown)
                    {
                        // Stores true only when the toggle is Active; Inactive stores false, and
                        // Unknown keeps any earlier value.
                        Preferences.Set("ShowConnectionStateByTelem", status == EToggleStatus.Active);
                    }

                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
            });
        }
    }
}
