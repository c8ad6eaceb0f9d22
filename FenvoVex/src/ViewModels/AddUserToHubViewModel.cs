/*
 * Lets the user pick primary hubs from the local cache and invite one email address to all of
 * them. When navigation passes "loadFromCache", ApplyQueryAttributes reads the cached "Hubs" list,
 * keeps only hubs whose RoleName is "Primary" and shows them. HubSelectedCommand toggles each
 * tapped hub's IsSelected flag. NextCommand collects the selected hub ids, asks for an email
 * address in a popup, sends one MultiHubInvitation through IAPIService behind a loading overlay
 * and navigates back with "refreshUsers". Both commands share the inherited CanNavigate flag, so a
 * second tap is ignored while one is still running.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;


namespace FenvoVex.ViewModels
{
    public class AddUserToHubViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private ICommand _HubSelectedCommand;
        private ICommand _NextCommand;
        /// <summary>
        /// Stays null until ApplyQueryAttributes receives "loadFromCache"; NextCommand reads it
        /// directly, and any exception there is logged by its outer catch.
        /// </summary>
        private ObservableCollection<Hub> _Hubs;
        /// <summary>
        /// Holds only the most recently tapped hub; which hubs get the invite comes from each Hub's
        /// own IsSelected flag, not from this property.
        /// </summary>
        private Hub _SelectedHub;

        public AddUserToHubViewModel(
            INavigationService navigationService,
            IPopupService popupService,
            DialogMessages dialogMessages,
            IAPIService apiService) : base(navigationService, popupService)
        {
            _apiService = apiService;
            _dialogMessages = dialogMessages;
            HubSelectedCommand = new Command(ExecuteHubSelectedCommand);
            NextCommand = new Command(ExecuteNextCommand);
        }

        public ICommand HubSelectedCommand
        {
            get => _HubSelectedCommand;
            set
            {
                // Assigning the same instance again raises no PropertyChanged, so bindings are not
                // refreshed needlessly.
                if (Equals(_HubSelectedCommand, value)) return;
                _HubSelectedCommand = value;
                OnPropertyChanged(nameof(HubSelectedCommand));
            }
        }

        public ICommand NextCommand
        {
            get => _NextCommand;
            set
            {
                if (Equals(_NextCommand, value)) return;
                _NextCommand = value;
                OnPropertyChanged(nameof(NextCommand));
            }
        }
        public ObservableCollection<Hub> Hubs
        {
            get => _Hubs;
            set
            {
                if (Equals(_Hubs, value)) return;
                _Hubs = value;
                OnPropertyChanged(nameof(Hubs));
            }
        }
        public Hub SelectedHub
        {
            get => _SelectedHub;
            set
            {
                if (Equals(_SelectedHub, value)) return;
                _SelectedHub = value;
                OnPropertyChanged(nameof(SelectedHub));
            }
        }

        /// <summary>
        /// Because this is async void, the navigation caller cannot await it. Hubs is filled after
        /// the cache read finishes and reaches the view through PropertyChanged.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                if (parameters.ContainsKey("loadFromCache"))
                {
                    // Catch turns any error from the cache read, such as a missing "Hubs" key,
                    // into an empty list, so the page shows no hubs instead of taking the catch
                    // block.
                    var hubs = await Akavache.BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(Observable.Return(new List<Hub>()));
                    // Covers a cached value that deserialises to null.
                    var hubList = hubs ?? new List<Hub>();
                    // Exact, case-sensitive match: cached hubs with RoleName "Primary", "primary"
                    // and "Guest" leave only the first.
                    var primaryHubs = hubList.Where(h => h.RoleName == "Primary").ToList();
                    Hubs = new ObservableCollection<Hub>(primaryHubs);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                //If we don't clear the parameters after applying, every time we navigate back to this page
                //It will continue to subscribe to anything we've put into the parameters which can reload
                //The data after it's been changed elsewhere.
                parameters.Clear();
            }

        }

        /// <summary>
        /// The flag is toggled rather than set, so tapping the same hub twice deselects it again.
        /// </summary>
        private void ExecuteHubSelectedCommand(object obj)
        {
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                // An argument that is not a Hub throws InvalidCastException; it is logged and the
                // finally block still releases CanNavigate.
                SelectedHub = (Hub)obj;
                SelectedHub.IsSelected = !SelectedHub.IsSelected;
                Logger.LogEvent("User has selected a hub. Selected Hub Id: " + SelectedHub?.HubId);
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

        //Send invite to selected hubs
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent("User has pressed the next button.");
            // The press is logged before the guard, so taps ignored while busy still appear in the
            // log.
            if (!CanNavigate) return;
            CanNavigate = false;
            try
            {
                // Example: hubs A (selected), B and C (selected) give [A, C]. With no hub selected
                // the list is empty and the method ends with no message.
                var selectedHubs = Hubs.Where(x => x.IsSelected).Select(x => x.HubId).ToList();
                if (selectedHubs.Count >= 1)
                {
                    var hubInvitation = new MultiHubInvitation { HubIds = selectedHubs };
                    Logger.LogEvent("List of Hub Id's to invite user to. Hub Id's: " + string.Join(", ", selectedHubs) +
                                    ".");

                    // The popup result is cast to string; a null or empty entry skips the invite
                    // entirely.
                    var entryText = (string)await _popupService.ShowPopupAsync(new EntryDialog(FenvoVex.Resx.LanguageResources.InviteUser, FenvoVex.Resx.LanguageResources.InviteUserPlaceholder, FenvoVex.Resx.LanguageResources.Cancel, FenvoVex.Resx.LanguageResources.SendInvite, FenvoVex.Resx.LanguageResources.EmailAddress));

                    if (!string.IsNullOrEmpty(entryText))
                    {
                        // The keyboard is hidden before the loading overlay is shown.
                        KeyboardHelper.HideKeyboard();
                        try
                        {
                            Logger.LogEvent("User has pressed the OK button. Users: " + string.Join(", ", hubInvitation.EmailAddress) + " Hubs: " + string.Join(", ", hubInvitation.HubIds));
                            hubInvitation.EmailAddress = entryText;
                            //SEND INVITE TO HUB
                            using (_dialogs.Loading(FenvoVex.Resx.LanguageResources.Saving, null, null, true, Acr.UserDialogs.MaskType.Black))
                            {
                                // When the device is offline, SendInvitation throws, which sends
                                // control to the inner catch below.
                                await SendInvitation(hubInvitation);
                                Logger.LogEvent("Hub invitation returned from API OK. Users: " + string.Join(", ", hubInvitation.EmailAddress) + " Hubs: " + string.Join(", ", hubInvitation.HubIds));

                                //Return to Users page
                                Logger.LogEvent($"Navigating back from {nameof(AddUserToHubViewModel)}");
                                // The "refreshUsers" flag is passed back to the previous page only
                                // after the API call has returned.
                                await NavigationService.GoBackAsync(new Dictionary<string, object>() { { "refreshUsers", true } });
                            }
                        }
                        catch (Exception ex)
                        {
                            // On any failure the page still navigates back with "refreshUsers".
                            // The error dialog is awaited only after GoBackAsync finishes.
                            Logger.LogException(ex);
                            await NavigationService.GoBackAsync(new Dictionary<string, object>() { { "refreshUsers", true } });
                            Logger.LogEvent($"Navigating back from {nameof(AddUserToHubViewModel)}. Users: {string.Join(", ", hubInvitation.EmailAddress)} Hubs: {string.Join(", ", hubInvitation.HubIds)}");
                            await ShowSimpleDialogMessage(_dialogMessages.AddUser_ErrorOccurred);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
            finally
            {
                // Runs on success, failure and the empty-selection path, so the buttons never stay
                // locked.
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Checks connectivity first, so an offline device fails with an exception instead of
        /// making the API call. The caller's inner catch handles that exception by navigating back
        /// and showing AddUser_ErrorOccurred.
        /// </summary>
        private async Task SendInvitation(MultiHubInvitation hubInvitation)
        {
            Logger.LogEvent("Calling API to send invitation to user. Users: " + string.Join(", ", hubInvitation?.EmailAddress) + " Hubs: " + string.Join(", ", hubInvitation?.HubIds));
            if (Connectivity.NetworkAccess != NetworkAccess.Internet) { throw new Exception("Not connected to internet"); }
            await _apiService.InviteUserToMultipleHubs(hubInvitation);
        }
    }
}
