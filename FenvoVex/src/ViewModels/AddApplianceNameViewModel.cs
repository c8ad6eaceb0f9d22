/*
 * Runs a two-step add-appliance flow. Step 1 checks the friendly name and compares it with the
 * names already cached for the hub. Step 2 lists the hub's heating zones so the user can assign
 * the appliance to one. Water heaters and "ASHW Cylinder" appliances skip step 2 and go straight
 * to the add dialog. The in-progress AddApplianceRequest is stored in the Akavache in-memory cache
 * before leaving for other pages, and ApplyQueryAttributes reloads it when this page is shown
 * again. After a successful add, the per-hub zone list and appliance telemetry entries in the
 * LocalMachine cache are updated, then the success page opens. Each command handler and the back
 * handler checks and clears CanNavigate on entry and sets it again in a finally block, so repeated
 * taps do not start overlapping work.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Akavache;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Model.Common;
using FenvoVex.PartialMethods;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using FenvoVex.Views.Dialogs;
using LanguageResources = FenvoVex.Resx.LanguageResources;

namespace FenvoVex.ViewModels;

#nullable enable
/// <summary>
/// View model for the add-appliance name page. IsStep1Visible and IsStep2Visible switch the page
/// between name entry and the zone list.
/// </summary>
public class AddApplianceNameViewModel : BaseViewModel
{
    /// <summary>
    /// Supplies the preset messages for a duplicate name and for add failures. They are passed to
    /// ShowSimpleDialogMessage and HandleError.
    /// </summary>
    private readonly DialogMessages _dialogMessages;
    private readonly IFeatureTogglesService _featureTogglesService;

    /// <summary>
    /// Backing fields for the bound command properties. Each is assigned once, in the constructor,
    /// through its property setter, which raises PropertyChanged.
    /// </summary>
    [SuppressMessage("Minor Code Smell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "Needs to be passed to bound properties.")]
    private ICommand close;

    [SuppressMessage("Minor Code Smell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "Needs to be passed to bound properties.")] 
    private ICommand next;

    [SuppressMessage("Minor Code Smell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "Needs to be passed to bound properties.")] 
    private ICommand zoneSelected;

    [SuppressMessage("Minor Code Smell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "Needs to be passed to binded properties.")] 
    private ICommand addZone;

    [SuppressMessage("Minor Code Smell", "S1450:Private fields only used as local variables in methods should become local variables", Justification = "Needs to be passed to binded properties.")]
    private ICommand zoneHelp;

    /// <summary>
    /// Step 1 (name entry) starts visible and step 2 (zone list) starts hidden. SetupZoneTab and
    /// ExecuteBackCommandAsync always change the two flags together, so exactly one of them is
    /// true.
    /// </summary>
    private bool isStep1Visible = true;

    private bool isStep2Visible;

    /// <summary>
    /// True only while GetZonesAndAppliances is reading the zone cache.
    /// </summary>
    private bool isRefreshing;
    /// <summary>
    /// Starts as an empty request and is replaced by the cached copy in LoadFromCache. This is the
    /// object written to the in-memory cache under the key "AddApplianceRequest" before navigating
    /// away or showing the add dialog.
    /// </summary>
    private AddApplianceRequest addApplianceRequest = new();

    /// <summary>
    /// Step 1 title. SetupZoneTab switches it to the zone title, and going back from step 2
    /// restores it.
    /// </summary>
    private string title = LanguageResources.NameYourAppliance;

    /// <summary>
    /// Set from the filtered heating zone list in GetZonesAndAppliances. It keeps its previous
    /// value until that method has produced a list.
    /// </summary>
    private bool hasNoZones;

    /// <summary>
    /// Zone the user tapped in step 2. Its ZoneId is copied into the request, and ShowAddDialog
    /// uses the zone again to find the cached zone the new appliance is added to.
    /// </summary>
    private Zone? selectedZone;

    private ObservableCollection<Zone>? availableZones;

    /// <summary>
    /// General naming instructions. LoadFromCache replaces them with the cylinder wording for water
    /// heater types.
    /// </summary>
    private string instructions = LanguageResources.NameYourApplianceInstructions;

    private bool redesignFeatureEnabled;

    /// <summary>
    /// Copied from the cached request in LoadFromCache. It is the suffix of the "Zones" and
    /// "ApplianceTelemetry" cache keys used in ExecuteNextCommand and in ShowAddDialog's cache
    /// writes; it stays empty until LoadFromCache succeeds.
    /// </summary>
    private string hubId = string.Empty;

    /// <summary>
    /// Creates the commands once, through the property setters. RedesignFeatureEnabled is copied
    /// from the running App at construction, so a later change on the App is not reflected here.
    /// The null-forgiving cast requires Application.Current to be an App instance.
    /// </summary>
    public AddApplianceNameViewModel(INavigationService navigationService, IPopupService popupService, DialogMessages dialogMessages,IFeatureTogglesService featureTogglesService) : base(navigationService, popupService)
    {
        _featureTogglesService = featureTogglesService;
        _dialogMessages = dialogMessages;
        CloseCommand = new Command(ExecuteCloseCommand);
        NextCommand = new Command(ExecuteNextCommand);
        AddAZoneCommand = new Command(ExecuteAddAZoneCommand);
        ZoneSelectedCommand = new Command(ExecuteZoneSelectedCommand);
        ZoneHelpCommand = new Command(ExecuteZoneHelpCommand);
        RedesignFeatureEnabled = (Microsoft.Maui.Controls.Application.Current as App)!.RedesignFeatureEnabled;
    }

    /// <summary>
    /// Each setter below returns early when the new value equals the current one. PropertyChanged
    /// is raised only for a real change.
    /// </summary>
    public ICommand CloseCommand
    {
        get => close;
        set
        {
            if (Equals(close, value)) return;
            close = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    public ICommand NextCommand
    {
        get => next;
        set
        {
            if (Equals(next, value)) return;
            next = value;
            OnPropertyChanged(nameof(NextCommand));
        }
    }

    public ICommand ZoneSelectedCommand
    {
        get => zoneSelected;
        set
        {
            if (Equals(zoneSelected, value)) return;
            zoneSelected = value;
            OnPropertyChanged(nameof(ZoneSelectedCommand));
        }
    }

    public ICommand AddAZoneCommand
    {
        get => addZone;
        set
        {
            if (Equals(addZone, value)) return;
            addZone = value;
            OnPropertyChanged(nameof(AddAZoneCommand));
        }
    }

    public ICommand ZoneHelpCommand
    {
        get => zoneHelp;
        set
        {
            if (Equals(zoneHelp, value)) return;
            zoneHelp = value;
            OnPropertyChanged(nameof(ZoneHelpCommand));
        }
    }

    public bool IsStep1Visible
    {
        get => isStep1Visible;
        set
        {
            if (isStep1Visible == value) return;
            isStep1Visible = value;
            OnPropertyChanged(nameof(IsStep1Visible));
        }
    }

    public bool IsStep2Visible
    {
        get => isStep2Visible;
        set
        {
            if (isStep2Visible == value) return;
            isStep2Visible = value;
            OnPropertyChanged(nameof(IsStep2Visible));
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

    public AddApplianceRequest AddApplianceRequest
    {
        get => addApplianceRequest;
        set
        {
            if (Equals(addApplianceRequest, value)) return;
            addApplianceRequest = value;
            OnPropertyChanged(nameof(AddApplianceRequest));
        }
    }

    public string Title
    {
        get => title;
        set
        {
            // Uses an ordinal comparison, so only an exact character change raises
            // PropertyChanged. Instructions and HubId use the same check.
            if (string.Equals(title, value, StringComparison.Ordinal)) return;
            title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public bool HasNoZones
    {
        get => hasNoZones;
        set
        {
            if (hasNoZones == value) return;
            hasNoZones = value;
            OnPropertyChanged(nameof(HasNoZones));
        }
    }

    public Zone? SelectedZone
    {
        get => selectedZone;
        set
        {
            if (Equals(selectedZone, value)) return;
            selectedZone = value;
            OnPropertyChanged(nameof(SelectedZone));
        }
    }
    
    public ObservableCollection<Zone>? AvailableZones
    {
        get => availableZones;
        set
        {
            if (Equals(availableZones, value)) return;
            availableZones = value;
            OnPropertyChanged(nameof(AvailableZones));
        }
    }

    public string Instructions
    {
        get => instructions;
        set
        {
            if (string.Equals(instructions, value, StringComparison.Ordinal)) return;
            instructions = value;
            OnPropertyChanged(nameof(Instructions));
        }
    }

    public bool RedesignFeatureEnabled
    {
        get => redesignFeatureEnabled;
        set
        {
            if (redesignFeatureEnabled == value) return;
            redesignFeatureEnabled = value;
            OnPropertyChanged(nameof(RedesignFeatureEnabled));
        }
    }

    /// <summary>
    /// Private and read only inside this class, but its setter still follows the same change check
    /// and notification as the public properties.
    /// </summary>
    private string HubId
    {
        get => hubId;
        set
        {
            if (string.Equals(hubId, value, StringComparison.Ordinal)) return;
            hubId = value;
            OnPropertyChanged(nameof(HubId));
        }
    }

    /// <summary>
    /// Called with the query parameters when the page is navigated to. "loadFromCache" restores the
    /// request saved in the in-memory cache. "fromZoneSuccess" switches to step 2 and reloads the
    /// zones. When both are set, the cache is loaded first so that the zone lookup reads the
    /// restored request's HubId. The method is async void, so the caller does not wait for it.
    /// Errors go to HandleError.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            // Each step needs both the key and a true value. An absent key or a false value skips
            // that step.
            if(parameters.ContainsKey("loadFromCache") && parameters.GetValue<bool>("loadFromCache"))
            {
                await LoadFromCache();
            }

            if (parameters.ContainsKey("fromZoneSuccess") && parameters.GetValue<bool>("fromZoneSuccess"))
            {
                await SetupZoneTab();
            }
        }
        catch (Exception ex)
        {
            HandleError(ex, nameof(ApplyQueryAttributes), nameof(AddApplianceNameViewModel));
        }
        finally
        {
            // Re-enables navigation whatever the outcome. Clearing the dictionary means the same
            // flags are consumed by this one call.
            CanNavigate = true;
            parameters.Clear();
        }
    }

    /// <summary>
    /// Handles the back button within the page. Only step 2 has an earlier step: going back shows
    /// step 1 again and restores its title. On step 1 the handler hides the keyboard and changes
    /// nothing else. It does not call the base implementation.
    /// </summary>
    public override void ExecuteBackCommandAsync(object obj)
    {
        Logger.LogEvent($"User has pressed the back button. Hub Id: {AddApplianceRequest?.HubId} Appliance Id: {AddApplianceRequest?.ApplianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                // The keyboard is hidden first so it does not stay open over the step being shown.
                KeyboardHelper.HideKeyboard();
                // Navigate back one step
                if (IsStep2Visible)
                {
                    Logger.LogEvent($"Navigating back to Step 1. Hub Id: {AddApplianceRequest?.HubId} Appliance Id: {AddApplianceRequest?.ApplianceId}");
                    IsStep2Visible = false;
                    IsStep1Visible = true;
                    Title = LanguageResources.NameYourAppliance;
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
    /// Reads the request stored under "AddApplianceRequest" by the add-zone, next and zone-selected
    /// handlers. Any failure, including a missing key, is logged and leaves the current request,
    /// HubId and Instructions as they were.
    /// </summary>
    private async Task LoadFromCache()
    {
        try
        {
            // Load in the add appliance request from cache
            var cachedAddApplianceRequest = await BlobCache.InMemory.GetObject<AddApplianceRequest>(nameof(AddApplianceRequest));
            
            // Gives the restored request an empty error dictionary before it becomes the bound
            // request, so the form starts without errors from an earlier validation.
            cachedAddApplianceRequest.SetAllErrors(new Dictionary<string, System.Collections.ObjectModel.ReadOnlyCollection<string>>());

            AddApplianceRequest = cachedAddApplianceRequest;
            HubId = cachedAddApplianceRequest.HubId;
            // "WaterHeater" and "ASHW Cylinder" get the cylinder wording. Every other type,
            // including a null type, gets the general instructions.
            Instructions = (AddApplianceRequest.ApplianceType == "WaterHeater" ||
                            AddApplianceRequest.ApplianceType == "ASHW Cylinder")
                ? LanguageResources.NameYourApplianceInstructionsCylinder
                : LanguageResources.NameYourApplianceInstructions;

            Logger.LogEvent($"Loaded addApplianceRequest from cache. Hub Id: {AddApplianceRequest?.HubId} Appliance Id: {AddApplianceRequest?.ApplianceId}");
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Asks for confirmation before abandoning the flow. No has no action. Yes removes every cached
    /// AddApplianceRequest from the in-memory cache and returns to the root page with tab 0
    /// selected.
    /// </summary>
    private async void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the close button. Hub Id: {AddApplianceRequest?.HubId} Appliance Id: {AddApplianceRequest?.ApplianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var confirmCancelDialog = new DialogConfig(LanguageResources.AreYouSureTitle, LanguageResources.AreYouSureYouWantToCancel);
                var confirmCancelButtons = new List<ButtonConfig>();
                confirmCancelButtons.Add(new ButtonConfig { Text = LanguageResources.No });
                confirmCancelButtons.Add(new ButtonConfig
                {
                    Text = LanguageResources.Yes,
                    ButtonStyle = EButtonStyleType.Primary,
                    ButtonAction = async () =>
                    {
                        // The Yes action holds the navigation guard itself and releases it in its
                        // own finally block, separately from the outer handler's guard.
                        CanNavigate = false;
                        try
                        {
                            Logger.LogEvent($"User has canceled adding appliance. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                            
                            // Remove cached add appliance request
                            await BlobCache.InMemory.InvalidateAllObjects<AddApplianceRequest>();
                            
                            await NavigationService.GoBackToRootAsync(new() { { "selectedTab", 0 } });
                        }
                        finally
                        {
                            CanNavigate = true;
                        }
                    }
                });
                confirmCancelDialog.Buttons = confirmCancelButtons;
                await _popupService.ShowPopupAsync(new MessageDialog(confirmCancelDialog));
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
    /// Saves the current request to the in-memory cache, then opens the AddZone page with
    /// "fromAddAppliance" and the hub id. Saving first lets LoadFromCache restore the typed name
    /// and choices when this page is later shown with "loadFromCache" set.
    /// </summary>
    private async void ExecuteAddAZoneCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the add zone button. Hub Id: {AddApplianceRequest?.HubId} Appliance Id: {AddApplianceRequest?.ApplianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                await BlobCache.InMemory.InsertObject(nameof(AddApplianceRequest), AddApplianceRequest);
                var param = new Dictionary<string, object>
                {
                    { "fromAddAppliance", true },
                    { "hubId", AddApplianceRequest?.HubId }
                };
                await NavigationService.NavigateAsync("AddZone", param, true);
            }
            catch(Exception ex)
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
    /// obj is the command parameter from the view, and only the text "Step1" is handled; any other
    /// value falls through the switch and nothing happens. Exceptions from the cache read, the name
    /// check or the dialogs are reported through HandleError with the add-appliance error message.
    /// </summary>
    private async void ExecuteNextCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the next button. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                switch (obj.ToString())
                {
                    // This case runs only when ValidateProperty returns true for
                    // ApplianceFriendlyName. A false result, or a null request, falls to the plain
                    // "Step1" case below, which only logs the failed validation.
                    case "Step1" when AddApplianceRequest?.ValidateProperty(nameof(AddApplianceRequest.ApplianceFriendlyName)) == true:
                        // Reads the hub's cached zones from LocalMachine under "Zones" followed by
                        // HubId; for a hub id "H1" the key is "ZonesH1". A missing key or read
                        // error becomes an empty list through Catch, and then the duplicate check
                        // finds no match.
                        var zones = await BlobCache.LocalMachine.GetObject<List<Zone>>(string.Format("Zones{0}", HubId)).Catch(Observable.Return(new List<Zone>()));
                        // Also covers a list that was stored as null.
                        var zonesNotNull = zones ?? new List<Zone>();
                        var allAppliances = zonesNotNull.SelectMany(x => x.Appliances).ToList();
                        // The duplicate check ignores case and surrounding spaces, so a new name "
                        // Kitchen " matches an existing "kitchen". Cached appliances with no name
                        // are skipped. The new name is trimmed directly because it has already
                        // passed validation above.
                        if (allAppliances.Any(x => x.FriendlyName != null && x.FriendlyName.Trim().Equals(AddApplianceRequest.ApplianceFriendlyName.Trim(), StringComparison.OrdinalIgnoreCase)))
                        {
                            Logger.LogEvent($"Appliance name already exists. Appliance Name: {AddApplianceRequest?.ApplianceFriendlyName} Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                            await ShowSimpleDialogMessage(_dialogMessages.ApplianceNameAlreadyExists);
                        }
                        else if(AddApplianceRequest.ApplianceType == "WaterHeater" ||
                                AddApplianceRequest.ApplianceType == "ASHW Cylinder")
                        {
                            // Water heater selected. Don't need a zone assigned
                            await BlobCache.InMemory.InsertObject(nameof(AddApplianceRequest), AddApplianceRequest);
                            Logger.LogEvent($"Appliance is a water heater - adding directly. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                            await ShowAddDialog();
                            
                        }
                        else
                        {
                            // Heater selected. Go to step 2 and get zones
                            Logger.LogEvent($"Appliance is a heating appliance - executing SetupZoneTab(). Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                            await SetupZoneTab();
                        }
                        
                        break;
                    case "Step1":
                        Logger.LogEvent($"Validation failed on appliance friendly name. Appliance Name: {AddApplianceRequest?.ApplianceFriendlyName} Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure in the step is shown with the generic add-appliance error message.
                HandleError(ex, nameof(ExecuteNextCommand), nameof(AddApplianceNameViewModel), _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
            }
            finally
            {
                CanNavigate = true;
            }
        }
    }

    /// <summary>
    /// obj is the tapped item. Anything that is not a Zone clears SelectedZone and sets the
    /// request's ZoneId to null. The updated request is cached before any dialog opens, so the
    /// chosen zone survives navigation to other pages.
    /// </summary>
    private async void ExecuteZoneSelectedCommand(object obj)
    {
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                SelectedZone = obj as Zone;
                AddApplianceRequest.ZoneId = SelectedZone?.ZoneId;
                Logger.LogEvent($"User has selected a zone. Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId} Hub Id: {AddApplianceRequest?.HubId}");
                await BlobCache.InMemory.InsertObject(nameof(AddApplianceRequest), AddApplianceRequest);
                
                var differentApplianceRange = false;
                var newApplianceType = AddApplianceRequest.ApplianceType;
                // A warning is needed only when the zone already has appliances, is not already
                // Mixed, and its first appliance's type differs from the new one. Example: adding
                // a type "B" appliance to a zone whose first appliance is type "A" shows the
                // warning. Adding to an empty zone or a Mixed zone does not. Only the first
                // appliance's type is compared.
                if(SelectedZone is { } && 
                   SelectedZone.Appliances.Count > 0 &&
                   SelectedZone.ZoneApplianceType != ZoneApplianceType.Mixed && 
                   newApplianceType != SelectedZone.Appliances.First().ApplianceType) 
                {
                    Logger.LogEvent($"Zone will turn into mixed appliance mode. Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId} Hub Id: {AddApplianceRequest?.HubId}");
                    differentApplianceRange = true;
                }
                
                if (differentApplianceRange)
                {
                    Logger.LogEvent($"Navigating to DialogMessageNoImageBig. Dialog Message: AddAppliance_DifferentApplianceRangeInZone Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId} Hub Id: {AddApplianceRequest?.HubId}");

                    // Show dialog
                    var confirmZoneChangeDialog = new DialogConfig(LanguageResources.DifferentApplianceRange, LanguageResources.DifferentApplianceRangeDetail);
                    confirmZoneChangeDialog.Image = "gr_pop_error";
                    var confirmZoneChangeButtons = new List<ButtonConfig>();
                    // Change Zone only logs and sets no navigation, so the user remains on the
                    // zone list to choose again.
                    confirmZoneChangeButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.ChangeZone,
                        ButtonAction = () =>
                        {
                            Logger.LogEvent($"User has canceled adding appliance. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                            return Task.CompletedTask;
                        }
                    });
                    // Add Anyway continues with the same add dialog used when no warning is
                    // needed. It takes and releases the navigation guard around that dialog.
                    confirmZoneChangeButtons.Add(new ButtonConfig
                    {
                        Text = LanguageResources.AddAnyway, 
                        ButtonStyle = EButtonStyleType.Primary,
                        ButtonAction = async () =>
                        {
                            CanNavigate = false;
                            
                            try
                            {
                                await ShowAddDialog();
                            }
                            finally
                            {
                                CanNavigate = true;
                            }
                            
                        }
                    });
                    confirmZoneChangeDialog.Buttons = confirmZoneChangeButtons;
                    await _popupService.ShowPopupAsync(new MessageDialog(confirmZoneChangeDialog));
                }
                else
                {
                    Logger.LogEvent($"Navigating to DialogAddAppliance. Dialog Message: DialogAddAppliance Zone Id: {AddApplianceRequest?.ZoneId} Appliance Id: {AddApplianceRequest?.ApplianceId} Hub Id: {AddApplianceRequest?.HubId}");
                    await ShowAddDialog();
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
    /// Shows step 2 with the zone title, then loads the zone list. The visibility flags change
    /// before the load, so the list area is shown while IsRefreshing is true.
    /// </summary>
    private async Task SetupZoneTab()
    {
        Logger.LogEvent($"Executing {nameof(SetupZoneTab)}. Appliance Id: {AddApplianceRequest?.ApplianceId} Hub Id: {AddApplianceRequest?.HubId}");
        IsStep1Visible = false;
        IsStep2Visible = true;
        Title = LanguageResources.AssignToAZone;
        await GetZonesAndAppliances();
    }

    /// <summary>
    /// Opens the info card page with the add-zone card list as the "cardsList" parameter.
    /// </summary>
    private async void ExecuteZoneHelpCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the help button. Hub Id: {AddApplianceRequest?.HubId} Appliance Id: {AddApplianceRequest?.ApplianceId}");
        if (CanNavigate)
        {
            CanNavigate = false;
            try
            {
                var param = new Dictionary<string, object>
                {
                    { "cardsList", InfoCardLists.AddZoneInfoCards }
                };
                Logger.LogEvent($"Navigating to InfoCardPageViewModel Info card type: {nameof(InfoCardLists.AddZoneInfoCards)}. Hub Id: {AddApplianceRequest?.HubId} Appliance Id: {AddApplianceRequest?.ApplianceId}");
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

    /// <summary>
    /// Rebuilds AvailableZones from the LocalMachine cache key "Zones" followed by the request's
    /// HubId. A missing entry or read error becomes an empty list, which sets HasNoZones to true. A
    /// stored null list leaves AvailableZones and HasNoZones unchanged and only logs.
    /// </summary>
    private async Task GetZonesAndAppliances()
    {
        try
        {
            Logger.LogEvent($"Executing {nameof(GetZonesAndAppliances)}. Hub Id: {AddApplianceRequest?.HubId}");
                
            IsRefreshing = true;
            List<Zone> zonesAndAppliances;

            var zones = await BlobCache.LocalMachine.GetObject<List<Zone>>(string.Format("Zones{0}", AddApplianceRequest?.HubId)).Catch(Observable.Return(new List<Zone>()));
            zonesAndAppliances = zones;
            
            if(zonesAndAppliances != null)
            {
                foreach(var zone in zonesAndAppliances)
                {
                    // Sub text shows the appliance count with singular or plural wording: 1 gives
                    // "1 " plus ProductLowercase, and 3 gives "3 " plus ProductsLowercase. It is
                    // set on every cached zone, including zones not listed.
                    zone.ZoneSubText = $"{zone.Appliances.Count} {(zone.Appliances.Count == 1 ? LanguageResources.ProductLowercase : LanguageResources.ProductsLowercase)}";
                }
            
                // Lists only zones whose ZoneType equals the Heating enum name, sorted by
                // ZoneName. Water heater zones are never offered for assignment.
                AvailableZones = new ObservableCollection<Zone>(zonesAndAppliances.Where(z => z.ZoneType == ZoneType.Heating.ToString()).OrderBy(x => x.ZoneName).ToList());
                // True when no heating zone is cached for the hub.
                HasNoZones = AvailableZones == null || AvailableZones.Count < 1;
                Logger.LogEvent($"Successfully executed {nameof(GetZonesAndAppliances)}. Hub Id: {AddApplianceRequest?.HubId} zonesAndAppliances count: {zonesAndAppliances.Count}");
            }
            else
            {
                Logger.LogEvent($"Successfully executed {nameof(GetZonesAndAppliances)}. Hub Id: {AddApplianceRequest?.HubId} No zones or appliances");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // Cleared in finally so a failed read does not leave the refresh indicator on.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Shows the DialogAddAppliance popup and handles the AddAppliancePopupResult it returns, which
    /// carries the added appliance and its overview. A validation error shows a simple message.
    /// Success updates the caches and opens the success page. Any other result increases RetryCount
    /// and offers help, a hub check or a retry. The popup's return value is cast directly, so it
    /// must be an AddAppliancePopupResult.
    /// </summary>
    private async Task ShowAddDialog()
    {
        // Display add dialog
        var result = (AddAppliancePopupResult)await _popupService.ShowPopupAsync(new DialogAddAppliance());
        try
        {
            CanNavigate = false;

            var resultValidation = result.Result;
            switch (resultValidation)
            {
                case EAddApplianceDialogResult.ValidationErrorOccurred:
                    Logger.LogEvent($"AddApplianceDialogResult contains result {result.Result}. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                    await ShowSimpleDialogMessage(_dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                    break;
                case EAddApplianceDialogResult.ApplianceAddedSuccessfully:
                    Logger.LogEvent($"AddApplianceDialogResult contains result {result.Result}. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                    try
                    {
                        
                        // The using declaration disposes the loading indicator when this try block
                        // ends, including when an exception is thrown.
                        using var loadingDialog = _dialogs.Loading(LanguageResources.Saving);
                        
                        var appliance = result.Appliance;
                        var applianceOverview = result.ApplianceOverview;
                        // Update zone cache
                        var newZones = await BlobCache.LocalMachine.GetObject<List<Zone>>(string.Format("Zones{0}", AddApplianceRequest?.HubId)).Catch(Observable.Return(new List<Zone>()));
                        // Replaces a cached null list so the new zone or appliance can still be
                        // added.
                        if(newZones is not { })
                        {
                            newZones = new List<Zone>();
                        }
                        
                        // Water heaters and "ASHW Cylinder" appliances get a new zone of their
                        // own. It is built from the zone id and name on the returned appliance and
                        // holds just this appliance.
                        if(appliance.ApplianceType == "WaterHeater" ||
                           appliance.ApplianceType == "ASHW Cylinder")
                        {
                            // water heater - put in a new zone of its own
                            var waterHeater = new Zone
                            {
                                ZoneId = appliance.ZoneId,
                                ZoneName = appliance.ZoneName,
                                ZoneType = (appliance.ApplianceType == "WaterHeater" ||
                                            appliance.ApplianceType == "ASHW Cylinder")
                                           ? ZoneType.WaterHeater.ToString() 
                                           : ZoneType.Heating.ToString(),
                                HubId = HubId,
                                Appliances = new List<Appliance>
                                {
                                    new()
                                    {
                                        // Copies the returned appliance's fields into a new
                                        // Appliance for the cached zone. The heating branch below
                                        // copies the same fields.
                                        ApplianceId = appliance.ApplianceId,
                                        FriendlyName = appliance.FriendlyName,
                                        SecurityCode = appliance.SecurityCode,
                                        ApplianceType = appliance.ApplianceType,
                                        ApplianceModel = appliance.ApplianceModel,
                                        ZoneName = appliance.ZoneName,
                                        ZoneId = appliance.ZoneId
                                    }
                                }
                            };
                            newZones.Add(waterHeater);
                        }
                        else
                        {
                            // assigned to zone
                            var zone = newZones.FirstOrDefault(z => z.ZoneId == SelectedZone.ZoneId);
                            
                            // The zone chosen in step 2 must already be in the cached list. If it
                            // is not, the exception jumps to the catch below, which increases
                            // RetryCount and shows the add error without writing any cache.
                            if (zone is { })
                            {
                                zone.Appliances.Add(new Appliance
                                {
                                    ApplianceId = appliance.ApplianceId,
                                    FriendlyName = appliance.FriendlyName,
                                    SecurityCode = appliance.SecurityCode,
                                    ApplianceType = appliance.ApplianceType,
                                    ApplianceModel = appliance.ApplianceModel,
                                    ZoneName = appliance.ZoneName,
                                    ZoneId = appliance.ZoneId
                                });
                            }
                            else
                            {
                                throw new Exception($"Zone could not be loaded from cache: SelectedZoneId: {SelectedZone.ZoneId}");
                            }
                        }

                        // Writes the whole list back under the per-hub key, so later reads of this
                        // key include the new appliance.
                        await BlobCache.LocalMachine.InsertObject(string.Format("Zones{0}", HubId), newZones);

                        Logger.LogEvent($"Cache has been updated with new appliance. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId} ZoneId: {AddApplianceRequest?.ZoneId}");
                        
                        // Update overview telemetry cache
                        var cachedListOfApplianceOverviews = await BlobCache.LocalMachine.GetObject<List<ApplianceOverview>?>($"ApplianceTelemetry{HubId}")
                            .Catch(Observable.Return(new List<ApplianceOverview>()));
                        
                        var cachedListOfApplianceOverviewsNotNull = cachedListOfApplianceOverviews ?? new List<ApplianceOverview>();
                        // Any existing overview for this appliance id is removed first, so the
                        // list never holds two entries for it. If no overview came back, the
                        // appliance has none cached.
                        cachedListOfApplianceOverviewsNotNull.RemoveAll(x => x.ApplianceId == appliance.ApplianceId);
                        
                        // Add the new appliance telemetry data to the cache if we have telemetry data for the new appliance
                        if (applianceOverview != null) 
                        {
                            cachedListOfApplianceOverviewsNotNull.Add(applianceOverview);
                        }
                        
                        await BlobCache.LocalMachine.InsertObject($"ApplianceTelemetry{HubId}", cachedListOfApplianceOverviewsNotNull);
                        
                        Logger.LogEvent($"Appliance added successfully. Appliance Id: {appliance.ApplianceId} Zone Id: {appliance.ZoneId} Hub Id: {HubId}.");
                        var param = new Dictionary<string, object>
                        {
                            { "applianceAdded", appliance },
                            { "hubId", HubId }
                        };
                        // Passes the added appliance and the hub id to the success page.
                        await NavigationService.NavigateAsync("../AddApplianceSuccess", param, true);
                    }
                    catch (Exception ex)
                    {
                        if (AddApplianceRequest is { })
                        {
                            // A failure after the popup reported success also counts as a retry,
                            // the same as a failed popup result below.
                            AddApplianceRequest.RetryCount++;
                        }
                        HandleError(ex, nameof(OnNavigatedTo), nameof(AddApplianceNameViewModel), _dialogMessages.AddAppliance_ErrorOccurredAddingAppliance);
                    }
                    break;
                default:
                {
                    // Any result other than a validation error or a successful add is treated as a
                    // connection error.
                    Logger.LogEvent($"AddApplianceDialogResult contains result {result.Result}. Appliance Id: {AddApplianceRequest?.ApplianceId}, Hub Id: {AddApplianceRequest?.HubId}");
                    if (AddApplianceRequest is { })
                    {
                        AddApplianceRequest.RetryCount++;
                    }
                    
                    var addApplianceFailedDialog = new DialogConfig(LanguageResources.ConnectionError, LanguageResources.ConnectionErrorDetail);
                    addApplianceFailedDialog.Image = "adv";
                    var addApplianceFailedButtons = new List<ButtonConfig>
                    {
                        new ButtonConfig
                        {
                            // The help button opens a support page in the system browser.
                            Text = LanguageResources.HelpHyperlink, ButtonAction = async () =>
                            {
                                await Browser.OpenAsync(new Uri("https://www.heating-support.example/iot/AddApplianceCommunicationErrorHelp"));
                            }
                        },
                        new ButtonConfig
                        {
                            Text = LanguageResources.CheckTheHubConnection, ButtonAction = async () =>
                            {
                                // Check the hub connection returns to the root page with tab 0
                                // selected, the same target the cancel flow uses.
                                await NavigationService.GoBackToRootAsync(new()
                                             {
                                                 { "selectedTab", 0 }
                                             });
                            }
                        },
                        new ButtonConfig
                        {
                            Text = LanguageResources.TryAgain, ButtonStyle = EButtonStyleType.Primary
                        }
                    };
                    // Try Again has no ButtonAction, so the page stays on its current step and the
                    // user can press Next or pick a zone again.
                    addApplianceFailedDialog.Buttons = addApplianceFailedButtons;
                    await _popupService.ShowPopupAsync(new MessageDialogVerticalButtons(addApplianceFailedDialog));
                    break;
                }
            }
        }
        finally
        {
            // Releases the navigation guard whatever the result, including when one of the dialogs
            // throws.
            CanNavigate = true;
        }
        

    }

}
#nullable disable
