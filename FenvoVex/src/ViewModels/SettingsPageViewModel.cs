/*
 * Backs the settings tab: each time the tab becomes active it reloads the cached user and
 * temperature choice from Akavache's local cache into bindable display strings. Sign-out and
 * account deletion are two-step. A command shows a confirmation dialog, and OnNavigatedTo later
 * receives a "message" parameter whose title and result decide whether SignOut or DeleteAccount
 * runs. Profile editing and password change open interactive authentication flows, and profile
 * edits are written back to both the display and the cache. Most commands share the base
 * CanNavigate flag as a guard against re-entry, and each restores it in a finally block.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.DependancyService;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using FFImageLoading;
using FFImageLoading.Transformations;
using FFImageLoading.Work;
using FenvoVex.Resx;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    /// <summary>
    /// SettingsPageViewModel
    ///  
    /// </summary>
    /// <seealso cref="FenvoVex.ViewModels.BaseViewModel" />
    public class SettingsPageViewModel : TabBaseViewModel
    {
        #region -- Private members --

        /// <summary>
        /// Dialog definitions whose titles OnNavigatedTo compares against to tell which dialog has
        /// returned.
        /// </summary>
        private readonly FenvoVex.Common.Constants.DialogMessages _dialogMessages;
        /// <summary>
        /// Used for fetching user details after a profile edit and for the account deletion
        /// request.
        /// </summary>
        private readonly IAPIService _apiService;
        /// <summary>
        /// Display fields, filled by HandleIsActiveTrue and updated after a successful profile
        /// edit.
        /// </summary>
        private string _usersName;
        private string _usersEmail;
        private string _usersInitials;
        /// <summary>
        /// Holds display text such as "Celsius °C", not the stored integer setting.
        /// </summary>
        private string _temperatureUnit;
        #endregion

        #region -- Public properties --

        /// <summary>
        /// Gets or sets the sign out command.
        /// 
        /// </summary>
        public ICommand SignOutCommand { get; set; }

        /// <summary>
        /// Gets or sets the edit profile command.
        /// 
        /// </summary>
        public ICommand EditProfileCommand { get; set; }

        /// <summary>
        /// Gets or sets the change password command.
        /// 
        /// </summary>
        public ICommand ChangePasswordCommand { get; set; }

        /// <summary>
        /// Gets or sets the delete account command.
        /// 
        /// </summary>
        public ICommand DeleteAccountCommand { get; set; }

        /// <summary>
        /// Gets or sets the navigate to info command.
        /// 
        /// </summary>
        public ICommand NavigateToInfoCommand { get; set; }

        /// <summary>
        /// Gets or sets the navigate to help command.
        /// 
        /// </summary>
        public ICommand NavigateToHelpCommand { get; set; }

        /// <summary>
        /// Gets or sets the privacy and terms command.
        /// 
        /// </summary>
        public ICommand PrivacyAndTermsCommand { get; set; }

        /// <summary>
        /// Gets or sets the navigate to temperature unit selection command.
        /// 
        /// </summary>
        public ICommand NavigateToTempUnitSelectionCommand { get; set; }

        /// <summary>
        /// UsersName stores logged in users name
        /// 
        /// </summary>
        public string UsersName
        {
            get { return _usersName; }
            set { SetProperty(ref _usersName, value); }
        }

        /// <summary>
        /// UsersEmail stores logged in users email
        /// 
        /// </summary>
        public string UsersEmail
        {
            get { return _usersEmail; }
            set { SetProperty(ref _usersEmail, value); }
        }

        /// <summary>
        /// UsersInitials stores logged in users initials
        /// 
        /// </summary>
        public string UsersInitials
        {
            get { return _usersInitials; }
            set { SetProperty(ref _usersInitials, value); }
        }

        /// <summary>
        /// Temperature unit, can be F or C
        /// 
        /// </summary>
        public string TemperatureUnit
        {
            get { return _temperatureUnit; }
            set { SetProperty(ref _temperatureUnit, value); }
        }

        public bool CanDeleteAccount
        {
            get { return _CanDeleteAccount; }
            set { SetProperty(ref _CanDeleteAccount, value); }
        }
        /// <summary>
        /// Evaluated once, when the instance is created, so a later change to App.UserIsService
        /// does not update this value; it is false for service users.
        /// </summary>
        private bool _CanDeleteAccount = !App.UserIsService;

        #endregion

        #region -- Overrides --
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsPageViewModel"/> class.
        /// 
        /// </summary>
        /// <param name="navigationService">The navigation service.</param>
        public SettingsPageViewModel(INavigationService navigationService, IAPIService apiService, FenvoVex.Common.Constants.DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            // None of these commands has a CanExecute predicate, so the handlers guard themselves
            // through CanNavigate where needed.
            this.SignOutCommand = new Command(this.ExecuteSignOutCommand);
            this.EditProfileCommand = new Command(this.ExecuteEditProfileCommand);
            this.ChangePasswordCommand = new Command(this.ExecuteChangePasswordCommand);
            this.DeleteAccountCommand = new Command(this.ExecuteDeleteAccountCommand);
            this.NavigateToInfoCommand = new Command(this.LaunchInfoPage);
            this.NavigateToHelpCommand = new Command(this.LaunchHelpPage);
            this.PrivacyAndTermsCommand = new Command(this.LaunchPrivacy);
            this.NavigateToTempUnitSelectionCommand = new Command(this.LaunchTempUnitSelectionPage);

            // Both handlers are attached to the same event, which fires only when IsActive
            // actually changes value, so each handler checks IsActive itself.
            this.IsActiveChanged += HandleIsActiveTrue;
            this.IsActiveChanged += HandleIsActiveFalse;
        }

        /// <summary>
        /// Reloads on every activation, so changes made elsewhere, such as on the temperature
        /// selection page, appear when the user returns to the tab.
        /// </summary>
        void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (IsActive)
            {
                // If a cache key is missing, Catch substitutes a default value, and Wait blocks
                // the calling thread until the cache read has finished.
                try
                {
                    //retrieve user results from akavache
                    var user = Akavache.JsonSerializationMixin.GetObject<User>(
                   BlobCache.LocalMachine, "CurrentUser").Catch(Observable.Return(new Model.User())).Wait();
                    UsersName = user.FullName;
                    UsersEmail = user.EmailAddress;
                    // Builds initials from the first letter of each name, so first and last names
                    // starting with A and B give "AB". A null or empty name makes Substring throw,
                    // and the catch below then skips the temperature update.
                    UsersInitials = user.FirstName.Substring(0, 1) + user.LastName.Substring(0, 1);
                    //retrieve temperature setting, 0 for Celsius, 1 for Fahrenheit
                    var temperatureSetting = Akavache.JsonSerializationMixin.GetObject<int>(
                       BlobCache.LocalMachine, "TemperatureUnit").Catch(Observable.Return(0)).Wait();
                    // Only a stored 1 shows Fahrenheit; any other value, including the 0 fallback
                    // for a missing key, shows Celsius.
                    if (temperatureSetting == 1)
                        TemperatureUnit = "Fahrenheit °F";
                    else
                        TemperatureUnit = "Celsius °C";
                }
                catch (Exception ex)
                {
                    // On failure, the properties keep whatever values they held from before.
                    Logger.LogException(ex, nameof(HandleIsActiveTrue), typeof(SettingsPageViewModel).ToString(), "");
                }
            }
        }

        void HandleIsActiveFalse(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Called when [navigated to].
        ///  
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            // Dialog results return through navigation parameters. Because this method is async
            // void, every exception has to be caught here.
            try
            {
                //perform different actions depending on what is passed back from the dialog
                if (parameters.ContainsKey("message"))
                {
                    DialogMessage dialogResult = parameters.GetValue<DialogMessage>("message");
                    string message = dialogResult.Result;
                    // Dialogs are identified by title alone. For either dialog, only the result
                    // "Button2" acts; any other result is ignored.
                    if (dialogResult.Title == _dialogMessages.SignOut.Title)
                    {
                        if (message == "Button2")
                            SignOut();
                    }
                    else if (dialogResult.Title == _dialogMessages.DeleteAccount_Confirmation.Title)
                    {
                        // Awaited, so the loading overlay and the error handling run inside
                        // DeleteAccount before this method finishes.
                        if (message == "Button2")
                            await DeleteAccount();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(SettingsPageViewModel).ToString(), "");
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
            try
            {
                // Preloads the tinted resource into the FFImageLoading cache before the page
                // appears, so a later load with the same tint can come from the cache. A failure
                // here is only logged and does not stop navigation.
                var preloadParamater = ImageService.Instance.LoadCompiledResource("temp_circle");
                preloadParamater.Transformations.Add((ITransformation)new TintTransformation
                { EnableSolidColor = true, HexColor = "#FFF2F2F6" });
                preloadParamater.Preload();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatingTo), typeof(SettingsPageViewModel).ToString(), "");
            }
        }
        #endregion

        #region -- Private helpers --
        /// <summary>
        /// Executes the sign out command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteSignOutCommand(object obj)
        {
            try
            {
                // Shows the sign-out confirmation only; the actual sign-out happens in
                // OnNavigatedTo when a result with a matching title comes back.
                await ShowDialogMessage(_dialogMessages.SignOut, false);
            } catch(Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteSignOutCommand), typeof(SettingsPageViewModel).ToString(), "");
            }
        }

        /// <summary>
        /// Signout user
        /// </summary>
        public void SignOut()
        {
            try
            {
                // The work is queued onto the main thread, so SignOut returns before sign-out has
                // finished. This try block only covers the queuing step, not exceptions thrown
                // inside the lambda.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The loading overlay closes when SignOutUser completes or throws, because the
                    // using block disposes it.
                    using (_dialogs.Loading(LanguageResources.SigningOut, maskType: MaskType.Gradient))
                    {
                        await (Xamarin.Forms.Application.Current as App).SignOutUser();
                    }
                });
            } catch(Exception ex)
            {
                Logger.LogException(ex, nameof(SignOut), typeof(SettingsPageViewModel).ToString(), "");
            }
        }

        /// <summary>
        /// CanNavigate blocks repeated taps while the interactive profile-editing flow is open, and
        /// the finally block restores it along with the status bar.
        /// </summary>
        private async void ExecuteEditProfileCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DependencyService.Get<IStatusBarStyleManager>(DependencyFetchTarget.GlobalInstance).HideStatusBar();
                    await App.AuthenticationClient.GetAccountsAsync();
                    // Passing a null account with SelectAccount makes the flow prompt the user,
                    // and the edit-profile authority selects the profile-editing flow. A cancelled
                    // or failed flow throws, and the catch below logs it.
                    var result = await App.AuthenticationClient.AcquireTokenAsync(ApplicationSettings.Scopes, (Microsoft.Identity.Client.IAccount)null, Microsoft.Identity.Client.UIBehavior.SelectAccount, null, null, ApplicationSettings.AuthorityEditProfile, App.UiParent);
                    Authentication.ParseIdToken(result.IdToken);
                    Logger.LogEvent($"Calling API to get user details",
                        nameof(ExecuteEditProfileCommand), typeof(SettingsPageViewModel).ToString());
                    // A null user skips every update, leaving both the displayed values and the
                    // cached values unchanged.
                    var user = await _apiService.GetUserDetails(result);
                    if (user != null)
                    {
                        Logger.LogEvent($"User returned from API",
                        nameof(ExecuteEditProfileCommand), typeof(SettingsPageViewModel).ToString());
                        UsersName = user.FullName;
                        UsersEmail = user.EmailAddress;
                        //also update akavache
                        var userInAkavache = Akavache.JsonSerializationMixin.GetObject<User>(
                        BlobCache.LocalMachine, "CurrentUser").Catch(Observable.Return(new Model.User())).Wait();
                        // Only the name and email fields of the cached user are overwritten, so
                        // its other fields keep their stored values. If no user was cached, a new
                        // User holding just these three fields gets stored.
                        userInAkavache.FirstName = user.FirstName;
                        userInAkavache.LastName = user.LastName;
                        userInAkavache.EmailAddress = user.EmailAddress;
                        // Follows the same Substring rule as on activation: an empty or null name
                        // throws here before the cache is written.
                        UsersInitials = user.FirstName.Substring(0,1) + user.LastName.Substring(0,1);
                        // Awaiting the observable waits for the cache write to finish before the
                        // finally block re-enables navigation.
                        await BlobCache.LocalMachine.InsertObject<User>("CurrentUser", userInAkavache).GetAwaiter();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteEditProfileCommand), typeof(SettingsPageViewModel).ToString(), "");
                }
                finally
                {
                    // Runs on success, failure and cancellation alike, so the status bar hidden
                    // before the flow is always shown again.
                    DependencyService.Get<IStatusBarStyleManager>(DependencyFetchTarget.GlobalInstance).ShowStatusBar();
                    CanNavigate = true;
                }

            }
        }

        /// <summary>
        /// Executes the Change Password command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteChangePasswordCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    DependencyService.Get<IStatusBarStyleManager>(DependencyFetchTarget.GlobalInstance).HideStatusBar();
                    // The password-reset authority selects that flow. The returned result is
                    // discarded, so the displayed user details are not refreshed.
                    await App.AuthenticationClient.AcquireTokenAsync(ApplicationSettings.Scopes, (Microsoft.Identity.Client.IAccount)null, Microsoft.Identity.Client.UIBehavior.SelectAccount, string.Empty, null, ApplicationSettings.AuthorityPasswordReset, App.UiParent);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteChangePasswordCommand), typeof(SettingsPageViewModel).ToString(), "");
                }
                finally
                {
                    DependencyService.Get<IStatusBarStyleManager>(DependencyFetchTarget.GlobalInstance).ShowStatusBar();
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Executes the Delete Account command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void ExecuteDeleteAccountCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Returning inside try still runs the finally block, so CanNavigate is
                    // restored. When offline, no dialog appears at all.
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                            return;

                    // Only asks for confirmation; the deletion itself happens in OnNavigatedTo
                    // after a confirming result.
                    await ShowDialogMessage(_dialogMessages.DeleteAccount_Confirmation, true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteDeleteAccountCommand), typeof(SettingsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        public async Task DeleteAccount()
        {
            try
            {
                using (_dialogs.Loading(LanguageResources.Deleting, maskType: MaskType.Gradient))
                {
                    //call api delete user
                    Logger.LogEvent($"Calling API delete account for user",
                        nameof(DeleteAccount), typeof(SettingsPageViewModel).ToString());
                    var result = await _apiService.DeleteAccount();
                    Logger.LogEvent($"Delete account API result: {result}",
                               nameof(DeleteAccount), typeof(SettingsPageViewModel).ToString());
                    // Results 0 and 2 both sign the user out, and 1 becomes an error. Any other
                    // value closes the overlay and leaves the user signed in with no message; for
                    // example, 2 leads to SignOut.
                    switch (result)
                    {
                        case 0:
                        case 2:
                            //sign user out
                            SignOut();
                            break;
                        case 1:
                            // Thrown inside the using block, so the loading overlay is disposed
                            // before the catch shows the DeleteAccount_Error dialog.
                            throw new Exception("Could not delete B2C record");
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, which only log, this one passes an error dialog to
                // the base error handling.
                HandleError(ex, nameof(DeleteAccount), typeof(SettingsPageViewModel).ToString(), _dialogMessages.DeleteAccount_Error);
            }
        }

        /// <summary>
        /// Executes the info command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void LaunchInfoPage(object obj)
        {
            // The same guard pattern appears in all four launch methods: CanNavigate stays false
            // while the modal push is awaited, so rapid taps cannot open duplicate pages, and the
            // finally block clears it even when navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("InfoPage", useModalNavigation: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(LaunchInfoPage), typeof(SettingsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Executes the help command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void LaunchHelpPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Opens the help page modally, under the same guard as LaunchInfoPage.
                    await NavigationService.NavigateAsync("HelpPage", useModalNavigation: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(LaunchHelpPage), typeof(SettingsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Executes the privacy.
        /// </summary>
        /// <param name="obj">The object.</param>
        public async void LaunchPrivacy(object obj)
        {
            // This method is public, unlike the other launch methods, but it follows the same
            // guarded modal pattern.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("PrivacyTerms", useModalNavigation: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(LaunchPrivacy), typeof(SettingsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Executes the temperature unit selection command.
        /// 
        /// </summary>
        /// <param name="obj">The object.</param>
        private async void LaunchTempUnitSelectionPage(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The chosen unit is not read back here; HandleIsActiveTrue reloads it from
                    // the cache on the next activation of the tab.
                    await NavigationService.NavigateAsync("TempUnitSelectionPage", useModalNavigation: true);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(LaunchTempUnitSelectionPage), typeof(SettingsPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion
    }
}
