/*
 * Drives a notifications tab. It loads the notification list from the Akavache local cache,
 * refreshes it from the API, and shows it newest first. The user can open notifications, mark them
 * read, delete one or many, and answer hub invitations. When the tab becomes active it reads the
 * cache, starts a forced fetch and subscribes to incoming-notification messages; when the tab goes
 * inactive it unsubscribes. Dialog pages report their outcome through OnNavigatedTo parameters,
 * which then act on SelectedNotification or on the selected set, while CanNavigate serves as a
 * busy flag around most commands.
 */
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using FenvoVex.Resx;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class NotificationsPageViewModel : TabBaseViewModel
    {
        private DialogMessages _dialogMessages;
        private IAPIService _apiService;

        /// <summary>
        /// True while the list is in multi-select mode. It also decides what a confirmed
        /// single-delete result does in OnNavigatedTo, and it makes RefreshNotifications defer
        /// incoming refreshes.
        /// </summary>
        private bool _InDeleteMode;
        /// <summary>
        /// Guards against subscribing to the MessagingCenter message twice, since
        /// HandleIsActiveTrue runs on every activation.
        /// </summary>
        private bool _IsSubscribedToMessages;
        private bool _IsRefreshing;
        private bool _HasNoNotifications;
        /// <summary>
        /// Label shown in delete mode. It is always rebuilt as a count followed by the localized
        /// suffix, so it starts at zero.
        /// </summary>
        private string _NotificationsSelected = "0 " + LanguageResources.SelectedNotifications;
        private string _SelectAllText = LanguageResources.SelectAll;
        private ObservableCollection<Notification> _Notifications;
        /// <summary>
        /// The notification that the single-item actions work on: open, mark read, delete, invite
        /// response and the hub dialog. It is set by a tap or by the options command before a
        /// dialog is shown, and it is cleared on activation and when entering or leaving delete
        /// mode.
        /// </summary>
        private Notification _SelectedNotification;
        /// <summary>
        /// Badge text, written only in UpdateMessageCountOnBadge. It is empty when nothing is
        /// unread, otherwise the unread count with a localized suffix.
        /// </summary>
        public string _NewNotifications;
        /// <summary>
        /// Set when a notification message arrives while the page is busy or in delete mode.
        /// OnNavigatedTo and DeleteAllSelected then run the deferred forced fetch, and the fetch's
        /// subscriber clears the flag.
        /// </summary>
        private bool _RefreshAfterCurrentAction;

        public ICommand CancelDeleteCommand { get; set; }
        public ICommand EnterDeleteModeCommand { get; set; }
        public ICommand NotificationSelectedCommand { get; set; }
        public ICommand RefreshNotificationsCommand { get; set; }
        public ICommand NotificationOptionsCommand { get; set; }
        public ICommand DeleteAllSelectedCommand { get; set; }
        public ICommand SelectAllCommand { get; set; }

        public bool InDeleteMode
        {
            get
            {
                return _InDeleteMode;
            }
            set
            {
                SetProperty(ref _InDeleteMode, value);
            }
        }
        public bool IsRefreshing
        {
            get
            {
                return _IsRefreshing;
            }
            set
            {
                SetProperty(ref _IsRefreshing, value);
            }
        }
        public bool HasNoNotifications
        {
            get
            {
                return _HasNoNotifications;
            }
            set
            {
                SetProperty(ref _HasNoNotifications, value);
            }
        }
        public ObservableCollection<Notification> Notifications
        {
            get
            {
                return _Notifications;
            }
            set
            {
                SetProperty(ref _Notifications, value);
            }
        }
        public Notification SelectedNotification
        {
            get
            {
                return _SelectedNotification;
            }
            set
            {
                SetProperty(ref _SelectedNotification, value);
            }
        }
        public string NewNotifications
        {
            get
            {
                return _NewNotifications;
            }
            set
            {
                SetProperty(ref _NewNotifications, value);
            }
        }
        public string NotificationsSelected
        {
            get
            {
                return _NotificationsSelected;
            }
            set
            {
                SetProperty(ref _NotificationsSelected, value);
            }
        }
        public string SelectAllText
        {
            get
            {
                return _SelectAllText;
            }
            set
            {
                SetProperty(ref _SelectAllText, value);
            }
        }

        public NotificationsPageViewModel(INavigationService navigationService
            , IAPIService apiService
            , DialogMessages dialogMessages) : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            _apiService = apiService;

            CancelDeleteCommand = new Command(ExecuteCancelDeleteCommand);
            EnterDeleteModeCommand = new Command(ExecuteEnterDeleteModeCommand);
            NotificationSelectedCommand = new Command(ExecuteNotificationSelectedCommand);
            RefreshNotificationsCommand = new Command(ExecuteRefreshNotificationsCommand);
            NotificationOptionsCommand = new Command(ExecuteNotificationOptionsCommand);
            DeleteAllSelectedCommand = new Command(ExecuteDeleteAllSelectedCommand);
            SelectAllCommand = new Command(ExecuteSelectAllCommand);

            // Both handlers listen to the same event and each checks IsActive itself, so only one
            // of them does work per change.
            IsActiveChanged += HandleIsActiveTrue;
            IsActiveChanged += HandleIsActiveFalse;
        }


        #region IsActive True/False handlers
        private async void HandleIsActiveTrue(object sender, EventArgs args)
        {
            if (IsActive)
            {
                try
                {
                    // Clears any item left from a previous visit, so a later dialog result cannot
                    // act on a stale notification.
                    SelectedNotification = null;

                    // The cached list is read first so the empty state is correct before the
                    // network answers. A missing key or a read error falls back to an empty
                    // collection through Catch, which gives HasNoNotifications true.
                    var nots = await BlobCache.LocalMachine.GetObject<ObservableCollection<Notification>>("Notifications").Catch(Observable.Return(new ObservableCollection<Notification>()));
                    HasNoNotifications = nots == null || nots.Count < 1;

                    // Forced fetch that is not awaited here; its results arrive later through the
                    // subscription inside GetNotifications.
                    GetNotifications(true);

                    SubscribeToMessages();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "HandleIsActiveTrue", typeof(NotificationsPageViewModel).ToString());
                }
                finally
                {
                    IsRefreshing = false;
                }
            }
        }

        private void HandleIsActiveFalse(object sender, EventArgs args)
        {
            // Works only on deactivation, so no incoming-notification handler fires while the tab
            // is hidden.
            if (IsActive) return;
            UnsubscribeFromMessages();
        }




        #endregion


        #region Subscribe / Unsubscribe to messages

        private void SubscribeToMessages()
        {
            try
            {
                if (!_IsSubscribedToMessages)
                {
                    // While subscribed, RefreshNotifications runs whenever a
                    // NotificationReceivedMessage is sent under this key.
                    MessagingCenter.Subscribe<NotificationReceivedMessage>(this, MessageCenterTypes.NotificationReceivedMessage, RefreshNotifications);
                    _IsSubscribedToMessages = true;

                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "SubscribeToMessages", typeof(NotificationsPageViewModel).ToString());
            }
        }

        private void UnsubscribeFromMessages()
        {
            try
            {
                if (_IsSubscribedToMessages)
                {
                    MessagingCenter.Unsubscribe<NotificationReceivedMessage>(this, MessageCenterTypes.NotificationReceivedMessage);
                    _IsSubscribedToMessages = false;
				}
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "UnsubscribeFromMessages", typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Handler for a received notification. When the page is idle and not selecting, it fetches
        /// at once. Otherwise it only sets _RefreshAfterCurrentAction, so the list is not replaced
        /// under an ongoing selection or command; the fetch then happens after the next dialog
        /// return or bulk delete.
        /// </summary>
        private void RefreshNotifications(object obj)
        {
            try
            {
                if (!InDeleteMode && CanNavigate)
                {
                    GetNotifications(true);
                }
                else
                {
                    _RefreshAfterCurrentAction = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RefreshNotifications", typeof(NotificationsPageViewModel).ToString());
            }

        }

        #endregion

        /// <summary>
        /// Handles results returned from the notification dialogs. The three keys are checked
        /// independently, so one navigation could trigger several actions. Afterwards the badge
        /// count is recomputed and any deferred refresh is run.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {

                // Choice from the options dialog opened by ExecuteNotificationOptionsCommand.
                // Delete only asks for confirmation; the deletion itself happens when a confirming
                // result arrives under the message key.
                if (parameters.ContainsKey("notificationContextResult"))
                {
                    var result = parameters.GetValue<NotificationContextResultCodes>("notificationContextResult");
                    switch (result)
                    {
                        case NotificationContextResultCodes.Open:
                            await OpenNotification();
                            break;
                        case NotificationContextResultCodes.MarkAsRead:
                            await MarkNotificationRead();
                            break;
                        case NotificationContextResultCodes.Delete:

                            ShowConfirmationDialog();
                            break;
                        default:
                            break;
                    }
                }

                // Choice from the popup page. The invite answers go through RespondToInvite and
                // use the current SelectedNotification.
                if (parameters.ContainsKey("notificationPopupResult"))
                {
                    var result = parameters.GetValue<NotificationPopupResult>("notificationPopupResult");
                    switch (result)
                    {
                        case NotificationPopupResult.Delete:
                            ShowConfirmationDialog();
                            break;
                        case NotificationPopupResult.RejectInvite:
                            await RespondToInvite(false);
                            break;
                        case NotificationPopupResult.AcceptInvite:
                            await RespondToInvite(true);
                            break;
                        default:
                            break;
                    }
                }

                // Confirmation result, told apart by comparing its Title with localized titles.
                // Any result other than Button1 is taken as going ahead.
                if (parameters.ContainsKey("message"))
                {
                    DialogMessage dialogResult = parameters.GetValue<DialogMessage>("message");

                    var result = dialogResult.Result;
                    if (dialogResult.Title == LanguageResources.DeleteNotification)
                    {
                        if (result != "Button1")
                        {
                            // The single-delete title is also shown when exactly one item is
                            // selected in delete mode, because ShowConfirmationDialog uses it for
                            // counts of one or less. So in delete mode the result is routed to the
                            // bulk path instead.
                            if (!InDeleteMode)
                            {
                                await DeleteNotification();
                            }
                            else
                            {
                                DeleteAllSelected();
                            }
                        }
                    }
                    else if (dialogResult.Title == LanguageResources.DeleteNotifications)
                    {
                        if (result != "Button1")
                        {
                            DeleteAllSelected();
                        }
                    }
                    else if (dialogResult.Title == LanguageResources.HubAccess && result != "Button1")
                    {
                        // Navigation is posted to the main thread rather than awaited inside this
                        // method.
                        Device.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview("", false));
                    }
                }

                UpdateMessageCountOnBadge();

                // If update on message received we'll pull from server now
                if (_RefreshAfterCurrentAction)
                {
                    GetNotifications(true);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Sends the accept or reject answer for the invitation in SelectedNotification while a
        /// loading mask is shown, then acts on the API result code. Codes 1, 2 and 3 all delete the
        /// notification, and code 2 also shows an error. Any other code marks the notification read
        /// and shows an error instead, so it stays in the list.
        /// </summary>
        private async Task RespondToInvite(bool inviteResponse)
        {
            try
            {
                // The loading mask stays up until the using block ends, including while the
                // follow-up dialogs and the delete run.
                using (var dlg = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                {
                    try
                    {

                        // A missing or unreadable cached user falls back to a new User, whose Id
                        // is then sent as it is.
                        var user = await BlobCache.LocalMachine.GetObject<User>("CurrentUser").Catch(Observable.Return(new User()));

                        var invResponse = new HubInvitationResponse
                        {
                            HubId = SelectedNotification.HubId,
                            SecondaryUserId = user.Id,
                            InvitationAccepted = inviteResponse
                        };

                        Logger.LogEvent($"Calling Api to respond to hub invite.  NotificationID: {SelectedNotification.Id}", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());

                        int result = await _apiService.RespondToHubInvite(invResponse);
                        switch (result)
                        {
                            case 1:
                                Logger.LogEvent($"Invitation response sent OK", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                // The access dialog appears only for an accepted invite whose hub
                                // is already present in the cached Hubs list.
                                if (inviteResponse)
                                {
                                    var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>()));
                                    if (hubs == null) hubs = new List<Hub>();
                                    var hub = hubs.FirstOrDefault(h => h.HubId == invResponse.HubId);
                                    if (hub != null)
                                    {
                                        await ShowHubAccessDialog();
                                    }
                                }
                                await DeleteNotification();
                                break;
                            case 2:
                                Logger.LogEvent($"Invite no longer exists", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                await ShowErrorMessage(_dialogMessages.InviteNoLongerExists);
                                await DeleteNotification();
                                break;
                            case 3:
                                Logger.LogEvent($"User already has access", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                await DeleteNotification();
                                break;
                            default:
                                Logger.LogEvent($"Could not send invite response.  API result code {result}", "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                                await MarkNotificationRead();
                                await ShowErrorMessage(_dialogMessages.CouldNotSendInviteResponse);
                                break;
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                        await ShowErrorMessage(_dialogMessages.CouldNotSendInviteResponse);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RespondToInvite", typeof(NotificationsPageViewModel).ToString());
                await ShowErrorMessage(_dialogMessages.CouldNotSendInviteResponse);
            }
        }

        private async Task ShowErrorMessage(DialogMessage message, bool withImage = true)
        {
            await ShowDialogMessage(message, withImage);
        }

		/// <summary>
		/// Loads notifications through Akavache GetAndFetchLatest, which emits the cached value
		/// under Notifications. When the predicate allows, it also fetches from the server, stores
		/// the result and emits again, so the subscriber can run twice. With force the predicate is
		/// always true; otherwise a refetch happens only when the cache entry is older than 24
		/// hours. For example, an entry cached 25 hours ago gives 25h &gt; 24h and fetches, while
		/// one cached 3 hours ago does not.
		/// </summary>
		private void GetNotifications(bool force = false)
        {


            // Hit the cache
            BlobCache.LocalMachine.GetAndFetchLatest("Notifications"
                , () => GetNotificationsFromServer()
                , offset =>
                {
                    var elapsed = DateTimeOffset.Now - offset;
                    return ((force) || elapsed > new TimeSpan(24, 0, 0));
                }).Subscribe(notifications =>
                {
                    try
                    {
                        HasNoNotifications = notifications == null || notifications.Count < 1;
                        if (notifications == null)
                        {
                            Notifications = new ObservableCollection<Notification>();
                        }
                        else
                        {
                            // Sorted newest first here as well, so cached and fetched data display
                            // the same way. A new collection replaces the old one so bindings
                            // reload the whole list.
                            Notifications = new ObservableCollection<Notification>(notifications.OrderByDescending(item => item.CreatedOn).ToList());

                        }

                        // A reload drops the selection state, so the selected-count label resets
                        // to zero.
                        NotificationsSelected = $"0 {LanguageResources.SelectedNotifications}";
                        HasNoNotifications = notifications == null || notifications.Count < 1;
                        UpdateMessageCountOnBadge();
                    }
                    finally
                    {
                        // Runs even if the update throws, so a deferred refresh is not repeated
                        // and the refresh spinner stops.
                        _RefreshAfterCurrentAction = false;
                        IsRefreshing = false;
                    }
                }, err => 
                {                
                    // Fetch failures end here, including the no-internet exception from
                    // GetNotificationsFromServer. Notifications is not touched, so a cached list
                    // that was already emitted stays shown.
                    HandleError(err, nameof(GetNotifications), typeof(NotificationsPageViewModel).ToString());
                });

        }

			
        /// <summary>
        /// Fetch delegate for GetNotifications. It throws when there is no internet, which sends
        /// control to the error callback. A null API result passes through as null, which the
        /// subscriber shows as an empty list.
        /// </summary>
        public async Task<List<Notification>> GetNotificationsFromServer()
        {
            Logger.LogEvent($"Calling API to get notifications from server", "GetNotificationsFromServer", typeof(NotificationsPageViewModel).ToString());

            if (Connectivity.NetworkAccess != NetworkAccess.Internet) throw new Exception("No internet");
            var thenots = await _apiService.GetNotifications();
            return thenots?.OrderByDescending(item => item.CreatedOn).ToList();
        }

		

		/// <summary>
		/// Marks SelectedNotification read in memory even when offline. Only with internet is the
		/// server told, and the cached entry with the same Id is then flagged and the whole list
		/// written back. Without a selected notification nothing happens.
		/// </summary>
		public async Task MarkNotificationRead()
        {
            try
            {
                if (SelectedNotification != null)
                {
                    SelectedNotification.IsRead = true;

                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        Logger.LogEvent($"Calling API to mark notification as read", "MarkNotificationRead", typeof(NotificationsPageViewModel).ToString());
                        await _apiService.MarkNotificationRead(SelectedNotification.Id);
                        Logger.LogEvent($"Notification updated in cloud - updating cache", "MarkNotificationRead", typeof(NotificationsPageViewModel).ToString());
                        var nots = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                        if (nots == null) nots = new List<Notification>();
                        var not = nots.FirstOrDefault(x => x.Id == SelectedNotification.Id);
                        if (not != null) not.IsRead = true;

                        await BlobCache.LocalMachine.InsertObject("Notifications", nots);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "MarkNotificationRead", typeof(NotificationsPageViewModel).ToString());
            }


        }


        /// <summary>
        /// Detaches both activation handlers; the MessagingCenter subscription itself is removed
        /// only by HandleIsActiveFalse.
        /// </summary>
        public override void Destroy()
        {
			IsActiveChanged -= HandleIsActiveTrue;
			IsActiveChanged -= HandleIsActiveFalse;
        }

        #region Command execution
        /// <summary>
        /// Leaves delete mode and clears every selection, so the label ends at zero. The list is
        /// rebuilt as a new collection so the bound view picks up the changed IsSelected values.
        /// </summary>
        private void ExecuteCancelDeleteCommand(object obj)
        {
            // CanNavigate works as a busy flag: it is cleared for the duration and restored in
            // finally, so taps during the work are ignored.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    InDeleteMode = false;
                    Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = false; return c; }).ToList());
                    NotificationsSelected = $"{Notifications.Count(h => h.IsSelected)} {LanguageResources.SelectedNotifications}";
                    SelectedNotification = null;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCancelDeleteCommand", typeof(NotificationsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Enters multi-select mode. The label is computed from the current IsSelected flags rather
        /// than assumed to be zero, and the select-all button starts as Select all.
        /// </summary>
        private void ExecuteEnterDeleteModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    SelectedNotification = null;
                    InDeleteMode = true;
                    NotificationsSelected = $"{Notifications.Count(h => h.IsSelected)} {LanguageResources.SelectedNotifications}";
                    SelectAllText = LanguageResources.SelectAll;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteEnterDeleteModeCommand", typeof(NotificationsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// In delete mode a tap toggles the item's selection and updates the label and the
        /// select-all text. Otherwise the tap makes the item current and opens it.
        /// </summary>
        private async void ExecuteNotificationSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (InDeleteMode)
                    {
                        Notification not = obj as Notification;

                        if (!not.IsSelected)
                        {
                            not.IsSelected = true;
                        }
                        else
                        {
                            not.IsSelected = false;
                        }

                        int selectedCount = Notifications.Count(c => c.IsSelected);

                        // Example: with 4 items and all 4 selected the button reads Deselect all;
                        // after one is toggled off, 3 of 4 shows Select all again.
                        SelectAllText = selectedCount == Notifications.Count ? LanguageResources.DeselectAll : LanguageResources.SelectAll;

                        NotificationsSelected = $"{selectedCount} {LanguageResources.SelectedNotifications}";

                    }
                    else
                    {
                        SelectedNotification = obj as Notification;
                        await OpenNotification();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNotificationSelectedCommand", typeof(NotificationsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// An unread notification is marked read before the detail dialog opens. The mark call is
        /// not awaited, so navigation does not wait for the API.
        /// </summary>
        private async Task OpenNotification()
        {
            if (SelectedNotification != null)
            {
                if (!SelectedNotification.IsRead)
                {
                    MarkNotificationRead();
                }

                NavigationParameters navParms = new NavigationParameters();
                navParms.Add("notification", SelectedNotification);


                await NavigationService.NavigateAsync("DialogNotification", navParms);

            }
        }

        /// <summary>
        /// Deletes SelectedNotification only when there is internet; offline nothing changes. The
        /// item is removed from the visible list first, then on the server, then from the cached
        /// list by Id, and finally the badge is recomputed.
        /// </summary>
        private async Task DeleteNotification()
        {
            try
            {
                if (SelectedNotification != null)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        // Removed before the API call so the visible list updates at once.
                        Notifications.Remove(SelectedNotification);
                        HasNoNotifications = Notifications.Count < 1;

                        Logger.LogEvent($"Calling API to delete notification", "DeleteNotification", typeof(NotificationsPageViewModel).ToString());
                        await _apiService.DeleteNotification(SelectedNotification.Id);
                        Logger.LogEvent($"Notification deleted in cloud - updating cache", "DeleteNotification", typeof(NotificationsPageViewModel).ToString());
                        var nots = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                        if (nots == null) nots = new List<Notification>();
                        nots = nots.Where(x => x.Id != SelectedNotification.Id).ToList();
                        await BlobCache.LocalMachine.InsertObject("Notifications", nots);

                        UpdateMessageCountOnBadge();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "DeleteNotification", typeof(NotificationsPageViewModel).ToString());
            }

        }

        /// <summary>
        /// Counts unread items in the current list, or zero when the list is null. The count sets
        /// the local text and is also sent in an UnreadNotificationCountMessage for other
        /// listeners. For example, 2 unread gives "2 " plus the suffix, and 0 gives an empty
        /// string.
        /// </summary>
        private void UpdateMessageCountOnBadge()
        {
            try
            {
                var unreadNotifications = Notifications != null ? Notifications.Count(x => !x.IsRead) : 0;

                NewNotifications = unreadNotifications > 0 ? $"{unreadNotifications} {LanguageResources.NewNotifications}" : string.Empty;

                MessagingCenter.Send(new UnreadNotificationCountMessage
				{
					UnreadNotifications = Notifications != null ? Notifications.Count(x => !x.IsRead) : 0
				}, MessageCenterTypes.UnreadNotificationCountMessage);
            }
            catch (Exception ex)
            {

                Logger.LogException(ex, "UpdateMessageCountOnBadge", typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Pull-to-refresh handler. GetNotifications only starts the fetch, so finally runs before
        /// the data arrives; the subscriber sets IsRefreshing false again when the data comes in.
        /// </summary>
        public void ExecuteRefreshNotificationsCommand(object obj)
        {
            try
            {
                IsRefreshing = true;
                GetNotifications(true);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteRefreshNotificationsCommand", typeof(NotificationsPageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Makes the tapped item current and opens the options dialog with its read state.
        /// OnNavigatedTo then handles notificationContextResult against this SelectedNotification.
        /// </summary>
        public async void ExecuteNotificationOptionsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    SelectedNotification = obj as Notification;
                    NavigationParameters navParms = new NavigationParameters();
                    navParms.Add("alreadyRead", SelectedNotification.IsRead);
                    await NavigationService.NavigateAsync("DialogNotificationOptions", navParms);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteNotificationOptionsCommand", typeof(NotificationsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }


        /// <summary>
        /// Toggles all: when every item is already selected it clears them all, otherwise it
        /// selects them all. With an empty list 0 equals 0, so the clear branch runs and the text
        /// becomes Select all.
        /// </summary>
        private void ExecuteSelectAllCommand(object obj)
        {
            try
            {
                if(Notifications.Count(c => c.IsSelected) == Notifications.Count)
                {
                    Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = false; return c; }).ToList());

                    SelectAllText = LanguageResources.SelectAll;
                }
                else
                {
                    Notifications = new ObservableCollection<Notification>(Notifications.Select(c => { c.IsSelected = true; return c; }).ToList());

                    SelectAllText = LanguageResources.DeselectAll;
                }

				NotificationsSelected = $"{Notifications.Count(h => h.IsSelected)} {LanguageResources.SelectedNotifications}";
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteSelectAllCommand", typeof(NotificationsPageViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Asks for confirmation only when at least one item is selected. The deletion itself runs
        /// later in DeleteAllSelected, when OnNavigatedTo receives a confirming result.
        /// </summary>
        private async void ExecuteDeleteAllSelectedCommand(object obj)
        {
            try
            {
                if (Notifications.Count(x => x.IsSelected) > 0)
                {
                    ShowConfirmationDialog();
                }
                else
                {
                    await ShowDialogMessage(_dialogMessages.Notifications_NothingSelectedToDelete, false);
                }
            }
            catch (Exception ex)
            {

                Logger.LogException(ex, "ExecuteDeleteAllSelectedCommand", typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Bulk delete, done only with internet. The Ids are captured before the items leave the
        /// visible list, so the API call and the cache cleanup still have them after removal. The
        /// view leaves delete mode and updates its counts before the server call, and a refresh
        /// deferred by RefreshNotifications runs at the end.
        /// </summary>
        private async void DeleteAllSelected()
        {
            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    if (Notifications != null)
                    {
                        var selectedNotifications = Notifications.Where(x => x.IsSelected).ToList();

                        if (selectedNotifications.Count > 0)
                        {
                            var selectedNotificationIds = selectedNotifications.Select(x => x.Id).ToList();

                            foreach (var selectedNotification in selectedNotifications)
                            {
                                Notifications.Remove(selectedNotification);
                                Notifications.Remove(selectedNotification);
                            }

                            NotificationsSelected = "0 " + LanguageResources.SelectedNotifications;
                            InDeleteMode = false;
    					    HasNoNotifications = Notifications == null || Notifications.Count < 1;
                            UpdateMessageCountOnBadge();

                            Logger.LogEvent($"Calling API to delete multiple notifications", "DeleteAllSelected", typeof(NotificationsPageViewModel).ToString());
                            await _apiService.DeleteMultipleNotifications(selectedNotificationIds);
                            Logger.LogEvent($"Notifications deleted from cloud - updating cache", "DeleteAllSelected", typeof(NotificationsPageViewModel).ToString());
                            var nots = await BlobCache.LocalMachine.GetObject<List<Notification>>("Notifications").Catch(Observable.Return(new List<Notification>()));
                            if (nots == null) nots = new List<Notification>();
                            nots.RemoveAll(x => selectedNotificationIds.Contains(x.Id));
                            await BlobCache.LocalMachine.InsertObject("Notifications", nots);

                            if (_RefreshAfterCurrentAction)
                            {
                                GetNotifications(true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "DeleteAllSelected", typeof(NotificationsPageViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }


        /// <summary>
        /// Uses the multi-item wording when more than one item is selected and the single wording
        /// otherwise. The single wording also covers a delete from the options or popup page, where
        /// nothing is selected. For example, 2 selected gives the multi text, while 1 or 0 gives
        /// the single one.
        /// </summary>
        private async void ShowConfirmationDialog()
        {
            try
            {
                if (Notifications.Where(x => x.IsSelected).ToList().Count > 1)
                {
                    await ShowDialogMessage(_dialogMessages.DeleteNotification_Multi_Confirmation, false);
                }
                else
                {
                    await ShowDialogMessage(_dialogMessages.DeleteNotification_Single_Confirmation, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ShowConfirmationDialog", typeof(NotificationsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// After an accepted invite, shows a larger dialog naming the sender and the hub when the
        /// notification has a hub name, filling Detail on the message taken from _dialogMessages.
        /// Without a hub name it shows the plain granted message.
        /// </summary>
        private async Task ShowHubAccessDialog()
        {
            try
            {
                if (!string.IsNullOrEmpty(SelectedNotification.HubName))
                {
                    
					DialogMessage dialogMessage = _dialogMessages.HubAccess_GrantedWithDetail;
					dialogMessage.Detail = string.Format(LanguageResources.HubInvitationAcceptedWithDetail, SelectedNotification.SenderFirstName, SelectedNotification.HubName);
                    await ShowBigDialogMessage(dialogMessage);
                }
                else
                {
                    await ShowDialogMessage(_dialogMessages.HubAccess_Granted, false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ShowHubAccessDialog", typeof(NotificationsPageViewModel).ToString());
            }
        }

        #endregion

        /// <summary>
        /// On resume only iOS forces a fetch; on other platforms the list is left as it was.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            try
            {
                if (Device.RuntimePlatform == "iOS")
                {
                    GetNotifications(true);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex, "OnResume", typeof(NotificationsPageViewModel).ToString());
            }
        }


    }
}
