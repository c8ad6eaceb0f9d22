/*
 * Backs a progress popup that grants a service engineer remote control of a hub, using a hub id
 * and PIN passed in by the opener. After the page appears, it checks for internet access and calls
 * the API service with the trimmed id and PIN. Progress advances through fixed steps with short
 * pauses. The popup always closes itself on the main thread, returning an
 * EnableRemoteControlDialogResultCodes value and the hub returned by the API. The hub is set only
 * on success.
 */
namespace FenvoVex.ViewModels
{
    using Common.Constants;
    using Common.Utils;
    using Interfaces;
    using Model;
    using Prism.Navigation;
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    public class DialogServiceConnectToHubViewModel : BaseViewModel
    {
        #region - Service -

        IAPIService _apiService;

        #endregion - Service -
        #region - Public Properties -

        /// <summary>
        /// Progress on a 0 to 100 scale, moved in fixed steps of 10, 25, 50, 75 and 100.
        /// </summary>
        private double _Progress;
        public double Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                SetProperty(ref _Progress, value);
            }
        }

        private string _ProgressLabel;
        public string ProgressLabel
        {
            get
            {
                return _ProgressLabel;
            }
            set
            {
                SetProperty(ref _ProgressLabel, value);
            }
        }

        #endregion - Public Properties -

        #region - Private Properties -

        /// <summary>
        /// Set only when the API reports success, so it stays null in every other result passed
        /// back.
        /// </summary>
        private Hub _HubReturnedFromApi { get; set; }

        #endregion - Private Properties -
        #region - Constructors -

        public DialogServiceConnectToHubViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Runs on OnNavigatedTo rather than OnNavigatingTo, so the page is visible while progress
        /// advances.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                // Missing keys leave empty strings, so the Trim calls later work and the API
                // receives empty values.
                string hubId = string.Empty;
                string pin = string.Empty;

                if (parameters.ContainsKey("hubId"))
                {
                    hubId = parameters.GetValue<string>("hubId");
                }

                if (parameters.ContainsKey("pin"))
                {
                    pin = parameters.GetValue<string>("pin");
                }

                Progress = 10.0;
                // Each short pause lets the user see the step before the next one starts.
                await Task.Delay(300);

                await ConnectToHub(hubId, pin);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(DialogServiceConnectToHubViewModel).ToString());
                CloseDialogWithResult(EnableRemoteControlDialogResultCodes.Error);
            }
        }

        #endregion - Constructors -



        #region - Private Helpers -

        private async Task ConnectToHub(string hubId, string pin)
        {
            // Starts as Error, so having no internet connection goes straight to the close with
            // Error and makes no API call.
            EnableRemoteControlDialogResultCodes dialogResult = EnableRemoteControlDialogResultCodes.Error;

            Progress = 25.0;
            await Task.Delay(300);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                Progress = 50;
                await Task.Delay(300);

                Logger.LogEvent("Calling API to try to enable service mode for hub: " + hubId, "ConnectToHub", typeof(DialogServiceConnectToHubViewModel).ToString());
                EnableRemoteControlResponse apiResult = await _apiService.EnableRemoteControlForServiceEngineer(hubId.Trim(), pin.Trim());
                Logger.LogEvent("API returned enable remote control result: " + apiResult.ResultCode, "ConnectToHub", typeof(DialogServiceConnectToHubViewModel).ToString());

                Progress = 75.0;
                await Task.Delay(300);

                // Only ResultCode 0 counts as success, and every other code closes with Error and
                // logs the code.
                switch (apiResult.ResultCode)
                {
                    case 0:
                        // A success without hub details is treated as a failure; the exception
                        // reaches the catch in OnNavigatedTo.
                        if (apiResult.HubDetails == null)
                        {
                            throw new Exception("Hub result from API is null - even though result was successfull");
                        }
                        Logger.LogEvent("HubID and pin are valid - service user has access to hub: " + hubId, "ConnectToHub", typeof(DialogServiceConnectToHubViewModel).ToString());

                        dialogResult = EnableRemoteControlDialogResultCodes.OK;
                        _HubReturnedFromApi = apiResult.HubDetails;

                        Progress = 100.0;
                        // The longer pause at 100 keeps the finished bar visible before the popup
                        // closes.
                        await Task.Delay(1000);

                        break;
                    default:
                        dialogResult = EnableRemoteControlDialogResultCodes.Error;
                        Logger.LogEvent($"Service user could not access hub.  Result from server: {apiResult.ResultCode}.  HubID: {hubId}", "OnNavigatedTo", typeof(DialogServiceConnectToHubViewModel).ToString());
                        break;
                }
            }

            CloseDialogWithResult(dialogResult);
        }

        /// <summary>
        /// Posts the back navigation to the main thread, so the popup can be closed from any
        /// awaited continuation.
        /// </summary>
        private void CloseDialogWithResult(EnableRemoteControlDialogResultCodes result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The hub is always included, even when it is null, so the opener can read both
                // keys in every case.
                NavigationParameters navParms = new NavigationParameters
                {
                    {"connectToHubDialogResult", result },
                    {"hub", _HubReturnedFromApi }
                };
                await NavigationService.GoBackAsync(navParms);
            });
        }




        #endregion - Private Helpers -
    }
}
