using CommunityToolkit.Maui.Core.Primitives;
using System.ComponentModel.DataAnnotations;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using FenvoVex.Resx;
using System.Diagnostics;
using System.Reactive.Subjects;
using System.Web;
using System.Runtime.ExceptionServices;
using Camera.MAUI;
using Acr.UserDialogs;
using Akavache;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.BLE;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.MsalClient;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Plugin.BLE;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using IPopupService = FenvoVex.Services.Interfaces.IPopupService;

namespace FenvoVex.ViewModels;

public class BaseViewModel : ObservableObject, IQueryAttributable, IDestructible
{
  #region proctected variables
  protected readonly IPopupService _popupService;
  protected INavigationService NavigationService;
  protected IUserDialogs _dialogs;
  #endregion

  #region private variables
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private ICommand back;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool isBusy;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private string environment = string.Empty;
  private bool _subscribedToLifecycleMessages = false;
  private bool _subscribedToMessages;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool canNavigate = true;
  [DebuggerBrowsable(DebuggerBrowsableState.Never)]
  private bool _environmentVisible;

  #endregion

  #region constructor
  public BaseViewModel(INavigationService navigationService, IPopupService popupService)
  { 
    NavigationService = navigationService;
    _popupService = popupService;
    _dialogs = UserDialogs.Instance;
    BackCommand = new Command(ExecuteBackCommandAsync);
    Environment = PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.EnvironmentOverlay;
    // Registered for the whole lifetime of the view model and removed only in Destroy, unlike
    // lifecycle messages which follow navigation.
    SubscribeToMessageCenterMessages();
  }

  #endregion

  #region public variables
  public ICommand BackCommand
  {
    get => back;
    set
    {
      if (Equals(back, value))
      { return; }
      back = value;
      OnPropertyChanged(nameof(BackCommand));
    }
  }

  public bool IsBusy
  {
    get => isBusy;
    set
    {
      if (isBusy == value)
      { return; }
      isBusy = value;
      OnPropertyChanged(nameof(IsBusy));
    }
  }

  public bool CanNavigate
  {
    get => canNavigate;
    set
    {
      if (canNavigate == value)
      { return; }
      canNavigate = value;
      OnPropertyChanged(nameof(CanNavigate));
    }
  }

  public string Environment
  {
    get => environment;
    set
    {
      if (string.Equals(environment, value, StringComparison.Ordinal)) { return; }
      environment = value;
      OnPropertyChanged(nameof(Environment));
    }
  }

  public bool EnvironmentVisible
  {
    get => _environmentVisible;
    set
    {
      if (_environmentVisible == value)
      { return; }
      _environmentVisible = value;
      OnPropertyChanged(nameof(EnvironmentVisible));
    }
  }
  #endregion

  #region Lifecycle Methods
  public virtual void ApplyQueryAttributes(IDictionary<string, object> parameters) { }

  public virtual void OnResume(object recipient, MessengerTypes.OnResumeMessage sender) { }

  public virtual void OnSleep(object recipient, MessengerTypes.OnSleepMessage sender) { }
  #endregion

  #region Destructuion
  /// <summary>
  /// Called to destroy the view model.  This allows us to dispose of objects if we determine that the view model or page should be destroyed.
  /// This is important for in-memory navigation where this might not occur as often as one might expect, although in theory, the GC should clean this up
  /// if we just let it.
  /// </summary>
  public virtual void Destroy()
  {
    UnsubscribeFromLifecycleMessages();
    UnsubscribeFromMessageCenterMessages();
  }

  /// <summary>
  /// Called when the page navigated away from.  This allows us to do some unsubscribing.
  /// </summary>
  public virtual void OnNavigatedFrom()
  {
    UnsubscribeFromLifecycleMessages();
  }

  /// <summary>
  /// Called when the page is being navigated to.  This allows us to do some subscribing if we need to.
  /// </summary>
  public virtual void OnNavigatedTo()
  {
    SubscribeToLifecycleMessages();
  }
  #endregion

  #region Protected Command Methods
  /// <summary>
  /// async void because it is bound to a Command; exceptions from navigation propagate to the
  /// dispatcher rather than to a caller.
  /// </summary>
  public virtual async void ExecuteBackCommandAsync(object? obj)
  {
    if (CanNavigate)
    {
      // CanNavigate guards against a double tap starting two back navigations; finally restores it
      // even if GoBackAsync throws.
      CanNavigate = false; //100k users with their fingers hovering over the screen can edit the string twice :)
      try
      {
        Logger.LogEvent("User has pressed the back button - going back.", this);
        await NavigationService.GoBackAsync();
      }
      finally
      {
        CanNavigate = true;
      }
    }
  }
  #endregion


  #region public methods
  public async Task PushPageOnTop(string pageName, Dictionary<string, object> param)
  {
    await NavigationService.NavigateAsync(pageName, param);
  }

  public async Task CloseActiveBleConnectionsIfAny(bool clearAdapter = false)
  {
    try
    {
      var adapter = CrossBluetoothLE.Current?.Adapter;
      // The device list is copied first so disconnecting does not change the collection while it
      // is being enumerated.
      var connectedDevices = adapter?.ConnectedDevices.Select(x =>x).ToList();
      if (connectedDevices != null)
      {
        foreach (var device in connectedDevices)
        {
          try
          {
            // Devices with no name are left connected; a failure on one device is logged and the
            // loop moves on to the next.
            if (!String.IsNullOrEmpty(device.Name))
            {
              await adapter.DisconnectDeviceAsync(device);
            }
          }
          catch (Exception ex)
          { Logger.LogException(ex, this); }

        }
      }
      // The cached target device is cleared even if no adapter exists or disconnecting failed.
      BLECache.TargetBLEDevice = null;
    }
    catch (Exception ex)
    {
      Logger.LogException(ex, this);
    }
  }

  /// <summary>
  /// Handles an exception and returns to an appropriate place, or shows an error message to the user.
  /// </summary>
  /// <param name="ex">The exception to analyze.</param>
  /// <param name="method">The method name where the exception occurred.</param>
  /// <param name="page">The page or view associated with the error.</param>
  /// <param name="message">An optional dialog configuration for showing a custom message.</param>
  /// <param name="hubIdToReturnTo">An optional hub ID to navigate to if returning to the overview (i.e if an appliance wasn't found - we want to go back to the hub overview).</param>
  public void HandleError(Exception? ex, [CallerMemberName] string method = "", string page = "", DialogConfig? message = null, string hubIdToReturnTo = "")
  {
    try
    {
      if (ex != null)
      {
        if (ex is TokenFetchException)
        {
          Logger.LogEvent("User session has expired - returning to login page", $"{this} - {method}", page);
          // The redirect is queued on the main thread and HandleError returns at once, so callers
          // must not assume sign-out has finished when it returns.
          MainThread.BeginInvokeOnMainThread(async () =>
          {
            try
            {
              // An empty navigation stack means no shell page is up yet, so sign-out and the toast
              // are skipped entirely in that case.
              if (Shell.Current?.Navigation?.NavigationStack?.Count > 0)
              {
                ShowToastMessage(LanguageResources.SessionExpiredDetail, 5000);
                await SignOutUser();
              }
            }
            catch (Exception e)
            {
              Logger.LogException(e, $"{this} - {method}", page);
            }
          });
          return;
        }
        else if (ex is NoAccessException)
        {
          Logger.LogEvent("User access to hub removed - returning to hubs list", $"{this} - {method}", page);
          MainThread.BeginInvokeOnMainThread(async () =>
          {
            try
            {
              ShowToastMessage(LanguageResources.HubAccessRemoved, 5000);
              await GoBackToRootOrOverview();
            }
            catch (Exception e)
            {
              Logger.LogException(e, $"{this} - {method}", page);
            }
          });

          return;
        }
        else if (ex is ItemNoLongerExistsException)
        {
          Logger.LogEvent("Item no longer exists - returning to sites list", $"{this} - {method}", page);
          MainThread.BeginInvokeOnMainThread(async () =>
          {
            try
            {
              await GoBackToRootOrOverview(hubIdToReturnTo);
            }
            catch (Exception ee)
            {
              Logger.LogException(ee, $"{this} - {method}", page);
            }
          });

          return;
        }
        else if (ex is DeviceDidNotReplyException)
        {
          Logger.LogEvent("One or more appliances did not respond - hub may be offline", $"{this} - {method}", page);
          // The hub-not-responding case only shows a toast and leaves the user on the current
          // page.
          ShowToastMessage(LanguageResources.HubDidNotRespond, 5000);

          return;
        }
        else
        {
          Logger.LogException(ex, $"{this} - {method}", page);
          if (message != null)
          {
            MainThread.BeginInvokeOnMainThread(async () =>
            { await ShowSimpleDialogMessage(message); });
          }
        }
      }
      else
      {
        Logger.LogEvent("Exception occurred but is null", $"{this} - {method}", page);
      }
    }
    catch
    { }
  }
  #endregion

  protected async Task GoBackToRootOrOverview(string hubIdToSelect = "", bool showApplianceList = false, bool showLoading = true)
  {
    try
    {
      var navParams = new Dictionary<string,object>
      {
        { "selectedTab", (int)HubTabs.Hubs }
      };

      if (!string.IsNullOrEmpty(hubIdToSelect))
      {
        //User was looking at a child page, navigate back and display their hubs
        var hubs = await Observable.Catch(BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs"), Observable.Return(new List<Hub>()));
        if (hubs != null)
        {

          var selectedHub = hubs?.FirstOrDefault(x => x.HubId == hubIdToSelect);
          // showApplianceList is only passed when the hub is found; otherwise the main page gets
          // only the selected tab.
          if (selectedHub != null && !string.IsNullOrEmpty(selectedHub.HubId))
          {
            navParams.Add("selectedHub", selectedHub);
            navParams.Add("showApplianceList", showApplianceList);
          }
        }
        else
        {
          navParams.Add("goBackToHubs", true);
        }
      }
      else
      {
        navParams.Add("goBackToHubs", true);
      }

      // With no pages on the stack there is nothing to navigate from, so the method only resets
      // CanNavigate.
      if (Shell.Current?.Navigation?.NavigationStack?.Count > 0)
      {
        using IProgressDialog? progressDialog = _dialogs.Loading(LanguageResources.Loading, null, null, showLoading);
        // Short pause so the loading dialog can appear before popups are cleared and the root page
        // is replaced.
        await Task.Delay(250);
        await _popupService.ClearPopupStackAsync();
        // Service users and ordinary users have different root pages; both get the same
        // parameters.
        if (((App)Application.Current).UserIsService)
        {
          await NavigationService.NavigateAsync("//MainPageService", navParams, true);
        }
        else
        {
          await NavigationService.NavigateAsync("//MainPage", navParams, true);
        }
      }
    }
    catch (Exception ex)
    {
      Logger.LogException(ex, this);
    }
    finally
    {
      // Reset here because callers such as the cancel dialog set CanNavigate false before
      // navigating away.
      CanNavigate = true;
    }
  }
  public void RefreshFeatureToggles()
  {
    try
    {
      // Runs off the calling thread and is not awaited; callers get no completion or failure
      // signal.
      _ = Task.Factory.StartNew(async () =>
      {
        //Refresh feature toggle if needed
        try
        {
          var _featureTogglesService = App.ServiceProvider.GetRequiredService<IFeatureTogglesService>();

          //This will just update toggles if safe to do so - if there is a BLE connection, it won't do anything
          await _featureTogglesService.RefreshAsync();

          var toggleStatus = await _featureTogglesService.GetStatusAsync("HideEnvironmentOverlay");

          // Unknown status leaves the stored preference untouched, keeping the last known value.
          if (toggleStatus != EToggleStatus.Unknown)
          {
            bool isHidden = toggleStatus == EToggleStatus.Active;

            // The stored preference is written before the message is sent, because receivers read
            // the preference rather than the message payload.
            Preferences.Set("ShowEnvironmentOverlay", !isHidden);
            WeakReferenceMessenger.Default.Send<MessengerTypes.ShowHideEnvironmentMessage>(new MessengerTypes.ShowHideEnvironmentMessage(!isHidden));
          }

          toggleStatus = await _featureTogglesService.GetStatusAsync("ConnectionStateByTelem");
          if (toggleStatus != EToggleStatus.Unknown)
          {
            Preferences.Set("ShowConnectionStateByTelem", toggleStatus == EToggleStatus.Active);
          }
        }
        catch (Exception ex)
        {
          // These exceptions are expected during sign-out or lost access and are surfaced through
          // other paths.
          if (ex is NoAccessException || ex is TokenFetchException || ex is TaskCanceledException)
          {
            //User no longer has access to hub - this will be handled elsewhere, so don't log it
          }
          else
          {
            Logger.LogException(ex, this);
          }
        }
      });
    }
    catch (Exception ex)
    {
      Logger.LogException(ex, this);
    }
  }
  //Sign user out in response to an issue (fail token, no longer has access, etc
  public async Task SignOutUser()
  {
    //Prevent this from running multiple times...
    if (((App)Application.Current).SigningOut == false)
    {
      try
      {
        try
        {
          //Flip this here just in case the user has triggered logout from somewhere other than the settings page
          ((App)Application.Current).SigningOut = true;
          ((App)Application.Current).UnregisterWithAzurePushNotificationServices();

          //Close all pages and modals on the stack
          try
          {
            if (Shell.Current?.Navigation?.ModalStack is { } stack)
            {
              // The loop bound is read once before popping, so every modal on the stack is
              // popped even as the stack shrinks.
              for (int i = stack.Count; i > 0; i--)
              {
                await Shell.Current?.Navigation?.PopModalAsync(false);
              }
            }
            await _popupService.ClearPopupStackAsync();
          }
          catch (Exception ex)
          {
            Logger.LogEvent($"Error clearing popup stack {ex.Message}", this);
          }

          BLECache.TargetBLEDevice = null;

          try
          {
            await PublicClientSingleton.Instance.SignOutAsync();
          }
          catch { }

          ((App)Application.Current).UserIsService = false;
          ((App)Application.Current).CurrentHubInServiceMode = false;

          // Local data is wiped before navigation in the finally block, so the next page cannot
          // read cached hubs or the previous user's data.
          await BlobCache.LocalMachine.InvalidateAll();

          //Make sure the user doesn't exist anymore - just log the exception - we have no way of handling it if we can't remove the user cache
          await BlobCache.UserAccount.Invalidate("CurrentUser");
        }
        catch (Exception ex)
        {
          Logger.LogException(ex, this);
        }
      }
      finally
      {
        try
        {
          // Navigation runs in finally so the user always leaves the signed-in screens, even if
          // clearing caches or the client sign-out threw.
          await NavigationService.PerformAbsoluteNavigation();
          ((App)Application.Current).UnsubscribeFromMessageCenterMessages();

          //Clear app badge icon
          ((App)Application.Current).UpdateUnreadNotificationBadges(0);
          ((App)Application.Current).IsLoggedIn = false;
        }
        catch (Exception ex)
        {
          Logger.LogException(ex, "Error preloading images - " + this);
        }
        ((App)Application.Current).SigningOut = false;
      }
    }
  }

  public void CheckUserStatus()
  {
    try
    {
      //See if they've been blocked or deleted
      if ((Application.Current as App).IsLoggedIn)
      {
        // Local async void wrapper so sign-out can be passed as an Action to
        // BeginInvokeOnMainThread.
        async void SignOut()
        {
          await SignOutUser();
        }

        IAPIService apiService = App.ServiceProvider.GetRequiredService<IAPIService>();
        async Task checkUserStatus()
        {
          try
          {
            //Call the API to get the correct token and a whole lot of info
            var user = await apiService.GetUserDetails();
            if (user != null)
            {
              //Update the user cached for next launch
              await Authentication.UpdateUserInCache(user);

              // user is already known non-null here; a missing database record counts the same as
              // blocked or deleted.
              if (user?.IsActive == (int)UserStatus.Blocked || user?.IsActive == (int)UserStatus.Deleted || user.NoDbRecord == true)
              {
                //User no longer exists, or is blocked or deleted - sign them out
                Logger.LogEvent("User is Blocked or Deleted - signing out", this);
                MainThread.BeginInvokeOnMainThread(SignOut);
              }
            }
          }
          catch (Exception ex)
          {
            Logger.LogException(ex, this);
          }
        }

        // Fire-and-forget: the status check runs in the background and failures are only logged.
        _ = Task.Factory.StartNew(checkUserStatus);
      }
    }
    catch (Exception ex)
    {
      Logger.LogException(ex, this);
    }
  }

  protected async Task ShowSimpleDialogMessage(DialogConfig dialogConfig)
  {
    await _popupService.ShowPopupAsync(new MessageDialog(dialogConfig));
  }

  protected async Task ShowSimpleCancelConfirmationDialogMessage(List<string> logMessages,
    [CallerMemberName] string methodName = "", [CallerFilePath]string filePath = "")
  {
    DialogConfig DialogConfig = new(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel);

    List<ButtonConfig> buttons = [];
    buttons.Add(new ButtonConfig() { Text = LanguageResources.No });
    buttons.Add(new ButtonConfig() { Text = LanguageResources.Yes, ButtonStyle = EButtonStyleType.Primary, 
      ButtonAction = async () =>
      {
        // Blocks the back command while the confirmed cancel navigates, then re-enables it; if
        // GoBackAsync throws, CanNavigate stays false.
        CanNavigate = false;
        foreach (var message in logMessages)
        {
          //Track which button on which page was pressed
          Logger.LogEvent(message, methodName, typeof(BaseViewModel).ToString());
        }
        await NavigationService.GoBackAsync();
        CanNavigate = true;
      }
    });

    DialogConfig.Buttons = buttons;
    await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
  }

  protected async Task ShowSimpleCancelConfirmationDialogMessage(string logMessage,
    [CallerMemberName] string methodName = "", [CallerFilePath] string filePath = "")
  {
    DialogConfig DialogConfig = new(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel);

    List<ButtonConfig> buttons = [];
    buttons.Add(new ButtonConfig() { Text = LanguageResources.No });
    buttons.Add(new ButtonConfig()
    {
      Text = LanguageResources.Yes,
      ButtonStyle = EButtonStyleType.Primary,
      ButtonAction = async () =>
      {
        CanNavigate = false;
        //Track which button on which page was pressed
        Logger.LogEvent(logMessage, methodName, typeof(BaseViewModel).ToString());
        await NavigationService.GoBackAsync();
        CanNavigate = true;
      }
    });

    DialogConfig.Buttons = buttons;
    await _popupService.ShowPopupAsync(new MessageDialog(DialogConfig));
  }

  protected void ShowToastMessage(string message, int duration = 5000)
  {
    MainThread.BeginInvokeOnMainThread(async () =>
    {
      try
      {
        // The token is never cancelled, so the snackbar runs for its full duration.
        var cancellationTokenSource = new CancellationTokenSource();

        var snackbarOptions = new SnackbarOptions
        {
          BackgroundColor = Color.FromArgb("#C81C5D"),
          TextColor = Colors.White,
          CornerRadius = new CornerRadius(10),
          Font = Microsoft.Maui.Font.SystemFontOfSize(14),
          ActionButtonFont = Microsoft.Maui.Font.SystemFontOfSize(14)
        };

        // No action button or callback is set, so the snackbar only shows the message.
        var snackbar = Snackbar.Make(message, null, string.Empty, TimeSpan.FromMilliseconds(duration), snackbarOptions, null);
        await snackbar.Show(cancellationTokenSource.Token);
      }
      catch { }
    });
  }

  
  private void SubscribeToLifecycleMessages()
  {
    try
    {
      // The flag makes repeated OnNavigatedTo calls register only once; the messenger would throw
      // on a duplicate registration.
      if (!_subscribedToLifecycleMessages)
      {
        WeakReferenceMessenger.Default.Register<MessengerTypes.OnResumeMessage>(this, OnResume);
        WeakReferenceMessenger.Default.Register<MessengerTypes.OnSleepMessage>(this, OnSleep);
        _subscribedToLifecycleMessages = true;
      }
    }
    catch { }
  }

  protected void UnsubscribeFromLifecycleMessages()
  {
    try
    {
      // Unregistering is skipped when not subscribed, so OnNavigatedFrom and Destroy can both call
      // this safely.
      if (_subscribedToLifecycleMessages)
      {
        WeakReferenceMessenger.Default.Unregister<MessengerTypes.OnResumeMessage>(this);
        WeakReferenceMessenger.Default.Unregister<MessengerTypes.OnSleepMessage>(this);
        _subscribedToLifecycleMessages = false;
      }
    }
    catch (Exception ex)
    {
      Logger.LogException(ex, this);
    }
  }

  private void SubscribeToMessageCenterMessages()
  {
    try
    {
      if (!_subscribedToMessages)
      {
        WeakReferenceMessenger.Default.Register<MessengerTypes.ShowHideEnvironmentMessage>(this, ShowHideEnvironmentOverlay);

        _subscribedToMessages = true;
      }
    }
    catch
    { }
  }

  private void UnsubscribeFromMessageCenterMessages()
  {
    try
    {
      if (_subscribedToMessages)
      {
        WeakReferenceMessenger.Default.Unregister<MessengerTypes.ShowHideEnvironmentMessage>(this);
        _subscribedToMessages = false;
      }
    }
    catch { }
  }

  private void ShowHideEnvironmentOverlay(object receiver, MessengerTypes.ShowHideEnvironmentMessage sender)
  {
    try
    {
      // Defaults to showing the overlay when no toggle value has been stored yet.
      EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);
    }
    catch (Exception ex)
    {
      Logger.LogException(ex, this);
    }
  }
}
