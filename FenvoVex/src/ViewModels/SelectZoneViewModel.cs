/*
 * Lets the user pick a target heating zone on a hub for one or more appliances, moves them there
 * and, in delete mode, also deletes the zone they left. ApplyQueryAttributes reads the navigation
 * arguments, sets the mode, texts, appliance ids, current zone and hub, then loads zones from the
 * Akavache local cache. Tapping a zone calls the API service, rewrites the cached zone and
 * telemetry lists to match, and then opens a success page or an error popup. The CanNavigate flag
 * from the base view model stops both commands from running twice at once.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using System.Reactive.Linq;
using Akavache;
using Acr.UserDialogs;
using FenvoVex.Views.Dialogs;

namespace FenvoVex.ViewModels
{
    public class SelectZoneViewModel : BaseViewModel
    {
        #region Fields

        private readonly IAPIService _apiService;
        private readonly DialogMessages _dialogMessages;
        private readonly IFeatureTogglesService _featureTogglesService;
        /// <summary>
        /// The zone the user tapped, set in ExecuteZoneSelectedCommand; MoveAppliances and
        /// DeleteZone read the target zone id and hub id from it.
        /// </summary>
        private Zone _selectedZone;
        /// <summary>
        /// Decides both the texts set in ApplyQueryAttributes and which branch the zone-selected
        /// command takes; it keeps the enum default when no selectZoneMode argument arrives.
        /// </summary>
        private SelectZoneMode _selectZoneMode;
        private ICommand _ZoneSelectedCommand;
        private ICommand _CloseCommand;
        private ObservableCollection<Zone> _Zones;
        private string _Title;
        private string _Subtitle;
        private string _NoZoneDetail;
        private bool _IsRefreshing;
        private bool _HasNoZones;
        private bool _ShowTitle;
        private bool _RedesignFeatureEnabled;
        /// <summary>
        /// Backing fields for the private _HubId, _CurrentZoneId and _SelectedAppliances
        /// properties. The appliance list starts empty, so the Count checks in the command still
        /// work when no selectedAppliances argument was passed.
        /// </summary>
        private string __HubId;
        private string __CurrentZoneId;
        private List<string> __SelectedAppliances = new List<string>();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Both commands are created once here, and RedesignFeatureEnabled is copied from the
        /// running App at construction.
        /// </summary>
        public SelectZoneViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages, IFeatureTogglesService featureTogglesService) : base(navigationService, popupService)
        {
            _featureTogglesService = featureTogglesService;
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
            CloseCommand = new Command(ExecuteCloseCommand);
            RedesignFeatureEnabled = (Application.Current as App).RedesignFeatureEnabled;
        }

        /// <summary>
        /// Reads the arguments in a fixed order: mode first, then current zone id, then hub id. By
        /// the time the zone list loads, the hub key and the zone to exclude are therefore already
        /// set. Loading happens only when both hubId and selectZoneMode are present. As an async
        /// void method it catches and logs exceptions here, because no caller can observe them.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);
            try
            {
                if (parameters.ContainsKey("selectZoneMode"))
                {
                    _selectZoneMode = parameters.GetValue<SelectZoneMode>("selectZoneMode");
                    // MoveMultipleAppliances and DeleteZone share the plural texts, and
                    // MoveSingleAppliance uses the singular ones. Any other mode value leaves the
                    // titles and the appliance list unchanged.
                    switch (_selectZoneMode)
                    {
                        case SelectZoneMode.MoveSingleAppliance:
                            Title = LanguageResources.MoveAppliance;
                            Subtitle = LanguageResources.SelectTheZoneYouWantToMoveTheApplianceTo;
                            _SelectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                            NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                            break;

                        case SelectZoneMode.MoveMultipleAppliances:
                        case SelectZoneMode.DeleteZone:
                            Title = LanguageResources.MoveAppliances;
                            Subtitle = LanguageResources.SelectTheZoneYouWantToMoveTheAppliancesTo;
                            _SelectedAppliances = parameters.GetValue<List<string>>("selectedAppliances");
                            NoZoneDetail = LanguageResources.NoOtherZonesDetail;
                            break;
                    }
                }
                if (parameters.ContainsKey("currentZoneId"))
                {
                    _CurrentZoneId = parameters.GetValue<string>("currentZoneId");
                }
                if (parameters.ContainsKey("hubId"))
                {
                    _HubId = parameters.GetValue<string>("hubId");

                    if (parameters.ContainsKey("selectZoneMode"))
                    {
                        await GetZonesAndAppliances();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // The dictionary is cleared in every outcome, so its entries are consumed once.
                // The caller's dictionary object is emptied along with it.
                parameters.Clear();
            }
        }

        /// <summary>
        /// Builds the list shown to the user from the cached zones under the key Zones plus hub id,
        /// not from the API. Example: cached zones A (current), B and C of heating type, and D of
        /// another type, give a list of B and C sorted by name, with ShowTitle true and HasNoZones
        /// false.
        /// </summary>
        private async Task GetZonesAndAppliances()
        {
            Logger.LogEvent("Executing GetZonesAndAppliances", this);
            try
            {
                // Catch turns any read failure, including a key that was never stored, into an
                // empty list, so a missing cache entry still takes the filtering path. The else
                // branch runs only when the stored value itself is null.
                List<Zone> zonesFromLocal = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{_HubId}").Catch(Observable.Return(new List<Zone>()));
                if (zonesFromLocal != null)
                {
                    // Only zones whose ZoneType string equals the Heating enum name are offered as
                    // targets.
                    zonesFromLocal = zonesFromLocal.Where(z => z.ZoneType == ZoneType.Heating.ToString()).ToList();

                    // The zone the appliances are leaving is removed so it cannot be picked as its
                    // own destination; with no current zone id, every heating zone stays.
                    if (!string.IsNullOrEmpty(_CurrentZoneId))
                    {
                        zonesFromLocal = zonesFromLocal.Where(x => x.ZoneId != _CurrentZoneId.ToString()).ToList();
                    }

                    ShowTitle = zonesFromLocal.Count > 0;
                    Zones = new ObservableCollection<Zone>(zonesFromLocal.OrderBy(x => x.ZoneName));
                    Logger.LogEvent($"Total zones gotten from local storage: {Zones.Count}. ", this);
                    // Subtexts are written after the collection is built, on the same Zone objects
                    // it holds. One appliance gives "1" plus the singular product word; zero or
                    // several use the plural word, so 0 gives "0" plus the plural.
                    foreach (var zone in zonesFromLocal)
                    {
                        zone.ZoneSubText = $"{zone.Appliances.Count} {(zone.Appliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                    }
                }
                else
                {
                    Logger.LogEvent("No zones in local storage, creating new list", this);
                    ShowTitle = false;
                    Zones = new ObservableCollection<Zone>();
                }
                // Drives the empty state: true whenever no selectable zone is left, whether the
                // cache was empty or every zone was filtered out.
                if (Zones.Count < 1)
                {
                    HasNoZones = true;
                }
                else
                {
                    HasNoZones = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
        }

        #endregion Constructors

        #region Commands

        public ICommand ZoneSelectedCommand
        {
            get => _ZoneSelectedCommand;
            set
            {
                if (Equals(_ZoneSelectedCommand, value)) return;
                _ZoneSelectedCommand = value;
                OnPropertyChanged(nameof(ZoneSelectedCommand));
            }
        }

        public ICommand CloseCommand
        {
            get => _CloseCommand;
            set
            {
                if (Equals(_CloseCommand, value)) return;
                _CloseCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        #endregion Commands

        #region Properties

        public ObservableCollection<Zone> Zones
        {
            get => _Zones;
            set
            {
                if (Equals(_Zones, value)) return;
                _Zones = value;
                OnPropertyChanged(nameof(Zones));
            }
        }

        public Zone SelectedZone
        {
            get => _selectedZone;
            set
            {
                // Skips SetProperty when the same zone is assigned again; SetProperty, defined on
                // the base class, stores the new value.
                if (Equals(_selectedZone, value)) return;
                SetProperty(ref _selectedZone, value);
            }
        }

        public string Title
        {
            get => _Title;
            set
            {
                if (string.Equals(_Title, value, StringComparison.Ordinal)) return;
                _Title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Subtitle
        {
            get => _Subtitle;
            set
            {
                if (string.Equals(_Subtitle, value, StringComparison.Ordinal)) return;
                _Subtitle = value;
                OnPropertyChanged(nameof(Subtitle));
            }
        }

        public string NoZoneDetail
        {
            get => _NoZoneDetail;
            set
            {
                if (string.Equals(_NoZoneDetail, value, StringComparison.Ordinal)) return;
                _NoZoneDetail = value;
                OnPropertyChanged(nameof(NoZoneDetail));
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return _IsRefreshing;
            }
            set
            {
                if (_IsRefreshing == value) return;
                _IsRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public bool HasNoZones
        {
            get => _HasNoZones;
            set
            {
                if (_HasNoZones == value) return;
                _HasNoZones = value;
                OnPropertyChanged(nameof(HasNoZones));
            }
        }

        public bool ShowTitle
        {
            get => _ShowTitle;
            set
            {
                if (_ShowTitle == value) return;
                _ShowTitle = value;
                OnPropertyChanged(nameof(ShowTitle));
            }
        }

        public bool RedesignFeatureEnabled
        {
            get
            {
                return _RedesignFeatureEnabled;
            }
            set
            {
                if (_RedesignFeatureEnabled == value) return;
                _RedesignFeatureEnabled = value;
                OnPropertyChanged(nameof(RedesignFeatureEnabled));
            }
        }

        /// <summary>
        /// Hub whose cache keys (Zones and ApplianceTelemetry followed by this id) are read and
        /// written, and which is sent in the move request.
        /// </summary>
        private string _HubId
        {
            get
            {
                return __HubId;
            }
            set
            {
                if (string.Equals(__HubId, value, StringComparison.Ordinal)) return;
                __HubId = value;
                OnPropertyChanged(nameof(_HubId));
            }
        }

        /// <summary>
        /// Zone the appliances come from. It is excluded from the list, used as the source in
        /// MoveAppliances, and is the zone removed by DeleteZone.
        /// </summary>
        private string _CurrentZoneId
        {
            get
            {
                return __CurrentZoneId;
            }
            set
            {
                if (string.Equals(__CurrentZoneId, value, StringComparison.Ordinal)) return;
                __CurrentZoneId = value;
                OnPropertyChanged(nameof(_CurrentZoneId));
            }
        }

        /// <summary>
        /// Ids of the appliances to move. Its Count gates both command branches and picks the
        /// success page type.
        /// </summary>
        private List<string> _SelectedAppliances
        {
            get
            {
                return __SelectedAppliances;
            }
            set
            {
                if (Equals(__SelectedAppliances, value)) return;
                __SelectedAppliances = value;
                OnPropertyChanged(nameof(_SelectedAppliances));
            }
        }

        #endregion Properties

        #region Private Methods

        /// <summary>
        /// Runs when the user taps a zone, which arrives as the command parameter and is cast to
        /// Zone. CanNavigate stays false for the whole operation and is restored in finally, so a
        /// second tap during the awaits is ignored instead of starting a second move. Any
        /// exception, including a failed cast, is logged and the flag still resets.
        /// </summary>
        private async void ExecuteZoneSelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedZone = (Zone)obj;
                    Logger.LogEvent($"User has selected a zone. Select Zone Mode: {_selectZoneMode}. Hub Id: {SelectedZone?.HubId}. Zone Id: {SelectedZone?.ZoneId}. Number of Appliances in zone: {SelectedZone?.Appliances?.Count}. Zone Name: {SelectedZone?.ZoneName}", this);
                    switch (_selectZoneMode)
                    {
                        case SelectZoneMode.MoveSingleAppliance:
                        case SelectZoneMode.MoveMultipleAppliances:
                            // With no appliance ids, nothing is sent and the page stays as it is.
                            if (_SelectedAppliances.Count > 0)
                            {
                                // The Acr.UserDialogs loading overlay stays up until the using
                                // block disposes it, covering the API calls and the navigation or
                                // error popup.
                                using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                                {
                                    // MoveAppliances reports the outcome as a bool rather than
                                    // throwing, so both success and failure are handled here.
                                    if (await MoveAppliances())
                                    {
                                        Dictionary<string, object> param = new Dictionary<string, object>
                                        {
                                            { "zoneName", _selectedZone.ZoneName },
                                            { "hubId", _HubId }
                                        };
                                        // More than one id selects the multiple-appliances success
                                        // page, and exactly one selects the single page. Both pass
                                        // the target zone's name and the hub id.
                                        if (_SelectedAppliances.Count > 1)
                                        {
                                            param.Add("moveApplianceSuccessMode", MoveApplianceSuccessPageType.MultipleAppliances);
                                            await NavigationService.NavigateAsync("MoveApplianceSuccess", param, true);
                                        }
                                        else
                                        {
                                            param.Add("moveApplianceSuccessMode", MoveApplianceSuccessPageType.SingleAppliance);
                                            await NavigationService.NavigateAsync("MoveApplianceSuccess", param, true);
                                        }
                                    }
                                    else
                                    {
                                        // The error text follows the mode: the singular message
                                        // for one appliance, the plural message for several.
                                        if (_selectZoneMode == SelectZoneMode.MoveSingleAppliance)
                                        {
                                            await ShowSimpleDialogMessage(_dialogMessages.ChangeApplianceZoneError);
                                        }
                                        else if (_selectZoneMode == SelectZoneMode.MoveMultipleAppliances)
                                        {
                                            await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError);
                                        }
                                    }
                                }
                            }
                            break;
                        // Delete mode moves the zone's appliances out first and calls DeleteZone
                        // only after MoveAppliances returned true.
                        case SelectZoneMode.DeleteZone:
                            // A source zone id is required here because that zone is both where
                            // the appliances move from and the zone to delete.
                            if (!string.IsNullOrEmpty(_CurrentZoneId) && _SelectedAppliances.Count > 0)
                            {
                                using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black))
                                {
                                    if (await MoveAppliances())
                                    {
                                        if (await DeleteZone())
                                        {
                                            Dictionary<string, object> param = new Dictionary<string, object>
                                            {
                                                { "zoneName", _selectedZone.ZoneName },
                                                { "hubId", _selectedZone.HubId },
                                                { "moveApplianceSuccessMode", MoveApplianceSuccessPageType.ZoneDeletedAppliancesMoved}
                                            };
                                            await NavigationService.NavigateAsync("MoveApplianceSuccess", param, true);
                                        }
                                        else
                                        {
                                            // Reached when the appliances were moved but the zone
                                            // delete failed, and the popup says so. Its OK button
                                            // goes back and passes refreshAppliances set to true
                                            // to the previous page.
                                            DialogConfig deleteZoneButApplianceDialog = new DialogConfig(LanguageResources.CouldNotDeleteZone, LanguageResources.AppliancesRemovedButZoneNotDeleted);
                                            deleteZoneButApplianceDialog.Image = "gr_pop_error";
                                            List<ButtonConfig> deleteZoneButtons = new List<ButtonConfig>();
                                            deleteZoneButtons.Add(new ButtonConfig { Text = LanguageResources.OKUppercase, ButtonStyle = EButtonStyleType.Primary, ButtonAction = async () =>
                                            {
                                                Dictionary<string, object> param = new Dictionary<string, object>
                                                {                                       { "refreshAppliances", true}
                                                };
                                                Logger.LogEvent("Navigating back from SelectZoneViewModel", this);
                                                await NavigationService.GoBackAsync(param);
                                            } });
                                            deleteZoneButApplianceDialog.Buttons = deleteZoneButtons;
                                            await _popupService.ShowPopupAsync(new MessageDialog(deleteZoneButApplianceDialog));
                                        }
                                    }
                                    else
                                    {
                                        // If the move fails in delete mode, the plural error is
                                        // shown and DeleteZone is never called.
                                        await ShowSimpleDialogMessage(_dialogMessages.ChangeZoneForAppliancesError);
                                    }
                                }
                            }
                            break;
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
        /// Deletes the current zone through the API, then removes it from the cached zone list of
        /// the selected zone's hub. Returns true only when the API call and the cache write both
        /// complete. Any exception goes to HandleError and yields false, even when it happens after
        /// the API delete succeeded.
        /// </summary>
        private async Task<bool> DeleteZone()
        {
            bool result = false;
            try
            {
                ZoneParameter body = new ZoneParameter{ HubId = SelectedZone.HubId, ZoneId = _CurrentZoneId};
                Logger.LogEvent($"Calling API to delete zone {_CurrentZoneId}. Hub Id: {SelectedZone?.HubId}", this);
                await _apiService.DeleteZone(body);
                Logger.LogEvent($"Successfully deleted zone in cloud. Hub Id: {SelectedZone?.HubId} Zone Id: {_CurrentZoneId}", this);

                // As in the list load, a read failure becomes an empty list, and the filtered list
                // then replaces the cache entry.
                List<Zone> zonesFromLocal = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{SelectedZone.HubId}").Catch(Observable.Return(new List<Zone>()));
                if (zonesFromLocal == null)
                {
                    zonesFromLocal = new List<Zone>();
                }

                // Drops only the deleted zone; the other zones and their appliance lists are
                // written back as they were read.
                zonesFromLocal = zonesFromLocal.Where(x => x.ZoneId != _CurrentZoneId.ToString()).ToList();

                await BlobCache.LocalMachine.InsertObject($"Zones{SelectedZone.HubId}", zonesFromLocal);

                Logger.LogEvent("Local storage updated successfully.", this);
                result = true;
            }
            catch (Exception ex)
            {
                HandleError(ex, nameof(DeleteZone), nameof(SelectZoneViewModel));
            }
            return result;
        }

        /// <summary>
        /// Sends the move request, then applies the same move to the cached Zones and
        /// ApplianceTelemetry entries for the hub so the cache matches it. Returns false if any
        /// step throws, including the cache steps after the API accepted the move.
        /// </summary>
        private async Task<bool> MoveAppliances()
        {
            bool result = false;
            try
            {
                var body = new UpdateZoneForAppliancesRequest
                {
                    NewZoneId = SelectedZone.ZoneId,
                    HubId = _HubId,
                    ApplianceIds = _SelectedAppliances,
                };
                Logger.LogEvent($"Calling API to move {_SelectedAppliances?.Count} appliance(s). Hub Id: {SelectedZone?.HubId}. Current Zone Id: {_CurrentZoneId}. New Zone Id: {SelectedZone.ZoneId}", this);
                await _apiService.UpdateZoneForAppliances(body);
                Logger.LogEvent($"Successfully moved {_SelectedAppliances?.Count} appliance(s) in cloud. Hub Id: {SelectedZone?.HubId}.", this);

                List<Zone> zonesFromLocal = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{_HubId}").Catch(Observable.Return(new List<Zone>()));
                if (zonesFromLocal == null)
                {
                    zonesFromLocal = new List<Zone>();
                }
                // First throws when the source or target zone is not in the cache, for example
                // after an empty cache read. The exception is caught below and the method returns
                // false.
                var from = zonesFromLocal.First(x => x.ZoneId == _CurrentZoneId);
                var to = zonesFromLocal.First(x => x.ZoneId == SelectedZone.ZoneId);
                foreach (var id in _SelectedAppliances)
                {
                    // Each selected id must exist in the source zone; a missing one leaves
                    // appliance null, the assignment throws, and the method returns false.
                    var appliance = from.Appliances.FirstOrDefault(x => x.ApplianceId == id);
                    appliance.ZoneId = to.ZoneId;
                    appliance.ZoneName = to.ZoneName;
                }
                // Example: the source holds x, y and z and the ids are x and z, so the target
                // gains x and z and the source is rebuilt holding only y. The add must come before
                // the rebuild because it reads the selected appliances from the source's current
                // list.
                to.Appliances.AddRange(from.Appliances.Where(x => _SelectedAppliances.Contains(x.ApplianceId)).ToList());
                from.Appliances = from.Appliances.Where(x => !_SelectedAppliances.Contains(x.ApplianceId)).ToList();

                await BlobCache.LocalMachine.InsertObject($"Zones{_HubId}", zonesFromLocal);

                List<ApplianceOverview> applianceOverviews = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>>($"ApplianceTelemetry{_HubId}").Catch(Observable.Return(new List<ApplianceOverview>()));
                if (applianceOverviews == null)
                {
                    applianceOverviews = new List<ApplianceOverview>();
                }

                // Telemetry entries are matched on the source zone and a selected id, and only
                // their ZoneId changes. The whole list, untouched entries included, is written
                // back.
                var applianceOverviewsForCurrentZone = applianceOverviews.Where(x => x.ZoneId == _CurrentZoneId).ToList();

                foreach (var item in applianceOverviewsForCurrentZone.Where(x => _SelectedAppliances.Contains(x.ApplianceId)))
                {
                    item.ZoneId = to.ZoneId;
                }

                await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{_HubId}", applianceOverviews);
                
                Logger.LogEvent("Local storage updated successfully", this);
                result = true;
            }
            catch (Exception ex)
            {
                // Passes the hub id to HandleError together with the method and class names.
                HandleError(ex, nameof(MoveAppliances), nameof(SelectZoneViewModel), null, _HubId);
            }
            return result;
        }

        /// <summary>
        /// Back-button handler that uses the same CanNavigate guard as the zone-selected command,
        /// so repeated presses during navigation go back only once. It passes no parameters to the
        /// previous page.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the back button.", this);

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("Navigating back from SelectZoneViewModel", this);
                    await NavigationService.GoBackAsync(null);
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

        #endregion Private Methods

    }

}
