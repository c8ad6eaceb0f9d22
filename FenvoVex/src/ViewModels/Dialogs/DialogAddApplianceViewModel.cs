/*
 * Runs the add-appliance progress popup: it reads a pending AddApplianceRequest from Akavache's
 * in-memory cache, sends it through IAPIService, and reports one EAddApplianceDialogResult through
 * ClosePopupAction. OnNavigatedTo starts the sequence and AddAppliance does the work, raising
 * Progress through 10, 25, 50, 75 and 100 with short delays between steps. The appliance data
 * returned by the API is kept in private properties so CloseDialogWithResult can pack it into the
 * popup result. Any exception along the way is logged and reported as
 * ConnectionToHubApplianceError.
 */
using System.Reactive.Linq;
using Akavache;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels.Dialogs;

public class DialogAddApplianceViewModel : ObservableObject
{
    /// <summary>
    /// Callback that receives the final popup result; CloseDialogWithResult invokes it on the main
    /// thread.
    /// </summary>
    public Func<AddAppliancePopupResult, Task> ClosePopupAction;
    
    private readonly IAPIService _apiService;

    private double _progress;

    private Appliance _applianceReturnedFromApi;
    private ApplianceOverview _applianceOverviewReturnedFromApi;
    private AddApplianceRequest _addApplianceRequest = new AddApplianceRequest();

    public DialogAddApplianceViewModel()
    {
        // The service is resolved from App.ServiceProvider, so that provider must be built before
        // this view model is created; GetRequiredService throws if IAPIService is not registered.
        _apiService = App.ServiceProvider.GetRequiredService<IAPIService>();
    }

    #region Public Properties
    
    public double Progress
    {
        get => _progress;
        set => SetProperty(ref _progress, value);
    }
    
    public AddApplianceRequest AddApplianceRequest
    {
        get => _addApplianceRequest;
        set => SetProperty(ref _addApplianceRequest, value);
    }

    /// <summary>
    /// This and the overview property stay null unless the success branch sets them, so results on
    /// every other path carry null appliance data.
    /// </summary>
    private Appliance ApplianceReturnedFromApi
    {
        get => _applianceReturnedFromApi;
        set => SetProperty(ref _applianceReturnedFromApi, value);
    }
    
    private ApplianceOverview ApplianceOverviewReturnedFromApi
    {
        get => _applianceOverviewReturnedFromApi;
        set => SetProperty(ref _applianceOverviewReturnedFromApi, value);
    }

    #endregion
    
    #region Public Methods

    public async Task OnNavigatedTo()
    {
        try
        {
            // Awaiting the Akavache observable yields the object stored under this key, and a
            // failed read throws into the catch below, as do failures in AddAppliance.
            var addApplianceRequestFromCache = BlobCache.InMemory.GetObject<AddApplianceRequest>("AddApplianceRequest");
            var result = await addApplianceRequestFromCache;
            AddApplianceRequest = result;
            
            Progress = 10;
            
            await Task.Delay(300);
            await AddAppliance();
        }
        catch (Exception e)
        {
            Logger.LogException(e, this);
            CloseDialogWithResult(EAddApplianceDialogResult.ConnectionToHubApplianceError);
        }
    }

    #endregion

    #region Private Methods

    private async Task AddAppliance()
    {
        // This is the default result: when the device has no internet access the switch never
        // runs, so ValidationErrorOccurred is what gets reported.
        var dialogResult = EAddApplianceDialogResult.ValidationErrorOccurred;

        Progress = 25;
        await Task.Delay(300);
        
        var connectionProfile = Connectivity.NetworkAccess;
        // Only full Internet access counts; any other NetworkAccess value takes the offline path.
        if (connectionProfile == NetworkAccess.Internet)
        {
            Progress = 50;
            
            await Task.Delay(300);
            
            Logger.LogEvent($"Calling API to add appliance. Hub Id: {AddApplianceRequest?.HubId} Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId}", this);
            var apiResult = await _apiService.AddAppliance(AddApplianceRequest);

            Progress = 75;
            await Task.Delay(300);

            switch (apiResult.ResultCode)
            {
                case (int)AddApplianceResultCodes.ApplianceAddedSuccessfully:
                {
                    // A success code without details throws, which OnNavigatedTo catches and
                    // reports as ConnectionToHubApplianceError.
                    if (apiResult.ApplianceDetails == null)
                    {
                        throw new Exception("Appliance result from API is null - even though result was successful");
                    }

                    Logger.LogEvent($"Appliance added successfully. Hub Id: {AddApplianceRequest?.HubId} Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId}", this);
                    
                    dialogResult = EAddApplianceDialogResult.ApplianceAddedSuccessfully;
                    
                    ApplianceReturnedFromApi = apiResult.ApplianceDetails;
                    ApplianceOverviewReturnedFromApi = apiResult.ApplianceOverview;

                    Progress = 100;
                    // Holds the completed bar on screen for one second before the popup closes.
                    await Task.Delay(1000);
                    break;
                }
                
                case (int)AddApplianceResultCodes.Invalid:
                    Logger.LogEvent($"Validation error occurred. AddApplianceResultCode: {(AddApplianceResultCodes)apiResult.ResultCode} Hub Id: {AddApplianceRequest?.HubId} Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId}", this);
                    
                    dialogResult = EAddApplianceDialogResult.ValidationErrorOccurred;

                    break;
                
                // Every code other than success and Invalid maps to ConnectionToHubApplianceError.
                default:

                    dialogResult = EAddApplianceDialogResult.ConnectionToHubApplianceError;

                    Logger.LogEvent($"Appliance could not be added to hub. AddApplianceResultCode: {(AddApplianceResultCodes)apiResult.ResultCode} Hub Id: {AddApplianceRequest?.HubId} Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId}", this);

                    break;
            }
        }

        CloseDialogWithResult(dialogResult);
    }

    private void CloseDialogWithResult(EAddApplianceDialogResult result)
    {
        Logger.LogEvent($"Executing {nameof(CloseDialogWithResult)}. AddApplianceResultCode: {result} Hub Id: {AddApplianceRequest?.HubId} Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId}", this);

        // The close is queued on the main thread, and this method returns without waiting for the
        // popup to close.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await ClosePopupAction?.Invoke(new AddAppliancePopupResult()
            {
                Result = result,
                Appliance = ApplianceReturnedFromApi,
                ApplianceOverview = ApplianceOverviewReturnedFromApi
            });
        });
    }

    #endregion
}
