/*
 * Drives the notifications list and the hub users list of the main page. Tapping a notification
 * either toggles its selection, when delete mode is on, or opens it in a popup whose result leads
 * to a delete confirmation or an invite response. Select-all and the delete commands keep the
 * selection counter text and the Select/Deselect label in step with the IsSelected flags. Hub
 * users are loaded through the Akavache cache, then tagged with role text and deletability and
 * grouped by hub for display. CanNavigate works as a shared gate so a second tap is ignored while
 * a command is still running.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels
{
    public partial class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Switches the list into multi-select delete mode. It clears any opened notification,
        /// resets the counter to the number already flagged and sets the label back to Select all.
        /// </summary>
        private void ExecuteEnterDeleteModeCommand(object obj)
        {
            Logger.LogEvent("User has pressed the delete mode button.", this, string.Empty, "ExecuteEnterDeleteModeCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2711);
            // Does nothing if another gated command is still running. The gate is reopened in
            // finally, so a failure cannot leave navigation blocked.
            if (CanNavigate == true)
			{
                CanNavigate = false;

                try
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        SelectedNotification = null;
                        InDeleteMode = true;
                        // Replaces the collection with a new one holding the same items, or an
                        // empty one when it was null, so the Count calls below never run on null.
                        Notifications = Notifications != null ? new ObservableCollection<FenvoVex.Model.Notification>(Notifications) : new ObservableCollection<FenvoVex.Model.Notification>();
                        NotificationsSelected = $"{Notifications.Count(h => h.IsSelected)} {LanguageResources.SelectedNotifications}";
                        SelectAllText = LanguageResources.SelectAll;
                    });
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this, string.Empty, "ExecuteEnterDeleteModeCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2735);
                }
                finally
				{
                    CanNavigate = true;
                }
            }
           
        }

        /// <summary>
        /// Serves both modes. In delete mode a tap flips the tapped item's selection and refreshes
        /// the counters. Otherwise the tapped item becomes SelectedNotification and is opened in a
        /// popup.
        /// </summary>
        private async void ExecuteNotificationSelectedCommand(object? obj)
        {
            if (CanNavigate == true)
			{
                CanNavigate = false;

                try
                {
                    if (InDeleteMode)
                    {
                        if (obj is Model.Notification notification)
                        {
                            // Logged before the flag is flipped, so the word describes the action
                            // being taken and the count is the one before this tap.
                            Logger.LogEvent($"User has {(notification.IsSelected ? "deselected" : "selected")} a notification. Notification Id: {notification?.Id} Number of selected notifications: {Notifications?.Count(c => c.IsSelected)}", this, string.Empty, "ExecuteNotificationSelectedCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2760);
                            if (!notification.IsSelected)
                            {
                                notification.IsSelected = true;
                            }
                            else
                            {
                                notification.IsSelected = false;
                            }
                        }
                        var selectedCount = Notifications?.Count(c => c.IsSelected);
                        // The label only offers Deselect all when every item is selected. For
                        // example, 4 of 4 selected shows Deselect all, while 3 of 4 shows Select
                        // all.
                        SelectAllText = selectedCount == Notifications?.Count ? LanguageResources.DeselectAll : LanguageResources.SelectAll;
                        NotificationsSelected = $"{selectedCount} {LanguageResources.SelectedNotifications}";
                    }
                    else
                    {
                        // A parameter that is not a Notification gives null here, and
                        // OpenNotification then does nothing.
                        SelectedNotification = obj as FenvoVex.Model.Notification;
                        await OpenNotification();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this, string.Empty, "ExecuteNotificationSelectedCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2787);
                }
                finally
				{
                    CanNavigate = true;
                }
            }

        }

		/// <summary>
		/// Marks an unread notification as read, then shows it in a DialogNotification popup and
		/// acts on the button chosen there.
		/// </summary>
		private async Task OpenNotification()
        {
            Logger.LogEvent($"Executing OpenNotification Notification Id: {SelectedNotification?.Id}", this, string.Empty, "OpenNotification", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2801);

            if (SelectedNotification != null)
            {                
                if (!SelectedNotification.IsRead)
                {
                    // Started without being awaited, so the popup opens straight away instead of
                    // waiting for the read update to finish.
                    var t = MarkNotificationRead();
                }

                // A dismissed popup gives null, which skips the switch. Result values not listed
                // in the switch are ignored.
                var result = (NotificationPopupResult?)await _popupService.ShowPopupAsync(new DialogNotification(SelectedNotification));

                if (result.HasValue)
                {
                    var contextResult = result;

                    switch (contextResult)
                    {
                        case NotificationPopupResult.Delete:
                            // Not in delete mode here, so the single-item confirmation's Yes
                            // button calls DeleteNotification for SelectedNotification.
                            ShowConfirmationDialog();
                            break;

                        case NotificationPopupResult.RejectInvite:
                            await RespondToInvite(false);
                            break;

                        case NotificationPopupResult.AcceptInvite:
                            await RespondToInvite(true);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts unread notifications and pushes that number both to the NewNotifications text and
        /// to the app-level badge update.
        /// </summary>
        private void UpdateMessageCountOnBadge()
        {
            try
            {
                int badgeCount = Notifications?.Count(x => !x.IsRead) ?? 0;

                Logger.LogEvent($"Executing {nameof(UpdateMessageCountOnBadge)}.  New notification count: {badgeCount}", this, string.Empty, "UpdateMessageCountOnBadge", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2885);

                // For example, 3 unread gives "3 " followed by the localized suffix, while 0 gives
                // an empty string so no text shows.
                NewNotifications = (badgeCount > 0) ? $"{badgeCount} {LanguageResources.NewNotifications}" : string.Empty;

                (Application.Current as App).UpdateUnreadNotificationBadges(badgeCount);
             }
            catch (Exception ex)
            {
                Logger.LogException(ex, this, string.Empty, "UpdateMessageCountOnBadge", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2894);
            }
        }

        /// <summary>
        /// Toggles the whole list. If every item is selected, all are cleared. Otherwise all are
        /// selected, so 2 of 5 selected becomes 5 of 5.
        /// </summary>
        private void ExecuteSelectAllCommand(object obj)
        {
            try
            {
                var selectedCount = Notifications.Count(c => c.IsSelected);

                Logger.LogEvent($"User has pressed the {(selectedCount == Notifications.Count ? "Deselect" : "Select")} all notifications button.", this, string.Empty, "ExecuteSelectAllCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2907);

                if (selectedCount == Notifications.Count)
                {
                    foreach (var n in Notifications)
                    {
                        n.IsSelected = false;
                    }
                    
                    SelectAllText = LanguageResources.SelectAll;
                }
                else
                {
                    foreach (var n in Notifications)
                    {
                        n.IsSelected = true;
                    }

                    SelectAllText = LanguageResources.DeselectAll;
                }

                // The counter is recounted from the flags instead of reusing selectedCount,
                // because the loops above have just changed them.
                NotificationsSelected = $"{Notifications.Count(h => h.IsSelected)} {LanguageResources.SelectedNotifications}";
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this, string.Empty, "ExecuteSelectAllCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2933);
            }
            finally
			{
                CanNavigate = true;
			}
        }

        /// <summary>
        /// Opens the delete confirmation only when at least one item is flagged. With none flagged,
        /// it shows a message instead.
        /// </summary>
        async void ExecuteDeleteAllSelectedCommand(object obj)
        {
            Logger.LogEvent("User has pressed the delete all selected notifications button", this, string.Empty, "ExecuteDeleteAllSelectedCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2947);

            try
            {
                var notificationsHaveBeenSelected = Notifications.Any(x => x.IsSelected);
                if (notificationsHaveBeenSelected)
                {
                    ShowConfirmationDialog();
                }
                else
                {
                    await ShowSimpleDialogMessage(_dialogMessages.Notifications_NothingSelectedToDelete);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this, string.Empty, "ExecuteDeleteAllSelectedCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 2964);
            }
        }

        /// <summary>
        /// Builds a Cancel/Yes confirmation popup. Its title and text depend on whether more than
        /// one notification is flagged, and the deletion itself only runs from the Yes button's
        /// action.
        /// </summary>
        async void ShowConfirmationDialog()
        {
            try
            {
                var selectedNotifications = Notifications.Where(x => x.IsSelected).ToList();
                // Zero or one flagged item falls to the single-item branch. This also covers the
                // case where the dialog is reached from an opened notification and nothing is
                // flagged.
                if (selectedNotifications.Count > 1)
                {
                    Logger.LogEvent($"Executing {nameof(ShowConfirmationDialog)}. Number of notifications selected to delete: {Notifications.Count(x => x.IsSelected)}", this, string.Empty, "ShowConfirmationDialog", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3042);
                    var deletemultinotificationDialog = new FenvoVex.Model.Common.DialogConfig(LanguageResources.DeleteNotifications, LanguageResources.DeleteMultiNotifications);

                    List<ButtonConfig> deletemultiButtons = new List<ButtonConfig>
                {
                    new ButtonConfig
                    {
                        // A button with no action, so choosing it just closes the popup without
                        // deleting.
                        Text = LanguageResources.Cancel
                    },
                    new ButtonConfig
                    {
                        Text = LanguageResources.Yes,
                        ButtonStyle = Common.Constants.EButtonStyleType.Primary,
						ButtonAction = async () =>
						{
							await DeleteAllSelected();
						}
					}
                };

                    deletemultinotificationDialog.Buttons = deletemultiButtons;

                    await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.MessageDialog(deletemultinotificationDialog));
                }
                else
                {
                    Logger.LogEvent($"Executing {nameof(ShowConfirmationDialog)}. Notification selected {SelectedNotification?.Id}", this, string.Empty, "ShowConfirmationDialog", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3055);
                    var deletemultinotificationDialog = new FenvoVex.Model.Common.DialogConfig(LanguageResources.DeleteNotification, LanguageResources.DeleteSingleNotification);

                    List<ButtonConfig> deletemultiButtons = new List<ButtonConfig>
                    {
                        new ButtonConfig
                        {
                            Text = LanguageResources.Cancel
                        },
                        new ButtonConfig
                        {
                            Text = LanguageResources.Yes,
                            ButtonStyle = Common.Constants.EButtonStyleType.Primary,
							ButtonAction = async () =>
                            {
                                // The same single-item dialog serves two routes. In delete mode
                                // the one flagged item is removed through DeleteAllSelected. From
                                // an opened notification, SelectedNotification is removed through
                                // DeleteNotification.
                                if (InDeleteMode)
                                {
                                    await DeleteAllSelected();
                                }
                                else
                                {
                                    await DeleteNotification();
                                }
						    }
					    }
                    };

                    deletemultinotificationDialog.Buttons = deletemultiButtons;

                    await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.MessageDialog(deletemultinotificationDialog));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this, string.Empty, "ShowConfirmationDialog", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3084);
            }
        }

        /// <summary>
        /// Tells the user that hub access was granted and offers a button to jump back to the hubs
        /// list. The dialog text depends on SelectedNotification.
        /// </summary>
        private async Task ShowHubAccessDialog()
		{
			Logger.LogEvent($"Executing {nameof(ShowHubAccessDialog)}. Hub Name: {SelectedNotification?.HubName} Notification Id: {SelectedNotification?.Id} Hub Id: {SelectedNotification?.HubId}", this, string.Empty, "ShowHubAccessDialog", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3093);
			try
			{
                // With a hub name, the message is formatted with the sender's first name and the
                // hub name and shows an image. Without one, a generic access-granted text is used.
                if (!string.IsNullOrEmpty(SelectedNotification.HubName))
                {
                    FenvoVex.Model.Common.DialogConfig accessGrantedDialog = new FenvoVex.Model.Common.DialogConfig(LanguageResources.HubAccess, string.Format(LanguageResources.HubInvitationAcceptedWithDetail, SelectedNotification.SenderFirstName, SelectedNotification.HubName));
                    accessGrantedDialog.Image = "adv";

                    List<ButtonConfig> accessGrantedButtons = new List<ButtonConfig>
                    {
                        new ButtonConfig
                        {
                            Text = LanguageResources.OKUppercase
                        },
                        new ButtonConfig
                        {
                            Text = LanguageResources.GoToHubs,
                            ButtonStyle = Common.Constants.EButtonStyleType.Primary,
                            ButtonAction = async () =>
                            {
                                // Sets the selected tab to index 0 before calling
                                // ExecuteBackToHubsList. The awaited completed task only gives the
                                // lambda an awaitable body.
                                SelectedTab = 0;
                                ExecuteBackToHubsList();
                                await Task.CompletedTask;
                            }
                        }
                    };

                    accessGrantedDialog.Buttons = accessGrantedButtons;

                    await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.MessageDialog(accessGrantedDialog));
                }
                else
                {
                    // Same buttons as the branch above, but with no image and no name details.
                    FenvoVex.Model.Common.DialogConfig accessGrantedDialog = new FenvoVex.Model.Common.DialogConfig(LanguageResources.HubAccess, LanguageResources.HubAccessGranted);

                    List<ButtonConfig> accessGrantedButtons = new List<ButtonConfig>
                    {
                        new ButtonConfig
                        {
                            Text = LanguageResources.OKUppercase
                        },
                        new ButtonConfig
                        {
                            Text = LanguageResources.GoToHubs,
                            ButtonStyle = Common.Constants.EButtonStyleType.Primary,
                            ButtonAction = async () =>
                            {
                                SelectedTab = 0;
                                ExecuteBackToHubsList();
                                await Task.CompletedTask;
                            }
                        }
                    };

                    accessGrantedDialog.Buttons = accessGrantedButtons;

                    await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.MessageDialog(accessGrantedDialog));
                }
            }
			catch (Exception ex)
			{
                Logger.LogException(ex, this, string.Empty, "ShowHubAccessDialog", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3145);
            }
		}

        /// <summary>
        /// Calls the API for the users of all hubs. It throws NoInternetException unless the
        /// network state is exactly Internet, so a ConstrainedInternet or None state also throws
        /// before any call is made.
        /// </summary>
        public async Task<List<HubUser>> GetHubUsersFromServer()
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                // Callers deal with this throw in different ways. In GetUsersForHubs it reaches
                // the subscription's error handler, and GetHubUsersFromServerAndUpdateDisplay
                // catches it and passes it to HandleError.
                throw new NoInternetException("No internet");
            }

            Logger.LogEvent($"Calling API get users for hub", this, string.Empty, "GetHubUsersFromServer", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3160);

            var users = await _apiService.GetAllUsersForHubs();

            Logger.LogEvent($"Successfully returned from API. Number of users. {users?.Count}", this, string.Empty, "GetHubUsersFromServer", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3162);

            return users;
        }

        /// <summary>
        /// Pull-to-refresh entry point. It passes force, which makes the cache treat its entry as
        /// expired whatever its age.
        /// </summary>
        public void ExecuteRefreshUsersCommand(object obj)
        {
            Logger.LogEvent("User has pressed the refresh users button.", this, string.Empty, "ExecuteRefreshUsersCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3172);
            try
            {
                IsUsersRefreshing = true;

                // Only subscribes and returns at once, so the finally below runs before any data
                // arrives. The subscription's callback also clears the refreshing flag.
                GetUsersForHubs(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this, string.Empty, "ExecuteRefreshUsersCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3181);
            }
            finally
			{
                IsUsersRefreshing = false;
			}
        }

        /// <summary>
        /// Skips the cache entirely: it fetches from the server and redraws. Any error, including
        /// having no internet, goes to HandleError.
        /// </summary>
        public async Task GetHubUsersFromServerAndUpdateDisplay()
        {
            Logger.LogEvent("Executing GetHubUsersFromServerAndUpdateDisplay.", this, string.Empty, "GetHubUsersFromServerAndUpdateDisplay", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3195);

            try
			{
                var hubUsers = await GetHubUsersFromServer();
                UpdateDisplay(hubUsers);            
            }
            catch (Exception ex)
            {
                HandleError(ex, "GetHubUsersFromServerAndUpdateDisplay", "MainPageViewModel");
            }
        }

        /// <summary>
        /// Reads the HubUsers entry from Akavache's LocalMachine cache and may also fetch from the
        /// server. A cached value, when present, is emitted first, and a fetched one follows when
        /// the predicate says the entry is stale, so the success callback can run twice.
        /// </summary>
        void GetUsersForHubs(bool force = false)
        {
            Logger.LogEvent("Executing GetUsersForHubs", this, string.Empty, "GetUsersForHubs", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3214);

            var getFirstTime = BlobCache.LocalMachine.GetAndFetchLatest("HubUsers",
              async () => await GetHubUsersFromServer(),
              offset =>
              {
                  // The offset is the time the cached entry was stored. An entry stored 25 hours
                  // ago gives an elapsed time above 24 hours, which triggers a fetch, while one
                  // stored 2 hours ago does not unless force is set.
                  TimeSpan elapsed = DateTimeOffset.Now - offset;
                  var expired = force || elapsed > new TimeSpan(24, 0, 0);
                  return expired;
              }).Subscribe(
            (hubusers) =>
            {
                // Runs for each emitted list, so the display is redrawn first from the cache and
                // again from the server result.
                IsUsersRefreshing = false;
                UpdateDisplay(hubusers);

                Logger.LogEvent($"Successfully got users for hubs.  Number of users: {hubusers?.Count}", this, string.Empty, "GetUsersForHubs", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3232);
            },
            (err) => HandleError(err, "HandleError", "MainPageViewModel"));
        }

        /// <summary>
        /// Turns the flat user list into the grouped HubUsers collection. A null or empty list
        /// gives an empty collection and sets HasNoUsers.
        /// </summary>
        void UpdateDisplay(List<HubUser> users)
        {
            try
            {
                Logger.LogEvent($"Executing {nameof(UpdateDisplay)}. Number of users: {users?.Count}", this, string.Empty, "UpdateDisplay", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3244);

                if (users != null && users.Count > 0)
                {
                    // Reads the cached hubs synchronously. Catch turns any read error, such as a
                    // missing key, into an empty list, so no user is then marked deletable.
                    var hubs = BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>())).Wait();

                    if (hubs == null)
                    {
                        hubs = new List<Hub>();
                    }

                    //find which hubs user is an owner of
                    List<string> enableDeletingHubIds = hubs.Where(x => x.RoleName == "Primary").Select(x => x.HubId).ToList();

                    // Pending invitations are checked first, whatever their role name. Invitations
                    // and Secondary users are deletable only in hubs where this user's role is
                    // Primary, and any other role is labelled Owner.
                    foreach (var u in users)
                    {
                        //require info to aid deleting users
                        if (u.IsPendingInvitation)
                        {
                            if (enableDeletingHubIds.Contains(u.HubId))
                            {
                                // CanDelete is only ever set to true here. A user who does not
                                // meet the condition keeps whatever value it already had.
                                u.CanDelete = true;
                            }
                            u.RoleType = LanguageResources.InvitationSent;
                        }
                        else if (u.RoleName == "Secondary")
                        {
                            if (enableDeletingHubIds.Contains(u.HubId))
                            {
                                u.CanDelete = true;
                            }
                            u.RoleType = LanguageResources.User;
                        }
                        else
                        {
                            u.RoleType = LanguageResources.Owner;
                        }
                    }

                    //split the users up into lists grouped by hub, sort the users by lastname
                    var hubUsers = users.OrderBy(user => user.LastName).OrderBy(user => user.RoleName)
                        .GroupBy(user => new { user.HubId, user.HubFriendlyName })
                        .Select(userGroup => new Common.Util.Grouping<string, HubUser>(userGroup.Key.HubFriendlyName, userGroup));                      

                    HubUsers = new ObservableCollection<Common.Util.Grouping<string, HubUser>>(hubUsers);
                }
                else
                {
                    HubUsers = new ObservableCollection<Common.Util.Grouping<string, HubUser>>();
                }

                Logger.LogEvent($"Successfully updated display. Number of users: {HubUsers?.Count}", this, string.Empty, "UpdateDisplay", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3299);

                try
                {
                    // True for a null or empty list. This is set after HubUsers, so both empty
                    // cases show the no-users state.
                    HasNoUsers = users == null || users.Count < 1;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this, string.Empty, "UpdateDisplay", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3307);
                }
                Console.WriteLine(users);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this, string.Empty, "UpdateDisplay", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3314);
            }
        }

        /// <summary>
        /// Asks for confirmation in a DialogDeleteUser popup and deletes the chosen user only when
        /// the popup returns true. Both false and a dismissed popup (null) leave the list
        /// unchanged.
        /// </summary>
        private async void ExecuteDeleteUserCommand(object obj)
        {
            if (CanNavigate == true)
			{
                CanNavigate = false;
                try
                {
                    // A parameter that is not a HubUser makes SelectedUser null, and that null is
                    // passed on to the popup.
                    SelectedUser = obj as HubUser;

                    Logger.LogEvent("User has pressed the delete user button. User Id: " + SelectedUser?.UserId, this, string.Empty, "ExecuteDeleteUserCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3330);

                    var result = (bool?)await _popupService.ShowPopupAsync(new FenvoVex.Views.Dialogs.DialogDeleteUser(SelectedUser));
                    if (result is bool ok)
                    {
                        if (ok == true)
                        {
                            try
                            {
                                // Shows the refreshing indicator and keeps the gate closed while
                                // DeleteUser runs. The inner finally reopens the gate and clears
                                // the indicator even if the delete throws.
                                IsUsersRefreshing = true;
                                CanNavigate = false;

                                await DeleteUser(SelectedUser);
                            }
                            finally
                            {
                                IsUsersRefreshing = false;
                                CanNavigate = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this, string.Empty, "ExecuteDeleteUserCommand", @"/Users/runner/work/1/s/FenvoVex/MAUI/FenvoVex/ViewModels/MainPageViewModel.cs", 3351);
                }
                finally
				{
                    // Also reopens the gate on paths that never reach the inner finally, such as a
                    // cancelled or failed popup.
                    CanNavigate = true;
				}
            }
        }
    }
}
