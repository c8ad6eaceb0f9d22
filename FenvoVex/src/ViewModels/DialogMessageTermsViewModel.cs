/*
 * Backs the terms-and-conditions dialog. Accept starts the API call that records acceptance on a
 * background task and immediately returns "termsResult" = true without waiting for it. Cancel
 * returns "termsResult" = false, and the link command opens the terms page outside the app. Each
 * command clears CanNavigate while it runs, so repeated taps are ignored.
 */
namespace FenvoVex.ViewModels
{
    using FenvoVex.Common.Utils;
    using FenvoVex.Interfaces;
    using Prism.Navigation;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class DialogMessageTermsViewModel : BaseViewModel
    {
        /// <summary>
        /// This API client is used only by the accept path.
        /// </summary>
        IAPIService _apiService;

        public ICommand AcceptButtonCommand { get; set; }
        public ICommand CancelButtonCommand { get; set; }
        public ICommand TermsLinkCommand { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="navigationService"></param>
        public DialogMessageTermsViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
            AcceptButtonCommand = new Command(ExecuteAcceptButtonCommand);
            CancelButtonCommand = new Command(ExecuteCancelButtonCommand);
            TermsLinkCommand = new Command(ExecuteTermsLinkCommand);
        }

        /// <summary>
        /// Navigating to
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {

        }
        
        /// <summary>
        /// Accept
        /// </summary>
        /// <param name="obj"></param>
        async void ExecuteAcceptButtonCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // The task is started but not awaited, so navigation back proceeds at once.
                    // The caller sees true whether or not the API call later succeeds, and an API
                    // failure is only logged inside the task.
                    Task.Factory.StartNew(async () =>
                    {
                        try
                        {
                            Logger.LogEvent($"Calling API to accept terms", nameof(ExecuteAcceptButtonCommand), this.GetType().ToString());
                            await _apiService.AcceptTermsAndConditions();
                        }
                        catch (Exception exp)
                        {
                            Logger.LogException(exp, "ExecuteAcceptButtonCommand", this.GetType().ToString(), "");
                        }
                    });

                    var navigationParams = new NavigationParameters();
                    // This result is sent regardless of how the API call turns out.
                    navigationParams.Add("termsResult", true);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        /// <param name="obj"></param>
        async void ExecuteCancelButtonCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var navigationParams = new NavigationParameters();
                    // An explicit false is returned, so the caller gets a value for both accept
                    // and cancel.
                    navigationParams.Add("termsResult", false);
                    await NavigationService.GoBackAsync(navigationParams);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Terms link
        /// </summary>
        /// <param name="obj"></param>
        void ExecuteTermsLinkCommand(object obj)
        {
            // This method is synchronous, so CanNavigate is held only during the OpenUri call, and
            // the dialog stays open.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Device.OpenUri(new Uri("https://www.heater-maker.example/iot/controls-tsandcs"));
                }
                catch (Exception exp)
                {
                    Logger.LogException(exp, "ExecuteTermsLinkCommand", this.GetType().ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
