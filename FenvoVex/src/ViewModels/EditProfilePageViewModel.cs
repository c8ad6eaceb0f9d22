using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Networking;
using CountryConstants = FenvoVex.Common.Constants.Constants;

namespace FenvoVex.ViewModels;

/// <summary>
/// View model for the edit profile page. It keeps a snapshot of the user and country taken on
/// arrival, so leaving the page can detect unsaved edits and a country change can be checked
/// against the original login type.
/// </summary>
public class EditProfilePageViewModel : BaseViewModel
{
    #region Private readonly variables

    private readonly IAPIService _apiService;
    private readonly DialogMessages _dialogMessages;

    #endregion
    
    #region Private variables

    private CountryListItem? _country;
    private CountryListItem? _originalUserCountry;
    /// <summary>
    /// Clone taken in ApplyQueryAttributes. UserDetails is edited through bindings, so comparing
    /// against the same instance would never show a change.
    /// </summary>
    private User? _origionalUserDetails;
    
    // Private variables that back the public properties in this class.
    private bool _userNeedsToLoginAgain = false;
    /// <summary>
    /// Set by ExecuteChangeCountryCommand and read by SaveProfileSettings. When true, a successful
    /// save signs the user out instead of navigating back.
    /// </summary>
    private string? _signInAgainText = string.Empty;

    #endregion
    
    #region Constructor

    public EditProfilePageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) :
        base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;

        // Commands
        NavigateBackToSettingsCommand = new Command(BackToSettingsPage!);
        // The command wraps the async save in a lambda so it can be awaited inside. Faults are
        // caught within SaveProfileSettings, not by the command.
        SaveProfileSettingsCommand = new Command(async () => await SaveProfileSettings(null));
        ChangeCountryCommand = new Command(ExecuteChangeCountryCommand);
    }

    #endregion
    
    #region ICommands

    private ICommand? _NavigateBackToSettingsCommand;
    /// <summary>
    /// Property for the NavigateBackToSettingsCommand command property.
    /// </summary>
    public ICommand NavigateBackToSettingsCommand
    {
        get => _NavigateBackToSettingsCommand;
        set
        {
            if (Equals(_NavigateBackToSettingsCommand, value))
                return;
            _NavigateBackToSettingsCommand = value;
            OnPropertyChanged(nameof(NavigateBackToSettingsCommand));
        }
    }
    
    private ICommand? _SaveProfileSettingsCommand;
    /// <summary>
    /// Property for the SaveProfileSettingsCommand command property.
    /// </summary>
    public ICommand SaveProfileSettingsCommand
    {
        get => _SaveProfileSettingsCommand;
        set
        {
            if (Equals(_SaveProfileSettingsCommand, value))
                return;
            _SaveProfileSettingsCommand = value;
            OnPropertyChanged(nameof(SaveProfileSettingsCommand));
        }
    }

    private ICommand? _ChangeCountryCommand;
    public ICommand ChangeCountryCommand
    {
        get => _ChangeCountryCommand;
        set
        {
            if (Equals(_ChangeCountryCommand, value))
                return;
            _ChangeCountryCommand = value;
            OnPropertyChanged(nameof(ChangeCountryCommand));
        }
    }

    #endregion

    #region Other Public properties

    private User? _UserDetails;
    public User? UserDetails
    {
        get => _UserDetails;
        set
        {
            if (Equals(_UserDetails, value))
                return;
            _UserDetails = value;
            OnPropertyChanged(nameof(UserDetails));
        }
    }

    public CountryListItem? Country
    {
        get => _country;
        set
        {
            if (Equals(_country, value))
                return;
            // SetProperty raises the change for Country itself. CountryToDisplay is computed from
            // Country, so it has to be raised here by hand or the label keeps the old name.
            SetProperty(ref _country, value);
            OnPropertyChanged(nameof(CountryToDisplay));
        }
    }

    /// <summary>
    /// Falls back to the localized "please select" text when no country is set or its display name
    /// is empty.
    /// </summary>
    public string? CountryToDisplay
    {
        get
        {
            return Country is {DisplayName: not null} && !string.IsNullOrEmpty(Country.DisplayName)
                ? Country.DisplayName
                : LanguageResources.PleaseSelect;
        }
    }
    
    public bool UserNeedsToLoginAgain
    {
        get => _userNeedsToLoginAgain;
        set
        {
            if (_userNeedsToLoginAgain == value)
            {
                return;
            }
            _userNeedsToLoginAgain = value;
            OnPropertyChanged(nameof(UserNeedsToLoginAgain));
        }
    }
    
    public string? SignInAgainText
    {
        get => _signInAgainText;
        set
        {
            // Ordinal comparison, so only an exact text change raises a notification.
            if (string.Equals(_signInAgainText, value, StringComparison.Ordinal))
            {
                return;
            }
            _signInAgainText = value;
            OnPropertyChanged(nameof(SignInAgainText));
        }
    }

    #endregion
    
    #region Overrides

    /// <summary>
    /// If the user has supplied any parameters, we will apply them to the appropriate variables in this class.
    /// </summary>
    /// <param name="parameters">Dictionary of parameter objects</param>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        try
        {
            // Get the users profile and display it on screen
            UserDetails = await Authentication.GetUserFromCache();
            // Snapshot for change detection. This must run after UserDetails is assigned and
            // before any edit reaches it.
            _origionalUserDetails = UserDetails.Clone();
            var currentCountry = await Authentication.GetUserCountryFromCache();
            // The original and current country start as the same object. The change-country check
            // compares its Name against this one.
            _originalUserCountry = currentCountry;
            Country = currentCountry;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Set a variable to ensure the user can navigate to/from this page
            CanNavigate = true;
            parameters.Clear();
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Method for the back button on the EditProfile Page
    /// </summary>
    /// <param name="obj"></param>
    private async void BackToSettingsPage(object? obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                KeyboardHelper.HideKeyboard();
                // Check if the user has already changed anything - if not just navigate back
                if (_origionalUserDetails.FirstName != UserDetails.FirstName ||
                    _origionalUserDetails.LastName != UserDetails.LastName ||
                    _originalUserCountry?.DisplayName != Country?.DisplayName)
                {
                    // Something changed - give the user the change to save or go back
                    var changesDialog = new DialogConfig(LanguageResources.UnsavedChanges,
                        LanguageResources.UnsavedChangesDetail);

                    var changesButtons = new List<ButtonConfig>
                    {
                        new ButtonConfig
                        {
                            Text = LanguageResources.DiscardChanges,
                            ButtonAction = async () =>
                            {
                                Logger.LogEvent("Navigating back from EditProfilePageViewModel", this);
                                await NavigationService!.GoBackAsync();
                            }
                        },
                        new ButtonConfig
                        {
                            Text = LanguageResources.SaveChanges,
                            ButtonStyle = EButtonStyleType.Primary,
                            ButtonAction = async () =>
                            {
                                // Stay on this page and allow the user to save the changes
                                CanNavigate = true;
                                await SaveProfileSettings(null);
                            }
                        }
                    };

                    changesDialog.Buttons = changesButtons;
                    
                    await _popupService.ShowPopupAsync(new MessageDialog(changesDialog));
                }
                else
                {
                    Logger.LogEvent("Navigating back from EditProfilePageViewModel", this);
                    await NavigationService!.GoBackAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Set a variable to ensure the user can navigate to/from this page
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Validates the fields, sends the edit to the API and then updates both cache entries. It then
    /// either signs out or goes back with refreshSettings=true. With no internet access it does
    /// nothing and shows nothing.
    /// </summary>
    private async Task SaveProfileSettings(object? obj)
    {
        Logger.LogEvent("Executing SaveProfileSettings", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                try
                {
                    if (UserDetails.ValidateProperty(nameof(UserDetails.FirstName))
                        && UserDetails.ValidateProperty(nameof(UserDetails.LastName))
                        && Country.ValidateProperty(nameof(CountryListItem.Name)))
                    {
                        if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            Logger.LogEvent(
                                "User has entered a valid first name and last name. First Name: " +
                                UserDetails?.FirstName + " Last Name: " + UserDetails?.LastName, this);
                            // The loading overlay is disposed at the end of this scope, including
                            // on the early return after sign-out.
                            using var progress = _dialogs.Loading(LanguageResources.Saving, null, null, true, maskType: Acr.UserDialogs.MaskType.Black);
                            
                            // Call the API to update thr profile details
                            var request = new EditProfileRequest
                            {
                                FirstName = UserDetails.FirstName.Replace("\\", string.Empty),
                                LastName = UserDetails.LastName.Replace("\\", string.Empty),
                                Country = Country.Name
                            };
                            
                            Logger.LogEvent("Calling API, Updating user details. FirstName: " + request.FirstName + " Last Name: " +
                                            request.LastName, this);
                            await _apiService.EditProfile(request);
                            Logger.LogEvent("User Details updated OK. First Name: " + request.FirstName + " Last Name: " +
                                            request.LastName, this);
                            
                            // Update the cache
                            await Authentication.UpdateUserInCache(UserDetails);

                            // Update the users country in cache
                            await Authentication.UpdateUserCountryInCache(Country);

                            try
                            {
                                //If the user changed their country and it requires social login need to make them signout now:
                                if (UserNeedsToLoginAgain)
                                {
                                    await SignOutUser();
                                    return;
                                }
                            }
                            catch
                            {
                                //If this fails, app is most likely already shutting down because the social login was updated
                            }

                            Logger.LogEvent("Navigating back from EditProfilePageViewModel", this);
                            // Navigate the user back to the previous page
                            await NavigationService!.GoBackAsync(new Dictionary<string, object>
                                { { "refreshSettings", true } });
                        }
                    }
                    else
                    {
                        Logger.LogEvent(
                            "User has not entered a valid first name or last name. First Name: " +
                            UserDetails.FirstName + " Last Name: " + UserDetails.LastName, this);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                    // Any failure in validation, the API call or the cache update ends here with a
                    // generic error dialog. The finally block still releases CanNavigate.
                    await ShowSimpleDialogMessage(_dialogMessages.EditProfile_ErrorOccurredEditingProfile);
                }
            }
            finally
            {
                // Set a variable to ensure the user can navigate to/from this page
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Opens the country picker, this allows the user to select a new country. This function assumes that
    /// if the user has navigated to the edit profile page then logged in correctly and therefore we know 
    /// that their country and social login will be correct. We must ensure once the new country is picked
    /// that the new social login is correct. The user is only allowed change to a country that the have 
    /// previously changed with that login or to a country that doesnt require social login.
    /// </summary>
    /// <param name="obj">ICommand parameter</param>
    private async void ExecuteChangeCountryCommand(object? obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                Logger.LogEvent("User has pressed the change country button.", this);
                var countryResult = (CountryListItem?)await _popupService.ShowPopupAsync(new DialogCountryPicker(eSelectCountryMode.ManualPopup,null, Country));

                // A cancelled picker, or a country with no display name, leaves both the country
                // and the sign-in flags unchanged.
                if (countryResult is { DisplayName: not null } currentCountry)
                {
                    Country = currentCountry;                    
                    // If the selected country is different from original country then we need to make the user login again.
                    // If the origional country does not require social login and neither does selected country then log on again is false
                    if (_originalUserCountry?.Name is {Length: > 0} name )
                    {
                        var originalCountrySocialOnly = CountryConstants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(name);
                        var currentCountrySocialOnly =
                            CountryConstants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(currentCountry.Name!);

                        if (originalCountrySocialOnly != currentCountrySocialOnly)
                        {
                            UserNeedsToLoginAgain = true;
                            SignInAgainText =
                                string.Format(LanguageResources.ChangingYourCountryRequiresYouToSignInAgain, _originalUserCountry.DisplayName, currentCountry.DisplayName);
                        }
                        else
                        {
                            // Reset here so that going back to a country of the same login type
                            // clears a warning set by an earlier pick.
                            UserNeedsToLoginAgain = false;
                            SignInAgainText = string.Empty;
                        }
                    }
                    else
                    {
                        if (CountryConstants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(currentCountry.Name!))
                        {
                            UserNeedsToLoginAgain = true;
                            SignInAgainText = 
                                string.Format(LanguageResources.ChangingYourCountryRequiresYouToSignInAgain1,
                                    currentCountry.DisplayName);
                        }
                        else
                        {
                            UserNeedsToLoginAgain = false;
                            SignInAgainText = string.Empty;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Set a variable to ensure the user can navigate to/from this page
                CanNavigate = true;
            }
        }
    }

    #endregion
}
