using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;

/// <summary>
/// Confirmation page shown after a heating profile is added or edited. Its mode and the profile
/// name decide the title and detail text.
/// </summary>
public class EditProfileSuccessViewModel : BaseViewModel
{
    private ProfileDetailsPageMode _mode;
    
    #region Constructor

    public EditProfileSuccessViewModel(INavigationService navigationService, IPopupService popupService) : 
        base(navigationService, popupService)
    {
        // Commands
        CloseCommand = new Command(ExecuteCloseCommand);
    }

    #endregion

    #region ICommands

    private ICommand? _CloseCommand;
    /// <summary>
    /// Property for the Close command property.
    /// </summary>
    public ICommand CloseCommand
    {
        get => _CloseCommand;
        set
        {
            if (Equals(_CloseCommand, value))
                return;
            _CloseCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    #endregion
    
    #region Public properties

    private string? _Title;
    public string? Title
    {
        get => _Title;
        set
        {
            if (string.Equals(_Title, value, StringComparison.Ordinal))
                return;
            _Title = value;
            OnPropertyChanged(nameof(Title));
        }
    }
    
    private string? _ProfileUpdatedDetail;
    public string? ProfileUpdatedDetail
    {
        get => _ProfileUpdatedDetail;
        set
        {
            if (string.Equals(_ProfileUpdatedDetail, value, StringComparison.Ordinal))
                return;
            _ProfileUpdatedDetail = value;
            OnPropertyChanged(nameof(ProfileUpdatedDetail));
        }
    }

    #endregion

    #region Overrides
    /// <summary>
    /// If the user has supplied any parameters, we will apply them to the appropriate variables in this class.
    /// </summary>
    /// <param name="parameters"></param>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            // The mode is read before profileName because the switch below depends on it. If the
            // mode key is absent, _mode keeps its default value.
            if (parameters.ContainsKey("profileDetailsPageMode"))
            {
                _mode = parameters.GetValue<ProfileDetailsPageMode>("profileDetailsPageMode");
                Logger.LogEvent($"{nameof(EditProfileSuccessViewModel)} has opened in {_mode} mode", this);
            }
            
            if (parameters.ContainsKey("profileName"))
            {
                // A mode other than AddProfile or EditProfile leaves the title and detail empty.
                switch (_mode)
                {
                    case ProfileDetailsPageMode.AddProfile:
                        Title = LanguageResources.ProfileAddedUppercase;
                        ProfileUpdatedDetail = string.Format(LanguageResources.ProfileAddedDetail, parameters.GetValue<string>("profileName"));
                        break;
                    
                    case ProfileDetailsPageMode.EditProfile:
                        Title = LanguageResources.ProfileUpdatedUppercase;
                        ProfileUpdatedDetail = string.Format(LanguageResources.TheXProfileHasBeenUpdatedSuccessfully, parameters.GetValue<string>("profileName"));
                        break;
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
            // The parameters are cleared so that a later return to this page does not apply them
            // again.
            parameters.Clear();
        }
    }

    #endregion
    
    #region Private methods

    /// <summary>
    /// Method for the close button on the Success Page
    /// </summary>
    /// <param name="obj"></param>
    private async void ExecuteCloseCommand(object? obj)
    {
        Logger.LogEvent($"User has pressed the close button. Mode: {_mode}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // Set a parameter to load profiles so that when back on main screen, its aware
                var param = new Dictionary<string, object> { { "loadProfiles", true } }; 
                Logger.LogEvent("Navigating back from EditProfileSuccessViewModel", this);
                // Navigate the user back to the previous page
                await NavigationService!.GoBackAsync(param);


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
