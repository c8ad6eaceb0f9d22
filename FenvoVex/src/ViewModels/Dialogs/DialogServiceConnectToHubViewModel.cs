/*
 * Runs a staged attempt to put a hub into service mode with a hub id and pin, then closes the
 * dialog with the outcome. OnNavigatedTo starts the progress bar and calls ConnectToHub, which
 * checks internet access, calls the API with the trimmed id and pin, and maps the returned code to
 * OK or Error. Only on OK does it keep the returned hub in _HubReturnedFromApi, with the pin
 * stored as its ServiceModeCode. Every path, including exceptions caught in OnNavigatedTo, ends in
 * CloseDialogWithResult, which hands the result and the stored hub to ClosePopupAction on the main
 * thread.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;

namespace FenvoVex.ViewModels.Dialogs;


public class DialogServiceConnectToHubViewModel : ObservableObject
{
    #region Public Events

    /// <summary>
    /// Action to close the dialog
    /// </summary>
    public Func<ServiceConnectToHubPopupResult, Task> ClosePopupAction;

    #endregion

    #region Private Fields

    /// <summary>
    /// Instance to access the WebAPI
    /// </summary>
    private readonly IAPIService _apiService;

    #endregion

    #region Constructor

    public DialogServiceConnectToHubViewModel()
    {
        // GetRequiredService throws if IAPIService is not registered, so this view model cannot be
        // built without it.
        _apiService = App.ServiceProvider.GetRequiredService<IAPIService>();
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Property to store the progress value
    /// </summary>
    public double Progress
    {
        // Steps through 10, 25, 50, 75 and, on success, 100 as ConnectToHub advances, with a short
        // delay after each step.
        get => _progress;
        set
        {
            if (_progress == value)
                return;
            _progress = value;
            OnPropertyChanged();
        }
    }
    private double _progress;
    
    /// <summary>
    /// Stays null on any path that does not reach the OK case, so Error results are sent with a
    /// null Hub.
    /// </summary>
    private Hub _HubReturnedFromApi
    {
        get => __HubReturnedFromApi;
        set
        {
            if (Equals(__HubReturnedFromApi, value))
                return;
            __HubReturnedFromApi = value;
            OnPropertyChanged();
        }
    }

    private Hub __HubReturnedFromApi;

    #endregion

    #region Public methods

    /// <summary>
    /// Because this is async void, callers cannot await it; this catch is where exceptions from
    /// ConnectToHub, such as a null hub id or pin failing on Trim, become an Error close.
    /// </summary>
    public async void OnNavigatedTo(string hubId, string pin)
    {
        try
        {
            Progress = 10;
            await Task.Delay(300);
            await ConnectToHub(hubId, pin);
        }
        catch (Exception exception)
        {
            Logger.LogException(exception);
            CloseDialogWithResult(EnableRemoteControlDialogResultCodes.Error);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Method connects to the hub with the given hub id and pin
    /// </summary>
    /// <param name="hubId"></param>
    /// <param name="pin"></param>
    private async Task ConnectToHub(string hubId, string pin)
    {
        Logger.LogEvent("Executing ConnectToHub.");
        // Starts as Error so that the no-internet path, which skips the API call, still closes
        // with Error.
        var dialogResult = EnableRemoteControlDialogResultCodes.Error;

        Progress = 25;
        await Task.Delay(300);
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            Progress = 50;
            await Task.Delay(300);
            Logger.LogEvent($"Calling API to try to enable service mode. Hub Id: {hubId}");
            // Both values are trimmed before sending, so surrounding whitespace typed by the user
            // does not affect the lookup.
            var apiResult = await _apiService.EnableRemoteControlForServiceEngineer(hubId.Trim(), pin.Trim());
            Logger.LogEvent($"API returned enable remote control. Result: {apiResult?.ResultCode} Hub Id: {hubId}");

            Progress = 75;
            await Task.Delay(300);
            // A null apiResult gives a null code, which matches no case and falls to default as
            // Error.
            switch (apiResult?.ResultCode)
            {
                case (int)EnableRemoteControlResultCodes.OK:
                    if (apiResult.HubDetails == null)
                    {
                        // Thrown on purpose so that OnNavigatedTo logs it and closes with Error
                        // rather than returning OK without a hub.
                        throw new Exception("Hub result from API is null - even though result was successful");
                    }

                    Logger.LogEvent($"HubID and Pin are valid - service user has access. Hub Id: {hubId}");
                    dialogResult = EnableRemoteControlDialogResultCodes.OK;
                    _HubReturnedFromApi = apiResult.HubDetails;
                    // The trimmed pin goes on the hub so the receiver of the result has the
                    // service code with the hub details.
                    _HubReturnedFromApi.ServiceModeCode = pin.Trim();

                    Progress = 100;
                    // Holds the full bar for one second before the dialog closes.
                    await Task.Delay(1000);
                    break;
                default:
                    dialogResult = EnableRemoteControlDialogResultCodes.Error;
                    Logger.LogEvent($"Service user could not access hub.  Result from server: {apiResult?.ResultCode}.  HubID: {hubId}");
                    break;
            }
        }

        CloseDialogWithResult(dialogResult);
    }

    /// <summary>
    /// Method closes the dialog and sends back the result given by the parameter
    /// </summary>
    /// <param name="result"></param>
    private void CloseDialogWithResult(EnableRemoteControlDialogResultCodes result)
    {
        Logger.LogEvent($"Executing {nameof(CloseDialogWithResult)}. Connect To Hub Dialog Result: {result} Hub Id: {_HubReturnedFromApi?.HubId}");
        // The close is queued to the main thread and this method returns without waiting; with no
        // ClosePopupAction set, a completed task is awaited instead.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            await (ClosePopupAction?.Invoke(new ServiceConnectToHubPopupResult { Result = result, Hub = _HubReturnedFromApi }) ?? Task.CompletedTask);
        });
    }

    #endregion
}
