/*
 * Keeps the main page's notification list up to date. Notifications come from the server or from
 * Akavache's local cache, are sorted newest first, and are pushed into observable properties and
 * the unread badge. The file also handles per-notification actions (options menu, invite
 * responses, cancelling delete mode) and a first-load popup that either opens the energy usage
 * report or starts a background download that caches the report and broadcasts
 * ReportsReadyMessage. Command handlers share the CanNavigate flag to ignore taps while one action
 * is running. A refresh requested during such an action or in delete mode is recorded in
 * _refreshAfterCurrentAction, which UpdateDisplay clears. Messenger handlers are registered at
 * most once per subscribe/unsubscribe cycle, tracked by _isSubscribedToPageNotificationMessages.
 */
using Acr.UserDialogs;
using Akavache;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Model.TimeSeriesReports;
using FenvoVex.Resx;
using FenvoVex.Services;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using System.Collections.ObjectModel;
using System.Threading;
using static FenvoVex.Common.Constants.MessengerTypes;

namespace FenvoVex.ViewModels
{
    public partial class MainPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Shows one of two dialogs depending on whether a background download of the hub energy
        /// usage report is already running: a three-choice dialog when none is, or a single-button
        /// "still loading" message when one is.
        /// </summary>
        private async Task ShowFirstLoadPopup()
        {
            // The check is keyed by method name, the same name passed to GetData below, so a
            // download started through "come back later" makes later calls take the else branch
            // until it finishes.
            if (!BackgroundDownloadService.IsMethodRunning(nameof(IAPIService.GetTsiEnergyUsageReport)))
            {
                var DialogConfig = new DialogConfig(LanguageResources.LargeDownloadTitle, LanguageResources.FirstDataLoadMessage);
                var buttons = new List<ButtonConfig>();
                // "Wait" opens the report page, which is asked to load data itself and to bypass
                // any cached copy via forceRefreshFromServer.
                buttons.Add(new ButtonConfig() { Text = LanguageResources.Wait, ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                {
                    var reportParam = new Dictionary<string, object>
                    {
                        { "title", SelectedHub.FriendlyName },
                        { "hubId", SelectedHub.HubId },
                        { "openedAtLevel", EnergyUsageReportOpenedAtLevel.Hub },
                        { "loadData", true },
                        { "forceRefreshFromServer", true }
                    };

                    await NavigationService.NavigateAsync(RouteConstants.TsiEnergyUsageReportPage, reportParam);
                } });
                // "Come back later" starts a background download for the selected hub and closes
                // without navigating.
                buttons.Add(new ButtonConfig() { Text = LanguageResources.ComeBackLater, ButtonAction = () => 
                {
                    var TsiEnergyUsageReportRequestForHub = new Model.TimeSeriesReports.TsiEnergyUsageReportRequestForHub();
                    TsiEnergyUsageReportRequestForHub.HubId = SelectedHub.HubId;
                    // The range runs from midnight 28 days ago up to the current moment. For
                    // example, at 14:30 the range is 28 days plus 14.5 hours, and the previous
                    // period is included for comparison.
                    TsiEnergyUsageReportRequestForHub.StartDate = (DateTime.Now - TimeSpan.FromDays(28)).Date;
                    TsiEnergyUsageReportRequestForHub.EndDate = DateTime.Now;
                    TsiEnergyUsageReportRequestForHub.TsiReportType = TsiReportType.Aggregated;
                    TsiEnergyUsageReportRequestForHub.Interval = TimeSpan.FromMinutes(10);
                    TsiEnergyUsageReportRequestForHub.IncludePreviousPeriod = true;

                    // StoreDataAndNotify() is called here, so its hub id is taken when the
                    // download starts, not when it completes.
                    BackgroundDownloadService.GetData<TsiEnergyUsageReport>(_apiService, TsiEnergyUsageReportRequestForHub, nameof(_apiService.GetTsiEnergyUsageReport), StoreDataAndNotify());
                    // The action returns an already completed task, so nothing in this dialog
                    // waits for the download.
                    return Task.CompletedTask;
                }});
                // Cancel has no ButtonAction, so it only closes the dialog.
                buttons.Add(new ButtonConfig() { Text = LanguageResources.Cancel });
                DialogConfig.Buttons = buttons;
                await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(DialogConfig));
            }
            else
            {
                var DialogConfig = new DialogConfig(LanguageResources.ReportsLoadingTitle, LanguageResources.TakeMoreTimeReportsMessage);
                var buttons = new List<ButtonConfig>();
                buttons.Add(new ButtonConfig() { Text = LanguageResources.ComeBackLater, ButtonStyle = EButtonStyleType.Primary });
                DialogConfig.Buttons = buttons;
                await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
            }
        }

        /// <summary>
        /// Builds the completion callback for a background report download. The callback stores the
        /// report in the TSI cache under the captured hub, then announces it with
        /// ReportsReadyMessage.
        /// </summary>
        private Func<TsiEnergyUsageReport, Task> StoreDataAndNotify()
        {
            // The HubId is read from SelectedHub when the download starts, so a report that
            // completes after the user has switched hubs is still stored under its own hub.
            var hubId = SelectedHub.HubId;
            return async result =>
            {
                // The store is awaited first, so the message is sent only after the report is
                // stored. If storing throws, no message goes out.
                await FenvoVex.Common.Util.TsiCacheHelper.StoreUsageReport(result, hubId);
                WeakReferenceMessenger.Default.Send<ReportsReadyMessage>(new ReportsReadyMessage(hubId));
            }; 
        }

        /// <summary>
        /// Opens the add product/zone page for the selected hub. CanNavigate blocks repeated taps
        /// until navigation returns. Because this is async void, every exception is caught and
        /// logged here; otherwise it would escape to the synchronisation context.
        /// </summary>
        async void ExecuteAddProductZoneCommand(object obj)
        {
            // Logged before the CanNavigate check, so ignored taps are recorded too. The
            // null-conditional keeps this line from throwing when no hub is selected.
            Logger.LogEvent($"User has pressed the add product/zone button. Hub Id: {SelectedHub?.HubId}");

            if (!CanNavigate)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                // A null SelectedHub throws here, inside the try, so it is logged and CanNavigate
                // is still restored.
                Logger.CurrentSelectedHubId = SelectedHub.HubId;
                var param = new Dictionary<string, object>
                {
                    {"hubId", SelectedHub.HubId}
                };

                await NavigationService.NavigateAsync("AddZoneAppliance", param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Cancels whatever work holds the current token and hands out a fresh token source for the
        /// next operation. Cancelling comes first, so work holding the old token sees the
        /// cancellation. A failed cancel is only logged and the replacement still happens.
        /// </summary>
        private void CancelRunningTaskAndCreateNewToken()
        {
            try
            {
                try
                {
                    _tokenSource?.Cancel();
                }
                catch (Exception ex)
                {
                    Logger.LogEvent($"Could not cancel token source. {ex.Message}");
                }

                _tokenSource = new CancellationTokenSource();
                _token = _tokenSource.Token;
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(CancelRunningTaskAndCreateNewToken), nameof(MainPageViewModel));
            }
        }

        /// <summary>
        /// Replaces the displayed list rather than editing it. A null input gives an empty list,
        /// and otherwise the items are sorted by CreatedOn, newest first. Called both directly
        /// after a server fetch and for each value emitted by GetNotifications.
        /// </summary>
        public void UpdateDisplay(List<Notification> notifications)
        {
            Logger.LogEvent("Executing UpdateDisplay");
            try
            {
                // True for a null list and for an empty one.
                HasNoNotifications = notifications == null || notifications.Count < 1;

                if (notifications == null)
                {
                    Notifications = new ObservableCollection<Notification>();
                }
                else
                {
                    // For example, items created at 09:00, 11:00 and 10:00 are shown in the order
                    // 11:00, 10:00, 09:00.
                    Notifications = new ObservableCollection<Notification>(notifications.OrderByDescending(item => item.CreatedOn).ToList());
                }

                // The selection counter restarts at zero on every reload.
                NotificationsSelected = $"0 {LanguageResources.SelectedNotifications}";

                HasNoNotifications = notifications == null || notifications.Count < 1;

                // The badge is updated after Notifications holds the new list.
                UpdateMessageCountOnBadge();
                Logger.LogEvent($"Successfully updated displayed. Number of notifications: {Notifications?.Count}");
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(UpdateDisplay), nameof(MainPageViewModel));
            }
            finally
            {
                // The finally block runs after errors too, so a pending deferred refresh and the
                // refreshing spinner are always cleared once a display attempt ends.
                _refreshAfterCurrentAction = false;
                IsNotificationsRefreshing = false;
            }
        }

        /// <summary>
        /// Goes straight to the server without the Akavache cache that GetNotifications uses. Any
        /// failure, including the no-internet exception, is passed to HandleError instead of the
        /// caller.
        /// </summary>
        public async Task GetNotificationsFromServerAndUpdateDisplay()
        {
            Logger.LogEvent("Executing GetNotificationsFromServerAndUpdateDisplay");
            try
            {
                var notifications = await GetNotificationsFromServer();
                UpdateDisplay(notifications);
            }
            catch (Exception err)
            {
                HandleError(err, nameof(GetNotificationsFromServerAndUpdateDisplay), nameof(MainPageViewModel));
            }
        }

        /// <summary>
        /// Used both directly and as the fetch function that Akavache calls in GetNotifications. A
        /// null list from the API stays null instead of throwing.
        /// </summary>
        public async Task<List<Notification>> GetNotificationsFromServer()
        {
            Logger.LogEvent("Executing GetNotificationsFromServer");

            // Only full internet access passes. Constrained or local-only connections throw before
            // any API call.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new Exception("No internet");
            }

            Logger.LogEvent("Calling API to get notifications from server");
            var notifications = await _apiService.GetNotifications();
            Logger.LogEvent($"Successfully returned from API. Number of Notifications: {notifications?.Count}");

            return notifications?.OrderByDescending(item => item.CreatedOn).ToList();
        }

        /// <summary>
        /// GetNotifications only sets up a subscription and returns, so the finally block clears
        /// the spinner before results arrive. UpdateDisplay clears it again when they do.
        /// </summary>
        public void ExecuteRefreshNotificationsCommand(object obj)
        {
            Logger.LogEvent("User has pressed the refresh notifications button");
            try
            {
                IsNotificationsRefreshing = true;
                GetNotifications(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                IsNotificationsRefreshing = false;
            }
        }

        /// <summary>
        /// Shows a context menu for the tapped notification. "Open" and "Delete" are always
        /// offered, and "Mark read" only for unread items. CanNavigate is restored once
        /// ShowPopupAsync completes or throws.
        /// </summary>
        public async void ExecuteNotificationOptionsCommand(object obj)
        {
            if (!CanNavigate)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                // The as cast gives null for any other argument type. The IsRead check below then
                // throws into the catch, and no menu is shown.
                SelectedNotification = obj as Notification;
                Logger.LogEvent($"User has pressed the notification options button. Notification Id: {SelectedNotification?.Id}");
                var contextConfig = new DialogConfig();
                var contextItems = new List<ButtonConfig>
                {
                    new ButtonConfig() { Text = LanguageResources.Open, ButtonAction = async () =>
                        {
                            await OpenNotification();
                        } , ButtonStyle = EButtonStyleType.Primary },
                };

                if (!SelectedNotification.IsRead)
                {
                    contextItems.Add(new ButtonConfig() {Text = LanguageResources.MarkNotificationRead, ButtonAction = async () =>
                     {
                         await MarkNotificationRead();
                     }
                    });
                }

                contextItems.Add(new ButtonConfig() { Text = LanguageResources.DeleteNotification, ButtonAction = async () =>
                    {
                        await DeleteNotification();
                    }
                });

                contextConfig.Buttons = contextItems;

                await _popupService.ShowPopupAsync(new ContextDialog(contextConfig));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Registers this view model for three message types. The flag makes repeated calls no-ops,
        /// so the same type is never registered twice for this recipient while subscribed.
        /// </summary>
        private void SubscribeToMessages()
        {
            Logger.LogEvent("Executing SubscribeToMessages");
            try
            {
                if (!_isSubscribedToPageNotificationMessages)
                {
                    // The message content is ignored; any received notification triggers a full
                    // refresh.
                    WeakReferenceMessenger.Default.Register<NotificationReceivedMessage>(this, (_, _) => { RefreshNotifications(null); });
                    WeakReferenceMessenger.Default.Register<UnreadNotificationCountMessage>(this, UpdateNotificationBadgeVisibility);
                    WeakReferenceMessenger.Default.Register<CheckUserStatusMessage>(this, HandleCheckUserStatusMessage);
                    _isSubscribedToPageNotificationMessages = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// The badge is shown for any unread count above zero, and hidden for zero or less.
        /// </summary>
        public void UpdateNotificationBadgeVisibility(object receiver, UnreadNotificationCountMessage sender)
        {
            try
            {
                HasUnreadNotifications = sender.Value > 0;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        private void HandleCheckUserStatusMessage(object receiver, CheckUserStatusMessage sender)
        {
            try
            {
                CheckUserStatus();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Removes all three registrations and clears the flag, so a later SubscribeToMessages
        /// registers them again.
        /// </summary>
        private void UnsubscribeFromMessages()
        {
            Logger.LogEvent($"Executing UnsubscribeFromMessages.  Page: Notifications.");
            try
            {
                if (_isSubscribedToPageNotificationMessages)
                {
                    WeakReferenceMessenger.Default.Unregister<NotificationReceivedMessage>(this);
                    WeakReferenceMessenger.Default.Unregister<UnreadNotificationCountMessage>(this);
                    WeakReferenceMessenger.Default.Unregister<CheckUserStatusMessage>(this);
                    _isSubscribedToPageNotificationMessages = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }



        /// <summary>
        /// Forces a reload unless the list is in delete mode or a guarded action is running. In
        /// those cases the request is only recorded in _refreshAfterCurrentAction, so the
        /// collection is not swapped out while items are selected or an action is under way.
        /// </summary>
        private void RefreshNotifications(object obj)
        {
            Logger.LogEvent($"User has pressed the refresh notifications button. InDeleteMode: {InDeleteMode} Can Navigate: {CanNavigate}");
            try
            {
                if (!InDeleteMode && CanNavigate)
                {
                    GetNotifications(true);
                }
                else
                {
                    _refreshAfterCurrentAction = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }

        /// <summary>
        /// Sends the user's accept or decline for the hub invite in SelectedNotification. The
        /// loading indicator stays up for the whole sequence, including the follow-up dialogs
        /// inside the using block.
        /// </summary>
        private async Task RespondToInvite(bool inviteResponse)
        {
            Logger.LogEvent($"Executing RespondToInvite");
            try
            {
                using (_dialogs.Loading(LanguageResources.Saving))
                {
                    // If the cached user is null, user.Id throws below and the catch shows the
                    // generic failure message.
                    var user = await Authentication.GetUserFromCache();
                    var invResponse = new HubInvitationResponse()
                    {
                        HubId = SelectedNotification.HubId,
                        SecondaryUserId = user.Id,
                        InvitationAccepted = inviteResponse,
                    };

                    Logger.LogEvent($"Calling Api to respond to hub invite. Hub Id: {SelectedNotification?.HubId}  Secondary User: {user.Id} Invitation Accepted: {inviteResponse} Notification Id: {SelectedNotification.Id}");
                    var result = await _apiService.RespondToHubInvite(invResponse);
                    Logger.LogEvent($"Successfully returned from API. Hub Id: {SelectedNotification?.HubId}  Secondary User: {user.Id} Invitation Accepted: {inviteResponse} Notification Id: {SelectedNotification.Id}");

                    // The API returns an int, compared against WithInviteResult values. Ok,
                    // InviteNotFound and UserAlreadyHasAccess all end by deleting the
                    // notification. Any other code keeps it but marks it read.
                    switch (result)
                    {
                        // Ok
                        case (int)WithInviteResult.Ok:
                            Logger.LogEvent($"Invitation response sent OK. Result: {result} Hub Id: {SelectedNotification?.HubId}  Secondary User: {user.Id} Invitation Accepted: {inviteResponse} Notification Id: {SelectedNotification.Id}");
                            if (inviteResponse)
                            {
                                // The hub access dialog appears only when the invite was accepted.
                                // A decline goes straight to deleting the notification.
                                await ShowHubAccessDialog();
                            }

                            await DeleteNotification();
                            break;
                        // Invitation no longer exists
                        case (int)WithInviteResult.InviteNotFound:
                            Logger.LogEvent($"Invite no longer exists. Hub Id: {SelectedNotification?.HubId}  Secondary User: {user.Id} Invitation Accepted: {inviteResponse} Notification Id: {SelectedNotification.Id}");
                            await ShowSimpleDialogMessage(_dialogMessages.InviteNoLongerExists);
                            await DeleteNotification();
                            break;
                        // User already has access
                        case (int)WithInviteResult.UserAlreadyHasAccess:
                            Logger.LogEvent($"User already has access. Hub Id: {SelectedNotification?.HubId}  Secondary User: {user.Id} Invitation Accepted: {inviteResponse} Notification Id: {SelectedNotification.Id}");
                            await DeleteNotification();
                            break;

                        default:
                            Logger.LogEvent($"Could not send invite response. Result: {result} Hub Id: {SelectedNotification?.HubId}  Secondary User: {user.Id} Invitation Accepted: {inviteResponse} Notification Id: {SelectedNotification.Id}");
                            await MarkNotificationRead();
                            await ShowSimpleDialogMessage(_dialogMessages.CouldNotSendInviteResponse);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                await ShowSimpleDialogMessage(_dialogMessages.CouldNotSendInviteResponse);
            }
        }

        /// <summary>
        /// Uses Akavache under the key "Notifications". A cached list, if present, is emitted
        /// first. A server fetch then runs when nothing is cached, or when the predicate returns
        /// true, and the fetched list is cached and emitted too. UpdateDisplay can therefore run
        /// twice per call.
        /// </summary>
        private void GetNotifications(bool force = false)
        {
            Logger.LogEvent("Executing GetNotifications");

            var source = BlobCache.LocalMachine.GetAndFetchLatest("Notifications",
                GetNotificationsFromServer,
                offset =>
                {
                    // offset is when the cached entry was stored. For example, an entry stored 30
                    // hours ago gives elapsed 30h > 24h, so it is fetched again. One stored 2
                    // hours ago is refetched only when force is true.
                    var elapsed = DateTimeOffset.Now - offset;
                    var show = force || elapsed > new TimeSpan(24, 0, 0);
                    return show;
                });

            source.Subscribe(
                notifications =>
                {
                    UpdateDisplay(notifications);
                    Logger.LogEvent($"Successfully got notifications.  Notification count: {notifications?.Count}");
                }
                , err => HandleError(err, nameof(GetNotifications), nameof(MainPageViewModel)));
        }

        /// <summary>
        /// Leaves delete mode and clears every item's selection. The counter text is recomputed
        /// afterwards and reads zero. The count is taken and logged before the CanNavigate check,
        /// so ignored taps are logged with the current selection size.
        /// </summary>
        private void ExecuteCancelDeleteCommand(object obj)
        {
            var count = Notifications.Count(x => x.IsSelected);
            Logger.LogEvent($"User has pressed the cancel delete button. Unselecting {count} Notifications");

            if (!CanNavigate)
            {
                return;
            }

            CanNavigate = false;

            try
            {
                InDeleteMode = false;

                foreach (var noti in Notifications)
                {
                    noti.IsSelected = false;
                }

                NotificationsSelected = $"{Notifications.Count(h => h.IsSelected)} {LanguageResources.SelectedNotifications}";
                SelectedNotification = null;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }
}
