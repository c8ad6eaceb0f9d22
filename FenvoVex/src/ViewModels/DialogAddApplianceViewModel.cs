/*
 * Runs the add-appliance step behind a progress dialog. On arrival it reads the pending request
 * from Akavache's in-memory cache and raises Progress through 10, 25, 50, 75 and 100 with short
 * pauses. It sends the request to the API and maps the returned result code to an
 * AddApplianceDialogResult. Every path ends in CloseDialogWithResult, which goes back to the
 * previous page with that result and with the appliance and overview kept from a successful call.
 * The request must be cached under the key "AddApplianceRequest" before this page is shown, or the
 * lookup fails and the dialog closes with ConnectionToHubApplianceError.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Utils;
using FenvoVex.Interfaces;
using FenvoVex.Model;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenvoVex.ViewModels
{
    public class DialogAddApplianceViewModel : BaseViewModel
    {
        IAPIService _apiService;
        private double _Progress;
        public double Progress
        {
            get { return _Progress; }
            set
            {
                SetProperty(ref _Progress, value);
            }
        }

        private string _ProgressLabel;
        public string ProgressLabel
        {
            get { return _ProgressLabel; } 
            set
            {
                SetProperty(ref _ProgressLabel, value);
            }
        }

        public DialogAddApplianceViewModel(INavigationService navigationService, IAPIService apiService) : base(navigationService)
        {
            _apiService = apiService;
        }

        /// <summary>
        /// Nothing is read here; the work starts in OnNavigatedTo, once the dialog is showing.
        /// </summary>
        public override void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// As async void, nothing awaits this method, so its catch is the only handler: a failed
        /// cache read, a failed API call or the null-details check in AddAppliance all end here and
        /// close the dialog with ConnectionToHubApplianceError.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                AddApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
                Progress = 10;
                // Each 300 ms pause keeps a progress step on screen long enough to be seen before
                // the next one.
                await Task.Delay(300);
                await AddAppliance();
            }
            catch (Exception e)
            {
                Logger.LogException(e, "OnNavigatedTo", this.GetType().ToString());
                CloseDialogWithResult(AddApplianceDialogResult.ConnectionToHubApplianceError);
            }
        }

        private async Task AddAppliance()
        {
            // With no internet access the block below is skipped, the API is not called, and the
            // dialog closes with this starting value.
            var dialogResult = AddApplianceDialogResult.ValidationErrorOccurred;

            Progress = 25;
            await Task.Delay(300);
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Add to API
                Progress = 50;
                await Task.Delay(300);
                Logger.LogEvent(String.Format("Calling API to add appliance {0}", AddApplianceRequest.ApplianceId), "AddAppliance", this.GetType().ToString());
                var apiResult = await _apiService.AddAppliance(AddApplianceRequest);

                Progress = 75;
                await Task.Delay(300);
                // Code 1 is success and 0 a validation error; any other code, for example 2 or -1,
                // is treated as a failure to reach the hub appliance.
                switch (apiResult.ResultCode)
                {
                    case 1:

                        if (apiResult.ApplianceDetails == null)
                        {
                            // Throwing here skips CloseDialogWithResult below; OnNavigatedTo
                            // catches it and closes with ConnectionToHubApplianceError, with both
                            // appliance fields still unset.
                            throw new Exception("Appliance result from API is null - even though result was successfull");
                        }
                        Logger.LogEvent(String.Format("Appliance added successfully"), "AddAppliance", this.GetType().ToString());
                        dialogResult = AddApplianceDialogResult.ApplianceAddedSuccessfully;
                        _ApplianceReturnedFromApi = apiResult.ApplianceDetails;
                        _ApplianceOverviewReturnedFromApi = apiResult.ApplianceOverview;
                        Progress = 100;
                        await Task.Delay(1000);

                        break;

                    case 0:
                        Logger.LogEvent(String.Format("Validation error occurred"), "AddAppliance", this.GetType().ToString());
                        dialogResult = AddApplianceDialogResult.ValidationErrorOccurred;
                        break;

                    default:
                        dialogResult = AddApplianceDialogResult.ConnectionToHubApplianceError;
                        Logger.LogEvent(string.Format("Appliance could not be added to hub.  Result from server: {0}.  HubID: {1}. ApplianceID: {2}", apiResult.ResultCode, AddApplianceRequest.HubId, AddApplianceRequest.ApplianceId), "OnNavigatedTo", this.GetType().ToString());
                        break;

                }
            }
            CloseDialogWithResult(dialogResult);
        }
        
        /// <summary>
        /// Navigation is posted to the main thread, so this can be called from the catch in
        /// OnNavigatedTo as well as after the awaits in AddAppliance. The appliance and overview
        /// parameters are null unless the success case assigned them.
        /// </summary>
        private void CloseDialogWithResult(AddApplianceDialogResult result)
        {
            // Return to the previous page with the dialog result.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var parameters = new NavigationParameters();
                parameters.Add("addApplianceDialogResult", result);
                parameters.Add("appliance", this._ApplianceReturnedFromApi);
                parameters.Add("applianceOverview", this._ApplianceOverviewReturnedFromApi);
                await NavigationService.GoBackAsync(parameters);
            });
        }

        /// <summary>
        /// Goes back with no parameters, so the previous page receives no addApplianceDialogResult.
        /// </summary>
        private void CloseDialogWithoutResult()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.GoBackAsync();
            });
        }

        /// <summary>
        /// Replaced by the cached request in OnNavigatedTo; until then it holds the empty instance
        /// from its backing field.
        /// </summary>
        public AddApplianceRequest AddApplianceRequest
        {
            get { return _AddApplianceRequest;  }
            set
            {
                SetProperty(ref _AddApplianceRequest, value);

            }
        }

        /// <summary>
        /// Both are assigned only when the API returns code 1, and are handed back to the previous
        /// page by CloseDialogWithResult.
        /// </summary>
        private Appliance _ApplianceReturnedFromApi { get; set; }
        private ApplianceOverview _ApplianceOverviewReturnedFromApi { get; set; }
        private AddApplianceRequest _AddApplianceRequest = new AddApplianceRequest();
    }
}
