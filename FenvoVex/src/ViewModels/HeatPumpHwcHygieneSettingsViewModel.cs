/*
 * Backs a settings screen that edits the hygiene frequency, in days, of a heat pump HWC appliance.
 * ApplyQueryAttributes reads the appliance overview and hub id passed in by navigation and uses
 * them to seed the frequency and its label. The picker command changes the frequency. Saving sends
 * it to the API, writes it into the locally cached appliance list and the held overview, then
 * navigates back. Closing compares the current value with the overview's value and offers to
 * discard or save. All three commands share the CanNavigate flag, so only one of them runs at a
 * time.
 */
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace FenvoVex.ViewModels;

public class HeatPumpHwcHygieneSettingsViewModel : BaseViewModel
{
    readonly IAPIService _apiService;
    readonly DialogMessages _dialogMessages;
    /// <summary>
    /// Overview received through navigation. Its HygieneFrequency is the saved baseline for the
    /// unsaved-change check on close, and it is handed back to the previous page after a save.
    /// </summary>
    ApplianceOverview _applianceOverview = null;
    /// <summary>
    /// Hub id from navigation. It is sent in the API request and forms the suffix of the local
    /// cache key for this hub's appliance list.
    /// </summary>
    string _hubId = null;

    public HeatPumpHwcHygieneSettingsViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages)
        : base(navigationService, popupService)
    {
        _dialogMessages = dialogMessages;
        _apiService = apiService;

        // Set commands
        CloseCommand = new Command(ExecuteCloseCommand);
        SaveCommand = new Command(ExecuteSaveCommand);
        OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
    }

    #region Bound properties

    ICommand closeCommand;
    public ICommand CloseCommand
    {
        get => closeCommand;
        set
        {
            if (Equals(closeCommand, value)) return;
            closeCommand = value;
            OnPropertyChanged();
        }
    }


    ICommand saveCommand;
    public ICommand SaveCommand
    {
        get => saveCommand;
        set
        {
            if (Equals(saveCommand, value)) return;
            saveCommand = value;
            OnPropertyChanged();
        }
    }


    ICommand openPickerCommand;
    public ICommand OpenPickerCommand
    {
        get => openPickerCommand;
        set
        {
            if (Equals(openPickerCommand, value)) return;
            openPickerCommand = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Internal bound properties

    /// <summary>
    /// Frequency in days as chosen on this screen. Setting it does not refresh
    /// HygieneFrequencyLabel, so every writer calls UpdateHygieneDisplay afterwards.
    /// </summary>
    int hygieneFrequency;
    public int HygieneFrequency
    {
        get => hygieneFrequency;
        set
        {
            if (hygieneFrequency == value) return;
            hygieneFrequency = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Display text derived from HygieneFrequency by UpdateHygieneDisplay; nothing else assigns it.
    /// </summary>
    string hygieneFrequencyLabel;
    public string HygieneFrequencyLabel
    {
        get => hygieneFrequencyLabel;
        set
        {
            if (string.Equals(hygieneFrequencyLabel, value)) return;
            hygieneFrequencyLabel = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region Commands

    /// <summary>
    /// A missing key leaves the earlier field value in place, and a null overview yields a
    /// frequency of 0. Any exception while reading is logged rather than thrown.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            if (parameters.ContainsKey("applianceOverview"))
            {
                _applianceOverview = parameters.GetValue<ApplianceOverview>("applianceOverview");
                HygieneFrequency = _applianceOverview?.HygieneFrequency ?? 0;
                UpdateHygieneDisplay(HygieneFrequency);
            }
            if (parameters.ContainsKey("hubId"))
            {
                _hubId = parameters.GetValue<string>("hubId");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // Runs whether or not reading succeeded. The same dictionary therefore carries no
            // entries if this method is called with it again.
            parameters.Clear();
        }
    }

    /// <summary>
    /// Executes when user closes pressed.
    /// </summary>
    async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the close button. Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

        // A tap that arrives while another command holds the flag is ignored. The flag is restored
        // in the finally block, even after an exception.
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // A null overview counts as 0. For example, with a saved value of 7, picking 14
                // shows the dialog, while picking 7 and then back to 7 navigates straight back.
                if (HygieneFrequency != (_applianceOverview?.HygieneFrequency ?? 0))
                {
                    var changesDialog = new DialogConfig(
                        LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail);

                    var changesButtons = new List<ButtonConfig>();

                    changesButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.DiscardChanges,
                        ButtonAction = async () =>
                        {
                            Logger.LogEvent("Navigating back from HeatPumpHwcHygieneSettingsViewModel");
                            // Leaves without saving. The picked value is simply dropped.
                            await NavigationService.GoBackAsync();
                        }
                    });

                    changesButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.SaveChanges,
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = async () =>
                        {
                            // Failures on this path are logged and shown in an error dialog, as
                            // with the save command.
                            try
                            {
                                // Uses the same save sequence as the save button. On success it
                                // also navigates back with the updated overview.
                                await SaveChanges();
                            }
                            catch (Exception ex)
                            {
                                Logger.LogException(ex);
                                await ShowSimpleDialogMessage(_dialogMessages.ErrorOccurredUpdatingHygieneSettings);
                            }
                        }
                    });

                    //Add the buttons to the dialog
                    changesDialog.Buttons = changesButtons;

                    await _popupService.ShowPopupAsync(new MessageDialog(changesDialog));
                }
                else
                {
                    Logger.LogEvent($"Navigating back from {nameof(HeatPumpHwcHygieneSettingsViewModel)}. Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");
                    await NavigationService.GoBackAsync();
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

    /// <summary>
    /// Executes when user presses save.
    /// </summary>
    async void ExecuteSaveCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the save button. Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

        // SaveChanges does its own navigation on success. On failure the user stays on this screen
        // with the picked value still shown.
        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {
                await SaveChanges();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);

                await ShowSimpleDialogMessage(_dialogMessages.ErrorOccurredUpdatingHygieneSettings);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// Saves hygiene settings
    /// </summary>
    async Task SaveChanges()
    {
        Logger.LogEvent($"Executing {nameof(SaveChanges)}. Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

        // The loading indicator is disposed when this block ends, before the navigation below.
        using (_dialogs.Loading(LanguageResources.Saving))
        {
            //Update appliance
            ApplianceModeSettings settings = new()
            {
                ApplianceModes = EApplianceModes.Hygiene,
                Frequency = (byte)HygieneFrequency
            };

            Logger.LogEvent($"Calling API to update hygiene settings for HPHWC. New Hygiene frequency: {HygieneFrequency} day(s) Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

            // Needs _applianceOverview to be non-null, because its ApplianceId is read directly
            // here. If this call throws, the cache and the held overview are left unchanged and
            // the exception reaches the caller.
            await _apiService.SetHeatPumpHWCHygieneSettings(new SetApplianceModeRequest
            {
                HubId = _hubId,
                ApplianceIds = [_applianceOverview.ApplianceId],
                Settings = settings
            });

            Logger.LogEvent($"API returned ok - assume appliance updated. New Hygiene frequency: {HygieneFrequency} day(s) Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

            //get the latest appliance overview data for this hub
            var appliances = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_hubId}")
                .Catch(Observable.Return(new List<ApplianceOverview>()));
            var applianceOverviews = appliances;

            //get the appliance we're currently updating
            var currentAppliance = applianceOverviews.FirstOrDefault(x => x.ApplianceId == _applianceOverview.ApplianceId);
            if (currentAppliance != null)
                currentAppliance.HygieneFrequency = (byte)HygieneFrequency;

            //update the appliance overview cache with the new hygiene frequency value         
            await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_hubId}", applianceOverviews);

            Logger.LogEvent($"Saving changes to local storage. New Hygiene frequency: {HygieneFrequency} day(s) Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

            // This and the cache update above run only after the API call completes without
            // throwing. They keep the cache, the returned overview and later unsaved-change checks
            // in step with the sent value.
            _applianceOverview.HygieneFrequency = (byte)HygieneFrequency;
        }

        // The previous page receives the updated overview under the same "applianceOverview" key
        // that this page reads in ApplyQueryAttributes.
        var param = new Dictionary<string, object>()
        {
            { "applianceOverview", _applianceOverview }
        };

        Logger.LogEvent($"Navigating back from {nameof(HeatPumpHwcHygieneSettingsViewModel)}");
        await NavigationService.GoBackAsync(param);
    }

    /// <summary>
    /// Executes when user presses open picker button.
    /// </summary>
    async void ExecuteOpenPickerCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the open picker button. Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

        if (CanNavigate)
        {
            CanNavigate = false;

            try
            {

                // The current frequency is passed as a string to preselect the matching picker
                // entry. The awaited result is cast to ListItem.
                var pickerResult = (ListItem)await _popupService.ShowPopupAsync(new DialogSfPicker(PickerType.HygieneFrequencyHeatPumpHwc, null, HygieneFrequency.ToString()));
                // A null result leaves the frequency and label as they were.
                if (pickerResult != null)
                {
                    // The item Id is converted with Convert.ToInt32. A non-numeric Id throws and
                    // is logged by the catch below, and the frequency stays unchanged.
                    HygieneFrequency = Convert.ToInt32(pickerResult.Id);
                    UpdateHygieneDisplay(HygieneFrequency);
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

    /// <summary>
    /// Updates HygieneFrequencyLabel based on selected frequency_
    /// </summary>
    void UpdateHygieneDisplay(int days)
    {
        Logger.LogEvent($"Executing {nameof(UpdateHygieneDisplay)}. Days: {days} Hub Id: {_hubId} Zone Id: {_applianceOverview?.ZoneId} Appliance Id: {_applianceOverview?.ApplianceId}");

        // 0 maps to Off and 1 maps to Daily. Every other value, negatives included, goes through
        // EveryXDays; for example, 7 is formatted into that text as "7".
        switch (days)
        {
            case 0:
                HygieneFrequencyLabel = LanguageResources.Off;
                break;
            case 1:
                HygieneFrequencyLabel = LanguageResources.Daily;
                break;
            default:
                HygieneFrequencyLabel = string.Format(LanguageResources.EveryXDays, days);
                break;
        }
    }

    #endregion
}
