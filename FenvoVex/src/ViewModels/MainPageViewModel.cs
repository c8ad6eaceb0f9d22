/*
 * Holds the state and commands behind the main page: profile text, temperature unit, tab
 * selection, an unread-notification badge and the energy-report Wi-Fi setting. The constructor
 * passes navigation and popup services to the base class, keeps the API service and dialog
 * messages, wires each user action to a Command, sets the first tab, creates a cancellation token,
 * reads the environment overlay, and only then subscribes to messages. Most properties keep a
 * backing field and raise PropertyChanged only on a real change, so repeated assignments cause no
 * view refresh. EnergyReportsWifiOnly has no field and reads and writes device Preferences
 * directly.
 */
using CommunityToolkit.Maui.Core.Extensions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using CommunityToolkit.Maui.Core;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views;
using FenvoVex.Common.Constants;
using static FenvoVex.Common.Constants.Constants;
using FenvoVex.MsalClient;
using Microsoft.Maui.Devices;
using CommunityToolkit.Maui.Views;
using Syncfusion.Maui.Carousel;
using Microsoft.Maui.Controls.PlatformConfiguration;
using static Android.Icu.Text.CaseMap;
using FFImageLoading.Maui;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels
{
    public partial class MainPageViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private bool _refreshAfterCurrentAction = false;
        private bool _isSubscribedToPageNotificationMessages = false;
        private bool _hasUnreadNotifications;
        /// <summary>
        /// Setting this also refreshes UnreadBadgeText, whose value is derived from it. Because of
        /// the early return, that extra notification fires only when the flag really flips.
        /// </summary>
        public bool HasUnreadNotifications
        {
            get { return _hasUnreadNotifications; }
            set
            {
                if (_hasUnreadNotifications == value) return;
                SetProperty(ref _hasUnreadNotifications, value);
                OnPropertyChanged(nameof(UnreadBadgeText));
            }
        }
        /// <summary>
        /// Read-only text for the badge: empty when nothing is unread, otherwise a single character
        /// that differs by platform ("o" on Android, "." elsewhere). It has no setter, so views
        /// learn of changes only through the notification raised by HasUnreadNotifications.
        /// </summary>
        public string UnreadBadgeText
        {
            get
            {
                return HasUnreadNotifications
                    ? (DeviceInfo.Current.Platform == DevicePlatform.Android ? "o" : ".")
                    : string.Empty;
            }
        }
        public MainPageViewModel(
            INavigationService navigationService, 
            FenvoVex.Services.Interfaces.IPopupService popupService,
            IAPIService apiService, 
            DialogMessages dialogMessages) : base (navigationService, popupService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;

            // Each Command is built without a canExecute delegate, so MAUI reports every one of
            // them as always executable. Any enabling or disabling must happen inside the
            // handlers.
            SignOutCommand = new Command(ExecuteSignOutCommand);
            EditProfileCommand = new Command(ExecuteEditProfileCommand);
            ChangePasswordCommand = new Command(ExecuteChangePasswordCommand);
            DeleteAccountCommand = new Command(ExecuteDeleteAccountCommand);
            NavigateToInfoCommand = new Command(LaunchInfoPage);
            NavigateToHelpCommand = new Command(LaunchHelpPage);
            PrivacyAndTermsCommand = new Command(LaunchPrivacy);
            RelatedProductsAndServicesCommand = new Command(LaunchRelatedProductsAndServices);
            NavigateToTempUnitSelectionCommand = new Command(LaunchTempUnitSelectionPage);
            ChangePhoneNumber = new Command(ExecuteChangePhoneNumber);
            OpenHubSettingsCommand = new Command(ExecuteOpenHubSettingsCommand);
            OpenAddHubCommand = new Command(ExecuteOpenAddHub);
            RefreshHubsCommand = new Command(ExecuteRefreshHubsCommand);
            HubSelectedCommand = new Command(ExecuteHubSelectedCommand);
            OpenControlHubCommand = new Command(ExecuteOpenControlHubCommand);
            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            ApplianceSelectedCommand = new Command(ExecuteApplianceSelectedCommand);
            TabTappedCommand = new Command(ExecuteTabTappedCommand);
            OpenEnergyUsageCommand = new Command(OpenEnergyReports);
            AddProductZoneCommand = new Command(ExecuteAddProductZoneCommand);
            RefreshZonesAndAppliancesCommand = new Command(ExecuteRefreshZonesAndAppliancesCommand);


            // Starting state puts the first tab in front and sets the products tab label from the
            // localized resources.
            FirstTabSelected = true;
            AppliancesTabText = LanguageResources.ProductsUppercase;

            // One source is created per view model, and _token is copied from it. Cancelling
            // _tokenSource therefore cancels every operation that was given _token.
            _tokenSource = new CancellationTokenSource();
            _token = _tokenSource.Token;

            CancelDeleteCommand = new Command(ExecuteCancelDeleteCommand);
            EnterDeleteModeCommand = new Command(ExecuteEnterDeleteModeCommand);
            NotificationSelectedCommand = new Command(ExecuteNotificationSelectedCommand);
            RefreshNotificationsCommand = new Command(ExecuteRefreshNotificationsCommand);
            NotificationOptionsCommand = new Command(ExecuteNotificationOptionsCommand);
            DeleteAllSelectedCommand = new Command(ExecuteDeleteAllSelectedCommand);
            SelectAllCommand = new Command(ExecuteSelectAllCommand);

            RefreshUsersCommand = new Command(ExecuteRefreshUsersCommand);
            DeleteUserCommand = new Command(ExecuteDeleteUserCommand);
            NavigateToAddUserCommand = new Command(LaunchAddUserToHubPage);

            // The overlay text comes from the downstream API configuration of the shared client
            // singleton. Its visibility is a stored preference that defaults to shown when the key
            // has never been written.
            Environment = PublicClientSingleton.Instance.DownstreamApiHelper.DownstreamApiConfig.EnvironmentOverlay;
            EnvironmentVisible = Preferences.Get("ShowEnvironmentOverlay", true);

            // Runs last, so all commands, the token and the environment values above are already
            // assigned before any subscription is registered.
            SubscribeToMessages();
        }
        /// <summary>
        /// Command properties compare with Equals, which for Command instances is reference
        /// equality. Reassigning the same instance raises no PropertyChanged.
        /// </summary>
        public ICommand SignOutCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand EditProfileCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand ChangePasswordCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteAccountCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand NavigateToInfoCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand NavigateToHelpCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand PrivacyAndTermsCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand RelatedProductsAndServicesCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand NavigateToTempUnitSelectionCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand ChangePhoneNumber
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// String properties use ordinal comparison. A change in letter case alone, such as "ann"
        /// to "Ann", counts as a change and notifies views.
        /// </summary>
        public string UsersName
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public string UsersEmail
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public string UsersInitials
        {
            get => field; set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public string TemperatureUnit
        {
            get => field;
            set
            {
                if (string.Equals(field, value, StringComparison.Ordinal)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The initializer runs when the object is constructed and is true only when the app
        /// reports that the user is not a service user. It requires Application.Current to be the
        /// App type, because of the cast.
        /// </summary>
        public bool CanDeleteAccount
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged();
            }
        } = !((App)Application.Current).UserIsService;

        public bool ShowNewForRelatedProductsAndServices
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public bool IsMobileUser
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the index of the tab in front and starts at 0 until it is set.
        /// </summary>
        public int SelectedTab
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Backed only by the "ReportsWifiOnly" preference, which defaults to true, so the value
        /// persists across launches and every read goes to Preferences. The getter is called first,
        /// so writing the stored value again does nothing.
        /// </summary>
        public bool EnergyReportsWifiOnly
        {
            get
            {
                return Preferences.Get("ReportsWifiOnly", true);
            }
            set
            {
                if (EnergyReportsWifiOnly == value) return;
                // On an actual change, the new value is stored and the "showWifiMissage" flag is
                // set to true. The flag is set every time the setting changes, not only the first
                // time.
                Preferences.Set("ReportsWifiOnly", value);
                Preferences.Set("showWifiMissage", true);
                OnPropertyChanged();
            }
        }

        public bool ShowForgotPassword
        {
            get => field;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenHubSettingsCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenAddHubCommand
        {
            get => field;
            set
            {
                if (Equals(field, value)) return;
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Both are assigned once in the constructor. _token always belongs to _tokenSource unless
        /// either field is reassigned.
        /// </summary>
        private CancellationToken _token;
        private CancellationTokenSource _tokenSource;

    }
}
