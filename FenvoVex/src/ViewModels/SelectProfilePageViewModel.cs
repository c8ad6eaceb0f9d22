/*
 * Shows the user's heating profiles sorted by name and lets the user pick one through a
 * copy-to-days popup, then navigates back with the choice. Profiles load through GetProfiles,
 * which reads the Akavache "Profiles" cache entry and fetches from the API via
 * GetProfilesFromServer, with every result passed to UpdateDisplay. Every load in this class runs
 * with force set to true: on navigating to the page, on resume and from the refresh command. A
 * profile passed in as the "selectedProfile" query parameter is kept in ApplyToProfile and left
 * out of the displayed list.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;

public class SelectProfilePageViewModel : BaseViewModel
{
    private readonly IAPIService _apiService;

    private ICommand? refreshProfilesCommand;

    private ICommand? openDialogProfileContextCommand;

    private ICommand? openCopyPlanContextCommand;

    /// <summary>
    /// Replaced as a whole by UpdateDisplay rather than edited in place, so each reload raises a
    /// Profiles change notification.
    /// </summary>
    private ObservableCollection<UserHeatingProfile>? _profiles;

    private bool _isRefreshing;

    /// <summary>
    /// Set from the command parameter when the copy-plan button is pressed, and sent back to the
    /// previous page under the "selectedProfile" key.
    /// </summary>
    private UserHeatingProfile _selectedProfile;

    /// <summary>
    /// Filled from the incoming "selectedProfile" query value; when set, the profile with its Id is
    /// filtered out of the displayed list.
    /// </summary>
    private UserHeatingProfile _applyToProfile;

    private bool _hasNoProfiles;

    private string profileName;

    private bool _showTitle;

    public ICommand RefreshProfilesCommand
    {
        get
        {
            return refreshProfilesCommand;
        }
        set
        {
            // Returning early on an equal value keeps bindings from being notified when nothing
            // changed; the other setters follow the same pattern.
            if (object.Equals(refreshProfilesCommand, value))
            {
                return;
            }
            refreshProfilesCommand = value;
            OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.RefreshProfilesCommand);
        }
    }

    public ICommand OpenDialogProfileContextCommand
    {
        get
        {
            return openDialogProfileContextCommand;
        }
        set
        {
            if (!object.Equals(openDialogProfileContextCommand, value))
            {
                openDialogProfileContextCommand = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.OpenDialogProfileContextCommand);
            }
        }
    }

    public ICommand OpenCopyPlanContextCommand
    {
        get
        {
            return openCopyPlanContextCommand;
        }
        set
        {
            if (!object.Equals(openCopyPlanContextCommand, value))
            {
                openCopyPlanContextCommand = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.OpenCopyPlanContextCommand);
            }
        }
    }

    public ObservableCollection<UserHeatingProfile>? Profiles
    {
        get
        {
            return _profiles;
        }
        set
        {
            if (!object.Equals(_profiles, value))
            {
                _profiles = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.Profiles);
            }
        }
    }

    public bool IsRefreshing
    {
        get
        {
            return _isRefreshing;
        }
        set
        {
            if (_isRefreshing != value)
            {
                _isRefreshing = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.IsRefreshing);
            }
        }
    }

    public UserHeatingProfile SelectedProfile
    {
        get
        {
            return _selectedProfile;
        }
        set
        {
            if (!object.Equals(_selectedProfile, value))
            {
                _selectedProfile = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.SelectedProfile);
            }
        }
    }

    public UserHeatingProfile ApplyToProfile
    {
        get
        {
            return _applyToProfile;
        }
        set
        {
            if (!object.Equals(_applyToProfile, value))
            {
                _applyToProfile = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.ApplyToProfile);
            }
        }
    }

    public bool HasNoProfiles
    {
        get
        {
            return _hasNoProfiles;
        }
        set
        {
            if (_hasNoProfiles != value)
            {
                _hasNoProfiles = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.HasNoProfiles);
            }
        }
    }

    public string ProfileName
    {
        get
        {
            return profileName;
        }
        set
        {
            // Ordinal comparison is case-sensitive, so changing only the letter case of the name
            // still raises a notification.
            if (!string.Equals(profileName, value, StringComparison.Ordinal))
            {
                profileName = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.ProfileName);
            }
        }
    }

    public bool ShowTitle
    {
        get
        {
            return _showTitle;
        }
        set
        {
            if (_showTitle != value)
            {
                _showTitle = value;
                OnPropertyChanged(FenvoVex.Common.Constants.PropertyConstants.ShowTitle);
            }
        }
    }

    public SelectProfilePageViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService)
        : base(navigationService, popupService)
    {
        _apiService = apiService;
        // Both commands are plain Command instances built without a can-execute check, so they are
        // always enabled.
        RefreshProfilesCommand = new Command(ExecuteRefreshProfilesCommand);
        OpenCopyPlanContextCommand = new Command(ExecuteOpenCopyPlanContextCommand);
    }

    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            // The key is optional; when absent, ApplyToProfile keeps its previous value.
            if (parameters.ContainsKey("selectedProfile"))
            {
                ApplyToProfile = parameters.GetValue<UserHeatingProfile>("selectedProfile");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Runs whether or not reading succeeded, so the query entries are emptied after each
            // application.
            parameters.Clear();
        }
    }

    public override void OnNavigatedTo()
    {
        base.OnNavigatedTo();
        try
        {
            // force: true makes the cache predicate return true, so the server is queried each
            // time the page is shown, even when the cached list is recent.
            GetProfiles(force: true);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    public async Task<List<UserHeatingProfile>?> GetProfilesFromServer()
    {
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            // Not caught here; callers reach HandleError through their own try block or through
            // the observable's error handler.
            throw new NoInternetException("No internet connection - cant get profiles from server");
        }
        Logger.LogEvent("Calling API to get profiles from server", this);
        List<UserHeatingProfile> profiles = await _apiService.GetProfiles();
        // profiles?.Count leaves the count blank in the log when the API returns null.
        Logger.LogEvent($"Successfully returned profiles from server. Number of profiles returned: {profiles?.Count}", this);
        return profiles;
    }

    public void UpdateDisplay(List<UserHeatingProfile>? profiles)
    {
        try
        {
            // Example: server returns B (Id 2), A (Id 1), C (Id 3) and ApplyToProfile has Id 2, so
            // Profiles becomes A, C.
            if (profiles != null)
            {
                if (ApplyToProfile != null)
                {
                    Profiles = new ObservableCollection<UserHeatingProfile>(from p in profiles
                                                                            where p.Id != ApplyToProfile.Id
                                                                            orderby p.ProfileName
                                                                            select p);
                }
                else
                {
                    Profiles = new ObservableCollection<UserHeatingProfile>(from p in profiles
                                                                            orderby p.ProfileName
                                                                            select p);
                }
                Logger.LogEvent($"Successfully updated display. Number of profiles displayed: {Profiles?.Count}", this);
            }
            else
            {
                Profiles = new ObservableCollection<UserHeatingProfile>();
                Logger.LogEvent("Successfully updated display. User has no profiles", this);
            }
            // Profiles has just been assigned, so this comes down to Count; an empty list gives
            // HasNoProfiles true and ShowTitle false.
            HasNoProfiles = Profiles == null || Profiles.Count < 1;
            ShowTitle = !HasNoProfiles;
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    public async Task GetProfilesFromServerAndUpdateDisplay()
    {
        try
        {
            Logger.LogEvent("Executing GetProfilesFromServerAndUpdateDisplay.", this);
            // Goes straight to the API without reading or writing the Akavache cache; a missing
            // connection ends in HandleError.
            List<UserHeatingProfile>? profiles = await GetProfilesFromServer();
            UpdateDisplay(profiles);
        }
        catch (Exception exception)
        {
            HandleError(exception, "GetProfilesFromServerAndUpdateDisplay", "SelectProfilePageViewModel");
        }
    }

    public void ExecuteRefreshProfilesCommand(object? obj)
    {
        try
        {
            Logger.LogEvent("User has pressed the refresh profiles button.", this);
            IsRefreshing = true;
            // GetProfiles returns as soon as it has subscribed; the list itself is updated later
            // from the subscription callback.
            GetProfiles(force: true);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Being async void, an exception escaping here would not reach the caller, so the whole body
    /// sits inside the try block.
    /// </summary>
    public async void ExecuteOpenCopyPlanContextCommand(object? obj)
    {
        try
        {
            // as yields null for a parameter that is not a UserHeatingProfile, and the flow
            // continues with a null SelectedProfile.
            SelectedProfile = obj as UserHeatingProfile;
            Logger.LogEvent($"User has pressed the copy plan context button. Selected Profile Id: {SelectedProfile?.Id} Current Day: {DateTime.Now.DayOfWeek}", this);
            // DayOfWeek numbers Sunday as 0 through Saturday as 6, so on a Wednesday the dialog
            // receives 3.
            CopyToDaysPopupResult result = (CopyToDaysPopupResult)(await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.DialogCopyToDay((short)DateTime.Now.DayOfWeek, true)));
            // A null result skips navigation and the page stays open.
            if (result != null)
            {
                // The chosen profile and the popup result travel back together as navigation
                // parameters; "selectedProfile" is the same key ApplyQueryAttributes reads.
                Dictionary<string, object> param = new Dictionary<string, object>
                {
                    { "selectedProfile", SelectedProfile },
                    { "copyProfileToDaysPopupResult", result }
                };
                Logger.LogEvent("Navigating back from SelectProfilePageViewModel", this);
                await base.NavigationService.GoBackAsync(param);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    public override void OnResume(object recipient, FenvoVex.Common.Constants.MessengerTypes.OnResumeMessage sender)
    {
        base.OnResume(recipient, sender);
        try
        {
            // Forced so that resuming the app always asks the server rather than relying on the
            // cached list alone.
            GetProfiles(force: true);
        }
        catch (Exception exception)
        {
            HandleError(exception, "OnResume", "SelectProfilePageViewModel");
        }
    }

    private void GetProfiles(bool force = false)
    {
        Logger.LogEvent("Executing GetProfiles.", this);
        try
        {
            // GetAndFetchLatest first pushes the cached "Profiles" entry if one exists, then, when
            // the predicate returns true, calls GetProfilesFromServer, stores that result under
            // the same key and pushes it too, so UpdateDisplay can run twice per call. Example: a
            // list cached 3 hours ago with force false gives 3h > 24h, false, so no fetch happens;
            // force true always fetches.
            Akavache.BlobCache.LocalMachine.GetAndFetchLatest("Profiles", GetProfilesFromServer, (DateTimeOffset offset) => DateTimeOffset.Now - offset > new TimeSpan(24, 0, 0) || force).Subscribe(delegate (List<UserHeatingProfile>? profiles)
            {
                UpdateDisplay(profiles);
            }, delegate (Exception err)
            {
                // Errors from the fetch, including NoInternetException, arrive here rather than in
                // the surrounding catch, which only covers setting up the subscription.
                HandleError(err, "GetProfiles", "SelectProfilePageViewModel".ToString());
            });
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }
}
