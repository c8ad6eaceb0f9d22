/*
 * Drives a screen that either creates a zone on a hub or renames an existing one, including
 * picking the zone's color and icon. Navigation parameters set the mode: a passed zone switches to
 * edit mode and prefills the picker, and a hub id is written onto whichever zone is being built.
 * The Next command validates the name and checks it against the hub's cached zone list for a
 * duplicate. It then calls the API to update or create the zone, writes the result back into that
 * cache and navigates on. Each command handler clears the inherited CanNavigate flag while it runs
 * and restores it in finally, so taps made during an operation are ignored.
 */
using System.Reactive.Linq;
using System.Windows.Input;
using Acr.UserDialogs;
using Akavache;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Microsoft.Maui.Controls.Shapes;
using Color = Microsoft.Maui.Graphics.Color;
using Newtonsoft.Json;
using FenvoVex.Common.Util;
using FenvoVex.Common.Constants;
using FenvoVex.PartialMethods;

namespace FenvoVex.ViewModels
{
    public class AddZoneViewModel : BaseViewModel
    {
        private readonly DialogMessages _dialogMessages;
        private readonly IAPIService _apiService;
        private readonly IFeatureTogglesService _featureTogglesService;
        /// <summary>
        /// Set from the "fromAddAppliance" parameter; when true, Close goes straight back without a
        /// confirmation dialog, and the value is forwarded to the success page after a create.
        /// </summary>
        private bool _fromAddAppliance;
        private ICommand _closeCommand;
        private ICommand _nextCommand;
        private ICommand _colorSelectedCommand;
        private ICommand _iconSelectedCommand;
        private ICommand _showInfoCardsCommand;
        /// <summary>
        /// Starts as an empty Zone so that a hub id can be assigned in ApplyQueryAttributes even
        /// when no zone was passed; in edit mode it is replaced by the passed zone.
        /// </summary>
        private Zone _zoneDetails = new();
        /// <summary>
        /// Picker state kept apart from ZoneDetails; its values are copied onto the zone only when
        /// Next saves, and its Color is a string that Next parses with Color.FromArgb.
        /// </summary>
        private ZoneColorIcon _selectedColorAndIcon = new();
        /// <summary>
        /// Create-mode texts; ApplyQueryAttributes replaces both when a zone is passed for editing.
        /// </summary>
        private string _nextButtonText = LanguageResources.CreateZone;
        private string _pageTitleText = LanguageResources.CreateAZone;
        private bool _isEditMode;
        private bool _redesignFeatureEnabled;
        /// <summary>
        /// Incremented in the Next command's catch on any exception and sent with every create
        /// request; nothing in this class resets it.
        /// </summary>
        private int _retryCount;

        public AddZoneViewModel(INavigationService navigationService, IPopupService popupService, IAPIService apiService, DialogMessages dialogMessages, IFeatureTogglesService featureTogglesService) : base(navigationService, popupService)
        {
            _featureTogglesService = featureTogglesService;
            _dialogMessages = dialogMessages;
            _apiService = apiService;
            // Commands are created once here; the setters below raise change notifications only
            // when a different value is assigned.
            CloseCommand = new Command(ExecuteCloseCommand);
            NextCommand = new Command(ExecuteNextCommand);
            ColorSelectedCommand = new Command(ExecuteColorSelectedCommand);
            IconSelectedCommand = new Command(ExecuteIconSelectedCommand);
            ShowInfoCardsCommand = new Command(ExecuteShowInfoCardsCommand);
        }

        public ICommand CloseCommand { get => _closeCommand; set { if (Equals(_closeCommand, value)) return; _closeCommand = value; OnPropertyChanged(nameof(CloseCommand)); } }
        public ICommand NextCommand { get => _nextCommand; set { if (Equals(_nextCommand, value)) return; _nextCommand = value; OnPropertyChanged(nameof(NextCommand)); } }
        public ICommand ColorSelectedCommand { get => _colorSelectedCommand; set { if (Equals(_colorSelectedCommand, value)) return; _colorSelectedCommand = value; OnPropertyChanged(nameof(ColorSelectedCommand)); } }
        public ICommand IconSelectedCommand { get => _iconSelectedCommand; set { if (Equals(_iconSelectedCommand, value)) return; _iconSelectedCommand = value; OnPropertyChanged(nameof(IconSelectedCommand)); } }
        public ICommand ShowInfoCardsCommand { get => _showInfoCardsCommand; set { if (Equals(_showInfoCardsCommand, value)) return; _showInfoCardsCommand = value; OnPropertyChanged(nameof(ShowInfoCardsCommand)); } }
        /// <summary>
        /// Equals on the same instance returns early, so reassigning the current zone raises no
        /// notification.
        /// </summary>
        public Zone ZoneDetails { get => _zoneDetails; set { if (Equals(_zoneDetails, value)) return; _zoneDetails = value; OnPropertyChanged(nameof(ZoneDetails)); } }
        public ZoneColorIcon SelectedColorAndIcon { get => _selectedColorAndIcon; set { if (Equals(_selectedColorAndIcon, value)) return; _selectedColorAndIcon = value; OnPropertyChanged(nameof(SelectedColorAndIcon)); } }
        public string NextButtonText { get => _nextButtonText; set { if (string.Equals(_nextButtonText, value, StringComparison.Ordinal)) return; _nextButtonText = value; OnPropertyChanged(nameof(NextButtonText)); } }
        public string PageTitleText { get => _pageTitleText; set { if (string.Equals(_pageTitleText, value, StringComparison.Ordinal)) return; _pageTitleText = value; OnPropertyChanged(nameof(PageTitleText)); } }
        public bool IsEditMode { get => _isEditMode; set { if (_isEditMode == value) return; _isEditMode = value; OnPropertyChanged(nameof(IsEditMode)); } }
        public bool RedesignFeatureEnabled { get => _redesignFeatureEnabled; set { if (_redesignFeatureEnabled == value) return; _redesignFeatureEnabled = value; OnPropertyChanged(nameof(RedesignFeatureEnabled)); } }

        /// <summary>
        /// Reads the parameters in a fixed order: fromAddAppliance, then selectedZone for edit
        /// mode, then hubId. Because hubId comes last, it overwrites the hub id of a passed zone in
        /// edit mode and fills it in on the fresh zone in create mode. Exceptions are logged and
        /// swallowed.
        /// </summary>
        public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
        {
            base.ApplyQueryAttributes(parameters);

            try
            {
                if (parameters.ContainsKey("fromAddAppliance"))
                {
                    _fromAddAppliance = parameters.GetValue<bool>("fromAddAppliance");
                }
                if (parameters.ContainsKey("selectedZone"))
                {
                    IsEditMode = true;
                    NextButtonText = LanguageResources.SaveChanges;
                    PageTitleText = LanguageResources.RenameZone;
                    ZoneDetails = parameters.GetValue<Zone>("selectedZone");
                    // IconColor is turned into a hex string so it parses back through
                    // Color.FromArgb when Next saves, even if the user changes nothing.
                    SelectedColorAndIcon = new ZoneColorIcon
                    {
                        Color = ZoneDetails.IconColor.ToHex(),
                        Icon = ZoneDetails.Icon
                    };
                }
                if (parameters.ContainsKey("hubId"))
                {
                    ZoneDetails.HubId = parameters.GetValue<string>("hubId");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, this);
            }
            finally
            {
                // Navigation is re-enabled whether or not reading the parameters failed.
                CanNavigate = true;
                // Clears the caller's dictionary, so a later call with the same dictionary finds
                // no keys and changes nothing.
                parameters.Clear();
            }
        }
        /// <summary>
        /// In create mode only, shows the add-zone info cards the first time each user opens the
        /// page. The preference key combines "ShowZoneInfoCards" with the current user id and
        /// defaults to true when it was never stored.
        /// </summary>
        public override async void OnNavigatedTo()
        {
            base.OnNavigatedTo();
            try
            {
                //check if we need to display the info card screen when we load this page.
                //if Preferences are true, display the info card.
                if (!IsEditMode && Preferences.Get($"ShowZoneInfoCards{(Application.Current as App)!.CurrentUserId}", true))
                {
                    // Blocks the other commands while the info card page is pushed; finally sets
                    // the flag back.
                    CanNavigate = false;
                    var param = new Dictionary<string, object>
                        {
                            { "cardsList", InfoCardLists.AddZoneInfoCards }
                        };
                    Logger.LogEvent($"Navigating to {"InfoCardPageViewModel"} Info card type: AddZoneInfoCards. Hub Id: {ZoneDetails?.HubId} Zone Id: {(IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE")}");
                    // The preference is set to false only after this call returns without an
                    // exception, so a failed navigation leaves the cards to be offered again on
                    // the next visit.
                    await NavigationService.NavigateAsync("InfoCardPage", param, true);
                    //set preference to false to not show the users the info cards a second time.
                    Preferences.Set($"ShowZoneInfoCards{(Application.Current as App)!.CurrentUserId}", false);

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
        /// <summary>
        /// On-demand version of the first-visit info cards: it runs in either mode, ignores the
        /// preference and does not change it.
        /// </summary>
        private async void ExecuteShowInfoCardsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed show info card button. Hub Id: {ZoneDetails?.HubId} Zone Id: {(IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE")}.");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new Dictionary<string, object>
                        {
                            { "cardsList", InfoCardLists.AddZoneInfoCards }
                        };
                    Logger.LogEvent($"Navigating to {"InfoCardPageViewModel"} Info card type: AddZoneInfoCards. Hub Id: {ZoneDetails?.HubId} Zone Id: {(IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE")}");
                    await NavigationService.NavigateAsync("InfoCardPage", param, true);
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
        /// Leaves the page. Coming from the add-appliance flow it goes back directly; otherwise it
        /// asks the user to confirm the cancel through the base dialog helper.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            Logger.LogEvent("User has pressed the close button. Hub Id: " + ZoneDetails?.HubId + " Zone Id: " + (IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE"));
            if (CanNavigate)
            {
                // The keyboard is hidden before any navigation or dialog, so it does not stay over
                // the next screen.
                KeyboardHelper.HideKeyboard();
                CanNavigate = false;
                try
                {
                    //We're not doing a full cancel if we came from AddAppliance because the user already has a valid zone connction, and is editing
                    if (_fromAddAppliance)
                    {
                        Logger.LogEvent($"Navigating back from {"AddZoneViewModel"}. Hub Id: {ZoneDetails?.HubId} Zone Id: {(IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE")}");
                        // Returning inside try still runs finally, so CanNavigate is restored
                        // after going back.
                        await NavigationService.GoBackAsync();
                        return;
                    }
                    // The first argument is the log text for the cancel, built with "NEW ZONE" in
                    // place of an id when creating.
                    await ShowSimpleCancelConfirmationDialogMessage("User has canceled adding/editing zone. Hub Id: " + ZoneDetails?.HubId + " Zone Id: " + (IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE"), nameof(ExecuteCloseCommand));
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
        /// Replaces SelectedColorAndIcon with a new instance that keeps the current icon, so the
        /// setter sees a different object and raises a change notification. A null obj makes
        /// ToString throw, which is caught and logged and leaves the previous selection.
        /// </summary>
        private void ExecuteColorSelectedCommand(object obj)
        {
            Logger.LogEvent($"User has selected a color for zone.  Hub Id: {ZoneDetails?.HubId}. Zone Id: {(IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE")}. Zone Icon Color: {obj}");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        SelectedColorAndIcon = new ZoneColorIcon()
                        {
                            Color = obj.ToString(),
                            Icon = SelectedColorAndIcon.Icon
                        };
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, this);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Mirror of the color handler: builds a new instance with the chosen icon and the current
        /// color, so bindings are notified; a null obj is caught and logged.
        /// </summary>
        private void ExecuteIconSelectedCommand(object obj)
        {
            Logger.LogEvent($"User has selected an icon for zone. Hub Id: {ZoneDetails?.HubId}. Zone Id: {(IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE")}. Zone Icon: {obj}");

            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    try
                    {
                        SelectedColorAndIcon = new ZoneColorIcon()
                        {
                            Color = SelectedColorAndIcon.Color,
                            Icon = obj.ToString()
                        };
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, this);
                    }
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Saves the zone. If ZoneDetails is null or its name fails validation, nothing else
        /// happens and only CanNavigate is restored. A duplicate name shows a message without
        /// calling the API. Otherwise the zone is updated or created online and the cache and
        /// navigation follow.
        /// </summary>
        private async void ExecuteNextCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the next button. Hub Id: {ZoneDetails?.HubId} Zone Id: {(IsEditMode ? ZoneDetails?.ZoneId : "NEW ZONE")}");
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (ZoneDetails != null && ZoneDetails.ValidateProperty(nameof(ZoneDetails.ZoneName)))
                    {
                        // Cache key is "Zones" plus the hub id. A missing key or a read error
                        // becomes an empty list through Catch, so with nothing cached no name
                        // counts as a duplicate.
                        var cachedZones = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{ZoneDetails.HubId}")
                                .Catch(Observable.Return(new List<Zone>()));
                        var cachedZonesList = cachedZones ?? new();
                        //check for duplicates
                        bool isDuplicate = false;
                        if (IsEditMode)
                        {
                            // Names are trimmed and compared case-insensitively. Edit mode skips
                            // the zone's own id, so saving only a new icon is allowed. Example:
                            // the cache holds "Kitchen" with id 5; editing zone 5 as " kitchen "
                            // passes, while creating a new "KITCHEN" is a duplicate.
                            isDuplicate = cachedZonesList.Any(x => x.ZoneName != null && x.ZoneName.Trim().Equals(ZoneDetails.ZoneName.Trim(), StringComparison.OrdinalIgnoreCase) && x.ZoneId != ZoneDetails.ZoneId);
                        }
                        else
                        {
                            isDuplicate = cachedZonesList.Any(x => x.ZoneName != null && x.ZoneName.Trim().Equals(ZoneDetails.ZoneName.Trim(), StringComparison.OrdinalIgnoreCase));
                        }

                        if (!isDuplicate)
                        {
                            // The loading dialog is disposed in the inner finally, whether the
                            // save succeeds, throws or is skipped offline.
                            var progressDialog = _dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Black);
                            try
                            {
                                // Picker values are copied onto ZoneDetails before the
                                // connectivity check, so they stay on the zone even when no
                                // request is sent. An unparsable color string throws here and goes
                                // to the outer catch.
                                ZoneDetails.Icon = SelectedColorAndIcon.Icon;
                                ZoneDetails.IconColor = Color.FromArgb(SelectedColorAndIcon.Color);
                                // Every zone saved here is given the Heating type.
                                ZoneDetails.ZoneType = ZoneType.Heating.ToString();
                                // Without internet access, no request is made and the page stays
                                // open with no message; the dialog is still disposed.
                                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                                {
                                    //If editing
                                    if (IsEditMode)
                                    {
                                        Logger.LogEvent($"Calling API to update zone. Hub Id: {ZoneDetails.HubId} Zone Id: {ZoneDetails.ZoneId}");
                                        // Sends the full zone state with the color as hex; the
                                        // cache is touched only after this call succeeds.
                                        await _apiService.UpdateZone(new AddUpdateZoneRequest
                                        {
                                            ZoneId = ZoneDetails.ZoneId,
                                            ZoneName = ZoneDetails.ZoneName,
                                            ZoneType = ZoneDetails.ZoneType,
                                            HubId = ZoneDetails.HubId,
                                            Icon = ZoneDetails.Icon,
                                            IconColor = ZoneDetails.IconColor.ToHex()
                                        }
                                        );
                                        Logger.LogEvent($"Zone updated in cloud - updating cache. Hub Id: {ZoneDetails.HubId} Zone Id: {ZoneDetails.ZoneId}");
                                        // The cache is read again rather than reusing the list
                                        // from the duplicate check, and the zone is matched by
                                        // ZoneId. If the zone is not cached, the cache is left as
                                        // is and the page does not navigate back.
                                        var cachedZones2 = await BlobCache.LocalMachine.GetObject<List<Zone>>($"Zones{ZoneDetails.HubId}")
                                                    .Catch(Observable.Return(new List<Zone>()));
                                        var cachedZonesList2 = cachedZones2 ?? new();
                                        var zoneToUpdate = cachedZonesList2.FirstOrDefault(x => x.ZoneId == ZoneDetails.ZoneId);
                                        if (zoneToUpdate != null)
                                        {
                                            zoneToUpdate.ZoneName = ZoneDetails.ZoneName;
                                            zoneToUpdate.Icon = ZoneDetails.Icon;
                                            zoneToUpdate.IconColor = ZoneDetails.IconColor;
                                            await BlobCache.LocalMachine.InsertObject($"Zones{ZoneDetails.HubId}", cachedZonesList2);

                                            var param = new Dictionary<string, object>
                                                    {
                                                        { "SelectedZone", zoneToUpdate }
                                                    };
                                            //manage navigation
                                            Logger.LogEvent($"Navigating back from {"AddZoneViewModel"}. Hub Id: {ZoneDetails.HubId} Zone Id: {ZoneDetails.ZoneId}");
                                            // The updated cached zone is handed back to the
                                            // previous page under "SelectedZone".
                                            await NavigationService.GoBackAsync(param);
                                        }
                                    }
                                    else
                                    {
                                        Logger.LogEvent($"Calling API to create zone. Hub Id: {ZoneDetails.HubId} Zone Id: NEW ZONE");
                                        // RetryCount tells the server how many earlier attempts
                                        // failed in this view model's lifetime. Example: one
                                        // failed create followed by a retry sends 1.
                                        var valueResponse = await _apiService.CreateZone(new AddZoneRequest
                                        {
                                            ZoneDetails = new AddUpdateZoneRequest
                                            {
                                                ZoneId = ZoneDetails.ZoneId,
                                                ZoneName = ZoneDetails.ZoneName,
                                                ZoneType = ZoneDetails.ZoneType,
                                                HubId = ZoneDetails.HubId,
                                                Icon = ZoneDetails.Icon,
                                                IconColor = ZoneDetails.IconColor.ToHex()
                                            },
                                            RetryCount = _retryCount
                                        }

                                        );
                                        if (valueResponse != null)
                                        {
                                            Logger.LogEvent($"Zone created in cloud - updating cache. Hub Id: {valueResponse.HubId} Zone Id: {valueResponse.ZoneId}");
                                            // The server's zone is appended to the list read for
                                            // the duplicate check and stored under the same hub
                                            // key, so a repeated name check sees it at once.
                                            cachedZonesList.Add(valueResponse);
                                            await BlobCache.LocalMachine.InsertObject($"Zones{ZoneDetails.HubId}", cachedZonesList);

                                            var param = new Dictionary<string, object>
                                            {
                                                { "zoneAdded", valueResponse },
                                                { "fromAddAppliance", _fromAddAppliance },
                                                { "hubId", ZoneDetails?.HubId },
                                            };
                                            //manage navigation
                                            await NavigationService.NavigateAsync("../AddZoneSuccess", param, true);
                                        }
                                        else
                                        {
                                            // A null response is turned into an exception, so the
                                            // outer catch shows the add-zone error and increments
                                            // the retry count.
                                            Logger.LogEvent($"Could not create zone in cloud - API returned null. Hub Id: {ZoneDetails.HubId}");
                                            throw new Exception("Error adding zone - API returned null");
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                progressDialog?.Dispose();
                                progressDialog = null;
                            }
                        }
                        else
                        {
                            Logger.LogEvent($"Could not create zone in cloud - Zone name already exists. Hub Id: {ZoneDetails.HubId} Zone Id: {ZoneDetails.ZoneId} Zone Name: {ZoneDetails.ZoneName}");
                            // A duplicate name makes no API call and leaves the retry count
                            // unchanged.
                            await ShowSimpleDialogMessage(_dialogMessages.AddZone_ZoneNameAlreadyExists);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the cache, color parsing, the API or navigation lands
                    // here. The count rises, and HandleError receives the rename or add message
                    // chosen by the current mode.
                    _retryCount++;
                    //an error occurred adding zone.
                    HandleError(ex, nameof(ExecuteNextCommand), nameof(AddZoneViewModel),
                    IsEditMode ? _dialogMessages.AddZone_ErrorOccurredRenamingZone : _dialogMessages.AddZone_ErrorOccurredAddingZone);
                }
                finally
                {
                    // Restored on every path, including validation failure and duplicates, so the
                    // button works again.
                    CanNavigate = true;
                }
            }
        }
    }
}
