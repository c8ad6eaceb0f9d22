/*
 * Lets the user choose how a hub being added connects, wired or Wi-Fi. Each choice reads the
 * add-hub request that an earlier step stored in Akavache's in-memory cache under "AddHubRequest",
 * sets its connection type, writes it back under the same key and then navigates on with the hub
 * id. The LAN choice goes to "AddHubLanPage". The Wi-Fi choice goes to "AddEditHubBLE" with a page
 * type for adding a hub over Wi-Fi. Both choices use the inherited CanNavigate flag to ignore
 * repeated taps while one is still running.
 */
using System.Windows.Input;
using Akavache;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;

public class AddHubSelectConnectionViewModel : BaseViewModel
{
    #region variables

    /// <summary>
    /// Backing fields for the three bindable command properties; they are set once, in the
    /// constructor.
    /// </summary>
    ICommand HelpMeChoose;
    ICommand SelectLAN;
    ICommand SelectWiFi;

    #endregion
    #region properties

    public ICommand HelpMeChooseCommand
    {
        get => HelpMeChoose;
        set
        {
            // Assigning the same command instance again returns early, so bindings get no
            // redundant PropertyChanged.
            if (Equals(HelpMeChoose, value))
            {
                return;
            }
            HelpMeChoose = value;
            OnPropertyChanged(nameof(HelpMeChooseCommand));
        }
    }
    
    public ICommand SelectLANCommand
    {
        get => SelectLAN;
        set
        {
            if (Equals(SelectLAN, value))
            {
                return;
            }

            SelectLAN = value;
            OnPropertyChanged(nameof(SelectLANCommand));
        }
    }
    
    public ICommand SelectWiFiCommand
    {
        get => SelectWiFi;
        set
        {
            if (Equals(SelectWiFi, value))
            {
                return;
            }

            SelectWiFi = value;
            OnPropertyChanged(nameof(SelectWiFiCommand));
        }
    }

    #endregion
    #region constructor

    public AddHubSelectConnectionViewModel(INavigationService navigationService, IPopupService popupService)
        : base(navigationService, popupService)
    {
   
        // Commands are assigned through the properties rather than the fields, so each assignment
        // raises a change notification for the bound view.
        HelpMeChooseCommand = new Command(ExecuteHelpMeChooseCommand);
        SelectLANCommand = new Command(ExecuteSelectLANCommand);
        SelectWiFiCommand = new Command(ExecuteSelectWiFiCommand);
    }

    #endregion
    #region private methods
    
    private void ExecuteHelpMeChooseCommand(object obj)
    {
        try
        {
            
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }

    private async void ExecuteSelectLANCommand(object obj)
    {
        try
        {
            // CanNavigate works as a re-entrancy guard: it is cleared before the awaited cache and
            // navigation calls and restored in finally, so a second tap while they are pending
            // does nothing.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // If this read throws, the inner catch logs it and no navigation happens;
                    // CanNavigate is still restored.
                    var request = await BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");
                    // A null request skips both the cache write and the navigation, leaving the
                    // user on this page.
                    if (request != null)
                    {
                        request.ConnectionType = ConnectionType.Ethernet;
                        // Writing back under the same key replaces the cached request, so later
                        // pages of the flow read the chosen connection type.
                        await BlobCache.InMemory.InsertObject("AddHubRequest", request); 
                        
                        Logger.LogEvent($"Storing new hub connection type in cache. Hub Id: {request.HubDetails?.HubId} Connection Type: Ethernet", this);

                        // HubDetails may be null, in which case the hubId entry is passed as null
                        // rather than omitted.
                        var param = new Dictionary<string, object>
                        {
                            { "hubId", request.HubDetails?.HubId }
                        };
     
                        await NavigationService.NavigateAsync(
                            "AddHubLanPage",
                            param,
                            true);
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
        catch (Exception ex)
        {
            // Because the method is async void, nothing awaits it; this outer catch logs anything
            // thrown outside the inner try.
            Logger.LogException(ex, this);
        }
    }

    private async void ExecuteSelectWiFiCommand(object obj)
    {
        try
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var request = await BlobCache.InMemory.GetObject<AddHubRequest>("AddHubRequest");
                    if (request != null)
                    {
                        // Same sequence as the LAN handler, but it stores Wifi and goes to the
                        // Bluetooth page.
                        request.ConnectionType = ConnectionType.Wifi;
                        await BlobCache.InMemory.InsertObject("AddHubRequest", request);
                        
                        Logger.LogEvent($"Storing new hub connection type in cache. Hub Id: {request.HubDetails?.HubId} Connection Type: Wifi", this);
                        
                        // The pageType entry tells the AddEditHubBLE page which mode to open in,
                        // alongside the hub id.
                        var param = new Dictionary<string, object>
                        {
                            { "pageType", AddEditHubBLEPageType.AddHubWifi },
                            { "hubId", request.HubDetails?.HubId }
                        };
                        
                        await NavigationService.NavigateAsync(
                            "AddEditHubBLE",
                            param,
                            true);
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
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
    }
    #endregion
}
