/*
 * Backs the screen shown after one hub has replaced another. The old and new hub IDs arrive as
 * navigation query parameters and are used to build the detail text. On close, the view model
 * reads the pending AddHubRequest from Akavache's in-memory cache. If the replaced hub was reached
 * through service mode, it asks whether to stay in service mode; otherwise it goes to the new
 * hub's overview. The cached request is invalidated once navigation starts or a dialog button has
 * acted, and CanNavigate blocks overlapping close handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using CommunityToolkit.Mvvm.DependencyInjection;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using View = Microsoft.Maui.Controls.View;

namespace FenvoVex.ViewModels;

public class ReplaceHubSuccessViewModel : BaseViewModel
{
    /// <summary>
    /// Supplies the error text shown when connecting to the new hub in service mode fails.
    /// </summary>
    private readonly DialogMessages _dialogMessages;
    private ICommand closeCommand;
    private string hubReplacedDetail;
    private string oldHubId;
    private string newHubId;

    public ReplaceHubSuccessViewModel(INavigationService navigationService,
        IPopupService popupService,
        DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;

        CloseCommand = new Command(ExecuteCloseCommand);
    }

    //Commands
    public ICommand CloseCommand
    {
        get => closeCommand;
        set
        {
            if (Equals(closeCommand, value)) return;
            closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    //Properties
    public string HubReplacedDetail
    {
        get => hubReplacedDetail;
        set
        {
            if (string.Equals(hubReplacedDetail, value, StringComparison.Ordinal)) return;
            hubReplacedDetail = value;
            OnPropertyChanged(nameof(HubReplacedDetail));
        }
    }

    /// <summary>
    /// Private, but still raises change notifications; it feeds the detail text, the close log
    /// entry and the service-mode popup.
    /// </summary>
    private string _OldHubId
    {
        get => oldHubId;
        set
        {
            if (string.Equals(oldHubId, value, StringComparison.Ordinal)) return;
            oldHubId = value;
            OnPropertyChanged(nameof(_OldHubId));
        }
    }

    private string _NewHubId
    {
        get => newHubId;
        set
        {
            if (string.Equals(newHubId, value, StringComparison.Ordinal)) return;
            newHubId = value;
            OnPropertyChanged(nameof(_NewHubId));
        }
    }

    //Events
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            // A missing key keeps the earlier value, and string.Format turns a null argument into
            // an empty string, so the text still builds.
            if (parameters.ContainsKey("oldHubId"))
                _OldHubId = parameters.GetValue<string>("oldHubId");
            if (parameters.ContainsKey("newHubId"))
                _NewHubId = parameters.GetValue<string>("newHubId");
            HubReplacedDetail = string.Format(LanguageResources.HubReplacedDetail, _OldHubId, _NewHubId);
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Runs even after a failure, so no keys are left in the dictionary for a later call.
            parameters.Clear();
        }
    }

    /// <summary>
    /// Async void because it is a command handler, so every await sits inside the try and failures
    /// are only logged.
    /// </summary>
    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent(
            "User has pressed the close button. Old Hub Id: " + _OldHubId + " News Hub Id: " + _NewHubId, this);
        // Used as a reentrancy flag; a tap that arrives while it is false is ignored.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // If this lookup fails, the catch only logs it, so no navigation happens and the
                // request stays cached.
                var request = await BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");
                if (request != null && request.HubToReplace.UserHasAccessThroughServiceMode)
                {
                    var newDialogConfig = new DialogConfig(LanguageResources.ServiceMode,
                        LanguageResources.ContinueInServiceMode)
                    {
                        Buttons = new List<ButtonConfig>
                        {
                            new()
                            {
                                Text = LanguageResources.No, ButtonAction = DialogBtnNo
                            },
                            new()
                            {
                                Text = LanguageResources.Yes, ButtonStyle = EButtonStyleType.Primary,
                                ButtonAction = DialogBtnYes
                            }
                        }
                    };

                    // The dialog buttons call DialogBtnNo or DialogBtnYes, and those clear the
                    // cached request. This branch doesn't.
                    await _popupService.ShowPopupAsync(new MessageDialog(newDialogConfig));
                }
                else
                {
                    // The navigation is posted to the main thread and not awaited, so the request
                    // is invalidated right after the post, not after navigating.
                    MainThread.BeginInvokeOnMainThread(OpenHubOverviewPage);
                    await BlobCache.InMemory.InvalidateObject<AddHubRequest>("AddHubRequest");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Declining service mode returns to root or overview without a hub ID, then drops the request.
    /// </summary>
    private async Task DialogBtnNo()
    {
        await GoBackToRootOrOverview();
        await BlobCache.InMemory.InvalidateObject<AddHubRequest>("AddHubRequest");
    }

    private async Task DialogBtnYes()
    {
        var result = (ServiceConnectToHubPopupResult)await _popupService.ShowPopupAsync(
            new DialogServiceConnectToHub(_NewHubId, (Application.Current as App).CurrentServiceModePin));

        // A null result skips straight to invalidating the request.
        if (result != null)
        {
            CanNavigate = false;
            try
            {
                if (result.Result == EnableRemoteControlDialogResultCodes.OK)
                {
                    try
                    {
                        using (_dialogs.Loading(LanguageResources.Loading))
                        {
                            await Task.Delay(1000);
                            var hubFromResult = result.Hub;

                            // Catch turns a missing or unreadable "Hubs" entry into an empty list;
                            // ?? covers a stored null.
                            var hubs = await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs")
                                .Catch(Observable.Return(new List<Hub>())) ?? new List<Hub>();

                            // Upsert by HubId keeps list order. For example, [A, B] with result B'
                            // becomes [A, B'], and with result C becomes [A, B, C].
                            var hubAlreadyAdded = hubs.FirstOrDefault(x => x.HubId == hubFromResult.HubId);

                            if (hubAlreadyAdded != null)
                                hubs[hubs.IndexOf(hubAlreadyAdded)] = hubFromResult;
                            else
                                hubs.Add(hubFromResult);

                            // The list is saved before the service-mode flag is set and before
                            // navigating, so the stored hubs already hold the new entry.
                            await BlobCache.LocalMachine.InsertObject("Hubs", hubs);

                            (Application.Current as App).CurrentHubInServiceMode = true;

                            await GoBackToRootOrOverview(hubFromResult.HubId, false, false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure here shows the control-hub error and leaves without selecting
                        // a hub.
                        HandleError(ex, "OnNavigatedTo", "ReplaceHubSuccessViewModel",
                            _dialogMessages.AddHub_ErrorOccurredTryingToControlHub, "");
                        await GoBackToRootOrOverview();
                    }
                }
                else
                {
                    // Any result code other than OK gets the same error message as an exception.
                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredTryingToControlHub);
                    await GoBackToRootOrOverview();
                }
            }
            finally
            {
                CanNavigate = true;
            }
        }

        // Runs whether or not the popup returned a result.
        await BlobCache.InMemory.InvalidateObject<AddHubRequest>("AddHubRequest");
    }

    /// <summary>
    /// Async void so it fits the Action that BeginInvokeOnMainThread expects; it navigates to the
    /// new hub's ID.
    /// </summary>
    private async void OpenHubOverviewPage()
    {
        await GoBackToRootOrOverview(_NewHubId);
    }
}
