/*
 * Lets the user edit one hot-water setting of an appliance: the boost temperature, the normal
 * temperature, or the hygiene temperature together with its frequency. ApplyQueryAttributes reads
 * the appliance overview, the mode and the hub id from navigation parameters, then sets the title,
 * the allowed range and the starting values for that mode. Saving goes through SaveChanges, which
 * is reached from the save command and from the unsaved-changes popup of the close command. When
 * the value differs, it writes the local cache, calls the matching API method, copies the new
 * value into the overview and navigates back with that overview. CanNavigate keeps these commands
 * from running on top of each other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Platform;

namespace FenvoVex.ViewModels
{
    public class ChangeHWTemperatureSettingsViewModel : BaseViewModel
    {
        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;

        /// <summary>
        /// Shared with the previous page: it is written only after a successful API call and is
        /// then passed back as the "applianceOverview" navigation parameter.
        /// </summary>
        private ApplianceOverview _applianceOverview;
        /// <summary>
        /// Used both as the suffix of the cache key in SaveChanges and as HubId in every API
        /// request.
        /// </summary>
        private string _hubId;

        /// <summary>
        /// Selects the bounds, the texts, the cache fields, the API method and the error message
        /// for the whole page.
        /// </summary>
        private SelectHWTemperatureSettingsMode _pageMode;

        private ICommand _closeCommand;
        private ICommand _saveCommand;
        private ICommand _openPickerCommand;
        private int _value;
        private int _min;
        private int _max;
        private int _hygieneFrequency;
        private string _hygieneFrequencyLabel;
        private bool _showFrequency;
        private string _title;
        private string _subTitle;

        public ChangeHWTemperatureSettingsViewModel(
           INavigationService navigationService,
           IPopupService popupService,
           IAPIService apiService,
           DialogMessages dialogMessages) : base(navigationService, popupService)
        {
            _dialogMessages = dialogMessages;

            _apiService = apiService;
            // The commands are created once here, and each one guards itself with CanNavigate
            // instead of a CanExecute predicate.
            CloseCommand = new Command(ExecuteCloseCommand);
			SaveCommand = new Command(ExecuteSaveCommand);
			OpenPickerCommand = new Command(ExecuteOpenPickerCommand);
		}

        #region Properties        

        public ICommand CloseCommand { get => _closeCommand; set => SetProperty(ref _closeCommand, value); }        
        public ICommand SaveCommand { get => _saveCommand; set => SetProperty(ref _saveCommand, value); }        
        public ICommand OpenPickerCommand { get => _openPickerCommand; set => SetProperty(ref _openPickerCommand, value); }

		/// <summary>
		/// The edited temperature for the current mode. It is later cast to byte and short, which
		/// holds for the 40–65 bounds set in ApplyQueryAttributes.
		/// </summary>
		public int Value { get => _value; set => SetProperty(ref _value, value); }
		public int Min { get => _min; set => SetProperty(ref _min, value); }
		public int Max { get => _max; set => SetProperty(ref _max, value); }
		/// <summary>
		/// Hygiene frequency value. The label switch in ApplyQueryAttributes maps 0, 1, 7 and 28 to
		/// off, daily, weekly and monthly.
		/// </summary>
		public int HygieneFrequency { get => _hygieneFrequency; set => SetProperty(ref _hygieneFrequency, value); }

		public string HygieneFrequencyLabel { get => _hygieneFrequencyLabel; set => SetProperty(ref _hygieneFrequencyLabel, value); }
		/// <summary>
		/// Only set to true in Hygiene mode, so the frequency row stays hidden for Boost and
		/// Normal.
		/// </summary>
		public bool ShowFrequency { get => _showFrequency; set => SetProperty(ref _showFrequency, value); }

		public string Title { get => _title; set => SetProperty(ref _title, value); }
		public string SubTitle { get => _subTitle; set => SetProperty(ref _subTitle, value); }

		#endregion

		#region Commands

		/// <summary>
		/// Each key is optional. A missing "mode" leaves the title, bounds and Value at their field
		/// defaults, and a missing "applianceOverview" makes each mode fall back to fixed starting
		/// values.
		/// </summary>
		public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
		{
			base.ApplyQueryAttributes(parameters);

			try
			{
				// This is read before the mode switch below, because that switch takes its
				// starting values from the overview.
				if (parameters.ContainsKey("applianceOverview"))
				{
					_applianceOverview = parameters.GetValue<ApplianceOverview>("applianceOverview");
				}

				if (parameters.ContainsKey("mode"))
				{
					_pageMode = parameters.GetValue<SelectHWTemperatureSettingsMode>("mode");

					switch (_pageMode)
					{
						case SelectHWTemperatureSettingsMode.Boost:
							Title = LanguageResources.BoostTemperature;
							SubTitle = LanguageResources.BoostTemperatureDescription;
							// Boost and Normal share the 40–65 range. For example, an overview
							// with NormalTemperature 48 opens Normal mode at 48, and with no
							// overview it opens at 40.
							Max = 65;
							Min = 40;
							Value = _applianceOverview?.BoostTemperature ?? 45;
							break;
						case SelectHWTemperatureSettingsMode.Normal:
							Title = LanguageResources.NormalTemperature;
							SubTitle = LanguageResources.NormalTemperatureDescription;
							Max = 65;
							Min = 40;
							Value = _applianceOverview?.NormalTemperature ?? 40;
							break;
						case SelectHWTemperatureSettingsMode.Hygiene:
							Title = LanguageResources.HygieneSettings;
							SubTitle = LanguageResources.HygieneTemperatureDescription;
							Max = 65;
							// Hygiene has a narrower 60–65 range and defaults to 60 °C with
							// frequency 28 when no overview was passed.
							Min = 60;
							Value = _applianceOverview?.HygieneTemperature ?? 60;
							HygieneFrequency = _applianceOverview?.HygieneFrequency ?? 28;
							// The label is only set from a known overview frequency. When there is
							// no overview, or a value other than 0, 1, 7 or 28,
							// HygieneFrequencyLabel keeps whatever it held before, even though
							// HygieneFrequency is set.
							if (_applianceOverview != null)
							{
								switch (_applianceOverview.HygieneFrequency)
								{
									case 0:
										HygieneFrequencyLabel = LanguageResources.OffNotRecommended;
										break;
									case 1:
										HygieneFrequencyLabel = LanguageResources.Daily;
										break;
									case 7:
										HygieneFrequencyLabel = LanguageResources.WeeklyRecommended;
										break;
									case 28:
										HygieneFrequencyLabel = LanguageResources.Monthly;
										break;
								}
							}
							ShowFrequency = true;
							break;
					}

					Logger.LogEvent($"Page loaded in {_pageMode} Mode. Hub Id: {_hubId} Appliance Id: {_applianceOverview?.ApplianceId}", this);
				}

				if (parameters.ContainsKey("hubId"))
				{
					_hubId = parameters.GetValue<string>("hubId");
				}
			}
			catch (Exception ex)
			{
				// A failed parameter cast is only logged, so the page stays open with whatever
				// fields were set before the failure.
				Logger.LogException(ex, this);
			}
			finally
			{
				// The dictionary is emptied whether or not reading succeeded, so its entries are
				// used only once.
				parameters.Clear();
			}
		}

		/// <summary>
		/// async void, so every exception has to be caught inside. An escape would reach the UI
		/// thread instead of any caller.
		/// </summary>
		private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent($"User has pressed close button. Hub Id: {_hubId} Appliance Id: {_applianceOverview?.ApplianceId}", this);

            // Re-entry guard: a second tap while the popup or navigation is still pending is
            // ignored. The finally block restores the flag even when navigation throws.
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // This check is not null-safe on its own. Without an overview it fails at once
                    // and closes without asking. With an overview, a value that differs from the
                    // stored one for the current mode, or a changed hygiene frequency, opens the
                    // unsaved-changes popup.
                    if (_applianceOverview?.HygieneFrequency != null &&
                        ((_pageMode == SelectHWTemperatureSettingsMode.Boost &&
                          Value != _applianceOverview.BoostTemperature)
                         || _pageMode == SelectHWTemperatureSettingsMode.Normal &&
                         Value != _applianceOverview.NormalTemperature
                         || _pageMode == SelectHWTemperatureSettingsMode.Hygiene &&
                         Value != _applianceOverview.HygieneTemperature
                         || _pageMode == SelectHWTemperatureSettingsMode.Hygiene &&
                         HygieneFrequency != _applianceOverview.HygieneFrequency))
                    {
                        var changesDialog =
                            new DialogConfig(LanguageResources.UnsavedChanges, LanguageResources.UnsavedChangesDetail);
                        var changesButtons = new List<ButtonConfig>();
                        changesButtons.Add(new ButtonConfig
                        {
                            Text = LanguageResources.DiscardChanges,
                            ButtonAction =
                                async () =>
                                {
                                    Logger.LogEvent(
                                        $"Navigating back from {nameof(ChangeHWTemperatureSettingsViewModel)}",
                                        this);
                                    // Discarding passes no parameters, so the previous page gets
                                    // no updated overview.
                                    await NavigationService.GoBackAsync(null);
                                }
                        });
                        changesButtons.Add(new ButtonConfig
                        {
                            Text = LanguageResources.SaveChanges,
                            ButtonStyle = Common.Constants.EButtonStyleType.Primary,
                            ButtonAction = async () =>
                            {
                                try
                                {
                                    // Goes through the same SaveChanges path as the save button,
                                    // including the navigate-back with the updated overview.
                                    await SaveChanges();
                                }
                                catch (Exception ex)
                                {
                                    Logger.LogException(ex, this);
                                    await ShowSaveErrorMessage();
                                }
                            }
                        });

                        changesDialog.Buttons = changesButtons;
                        // Both popup buttons navigate away, so nothing runs after the popup
                        // closes. If SaveChanges fails from this popup, the error dialog is shown
                        // as with the save command.
                        await _popupService.ShowPopupAsync(new MessageDialog(changesDialog));
                    }
                    else
                    {
                        Logger.LogEvent($"Navigating back from {nameof(ChangeHWTemperatureSettingsViewModel)}", this);
                        await NavigationService.GoBackAsync(null);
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

        private async void ExecuteSaveCommand(object obj)
        {
            Logger.LogEvent($"User has pressed save button. Page Mode: {_pageMode} Hub Id: {_hubId} Appliance Id: {_applianceOverview?.ApplianceId}", this);

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await SaveChanges();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, this);
                    // Any failure in the cache, API or navigation step lands here.
                    await ShowSaveErrorMessage();
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Each mode shows its own error message for a failed save.
        /// </summary>
        private async Task ShowSaveErrorMessage()
        {
            // A mode with no matching case shows no message at all.
            switch (_pageMode)
            {
                case SelectHWTemperatureSettingsMode.Boost:
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorOccurredUpdatingBoostTemperature);
                    break;
                case SelectHWTemperatureSettingsMode.Normal:
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorOccurredUpdatingNormalTemperature);
                    break;
                case SelectHWTemperatureSettingsMode.Hygiene:
                    await ShowSimpleDialogMessage(_dialogMessages.ErrorOccurredUpdatingHygieneSettings);
                    break;
            }
        }

        /// <summary>
        /// Must only run after ApplyQueryAttributes has set _applianceOverview. The comparisons
        /// below dereference it without a null check.
        /// </summary>
        private async Task SaveChanges()
        {
            Logger.LogEvent($"Executing {nameof(SaveChanges)}. Hub Id: {_hubId} Appliance Id: {_applianceOverview?.ApplianceId}", this);

            // Nothing is written when the value is unchanged. In that case the method goes
            // straight to navigation, still passing the overview back.
            if ((_pageMode == SelectHWTemperatureSettingsMode.Boost && Value != _applianceOverview.BoostTemperature)
                || (_pageMode == SelectHWTemperatureSettingsMode.Normal && Value != _applianceOverview.NormalTemperature)
                || (_pageMode == SelectHWTemperatureSettingsMode.Hygiene &&
                    (Value != _applianceOverview.HygieneTemperature || HygieneFrequency != _applianceOverview.HygieneFrequency)))
            {
                // The loading indicator is disposed when the using block ends, on success or when
                // an exception leaves the block.
                using (_dialogs.Loading(LanguageResources.Saving))
                {
                    // The cached appliance list is stored per hub under "ApplianceTelemetry"
                    // followed by the hub id.
                    var url = string.Format("ApplianceTelemetry{0}", _hubId);
                    // Observable.Catch swaps any read error, such as a missing key, for an empty
                    // list. The save then goes on with no cached entry to update.
                    var cachedSettings = await Observable
                        .Catch(BlobCache.LocalMachine
                            .GetObject<List<ApplianceOverview>>(url),
                            Observable.Return(new List<ApplianceOverview>()));

                    var applianceOverviews = cachedSettings;
                    // Can be null when the cache is empty or holds no entry for this appliance.
                    // The cache edits below are skipped in that case, but the list is still
                    // written back.
                    var updatedAppliance = applianceOverviews.FirstOrDefault(x => x.ApplianceId == _applianceOverview.ApplianceId);
                    var pageMode = _pageMode;
                    switch (pageMode)
                    {
                        case SelectHWTemperatureSettingsMode.Boost:

                            Logger.LogEvent($"Calling API to update boost temp for HWC. Appliance Id: {updatedAppliance?.ApplianceId} Previous Temp: {updatedAppliance?.BoostTemperatureString} New Temp: {Value}", this);

                            if (updatedAppliance != null) updatedAppliance.BoostTemperature = (byte)Value;
                            // The cache is written before the API call, while the in-memory
                            // overview is only changed after the call returns.
                            await BlobCache.LocalMachine.InsertObject(url, applianceOverviews);
                            // The request sends the mode's current status unchanged: Active if the
                            // overview's mode flags already include Boost, otherwise Inactive.
                            // Changing the temperature never switches the mode on or off.
                            var applianceModeSettings = new ApplianceModeSettings
                            {
                                ApplianceModes = EApplianceModes.Boost,
                                Status = _applianceOverview.ApplianceModes.HasFlag(EApplianceModes.Boost)
                                    ? ApplianceModeStatus.Active
                                    : ApplianceModeStatus.Inactive,
                                Temperature = (short)Value
                            };
                            await _apiService.SetHWBoostTemperature(new SetApplianceModeRequest
                            {
                                HubId = _hubId,
                                ApplianceIds = new List<string> { _applianceOverview.ApplianceId },
                                Settings = applianceModeSettings
                            });
                            Logger.LogEvent($"API returned ok - assume appliance updated. Appliance Id: {updatedAppliance?.ApplianceId} Previous Temp: {updatedAppliance?.BoostTemperatureString} New Temp: {Value}", this);
                            // This only runs if SetHWBoostTemperature did not throw, so a failed
                            // call leaves _applianceOverview unchanged for the error path.
                            _applianceOverview.BoostTemperature = (byte)Value;
                            break;
                        case SelectHWTemperatureSettingsMode.Normal:

                            Logger.LogEvent($"Calling API to set normal temp for HWC. Appliance Id: {updatedAppliance?.ApplianceId} Previous Temp: {updatedAppliance?.NormalTemperature} New Temp: {Value}", this);

                            if (updatedAppliance != null) updatedAppliance.NormalTemperature = (byte)Value;
                            await BlobCache.LocalMachine.InsertObject(url, applianceOverviews);
                            // Same shape as Boost, keyed on the Normal flag. For example,
                            // NormalTemperature 45 changed to 50 sends Temperature 50, and Status
                            // is Active only if the Normal flag is set.
                            var normalApplianceModeSettings = new ApplianceModeSettings
                            {
                                ApplianceModes = EApplianceModes.Normal,
                                Status = _applianceOverview.ApplianceModes.HasFlag(EApplianceModes.Normal)
                                    ? ApplianceModeStatus.Active
                                    : ApplianceModeStatus.Inactive,
                                Temperature = (short)Value
                            };
                            await _apiService.SetHWNormalTemperature(new SetApplianceModeRequest
                            {
                                HubId = _hubId,
                                ApplianceIds = new List<string> { _applianceOverview.ApplianceId },
                                Settings = normalApplianceModeSettings
                            });
                            Logger.LogEvent($"API returned ok - assume appliance updated. Appliance Id: {updatedAppliance?.ApplianceId} Previous Temp: {updatedAppliance?.NormalTemperature} New Temp: {Value}", this);
                            _applianceOverview.NormalTemperature = (byte)Value;
                            break;
                        case SelectHWTemperatureSettingsMode.Hygiene:

                            Logger.LogEvent($"Calling API to update hygiene settings for HWC. Appliance Id: {updatedAppliance?.ApplianceId} Previous Temp: {updatedAppliance?.HygieneTemperature} New Temp: {Value} Previous Frequency: {updatedAppliance?.HygieneFrequency} New Frequency: {HygieneFrequency}", this);

                            if (updatedAppliance != null)
                            {
                                updatedAppliance.HygieneTemperature = (byte)Value;
                                updatedAppliance.HygieneFrequency = (byte)HygieneFrequency;
                            }
                            await BlobCache.LocalMachine.InsertObject(url, applianceOverviews);
                            // Unlike the other two modes, the hygiene request carries a Frequency
                            // and sets no Status.
                            var hygieneApplianceModeSettings = new ApplianceModeSettings
                            {
                                ApplianceModes = EApplianceModes.Hygiene,
                                Temperature = (short)Value,
                                Frequency = (byte)HygieneFrequency
                            };
                            await _apiService.SetHWHygieneSettings(new SetApplianceModeRequest
                            {
                                HubId = _hubId,
                                ApplianceIds = new List<string> { _applianceOverview.ApplianceId },
                                Settings = hygieneApplianceModeSettings
                            });
                            Logger.LogEvent($"API returned ok - assume appliance updated. Appliance Id: {updatedAppliance?.ApplianceId} Previous Temp: {updatedAppliance?.HygieneTemperature} New Temp: {Value} Previous Frequency: {updatedAppliance?.HygieneFrequency} New Frequency: {HygieneFrequency}", this);
                            _applianceOverview.HygieneTemperature = (byte)Value;
                            // Both hygiene values are copied only after a successful call, so the
                            // overview never holds a mix of old and new hygiene settings.
                            _applianceOverview.HygieneFrequency = (byte)HygieneFrequency;
                            break;
                    }
                }
            }

            // The previous page receives the same overview object, now holding any saved values.
            var navigationParameters = new Dictionary<string, object>
            {
                { "applianceOverview", _applianceOverview },
            };
            Logger.LogEvent($"Navigating back from {nameof(ChangeHWTemperatureSettingsViewModel)}", this);
            await NavigationService.GoBackAsync(navigationParameters);
        }

        /// <summary>
        /// Opens the frequency picker with the current HygieneFrequency as text for preselection,
        /// and applies the picked item on return.
        /// </summary>
        private async void ExecuteOpenPickerCommand(object obj)
        {
            Logger.LogEvent($"User has opened picker. Picker Type: HygieneFrequency. Selected Hygiene Frequency: {HygieneFrequency} Appliance Id: {_applianceOverview?.ApplianceId} Hub Id: {_hubId}", this);

            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var pickerResult = (ListItem)await _popupService.ShowPopupAsync(new DialogSfPicker(PickerType.HygieneFrequency, null, HygieneFrequency.ToString()));
                    // A null result, such as a dismissed picker, keeps the current frequency and
                    // label.
                    if (pickerResult != null)
                    {
                        // The picked item's Id is converted to the numeric frequency, and its
                        // DisplayName replaces the label set at load time.
                        HygieneFrequency = Convert.ToInt32(pickerResult.Id);
                        HygieneFrequencyLabel = pickerResult.DisplayName;
                    }
                }
                catch (Exception exception)
                {
                    // A failing popup or Id conversion is only logged. The previous frequency
                    // stays, and the finally block re-enables commands.
                    Logger.LogException(exception, this);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        #endregion
    }
}
