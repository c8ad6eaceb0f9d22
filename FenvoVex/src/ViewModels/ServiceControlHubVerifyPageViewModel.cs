/*
 * Drives a page where the user enters a hub id and an access pin to control a hub in service mode.
 * Next checks the inputs in order (id, pin, hex format) and opens a connect popup. On an OK result
 * it merges the returned hub into the "Hubs" list in Akavache's LocalMachine cache, flags the app
 * as in service mode with the pin, and navigates on. Back, Next and Help each act only while
 * CanNavigate is true, clear it while running so repeated taps are ignored, and restore it in a
 * finally block.
 */
#region

using System.Reactive.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;

using Acr.UserDialogs;

using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;

using Akavache;

using Newtonsoft.Json;

#endregion

namespace FenvoVex.ViewModels;

public class ServiceControlHubVerifyPageViewModel : BaseViewModel
{
    private readonly DialogMessages _dialogMessages;
    private string _hubId;

    public ServiceControlHubVerifyPageViewModel(
        INavigationService navigationService,
        IPopupService popupService,
        DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;

        // Neither command has a CanExecute check, so the CanNavigate test inside each handler is
        // what stops overlapping runs.
        HelpCommand = new Command(ExecuteHelpCommand);
        NextCommand = new Command(ExecuteNextCommand);
    }

    public string HubId
    {
        // Readers get the text without spaces while _hubId keeps the raw input, so "A1B2 C3D4
        // E5F6" is read back and validated as "A1B2C3D4E5F6".
        get => _hubId?.Replace(" ", string.Empty);
        set
        {
            // The comparison uses the raw text, so a change that only adds or removes spaces still
            // counts as a change.
            if (string.Equals(_hubId, value, StringComparison.Ordinal)) return;
            SetProperty(ref _hubId, value);
        }
    }

    public string Pin
    {
        get => _pin;
        set
        {
            // Change notification is raised only when the pin text differs by ordinal comparison.
            if (string.Equals(_pin, value, StringComparison.Ordinal)) return;
            _pin = value;
            OnPropertyChanged(nameof(Pin));
        }
    }

    private string _pin;

    public ICommand HelpCommand
    {
        get => _helpCommand;
        set
        {
            if (Equals(_helpCommand, value)) return;
            _helpCommand = value;
            OnPropertyChanged(nameof(HelpCommand));
        }
    }

    private ICommand _helpCommand;

    public ICommand NextCommand
    {
        get => _nextCommand;
        set
        {
            if (Equals(_nextCommand, value)) return;
            _nextCommand = value;
            OnPropertyChanged(nameof(NextCommand));
        }
    }

    private ICommand _nextCommand;

    /// <summary>
    /// Hides the keyboard before showing the cancel-confirmation dialog; CanNavigate stays false
    /// until that dialog task finishes, so further back presses are ignored meanwhile.
    /// </summary>
    public override async void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent("User has pressed the back button");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                KeyboardHelper.HideKeyboard();

                await ShowSimpleCancelConfirmationDialogMessage(
                    $"Navigating back from {nameof(ServiceControlHubVerifyPageViewModel)}");
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Being async void, this handler must catch its own exceptions: the outer catch logs them and
    /// shows nothing to the user.
    /// </summary>
    private async void ExecuteNextCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the next button. Hub Id: {HubId}");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                // Checks run in order, so only the first failing condition produces a message: a
                // missing id, then a missing pin, then a bad format.
                if (string.IsNullOrWhiteSpace(HubId))
                    await ShowSimpleDialogMessage(_dialogMessages.Add_NoID);
                else if (string.IsNullOrWhiteSpace(Pin))
                    await ShowSimpleDialogMessage(_dialogMessages.Add_NoAccessCode);
                else if (!new Regex("^([0-9A-Fa-f]{2}[0-9A-Fa-f]{2}[0-9A-Fa-f]{4}[0-9A-Fa-f]{4})*$").IsMatch(HubId.Trim()))
                {
                    // The pattern accepts only whole groups of 12 hex digits after spaces are
                    // removed and the ends trimmed, e.g. "A1B2C3D4E5F6" (12) or 24 digits pass, 11
                    // or 13 fail; an empty id would also match but is rejected by the first check.
                    Logger.LogEvent($"User has not entered a valid GDID. Hub Id: {HubId}");
                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_InvalidHubIdEntered);
                }
                else
                {
                    var result =
                        await _popupService.ShowPopupAsync(
                            new DialogServiceConnectToHub(HubId, Pin)) as ServiceConnectToHubPopupResult;

                    // If the popup returns null or some other type, the as-cast yields null and
                    // the handler ends silently.
                    if (result != null)
                    {
                        switch (result.Result)
                        {
                            case EnableRemoteControlDialogResultCodes.OK:
                                {
                                    // Already false from the outer check; this inner finally and
                                    // the outer one each set it back to true.
                                    CanNavigate = false;

                                    try
                                    {
                                        // The loading mask is disposed at the end of the using
                                        // block, so it covers the delay, the cache update and the
                                        // navigation.
                                        using (_dialogs.Loading(LanguageResources.Loading, maskType: MaskType.Black))
                                        {
                                            var hubFromResult = result.Hub;

                                            await Task.Delay(1000);

                                            // Catch turns any read error, such as the key not
                                            // existing yet, into an empty list, and the
                                            // null-coalescing covers a stored null value.
                                            var existingHubs =
                                                (await BlobCache.LocalMachine.GetObject<List<Hub>>("Hubs").Catch(
                                                    Observable.Return(new List<Hub>()))) ?? [];

                                            // Hubs are matched by HubId; a match is overwritten at
                                            // its index so its position is kept, otherwise the new
                                            // hub is appended, so this step adds no duplicate id.
                                            var hubInDatabase = existingHubs.FirstOrDefault(x => x.HubId == hubFromResult.HubId);

                                            //if the hub is not in the database, add it
                                            if (hubInDatabase != null)
                                                existingHubs[existingHubs.IndexOf(hubInDatabase)] = hubFromResult;
                                            else
                                                existingHubs.Add(hubFromResult);

                                            // The whole list is written back under the same key,
                                            // replacing the previous entry.
                                            await BlobCache.LocalMachine.InsertObject("Hubs", existingHubs);

                                            ((App)Application.Current).CurrentHubInServiceMode = true;
                                            ((App)Application.Current).CurrentServiceModePin = Pin;

                                            await GoBackToRootOrOverview(result.Hub.HubId, false, false);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Errors during saving or navigation go to HandleError
                                        // with the service-mode error message instead of reaching
                                        // the outer catch.
                                        HandleError(ex,
                                            nameof(ExecuteNextCommand),
                                            "AddApplianceVerifyPageViewModel",
                                            _dialogMessages.AddHub_ErrorOccurredTryingToControlHub);
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }

                                    break;
                                }
                            // Any result code other than OK is reported with the same generic
                            // control error.
                            default:
                                {
                                    await ShowSimpleDialogMessage(_dialogMessages.AddHub_ErrorOccurredTryingToControlHub);
                                    break;
                                }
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
                CanNavigate = true;
            }
        }
    }

    private async void ExecuteHelpCommand(object obj)
    {
        Logger.LogEvent("User has pressed the help button");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                // The service-mode help cards are passed to the info card page under the key
                // "cardsList".
                var param = new Dictionary<string, object>
                {
                    { "cardsList", InfoCardLists.HelpServiceModeInfoCards }
                };

                Logger.LogEvent(
                    $"Navigating to {"InfoCardPageViewModel"} Info card type: {nameof(InfoCardLists.HelpServiceModeInfoCards)}.");
                await NavigationService.NavigateAsync("InfoCardPage", param, true);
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
    }
}
