/*
 * Lists the users of one hub who can take over ownership, lets the current user pick one and
 * confirm in a popup, then calls the API to transfer ownership and updates the locally cached hubs
 * and users. Navigation passes a "hub" parameter into ApplyQueryAttributes. That starts a
 * background fetch: GetUsersForHubs calls RefreshUsersFromServer, which calls the API, caches the
 * full result, then filters it and pushes it into HubUsers on the main thread. Selecting a user
 * runs ExecuteUserSelectedCommand, which shows the popup and, on confirmation, runs
 * TransferOwnership. IsRefreshing is shared by these paths and cleared in several places, and
 * CanNavigate keeps selection and back navigation from overlapping.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;

namespace FenvoVex.ViewModels;

/// <summary>
/// View Model for Transfer Ownership Page.
/// </summary>
public class TransferOwnershipPageViewModel : BaseViewModel
{
    /// <summary>
    /// Service for interacting with api.
    /// </summary>
    private readonly IAPIService _apiService;

    /// <summary>
    /// Reference to dialog messages class.
    /// </summary>
    private readonly DialogMessages _dialogMessages;

    /// <summary>
    /// Backing fields for the bindable properties below; each setter returns early when the value
    /// is unchanged, so OnPropertyChanged fires only on a real change.
    /// </summary>
    private ICommand _navigateBackToSettingsCommand;
    private ICommand _refreshUsersCommand;
    private ICommand _userSelectedCommand;
    private ObservableCollection<HubUser> _hubUsers;
    private bool _isRefreshing;
    private bool _hasNoUsers;
    private bool _showSubtitle;
    private HubUser _selectedUser;
    private Hub? _selectedHub;
    private string _subtitle;

    /// <summary>
    /// Constructor for Transfer Ownership view
    /// </summary>
    /// <param name="navigationService">Service for handling navigation.</param>
    /// <param name="popupService">Service for handling popups.</param>
    /// <param name="apiService">Service for calling api functions.</param>
    /// <param name="dialogMessages">Reference to dialog messages class.</param>
    public TransferOwnershipPageViewModel(INavigationService navigationService, IPopupService popupService,
        IAPIService apiService,
        DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;
        // Commands are created once here; BackToSettingsPage and ExecuteUserSelectedCommand are
        // async void and catch their own exceptions, since nothing awaits them.
        NavigateBackToSettingsCommand = new Command(this.BackToSettingsPage);
        RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
        UserSelectedCommand = new Command(ExecuteUserSelectedCommand);
    }

    /// <summary>
    /// Command for navigating back to settings page.
    /// </summary>
    public ICommand NavigateBackToSettingsCommand
    {
        get => _navigateBackToSettingsCommand;
        set
        {
            if (Equals(_navigateBackToSettingsCommand, value))
                return;
            _navigateBackToSettingsCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Command for refreshing data.
    /// </summary>
    public ICommand RefreshUsersCommand
    {
        get => _refreshUsersCommand;
        set
        {
            if (Equals(_refreshUsersCommand, value))
                return;
            _refreshUsersCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Command for a user selecting an item from the list view.
    /// </summary>
    public ICommand UserSelectedCommand
    {
        get => _userSelectedCommand;
        set
        {
            if (Equals(_userSelectedCommand, value))
                return;
            _userSelectedCommand = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// All hub users.
    /// </summary>
    public ObservableCollection<HubUser> HubUsers
    {
        get => _hubUsers;
        set
        {
            if (Equals(_hubUsers, value))
                return;
            _hubUsers = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Indicates whether the rotater should be shown.
    /// </summary>
    public bool IsRefreshing
    {
        get => _isRefreshing;
        set
        {
            if (_isRefreshing == value)
                return;
            _isRefreshing = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Indicates if there are any users to display.
    /// </summary>
    public bool HasNoUsers
    {
        get => _hasNoUsers;
        set
        {
            if (_hasNoUsers == value)
                return;
            _hasNoUsers = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Indicates if the subtitle should be displayed.
    /// </summary>
    public bool ShowSubtitle
    {
        get => _showSubtitle;
        set
        {
            if (_showSubtitle == value)
                return;
            _showSubtitle = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The selected user.
    /// </summary>
    public HubUser SelectedUser
    {
        get => _selectedUser;
        set
        {
            if (Equals(_selectedUser, value))
                return;
            _selectedUser = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The selected hub.
    /// </summary>
    public Hub? SelectedHub
    {
        get => _selectedHub;
        set
        {
            if (Equals(_selectedHub, value))
                return;
            _selectedHub = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Subtitle text field.
    /// </summary>
    public string Subtitle
    {
        get => _subtitle;
        set
        {
            // Strings are compared ordinally, so a subtitle that differs only in case still counts
            // as a change and raises the notification.
            if (string.Equals(_subtitle, value, StringComparison.Ordinal))
                return;
            _subtitle = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets latest users from api and updates display and local storage.
    /// </summary>
    public async Task GetUsersFromServerAndUpdateDisplay()
    {
        // Unlike GetUsersForHubs, this public path awaits the refresh directly on the caller's
        // context; any exception is passed to HandleError instead of propagating.
        Logger.LogEvent($"Executing GetUsersFromServerAndUpdateDisplay. Hub Id: {SelectedHub?.HubId}",
            this);
        try
        {
            await RefreshUsersFromServer();
        }
        catch (Exception exception)
        {
            HandleError(exception,nameof(GetUsersFromServerAndUpdateDisplay), nameof(TransferOwnershipPageViewModel));
        }
    }

    /// <summary>
    /// Runs when the page receives navigation parameters; nothing is loaded unless the "hub" key is
    /// present.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            if (parameters.ContainsKey("hub"))
            {
                SelectedHub = parameters.GetValue<Hub>("hub");
                Subtitle = string.Format(LanguageResources.TransferOwnershipSubtitle,SelectedHub.FriendlyName);
                // The old selection is cleared and the spinner is shown before the fetch starts,
                // so the list reflects only the newly passed hub.
                SelectedUser = null;
                IsRefreshing = true;
                // Not awaited: the fetch runs in the background and this method returns at once.
                GetUsersForHubs();
            }
        }
        catch (Exception exception)
        {
            Logger.LogException(exception,this);
        }
        finally
        {
            // Emptying the dictionary in finally means a later call with the same dictionary finds
            // no "hub" key and does not fetch again.
            parameters.Clear();
        }
    }

    /// <summary>
    /// Execute command for when the user refreshes the user list.
    /// </summary>
    /// <param name="obj">Parameters (Not used)</param>
    public void ExecuteRefreshUsersCommand(object obj)
    {
        Logger.LogEvent($"User pressed the refresh users button. Hub Id: {SelectedHub?.HubId}",this);
        try
        {
            // Same fetch path as on arrival, reusing the SelectedHub set by ApplyQueryAttributes.
            IsRefreshing = true;
            GetUsersForHubs();
        }
        catch (Exception e)
        {
            Logger.LogException(e,this);
        }
    }

    /// <summary>
    /// Execute command for when the user selects an item from the list.
    /// </summary>
    /// <param name="obj">The hub user.</param>
    public async void ExecuteUserSelectedCommand(object obj)
    {
        // A second tap while the popup or transfer is still running returns immediately, because
        // CanNavigate stays false until the finally block.
        if (!CanNavigate) return;
        {
            // Prevent multiple requests from being sent.
            CanNavigate = false;
            try
            {
                SelectedUser = obj as HubUser;
                Logger.LogEvent(
                    $"User selected a user. User Id: {SelectedUser?.UserId} Hub Id: {SelectedHub?.HubId}",
                    this);
                // The popup result is cast to bool?; only an explicit true proceeds, so a
                // dismissed popup (null) or a false result does nothing.
                var result = (bool?)await _popupService.ShowPopupAsync(
                    new DialogTransferOwnership(SelectedUser));
                if (result is true)
                {
                    await TransferOwnership();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception,this);
            }
            finally
            {
                // Reset in finally so the page is not left locked after a failed or finished
                // transfer.
                CanNavigate = true;
            }
        }
    }
    
    /// <summary>
    /// Handles when the user clicks the navigate back to settings page button.
    /// </summary>
    /// <param name="obj">Parameters (Not used)</param>
    private async void BackToSettingsPage(object obj)
    {
        Logger.LogEvent($"User has pressed the back to settings page. Hub Id: {SelectedHub?.HubId}",this);
        // Uses the same CanNavigate flag as user selection, so going back and selecting a user
        // cannot run at the same time.
        if (CanNavigate)
        {
            // Prevent multiple requests from being sent.
            CanNavigate = false;
            try
            {
                Logger.LogEvent("Navigating back from TransferOwnershipPageViewModel", this);
                await NavigationService.GoBackAsync(null);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception,this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
    
    /// <summary>
    /// Gets users from api and updates display and local storage.
    /// </summary>
    private async Task RefreshUsersFromServer()
    {
        Logger.LogEvent($"Executing RefreshUsersFromServer. Hub Id: {SelectedHub?.HubId}",
            this);
        // Stays null when there is no internet, in which case the list and HasNoUsers keep their
        // previous values.
        var hubusers =  (List<HubUser>)null;
        try
        {
            // Without internet access the API is not called and nothing is cached; only the
            // finally block runs.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                Logger.LogEvent(
                    $"Calling API to refresh users from server. Hub Id: {SelectedHub?.HubId}",this);
                hubusers = await _apiService.GetAllUsersForHubs();
                Logger.LogEvent(
                    $"Successfully returned from API. Number of Hub Users: {hubusers?.Count} Hub Id: {SelectedHub?.HubId}", this);
                // The unfiltered list for all hubs is cached under "HubUsers"; TransferOwnership
                // later reads this same key to update roles.
                await BlobCache.LocalMachine.InsertObject("HubUsers", hubusers);
                Logger.LogEvent($"Local storage updated successfully. Hub Id: {SelectedHub?.HubId}",this);

                // Filtering and list updates are queued to the main thread because they change
                // bound properties.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Update display
                    IsRefreshing = false;
                    if (hubusers != null)
                    {
                        // Keeps only users of the selected hub who are not pending invitations and
                        // not "Primary"; for example, a hub with a Primary, a Secondary and a
                        // pending Secondary leaves one user.
                        hubusers = hubusers.Where(x =>
                            x.HubId == SelectedHub.HubId && !x.IsPendingInvitation && x.RoleName != "Primary").ToList();
                    }
                    UpdateListItems(hubusers);
                    // True for a null or empty filtered list, which switches the view to its empty
                    // state.
                    HasNoUsers = hubusers == null || hubusers.Count < 1;
                });
            }
        }
        catch (Exception exception)
        {
            HandleError(exception,nameof(RefreshUsersFromServer), nameof(TransferOwnershipPageViewModel));
        }
        finally
        {
            // Runs whether the API call succeeded, failed or was skipped, so the spinner is always
            // cleared here.
            ShowSubtitle = !HasNoUsers;
            IsRefreshing = false;
        }
    }


    /// <summary>Retrieves users for hubs.</summary>
    private void GetUsersForHubs()
    {
        Logger.LogEvent($"Executing GetUsersForHubs. Hub Id: {SelectedHub?.HubId}",this);
        // Go fetch the data without stalling the UI.
        _ = Task.Factory.StartNew(async () =>
        {
            try
            {
                // Update display and local storage
                await RefreshUsersFromServer();
            }
            catch (Exception exception)
            {
                HandleError(exception,nameof(GetUsersForHubs), nameof(TransferOwnershipPageViewModel));
            }
            finally
            {
                // IsRefreshing is cleared again on the main thread once the background work ends,
                // whatever the outcome.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    IsRefreshing = false;
                });
            }
            
        });
    }
    
    /// <summary>Updates the display item list.</summary>
    /// <param name="users">The users.</param>
    private void UpdateListItems(List<HubUser> users)
    {
        // Called from the main-thread callback in RefreshUsersFromServer with the already filtered
        // list.
        Logger.LogEvent($"Executing {nameof(UpdateListItems)}. Number " +
                        $"of Users: {users?.Count} Hub Id: {SelectedHub?.HubId}", this);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            try
            {
                // A null or empty input still yields a new empty collection, so the bound list is
                // never null after an update.
                if (users != null && users.Count > 0)
                {
                    foreach (var user in users)
                    {
                        // Every listed user gets the localized "User" label for RoleType,
                        // overwriting any value from the API.
                        user.RoleType = LanguageResources.User;
                    }
                    // The collection expression builds a new ObservableCollection, so the setter
                    // sees a different instance and raises the change.
                    HubUsers = [..users];
                }
                else
                {
                    HubUsers = [];
                }
                Logger.LogEvent($"Successfully updated list items. Number " +
                                $"of Users: {HubUsers?.Count} Hub Id: {SelectedHub?.HubId}", this);
                Console.WriteLine(users);
            }
            catch (Exception exception)
            {
                Logger.LogException(exception,this);
            }
        });
    }

    /// <summary>
    /// Function for user to transfer ownership of hub to another user.
    /// </summary>
    private async Task TransferOwnership()
    {
        try
        {
            // The loading overlay lives until the try block exits; the using declaration disposes
            // it even when a result code throws below.
            using var progress = _dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black);
        
            // The hub id comes from the selected user's record, not from SelectedHub.
            var newRequest = new TransferOwnershipRequest
            {
                HubId = SelectedUser.HubId,
                ToUserId = SelectedUser.UserId
            };

            Logger.LogEvent(
                $"Calling API to transfer ownership to user Id: {SelectedUser?.UserId}. Hub Id: {SelectedUser?.HubId}",
                this);
            // The API returns an int that is compared with TransferOwnershipResultCodes values;
            // the log line casts it to show the enum name.
            var transferOwnershipResult = await _apiService.TransferOwnership(newRequest);
            Logger.LogEvent(
                $"Successfully returned from API. Result: {(TransferOwnershipResultCodes)transferOwnershipResult}. New primary " +
                $"user Id: {SelectedUser?.UserId}. Hub Id: {SelectedUser?.HubId}",
                this);
        
            switch (transferOwnershipResult)
            {
                case (int)TransferOwnershipResultCodes.Successful:
                    Logger.LogEvent($"Transfer ownership OK. New Primary User Id: {SelectedUser?.UserId}. Hub Id: {SelectedUser?.HubId}",this);
                    // Update local storage.
                    var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                                  .Catch(Observable.Return(new List<Hub>()));
                    // If the hub is not in the cache, the in-memory SelectedHub is changed
                    // instead, and it is still passed to the success page.
                    var selectedHub = hubs.FirstOrDefault(h => h.HubId == SelectedHub.HubId) ?? SelectedHub;
                    // After the transfer, the current user becomes Secondary on this hub and the
                    // hub records the new primary user's email.
                    selectedHub.RoleName = "Secondary";
                    selectedHub.PrimaryUserEmail = SelectedUser.Email;
                    await BlobCache.LocalMachine.InsertObject("Hubs", hubs);
                    var hubusers = await BlobCache.LocalMachine.GetObject<List<HubUser>>("HubUsers")
                        .Catch(Observable.Return(new List<HubUser>()));
                    // Reads back the list cached by RefreshUsersFromServer, keeping only
                    // non-pending users of this hub; this narrowed list is what gets saved.
                    hubusers = hubusers.Where(x => x.HubId == SelectedHub.HubId && !x.IsPendingInvitation).ToList();
                    var secondaryUsers = hubusers.Where(x => x.HubId == SelectedHub.HubId);
                    var currentPrimaryUser = secondaryUsers.FirstOrDefault(x=> x.RoleName == "Primary");
                    // UserId is a string on HubUser, so the request's ToUserId is converted with
                    // ToString before the comparison.
                    var newPrimaryUser = secondaryUsers.FirstOrDefault(x => x.UserId == newRequest.ToUserId.ToString());
                    // Either user may be absent from the cache; each role is changed only when its
                    // user is found.
                    if (currentPrimaryUser != null)
                    {
                        currentPrimaryUser.RoleName = "Secondary";
                    }
                    if (newPrimaryUser != null)
                    {
                        newPrimaryUser.RoleName = "Primary";
                    }
                    await BlobCache.LocalMachine.InsertObject("HubUsers", hubusers);
                    Logger.LogEvent($"Local storage updated successfully. New Primary User Id: {SelectedUser?.UserId}. Hub Id: {SelectedUser?.HubId}",this);
                        
                    // The success page receives the new owner's name and the updated hub; the
                    // "../" route replaces this page instead of stacking on top of it.
                    var navigationParameter = new Dictionary<string, object>{{"userName", SelectedUser.FullName},
                        {"selectedHub", selectedHub}};
                    await NavigationService.NavigateAsync("../TransferOwnershipSuccess",navigationParameter);
                    break;
                // Known failure codes are logged and turned into exceptions, so every non-success
                // result ends in the single catch below.
                case (int)TransferOwnershipResultCodes.NotPrimaryUser:
                    Logger.LogEvent($"Transfer ownership failed - current user is not primary user. Hub Id: {SelectedUser?.HubId}",this);
                    throw new Exception($"User requesting transfer ownership is not primary user. Hub Id: {SelectedUser?.HubId}");
                case (int)TransferOwnershipResultCodes.ToUserDoesNotExist:
                    Logger.LogEvent($"To user does not exist. User Id: {SelectedUser?.UserId} Hub Id: {SelectedUser?.HubId}",this);
                    throw new Exception($"User does not exist. User Id: {SelectedUser?.UserId} Hub Id: {SelectedUser?.HubId}");
                default:
                    Logger.LogEvent(
                        $"Transfer ownership failed - API result: {transferOwnershipResult}. To User Id: {SelectedUser?.UserId} Hub Id: {SelectedUser?.HubId}",
                        this);
                    throw new Exception(
                        $"Transfer ownership request failed.  Unknown code returned from API. Code: {transferOwnershipResult} To User Id: {SelectedUser?.UserId} Hub Id: {SelectedUser?.HubId}");
            }
        }
        catch (Exception exception)
        {
            // HandleError gets a dialog message specific to transfer failures, in addition to the
            // method and class names.
            HandleError(exception,nameof(TransferOwnership), nameof(TransferOwnershipPageViewModel),
                _dialogMessages.ErrorOccurredTransferringOwnership);
        }
        finally
        {
            // Clears the spinner after both success and failure; the loading overlay was already
            // disposed when the try block exited.
            IsRefreshing = false;
        }
    }
}
