/*
 * Holds the bindable state and commands behind the main page, which covers hubs, zones,
 * appliances, notifications and hub users, along with the account and navigation actions reached
 * from that page. Every property setter returns early when the new value equals the stored one, so
 * PropertyChanged is raised only on a real change. The navigation-style handlers share the
 * CanNavigate flag: they return at once while it is false, clear it before awaiting, and restore
 * it in a finally block. DeleteAccount calls the API and, on a success code, hands off to SignOut.
 * SignOut queues the sign-out work onto the main thread behind a loading dialog. Destroy cancels
 * the shared token source and unsubscribes from messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Syncfusion.Maui.PullToRefresh;
using Syncfusion.Maui.TabView;

namespace FenvoVex.ViewModels;

public partial class MainPageViewModel : BaseViewModel
{
    #region Commands
        
    /// <summary>
    /// Backing field for a command the view binds to. Like every ICommand property here, the setter
    /// uses the static Equals, so assigning the same instance again, or null over null, raises no
    /// PropertyChanged.
    /// </summary>
    private ICommand _openControlHubCommand;
    public ICommand OpenControlHubCommand
    {
        get => _openControlHubCommand;
        set
        {
            if (Equals(_openControlHubCommand, value)) return;
            _openControlHubCommand = value;
            OnPropertyChanged(nameof(OpenControlHubCommand));
        }
    }        
        
    private ICommand _openZonesPageCommand;
    public ICommand OpenZonesPageCommand
    {
        get => _openZonesPageCommand;
        set
        {
            if (Equals(_openZonesPageCommand, value)) return;
            _openZonesPageCommand = value;
            OnPropertyChanged(nameof(OpenZonesPageCommand));
        }
    }
        
    private ICommand _hubSelectedCommand;
    public ICommand HubSelectedCommand
    {
        get => _hubSelectedCommand;
        set
        {
            if (Equals(_hubSelectedCommand, value)) return;
            _hubSelectedCommand = value;
            OnPropertyChanged(nameof(HubSelectedCommand));
        }
    }
        
    /// <summary>
    /// Command bound to the hub list's refresh action; the matching busy flag is IsHubsRefreshing
    /// below.
    /// </summary>
    private ICommand _refreshHubsCommand;
    public ICommand RefreshHubsCommand
    {
        get => _refreshHubsCommand;
        set
        {
            if (Equals(_refreshHubsCommand, value)) return;
            _refreshHubsCommand = value;
            OnPropertyChanged(nameof(RefreshHubsCommand));
        }
    }
        
    private ICommand _zoneSelectedCommand;
    public ICommand ZoneSelectedCommand
    {
        get => _zoneSelectedCommand;
        set
        {
            if (Equals(_zoneSelectedCommand, value)) return;
            _zoneSelectedCommand = value;
            OnPropertyChanged(nameof(ZoneSelectedCommand));
        }
    }
        
    private ICommand _openEnergyUsageCommand;
    public ICommand OpenEnergyUsageCommand
    {
        get => _openEnergyUsageCommand;
        set
        {
            if (Equals(_openEnergyUsageCommand, value)) return;
            _openEnergyUsageCommand = value;
            OnPropertyChanged(nameof(OpenEnergyUsageCommand));
        }
    }

    private ICommand _applianceSelectedCommand;

    public ICommand ApplianceSelectedCommand
    {
        get => _applianceSelectedCommand;
        set
        {
            if (Equals(_applianceSelectedCommand, value)) return;
            _applianceSelectedCommand = value;
            OnPropertyChanged(nameof(ApplianceSelectedCommand));
        }
    }

    private ICommand _tabTappedCommand;

    public ICommand TabTappedCommand
    {
        get => _tabTappedCommand;
        set
        {
            if (Equals(_tabTappedCommand, value)) return;
            _tabTappedCommand = value;
            OnPropertyChanged(nameof(TabTappedCommand));
        }
    }

    private ICommand _addProductZoneCommand;
    public ICommand AddProductZoneCommand
    {
        get => _addProductZoneCommand;
        set
        {
            if (Equals(_addProductZoneCommand, value)) return;
            _addProductZoneCommand = value;
            OnPropertyChanged(nameof(AddProductZoneCommand));
        }
    }
        
    /// <summary>
    /// Refreshes the zone and appliance lists together; its busy state is the single flag
    /// IsZonesAndAppliancesRefreshing rather than one flag per list.
    /// </summary>
    private ICommand _refreshZonesAndAppliancesCommand;
    public ICommand RefreshZonesAndAppliancesCommand
    {
        get => _refreshZonesAndAppliancesCommand;
        set
        {
            if (Equals(_refreshZonesAndAppliancesCommand, value)) return;
            _refreshZonesAndAppliancesCommand = value;
            OnPropertyChanged(nameof(RefreshZonesAndAppliancesCommand));
        }
    }
    #endregion       
        
    #region Properties
    /// <summary>
    /// Starts as true, so the hub overview is the initial state before any code changes it.
    /// </summary>
    private bool _showHubOverview = true;
    public bool ShowHubOverview
    {
        get => _showHubOverview;
        set
        {
            if (_showHubOverview == value) return;
            _showHubOverview = value;
            OnPropertyChanged(nameof(ShowHubOverview));
        }
    }
        
    /// <summary>
    /// Replacing the whole collection raises PropertyChanged for Hubs. Adding or removing items
    /// inside the same ObservableCollection is reported by the collection's own change events
    /// instead and does not pass through this setter.
    /// </summary>
    private ObservableCollection<Hub> _hubs;
    public ObservableCollection<Hub> Hubs
    {
        get => _hubs;
        set
        {
            if (Equals(_hubs, value)) return;
            _hubs = value;
            OnPropertyChanged(nameof(Hubs));
        }
    }

    /// <summary>
    /// Compared with Equals, so whether reselecting a different but equal Hub raises a notification
    /// depends on how Hub defines equality.
    /// </summary>
    private Hub _selectedHub;
    public Hub SelectedHub
    {
        get => _selectedHub;
        set
        {
            if (Equals(_selectedHub, value)) return;
            _selectedHub = value;
            OnPropertyChanged(nameof(SelectedHub));
        }
    }

    /// <summary>
    /// Starts false. Setting it to the value it already holds raises nothing, so a binding does not
    /// see a redundant false-to-false change.
    /// </summary>
    private bool _isHubsRefreshing = false;
    public bool IsHubsRefreshing
    {
        get => _isHubsRefreshing;
        set
        {
            if (_isHubsRefreshing == value) return;
            _isHubsRefreshing = value;
            OnPropertyChanged(nameof(IsHubsRefreshing));
        }
    }
        
    private bool _isZonesAndAppliancesRefreshing = false;
    public bool IsZonesAndAppliancesRefreshing
    {
        get => _isZonesAndAppliancesRefreshing;
        set
        {
            if (_isZonesAndAppliancesRefreshing == value) return;
            _isZonesAndAppliancesRefreshing = value;
            OnPropertyChanged(nameof(IsZonesAndAppliancesRefreshing));
        }
    }

    /// <summary>
    /// Empty-state flag for the hub list. It is kept as stored state and is not computed from Hubs,
    /// so it changes only when it is assigned.
    /// </summary>
    private bool _hasNoHubs = false;
    public bool HasNoHubs
    {
        get => _hasNoHubs;
        set
        {
            if (_hasNoHubs == value) return;
            _hasNoHubs = value;
            OnPropertyChanged(nameof(HasNoHubs));
        }
    }
        
    /// <summary>
    /// Defaults to false until it is assigned; nothing in these members sets it.
    /// </summary>
    private bool _userIsService = false;
    public bool UserIsService
    {
        get => _userIsService;
        set
        {
            if (_userIsService == value) return;
            _userIsService = value;
            OnPropertyChanged(nameof(UserIsService));
        }
    }
    
    /// <summary>
    /// Starts true, so the first tab counts as selected before any tab tap is handled.
    /// </summary>
    private bool _firstTabSelected = true;

    public bool FirstTabSelected
    {
        get => _firstTabSelected;
        set
        {
            if (_firstTabSelected == value) return;
            _firstTabSelected = value;
            OnPropertyChanged(nameof(FirstTabSelected));
        }
    }
        
    /// <summary>
    /// Uses ordinal comparison, an exact, case-sensitive and culture-independent match. For
    /// example, "Appliances" and "appliances" count as different and raise a notification.
    /// </summary>
    private string _appliancesTabText;
    public string AppliancesTabText
    {
        get => _appliancesTabText;
        set
        {
            if (string.Equals(_appliancesTabText, value, StringComparison.Ordinal)) return;
            _appliancesTabText = value;
            OnPropertyChanged(nameof(AppliancesTabText));
        }
    }

    /// <summary>
    /// Flat zone list, kept beside ZonesGrouped. Each is replaced through its own setter, so
    /// updating one does not update the other.
    /// </summary>
    private ObservableCollection<Zone> _zones;
    public ObservableCollection<Zone> Zones
    {
        get => _zones;
        set
        {
            if (Equals(_zones, value)) return;
            _zones = value;
            OnPropertyChanged(nameof(Zones));
        }
    }
        
    /// <summary>
    /// Zones grouped under a string key, using the project's Grouping type for a grouped list view.
    /// </summary>
    private ObservableCollection<Common.Util.Grouping<string, Zone>> _zonesGrouped;
    public ObservableCollection<Common.Util.Grouping<string, Zone>> ZonesGrouped
    {
        get => _zonesGrouped;
        set
        {
            if (Equals(_zonesGrouped, value)) return;
            _zonesGrouped = value;
            OnPropertyChanged(nameof(ZonesGrouped));
        }
    }

    private ObservableCollection<Appliance> _appliances;
    public ObservableCollection<Appliance> Appliances
    {
        get => _appliances;
        set
        {
            if (Equals(_appliances, value)) return;
            _appliances = value;
            OnPropertyChanged(nameof(Appliances));
        }
    }
        
    /// <summary>
    /// Appliance counterpart of ZonesGrouped. It is stored and notified independently of the flat
    /// Appliances collection.
    /// </summary>
    private ObservableCollection<Common.Util.Grouping<string, Appliance>> _appliancesGrouped;
    public ObservableCollection<Common.Util.Grouping<string, Appliance>> AppliancesGrouped
    {
        get => _appliancesGrouped;
        set
        {
            if (Equals(_appliancesGrouped, value)) return;
            _appliancesGrouped = value;
            OnPropertyChanged(nameof(AppliancesGrouped));
        }
    }
        
    private Zone _selectedZone;
    public Zone SelectedZone
    {
        get => _selectedZone;
        set
        {
            if (Equals(_selectedZone, value)) return;
            _selectedZone = value;
            OnPropertyChanged(nameof(SelectedZone));
        }
    }
        
    /// <summary>
    /// Compared with Equals like the other selection properties; assigning null after a selection
    /// raises a change.
    /// </summary>
    private Appliance _selectedAppliance;
    public Appliance SelectedAppliance
    {
        get => _selectedAppliance;
        set
        {
            if (Equals(_selectedAppliance, value)) return;
            _selectedAppliance = value;
            OnPropertyChanged(nameof(SelectedAppliance));
        }
    }
        
    private bool _hasNoZones = false;
    public bool HasNoZones
    {
        get => _hasNoZones;
        set
        {
            if (_hasNoZones == value) return;
            _hasNoZones = value;
            OnPropertyChanged(nameof(HasNoZones));
        }
    }
        
    private bool _hasNoAppliances = false;
    public bool HasNoAppliances
    {
        get => _hasNoAppliances;
        set
        {
            if (_hasNoAppliances == value) return;
            _hasNoAppliances = value;
            OnPropertyChanged(nameof(HasNoAppliances));
        }
    }
        
    /// <summary>
    /// Several delete-mode and notification commands sit in the Properties region, but they follow
    /// the same equality-checked setter pattern as the commands above.
    /// </summary>
    private ICommand _cancelDeleteCommand;
    public ICommand CancelDeleteCommand
    {
        get => _cancelDeleteCommand;
        set
        {
            if (Equals(_cancelDeleteCommand, value)) return;
            _cancelDeleteCommand = value;
            OnPropertyChanged(nameof(CancelDeleteCommand));
        }
    }
        
    private ICommand _enterDeleteModeCommand;
    public ICommand EnterDeleteModeCommand
    {
        get => _enterDeleteModeCommand;
        set
        {
            if (Equals(_enterDeleteModeCommand, value)) return;
            _enterDeleteModeCommand = value;
            OnPropertyChanged(nameof(EnterDeleteModeCommand));
        }
    }
        
    private ICommand _notificationSelectedCommand;
    public ICommand NotificationSelectedCommand
    {
        get => _notificationSelectedCommand;
        set
        {
            if (Equals(_notificationSelectedCommand, value)) return;
            _notificationSelectedCommand = value;
            OnPropertyChanged(nameof(NotificationSelectedCommand));
        }
    }
        
    private ICommand _refreshNotificationsCommand;
    public ICommand RefreshNotificationsCommand
    {
        get => _refreshNotificationsCommand;
        set
        {
            if (Equals(_refreshNotificationsCommand, value)) return;
            _refreshNotificationsCommand = value;
            OnPropertyChanged(nameof(RefreshNotificationsCommand));
        }
    }
        
    private ICommand _notificationOptionsCommand;
    public ICommand NotificationOptionsCommand
    {
        get => _notificationOptionsCommand;
        set
        {
            if (Equals(_notificationOptionsCommand, value)) return;
            _notificationOptionsCommand = value;
            OnPropertyChanged(nameof(NotificationOptionsCommand));
        }
    }
        
    private ICommand _deleteAllSelectedCommand;
    public ICommand DeleteAllSelectedCommand
    {
        get => _deleteAllSelectedCommand;
        set
        {
            if (Equals(_deleteAllSelectedCommand, value)) return;
            _deleteAllSelectedCommand = value;
            OnPropertyChanged(nameof(DeleteAllSelectedCommand));
        }
    }
        
    private ICommand _selectAllCommand;
    public ICommand SelectAllCommand
    {
        get => _selectAllCommand;
        set
        {
            if (Equals(_selectAllCommand, value)) return;
            _selectAllCommand = value;
            OnPropertyChanged(nameof(SelectAllCommand));
        }
    }
        
    /// <summary>
    /// Starts false. It is a plain flag, and entering or leaving delete mode happens only through
    /// whatever assigns it.
    /// </summary>
    private bool _inDeleteMode = false;
    public bool InDeleteMode
    {
        get => _inDeleteMode;
        set
        {
            if (_inDeleteMode == value) return;
            _inDeleteMode = value;
            OnPropertyChanged(nameof(InDeleteMode));
        }
    }
        
    /// <summary>
    /// Busy flag for the notifications refresh, separate from the hub and zone refresh flags, so
    /// each list can show its own refresh state.
    /// </summary>
    private bool _isNotificationsRefreshing = false;
    public bool IsNotificationsRefreshing
    {
        get => _isNotificationsRefreshing;
        set
        {
            if (_isNotificationsRefreshing == value) return;
            _isNotificationsRefreshing = value;
            OnPropertyChanged(nameof(IsNotificationsRefreshing));
        }
    }
        
    private bool _hasNoNotifications = false;
    public bool HasNoNotifications
    {
        get => _hasNoNotifications;
        set
        {
            if (_hasNoNotifications == value) return;
            _hasNoNotifications = value;
            OnPropertyChanged(nameof(HasNoNotifications));
        }
    }
        
    private ObservableCollection<Notification> _notifications;
    public ObservableCollection<Notification> Notifications
    {
        get => _notifications;
        set
        {
            if (Equals(_notifications, value)) return;
            _notifications = value;
            OnPropertyChanged(nameof(Notifications));
        }
    }
        
    private Notification _selectedNotification;
    public Notification SelectedNotification
    {
        get => _selectedNotification;
        set
        {
            if (Equals(_selectedNotification, value)) return;
            _selectedNotification = value;
            OnPropertyChanged(nameof(SelectedNotification));
        }
    }
        
    /// <summary>
    /// Held as a string rather than a number, so it is compared ordinally like the other text
    /// properties. Setting "3" again raises nothing, but "03" counts as different.
    /// </summary>
    private string _newNotifications;
    public string NewNotifications
    {
        get => _newNotifications;
        set
        {
            if (string.Equals(_newNotifications, value, StringComparison.Ordinal)) return;
            _newNotifications = value;
            OnPropertyChanged(nameof(NewNotifications));
        }
    }
        
    /// <summary>
    /// Display text, compared ordinally, so only an exact change of text triggers a notification.
    /// </summary>
    private string _notificationsSelected;
    public string NotificationsSelected
    {
        get => _notificationsSelected;
        set
        {
            if (string.Equals(_notificationsSelected, value, StringComparison.Ordinal)) return;
            _notificationsSelected = value;
            OnPropertyChanged(nameof(NotificationsSelected));
        }
    }
        
    private string _selectAllText;
    public string SelectAllText
    {
        get => _selectAllText;
        set
        {
            if (string.Equals(_selectAllText, value, StringComparison.Ordinal)) return;
            _selectAllText = value;
            OnPropertyChanged(nameof(SelectAllText));
        }
    }
        
    private ICommand _refreshUsersCommand;
    public ICommand RefreshUsersCommand
    {
        get => _refreshUsersCommand;
        set
        {
            if (Equals(_refreshUsersCommand, value)) return;
            _refreshUsersCommand = value;
            OnPropertyChanged(nameof(RefreshUsersCommand));
        }
    }
        
    private ICommand _deleteUserCommand;
    public ICommand DeleteUserCommand
    {
        get => _deleteUserCommand;
        set
        {
            if (Equals(_deleteUserCommand, value)) return;
            _deleteUserCommand = value;
            OnPropertyChanged(nameof(DeleteUserCommand));
        }
    }
        
    private ICommand _navigateToAddUserCommand;
    public ICommand NavigateToAddUserCommand
    {
        get => _navigateToAddUserCommand;
        set
        {
            if (Equals(_navigateToAddUserCommand, value)) return;
            _navigateToAddUserCommand = value;
            OnPropertyChanged(nameof(NavigateToAddUserCommand));
        }
    }
        
    /// <summary>
    /// Hub users grouped under a string key. It is exposed only in grouped form; there is no flat
    /// user list in these members.
    /// </summary>
    private ObservableCollection<Common.Util.Grouping<string, HubUser>> _hubUsers;
    public ObservableCollection<Common.Util.Grouping<string, HubUser>> HubUsers
    {
        get => _hubUsers;
        set
        {
            if (Equals(_hubUsers, value)) return;
            _hubUsers = value;
            OnPropertyChanged(nameof(HubUsers));
        }
    }
        
    private bool _hasNoUsers = false;
    public bool HasNoUsers
    {
        get => _hasNoUsers;
        set
        {
            if (_hasNoUsers == value) return;
            _hasNoUsers = value;
            OnPropertyChanged(nameof(HasNoUsers));
        }
    }
        
    private HubUser _selectedUser;
    public HubUser SelectedUser
    {
        get => _selectedUser;
        set
        {
            if (Equals(_selectedUser, value)) return;
            _selectedUser = value;
            OnPropertyChanged(nameof(SelectedUser));
        }
    }
        
    /// <summary>
    /// Starts false and changes only when assigned.
    /// </summary>
    private bool _hasPrimaryHubs = false;
    public bool HasPrimaryHubs
    {
        get => _hasPrimaryHubs;
        set
        {
            if (_hasPrimaryHubs == value) return;
            _hasPrimaryHubs = value;
            OnPropertyChanged(nameof(HasPrimaryHubs));
        }
    }
        
    /// <summary>
    /// Separate from SelectedHub, so choosing a hub here for the users view leaves the main hub
    /// selection unchanged.
    /// </summary>
    private Hub _selectedUserHub;
    public Hub SelectedUserHub
    {
        get => _selectedUserHub;
        set
        {
            if (Equals(_selectedUserHub, value)) return;
            _selectedUserHub = value;
            OnPropertyChanged(nameof(SelectedUserHub));
        }
    }
        
    private bool _isUsersRefreshing = false;
    public bool IsUsersRefreshing
    {
        get => _isUsersRefreshing;
        set
        {
            if (_isUsersRefreshing == value) return;
            _isUsersRefreshing = value;
            OnPropertyChanged(nameof(IsUsersRefreshing));
        }
    }
    #endregion            

    #region Private Methods

    /// <summary>
    /// base.Destroy runs first. If it throws, the token cancel and the unsubscribe are skipped, and
    /// the exception is only logged with the cancel message. The null-conditional call makes a null
    /// _tokenSource a no-op.
    /// </summary>
    public override void Destroy()
    {
        try
        {
            base.Destroy();
            _tokenSource?.Cancel();
            UnsubscribeFromMessages();
        }
        catch (Exception ex)
        {
            Logger.LogEvent("Could not cancel token source. " + ex.Message);
        }
    }

    /// <summary>
    /// Returns as soon as the work is queued on the main thread. The catch below only sees
    /// exceptions thrown while queuing; anything thrown inside the async lambda is not caught here.
    /// </summary>
    public void SignOut()
    {
        Logger.LogEvent("Executing SignOut");
        try
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The using block disposes the loading dialog after SignOutUser completes, or if
                // it throws, so the black-masked overlay does not stay on screen either way.
                using (_dialogs.Loading(LanguageResources.SigningOut, null, null, true, MaskType.Black))
                {
                    await SignOutUser();

                    Logger.LogEvent("Successfully signed out user");
                }
            });

        }
        catch (System.Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Shows a loading dialog while the API deletes the account. A result of 0 or 2 triggers a
    /// local sign-out; 1 throws, and the catch routes it to HandleError.
    /// </summary>
    public async Task DeleteAccount()
    {
        try
        {
            using (_dialogs.Loading(LanguageResources.Deleting, null, null, true, MaskType.Black))
            {
                Logger.LogEvent("Calling API delete account for user");

                // Call API to deactivate
                int result = await _apiService.DeleteAccount();
                
                // Result is logged before the switch, so the log records even codes that the
                // switch does not handle.
                Logger.LogEvent($"Successfully returned from API. Result: {result}");
                
                // 0 = deleted from B2C, 2 = not found in B2C
                switch (result)
                {
                    case 0:
                    case 2:
                        //remove account from local device
                        SignOut();
                        break;

                    case 1:
                        // Thrown inside the try, so it reaches the catch below rather than the
                        // caller.
                        throw new Exception("Could not delete B2C record");
                }
            }
        }
        catch (System.Exception ex)
        {
            // Passes the method and class names and the account-deletion error text to the shared
            // error handler; exceptions do not propagate to the awaiting caller.
            HandleError(ex, nameof(DeleteAccount), nameof(MainPageViewModel), _dialogMessages.DeleteAccount_Error);
        }
    }
        
    /// <summary>
    /// An async void event-style handler, so the try/catch is the only place its exceptions are
    /// observed. The CanNavigate guard blocks a second tap while the first navigation is being
    /// awaited. For example, with two quick taps, the first sets the flag false and the second
    /// returns at the check.
    /// </summary>
    public async void LaunchPrivacy(object obj)
    {
        Logger.LogEvent("User has pressed the privacy page button");
            
        if (!CanNavigate) return;
        CanNavigate = false;

        try
        {
            await NavigationService.NavigateAsync("PrivacyTerms", null, true);
        }
        catch (System.Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // Restored in finally, so a failed navigation still re-enables later navigation.
            CanNavigate = true;
        }
    }
        
    public async void LaunchRelatedProductsAndServices(object obj)
    {
        Logger.LogEvent("User has pressed the related products and services page button");
            
        if (!CanNavigate) return;
        CanNavigate = false;

        try
        {
            // Single parameter telling the PartnersPage navigation to load partners; it is passed
            // with the navigation call below.
            Dictionary<string, object> param = new()
            {
                { "loadPartners", true }
            };
                
            await NavigationService.NavigateAsync("PartnersPage", param, true);
        }
        catch (System.Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            CanNavigate = true;
        }
    }

    /// <summary>
    /// Unlike the other handlers, it clears CanNavigate inside the try, but the finally still
    /// restores it once the popup closes. Navigation therefore stays blocked only while the
    /// confirmation popup is awaited.
    /// </summary>
    async void ExecuteSignOutCommand(object obj)
    {
        Logger.LogEvent("User has pressed the sign out button");
        if (!CanNavigate) return;

        try
        {
            CanNavigate = false;
            DialogConfig DialogConfig = new DialogConfig(LanguageResources.SignOutTitle, LanguageResources.SignOutMessage);
                
            var buttons = new List<ButtonConfig>();
                
            // Cancel has no ButtonAction, so choosing it just closes the popup with nothing
            // further done.
            buttons.Add(new ButtonConfig{Text = LanguageResources.Cancel});
            // The primary button's action starts SignOut, which only queues its work, then returns
            // an already-completed task so the popup does not wait for sign-out to finish.
            buttons.Add( new ButtonConfig {Text = LanguageResources.SignOut, ButtonStyle = EButtonStyleType.Primary, ButtonAction = () =>
                    {
                        SignOut();
                        return Task.CompletedTask;
                    }});
            DialogConfig.Buttons = buttons;

            // Awaited, so the finally that re-enables navigation runs only after the user
            // dismisses the dialog.
            await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
        }
        catch (System.Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            CanNavigate = true;
        }
    }

    /// <summary>
    /// Same guard pattern as LaunchPrivacy: set false before the await, log any failure, and
    /// restore the flag in finally.
    /// </summary>
    async void ExecuteEditProfileCommand(object obj)
    {
        Logger.LogEvent("User has pressed the edit profile button");
        if (!CanNavigate) return;

        CanNavigate = false;
        try
        {
            await NavigationService.NavigateAsync("EditProfilePage", null, true);
        }
        catch (System.Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            CanNavigate = true;
        }
    }

    /// <summary>
    /// Runs only when Connectivity reports full internet access. With no internet the method does
    /// nothing visible and falls through to the finally.
    /// </summary>
    async void ExecuteDeleteAccountCommand(object obj)
    {
        Logger.LogEvent("User has pressed the delete account button");
            
        if (!CanNavigate) return;
        CanNavigate = false;

        try
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // The popup result is cast to bool?. A dismissal that returns null, or false,
                // fails the check below, and a non-bool result would throw an invalid cast that
                // the catch logs.
                bool? result = (bool?)await _popupService.ShowPopupAsync(new DialogDeleteAccount());

                if (result is true)
                {
                    // Awaited inside the guarded block, so CanNavigate stays false for the whole
                    // API call and is restored only after DeleteAccount returns.
                    await DeleteAccount();
                }
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // Always re-enables navigation, whether the account was deleted, the user cancelled,
            // there was no connection, or an exception was logged.
            CanNavigate = true;
        }
    }
        
    #endregion
}
