using CommunityToolkit.Mvvm.Messaging;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.MsalClient;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Acr.UserDialogs;
using TimeZoneConverter;

namespace FenvoVex
{
    /// <summary>
    /// The application: opens the shell on the loading page, and keeps the state of the signed-in
    /// user, the selected hub and service mode that the view models share.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The app's service provider, for code that is not created by dependency injection.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; }

        /// <summary>
        /// Named resource dictionaries for code that builds views in C#.
        /// </summary>
        public static Dictionary<string, ResourceDictionary> ResourceDictionary { get; } = new Dictionary<string, ResourceDictionary>();

        private readonly IAPIService _apiService;

        public App(IServiceProvider serviceProvider, IAPIService apiService)
        {
            ServiceProvider = serviceProvider;
            _apiService = apiService;

            InitializeComponent();

            ResourceDictionary["Styles"] = Resources.MergedDictionaries.Last();

            Connectivity.ConnectivityChanged += ConnectivityChanged;
        }

        public string CurrentUserId { get; set; } = string.Empty;

        public bool IsLoggedIn { get; set; }

        public bool SigningOut { get; set; }

        public bool UserIsService { get; set; }

        public string UserCountry { get; set; }

        public bool SocialLoginOnly { get; set; }

        public bool AccountIsSocialLogin { get; set; }

        public bool IsMobileUser { get; set; }

        public bool RedesignFeatureEnabled { get; set; }

        public bool CurrentHubInServiceMode { get; set; }

        public string CurrentServiceModePin { get; set; } = string.Empty;

        /// <summary>
        /// Windows time-zone id of the selected hub.
        /// </summary>
        public string TimeZoneForSelectedHub { get; set; }

        protected override Window CreateWindow(IActivationState activationState)
        {
            Page shell = PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.UseNavWorkaround
                ? new AppShellNavWorkaround()
                : new AppShell();

            return new Window(shell);
        }

        protected override void OnStart()
        {
            // The loading page waits for this message before it decides where the start goes; the kept
            // country first picks the sign-in policy whose account the start signs in with.
            Dispatcher.Dispatch(async () =>
            {
                SocialLoginOnly = await Authentication.IsUserCountrySocialOnlyLogin();
                WeakReferenceMessenger.Default.Send(new MessengerTypes.NavigateToMessage(IsLoggedIn));
            });
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // A new shell (after sign-out) opens on a new loading page, which waits for the message too.
            if (propertyName == nameof(MainPage))
                Dispatcher.Dispatch(() => WeakReferenceMessenger.Default.Send(new MessengerTypes.NavigateToMessage(IsLoggedIn)));
        }

        protected override void OnSleep()
        {
            WeakReferenceMessenger.Default.Send(new MessengerTypes.OnSleepMessage(true));
        }

        protected override void OnResume()
        {
            WeakReferenceMessenger.Default.Send(new MessengerTypes.OnResumeMessage(true));
        }

        /// <summary>
        /// The hub's local time for a UTC time; the device's own zone when no hub is selected.
        /// </summary>
        public DateTime GetDateTimeForHubTimeZone(DateTime utc)
        {
            if (string.IsNullOrEmpty(TimeZoneForSelectedHub))
                return utc.ToLocalTime();

            return TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(utc, DateTimeKind.Utc), TZConvert.GetTimeZoneInfo(TimeZoneForSelectedHub));
        }

        public async Task<string> GetMinimumMobileAppVersion()
        {
            return await _apiService.GetMinimumAppVersionByMobileAppName();
        }

        /// <summary>
        /// Registers the push handle with the server whenever the platform hands one over.
        /// </summary>
        public void SubscribeToMessageCenterMessages()
        {
            WeakReferenceMessenger.Default.Unregister<MessengerTypes.PushNotificationRegistrationMessage>(this);
            WeakReferenceMessenger.Default.Register<MessengerTypes.PushNotificationRegistrationMessage>(this, async (r, m) =>
            {
                try
                {
                    string registrationId = await _apiService.RegisterForNotificationsAndGetRegistrationId(Preferences.Get("RegistrationId", string.Empty), m.Value);
                    Preferences.Set("RegistrationId", registrationId);
                    Preferences.Set("PnsHandle", m.Value);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                }
            });
        }

        public void UnsubscribeFromMessageCenterMessages()
        {
            WeakReferenceMessenger.Default.Unregister<MessengerTypes.PushNotificationRegistrationMessage>(this);
        }

        /// <summary>
        /// Removes this device's push registration from the server and the platform.
        /// </summary>
        public async void UnregisterWithAzurePushNotificationServices()
        {
            try
            {
                string pnsHandle = Preferences.Get("PnsHandle", string.Empty);
                if (!string.IsNullOrEmpty(pnsHandle))
                    await _apiService.UnregisterFromNotificationsByRegistrationId(pnsHandle);

                NotificationHelper.UnregisterForPushNotifications();
                Preferences.Remove("RegistrationId");
                Preferences.Remove("PnsHandle");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Asks the open pages to read the notifications again.
        /// </summary>
        public void CheckForNotificiations()
        {
            WeakReferenceMessenger.Default.Send(new MessengerTypes.NotificationReceivedMessage(true));
        }

        public void UpdateUnreadNotificationBadges(int count)
        {
            Preferences.Set("UnreadNotifications", count);
            NotificationHelper.UpdateNotificationCount(count);
            WeakReferenceMessenger.Default.Send(new MessengerTypes.UnreadNotificationCountMessage(count));
        }

        /// <summary>
        /// Records this app install against the signed-in user on the server.
        /// </summary>
        public async void UpdateAppUser()
        {
            try
            {
                await _apiService.AddOrUpdateMobileAppUserRecord();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        /// <summary>
        /// Tells the user when the connection is lost, and looks for news once it is back.
        /// </summary>
        public void ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                UserDialogs.Instance.Toast(new ToastConfig(LanguageResources.NoInternetConnectionDetail));
            }
            else if (e != null && IsLoggedIn)
            {
                CheckForNotificiations();
            }
        }
    }
}
