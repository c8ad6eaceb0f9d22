/*
 * Backs a dialog in which the user enters an email address to invite someone to one or more hubs.
 * The MultiHubInvitation arrives under "hubInvitation". A tap with parameter "OK" trims and
 * validates the address, sends the invitation through the API service and returns
 * HubInvitationResult.Successful; any other parameter simply goes back. Any exception on the OK
 * path, including having no internet, is logged and reported back as Failed. Whatever happens, the
 * button text is reset and CanNavigate is restored in finally.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Constants;
    using FenvoVex.Common.DependancyService;
    using FenvoVex.Common.Utils;
    using FenvoVex.DTO.JsonPost;
    using FenvoVex.Interfaces;
    using FenvoVex.Model;
    using FenvoVex.Resx;
    using Prism.Navigation;
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class DialogEmailAddressInputViewModel : BaseViewModel
    {
        /// <summary>
        /// This API client is called only from SendInvitation.
        /// </summary>
        IAPIService _apiService;

        string _SaveButtonText = LanguageResources.SendInvite;
        public ICommand ButtonTappedCommand { get; set; }

        MultiHubInvitation _HubInvitation;
        public MultiHubInvitation HubInvitation
        {
            get => _HubInvitation;
            set => SetProperty(ref _HubInvitation, value);
        }

        public string SaveButtonText
        {
            get => _SaveButtonText;
            set => SetProperty(ref _SaveButtonText, value);
        }

        public DialogEmailAddressInputViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
            ButtonTappedCommand = new Command(ExecuteButtonTappedCommand);
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("hubInvitation"))
                {
                    HubInvitation = parameters.GetValue<MultiHubInvitation>("hubInvitation");
                }
            }
            catch (Exception exp)
            {
                Logger.LogException(exp, "OnNavigatedTo", this.GetType().ToString(), "");
            }
        }

        async void ExecuteButtonTappedCommand(object obj)
        {
            if (CanNavigate)
            {
                try
                {
                    CanNavigate = false;
                    try
                    {
                        DependencyService.Get<IKeyboardHelper>().HideKeyboard();
                        // Any parameter other than "OK" closes the dialog without sending anything
                        // or returning a result.
                        if (obj.ToString() == "OK")
                        {
                            // The trimmed address is written back into the invitation before
                            // validation, so the API receives it trimmed. A null address throws
                            // here, which is caught and returned as Failed.
                            HubInvitation.EmailAddress = HubInvitation.EmailAddress.Trim();

                            // An invalid address leaves the dialog open and sends nothing;
                            // CanNavigate is still restored by the outer finally.
                            if (HubInvitation.ValidateProperty(nameof(HubInvitation.EmailAddress)))
                            {
                                // The loading indicator stays up across both the API call and the
                                // navigation back. The using block disposes it even if either step
                                // throws.
                                using (_dialogs.Loading(FenvoVex.Resx.LanguageResources.Saving))
                                {
                                    await SendInvitation();

                                    Logger.LogEvent(String.Format("Hub invitation returned from API OK"), "ExecuteButtonTappedCommand", this.GetType().ToString());
                                    var navigationParams = new NavigationParameters();
                                    navigationParams.Add("hubInvitationResult", HubInvitationResult.Successful);
                                    await NavigationService.GoBackAsync(navigationParams);
                                }
                            }
                        }
                        else
                        {
                            await NavigationService.GoBackAsync();
                        }
                    }
                    catch (Exception exp)
                    {
                        Logger.LogException(exp, "ExecuteButtonTappedCommand", this.GetType().ToString(), "");

                        // Failures still close the dialog, so the OK path always returns a result
                        // unless validation failed.
                        var navigationParams = new NavigationParameters();
                        navigationParams.Add("hubInvitationResult", HubInvitationResult.Failed);
                        await NavigationService.GoBackAsync(navigationParams);
                    }
                }
                finally
                {
                    SaveButtonText = FenvoVex.Resx.LanguageResources.SendInvite;
                    CanNavigate = true;
                }
            }
        }

        async Task SendInvitation()
        {
            Logger.LogEvent(String.Format($"Calling API to send invitation to user"), "SendInvitation", this.GetType().ToString());
            // Only full Internet access passes this check. Any other NetworkAccess value throws
            // before the API is called, and the caller's catch turns that into Failed.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                throw new Exception("Not connected to internet");
            }
            await _apiService.InviteUserToMultipleHubs(HubInvitation);
        }
    }
}
