/*
 * Shows and changes the service mode of a single hub. Navigation hands over a HubServiceMode
 * through ApplyQueryAttributes, which stores it and calls LoadDisplay to fill the switch title and
 * subtitle. The refresh, share and toggle commands each run only while CanNavigate is true, clear
 * it for the duration and restore it in finally, so a second tap during an await is ignored.
 * Enabling and disabling call the API service, then rewrite the "HubsInServiceMode" list in
 * Akavache's LocalMachine cache and call LoadDisplay again. Toggle and refresh failures go to
 * HandleError with a dialog message, while share and display failures are only logged.
 */
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Common.Constants;

namespace FenvoVex.ViewModels;

public class ServiceModeViewModel : BaseViewModel
{

    /// <summary>
    /// Backing field for ServiceModeToggleValue; nothing in this class writes the property, so its
    /// value is set only from outside the class.
    /// </summary>
    private bool serviceModeToggleValue;
    private string switchTitle;
    private string switchSubtitle;
    private readonly IAPIService _apiService;
    /// <summary>
    /// The hub being shown; LoadDisplay treats null as disabled.
    /// </summary>
    private HubServiceMode hubServiceMode;
    private bool isRefreshing;
    private readonly DialogMessages _dialogMessages;
    private ICommand refreshCommand;
    private ICommand shareCommand;
    private ICommand toggleServiceModeCommand;

    /// <summary>
    /// The commands are created once here and are never replaced by this class.
    /// </summary>
    public ServiceModeViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages) : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;
        RefreshCommand = new Command(ExecuteRefreshCommand);
        ShareCommand = new Command(ExecuteShareCommand);
        ToggleServiceModeCommand = new Command(ExecuteToggleServiceModeCommand);
    }

    /// <summary>
    /// Each property setter below returns early when the value is unchanged, so PropertyChanged
    /// fires only on a real change.
    /// </summary>
    public ICommand RefreshCommand
    {
        get => refreshCommand;
        set
        {
            if (Equals(refreshCommand, value)) return;
            refreshCommand = value;
            OnPropertyChanged(nameof(RefreshCommand));
        }
    }

    public ICommand ShareCommand
    {
        get => shareCommand;
        set
        {
            if (Equals(shareCommand, value)) return;
            shareCommand = value;
            OnPropertyChanged(nameof(ShareCommand));
        }
    }

    public ICommand ToggleServiceModeCommand
    {
        get => toggleServiceModeCommand;
        set
        {
            if (Equals(toggleServiceModeCommand, value)) return;
            toggleServiceModeCommand = value;
            OnPropertyChanged(nameof(ToggleServiceModeCommand));
        }
    }

    public bool ServiceModeToggleValue
    {
        get => serviceModeToggleValue;
        set
        {
            if (serviceModeToggleValue == value) return;
            serviceModeToggleValue = value;
            OnPropertyChanged(nameof(ServiceModeToggleValue));
        }
    }

    public string SwitchTitle
    {
        get => switchTitle;
        set
        {
            if (string.Equals(switchTitle, value)) return;
            switchTitle = value;
            OnPropertyChanged(nameof(SwitchTitle));
        }
    }

    public string SwitchSubtitle
    {
        get => switchSubtitle;
        set
        {
            if (string.Equals(switchSubtitle, value)) return;
            switchSubtitle = value;
            OnPropertyChanged(nameof(SwitchSubtitle));
        }
    }

    public HubServiceMode HubServiceMode
    {
        get => hubServiceMode;
        set
        {
            if (Equals(hubServiceMode, value)) return;
            hubServiceMode = value;
            OnPropertyChanged(nameof(HubServiceMode));
        }
    }

    public bool IsRefreshing
    {
        get => isRefreshing;
        set
        {
            if (isRefreshing == value) return;
            isRefreshing = value;
            OnPropertyChanged(nameof(IsRefreshing));
        }
    }

    /// <summary>
    /// Acts only when the "hubServiceMode" key is present; without it the current hub and the
    /// display text stay as they were.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {

            if (parameters.ContainsKey("hubServiceMode"))
            {
                HubServiceMode = parameters.GetValue<HubServiceMode>("hubServiceMode");
                LoadDisplay();
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Runs even if reading the value threw, so the same dictionary never applies its
            // parameters a second time.
            parameters.Clear();
        }

    }

    /// <summary>
    /// Calls enable again whatever the current state, so the hub gets whatever security code the
    /// API now returns; a null API result surfaces here as ServiceModeRefresh_Error.
    /// </summary>
    private async void ExecuteRefreshCommand(object obj)
    {
        Logger.LogEvent("User has pressed the refresh button. Hub Id: " + HubServiceMode?.HubId, this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {

                // Reset in finally, so the refresh indicator stops on success and on failure.
                IsRefreshing = true;

                await SetServiceModeTrue();

            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(ExecuteRefreshCommand), nameof(ServiceModeViewModel),
                    _dialogMessages.ServiceModeRefresh_Error);
            }
            finally
            {
                IsRefreshing = false;
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Builds the shared text from HubAccessCodeShared with the hub id as the first argument and
    /// the security code as the second; errors are logged with no dialog.
    /// </summary>
    private async void ExecuteShareCommand(object obj)
    {
        Logger.LogEvent("User has pressed the share button. Hub Id: " + HubServiceMode?.HubId, this);
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var request = new Microsoft.Maui.ApplicationModel.DataTransfer.ShareTextRequest
                {
                    Title = LanguageResources.ServiceModeDetails,
                    Text = string.Format(LanguageResources.HubAccessCodeShared, HubServiceMode.HubId, HubServiceMode.SecurityCode)
                };
                await Microsoft.Maui.ApplicationModel.DataTransfer.Share.RequestAsync(request);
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
    /// The command parameter must be a boxed bool giving the requested state: true to enable, false
    /// to disable.
    /// </summary>
    private async void ExecuteToggleServiceModeCommand(object obj)
    {
        Logger.LogEvent($"Executing {nameof(ExecuteToggleServiceModeCommand)}. Hub Id: {HubServiceMode?.HubId} Is Service Mode Enabled: {HubServiceMode?.IsEnabled}", this);
        if (CanNavigate)
        {
            CanNavigate = false;
            var setAsServiceModeTrue = (bool)obj;
            try
            {
                // The API is called only when the requested state differs from the stored
                // IsEnabled; switching on a hub that is already enabled does nothing except
                // release CanNavigate.
                if (HubServiceMode?.IsEnabled != setAsServiceModeTrue)
                {
                    // The using block disposes the loading overlay when it exits, including when
                    // an exception leaves it for the catch below.
                    using (_dialogs.Loading(LanguageResources.PleaseWait, null, null, true, MaskType.Black))
                    {
                        if (setAsServiceModeTrue)
                            await SetServiceModeTrue();
                        else
                        {
                            Logger.LogEvent($"Calling API to disable service mode for hub: {HubServiceMode?.HubId}", this);
                            var result = await _apiService.DisableServiceMode(new HubParameter()
                                {HubId = HubServiceMode.HubId});
                            if (result)
                            {
                                Logger.LogEvent($"API returned ok - service mode disabled. Hub Id: {HubServiceMode?.HubId}", this);
                                // Catch turns a missing key or a failed read into an empty list;
                                // the filter then drops every entry for this hub before the whole
                                // list is written back.
                                List<HubServiceMode> list = await BlobCache.LocalMachine
                                    .GetObject<List<HubServiceMode>>("HubsInServiceMode")
                                    .Catch(Observable.Return(new List<HubServiceMode>()));
                                list = list
                                    .Where(x => x.HubId != HubServiceMode.HubId).ToList();

                                await BlobCache.LocalMachine.InsertObject("HubsInServiceMode", list);
                                Logger.LogEvent($"Local storage updated successfully. Hub Id: {HubServiceMode?.HubId}", this);
                                // The hub is changed in place, so its reference stays the same and
                                // the HubServiceMode setter raises nothing; LoadDisplay refreshes
                                // the text instead.
                                HubServiceMode.IsEnabled = false;
                                HubServiceMode.SecurityCode = string.Empty;

                                LoadDisplay();
                            }
                            else
                            {
                                Logger.LogEvent($"API returned FALSE - service mode could not be disabled. Result: false Hub Id: {HubServiceMode?.HubId}", this);
                                // A false result is thrown so it takes the same catch path as an
                                // exception and shows DisableServiceMode_Error.
                                throw new Exception($"API returned FALSE - service mode could not be disabled. Hub Id: {HubServiceMode?.HubId}");
                            }


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Sets IsEnabled to the opposite of the requested state, which is the state before
                // the tap: a failed enable leaves it false, a failed disable leaves it true.
                HubServiceMode.IsEnabled = !setAsServiceModeTrue;
                LoadDisplay();
                HandleError(ex, nameof(ExecuteToggleServiceModeCommand), nameof(ServiceModeViewModel), setAsServiceModeTrue ? _dialogMessages.EnableServiceMode_Error : _dialogMessages.DisableServiceMode_Error);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Sets the title from the enabled state and the subtitle from how long the code remains valid;
    /// any error here is only logged, leaving the previous text.
    /// </summary>
    private void LoadDisplay()
    {
        Logger.LogEvent($"Executing {nameof(LoadDisplay)}. Hub Id: {HubServiceMode?.HubId} Is Service Mode Enabled: {HubServiceMode?.IsEnabled}", this);
        try
        {
            SwitchTitle = HubServiceMode != null && HubServiceMode.IsEnabled ? LanguageResources.ServiceModeIsEnabled : LanguageResources.ServiceModeIsDisabled;
            if (HubServiceMode != null && HubServiceMode.IsEnabled)
            {
                // A CreatedOn of DateTime.MinValue is the unset default, so the generic 24-hour
                // message is shown instead of a countdown.
                if (HubServiceMode.CreatedOn != DateTime.MinValue)
                {
                    // Rounds the time left in the 24-hour window up to whole hours: created 10.5
                    // hours ago gives 13.5, which becomes 14; created 30 hours ago gives -6.
                    int hours = (int)Math.Ceiling((double)HubServiceMode.CreatedOn.AddHours(24).Subtract(DateTime.UtcNow).TotalHours);
                    // Negative or zero hours show "0", and the "s" suffix is added only above 1,
                    // so 1 reads without a plural and 14 with one.
                    SwitchSubtitle = string.Format(LanguageResources.ThisCodeWillBeValidForXHours, hours < 1 ? "0" : hours.ToString("N0"), hours > 1 ? "s" : string.Empty);
                }
                else
                {
                    SwitchSubtitle = string.Format(LanguageResources.ThisCodeWillBeValidFor24HoursFromFirstEnabled);
                }
            }
            else
            {
                SwitchSubtitle = LanguageResources.EnableToGenerateACode;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }

    }

    /// <summary>
    /// Throws when the API returns null, so each caller's catch handles a refused enable just like
    /// an exception.
    /// </summary>
    private async Task SetServiceModeTrue()
    {
        Logger.LogEvent($"Calling API to enable service mode for hub: {HubServiceMode?.HubId}", this);
        HubServiceMode result = await _apiService.EnableServiceMode(new HubParameter()
            { HubId = HubServiceMode.HubId });
        if (result != null)
        {
            Logger.LogEvent($"API returned ok - assume service mode enabled. Hub Id: {HubServiceMode?.HubId}", this);
            List<HubServiceMode> list = await BlobCache.LocalMachine
                .GetObject<List<HubServiceMode>>("HubsInServiceMode")
                .Catch(Observable.Return(new List<HubServiceMode>()));
            // Updates the first cached entry for this hub, or appends a new one if the hub is not
            // cached yet.
            HubServiceMode hsm = list.FirstOrDefault(x => x.HubId == this.HubServiceMode.HubId);
            if (hsm == null)
            {
                // A new entry keeps the default CreatedOn, so LoadDisplay shows the generic
                // 24-hour message until a CreatedOn is stored.
                hsm = new();
                list.Add(hsm);
            }

            // Only the security code is taken from the API result; an existing entry keeps its
            // other cached fields, such as CreatedOn.
            hsm.HubId = HubServiceMode.HubId;
            hsm.IsEnabled = true;
            hsm.SecurityCode = result.SecurityCode;

            await BlobCache.LocalMachine.InsertObject("HubsInServiceMode", list);
            Logger.LogEvent($"Local storage updated successfully. Hub Id: {HubServiceMode?.HubId}", this);
            // From here on the screen shows the cached entry, and the setter raises a
            // HubServiceMode change when this is a different instance.
            HubServiceMode = hsm;

            LoadDisplay();

        }
        else
        {
            Logger.LogEvent($"API returned NULL - service mode could not be enabled. Hub Id: {HubServiceMode?.HubId}", this);
            throw new Exception($"API returned NULL - service mode could not be enabled. Hub Id: {HubServiceMode?.HubId}");

        }
    }
}
