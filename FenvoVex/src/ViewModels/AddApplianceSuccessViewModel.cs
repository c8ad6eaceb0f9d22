/*
 * Backs the screen shown after an appliance is added. It reads the added appliance and hub id from
 * the navigation query and flags whether the appliance type is a hot-water one. It exposes two
 * commands, and each first invalidates the in-memory "AddApplianceRequest" cache entry. Close then
 * goes back to the root with tab 0 selected, while add-another navigates to the relative
 * AddApplianceVerifyPage route, passing the hub id on. Both commands share the inherited
 * CanNavigate flag, so a tap made while a navigation is running is ignored.
 */
using Akavache;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;
using System.Reactive.Linq;
using System.Windows.Input;

namespace FenvoVex.ViewModels;

public class AddApplianceSuccessViewModel : BaseViewModel
{
    #region ICommand Bindings

    public ICommand CloseCommand
    {
        get => _closeCommand;
        set
        {
            if (Equals(_closeCommand, value)) return;
            _closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    public ICommand AddApplianceCommand
    {
        get => _addApplianceCommand;
        set
        {
            if (Equals(_addApplianceCommand, value)) return;
            _addApplianceCommand = value;
            OnPropertyChanged(nameof(AddApplianceCommand));
        }
    }

    #endregion ICommand Bindings

    #region Properties

    public Appliance? ApplianceDetails
    {
        get => _appliance;
        set
        {
            if (Equals(_appliance, value)) return;
            _appliance = value;
            OnPropertyChanged(nameof(ApplianceDetails));
        }
    }

    public bool IsHotWaterAppliance
    {
        get => _isHotWaterAppliance;
        set
        {
            if (_isHotWaterAppliance == value) return;
            _isHotWaterAppliance = value;
            OnPropertyChanged(nameof(IsHotWaterAppliance));
        }
    }

    private string? HubId
    {
        get => _hubId;
        set
        {
            if (string.Equals(_hubId, value, StringComparison.Ordinal)) return;
            _hubId = value;
            OnPropertyChanged(nameof(HubId));
        }
    }

    #endregion Properties

    #region Fields

    private ICommand _closeCommand;
    private ICommand _addApplianceCommand;
    private Appliance? _appliance;
    private bool _isHotWaterAppliance;
    private string? _hubId;

    #endregion Fields

    #region Constructor

    public AddApplianceSuccessViewModel(INavigationService navigationService, IPopupService popupService)
        : base(navigationService, popupService)
    {
        CloseCommand = new Command<object>(ExecuteCloseCommand);
        AddApplianceCommand = new Command<object>(ExecuteAddApplianceCommand);
    }

    #endregion Constructor

    #region Methods

    /// <summary>
    /// Each value is read only when its key is present, and any exception is logged rather than
    /// rethrown. The finally block empties the dictionary whether or not the reads succeed.
    /// </summary>
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            if (parameters.ContainsKey("applianceAdded"))
            {
                ApplianceDetails = parameters.GetValue<Appliance>("applianceAdded");

                // The match is an exact, case-sensitive string comparison. "WaterHeater" gives
                // true, while "waterheater" or "Water Heater" give false. If ApplianceDetails is
                // null, this line throws, and the catch logs it.
                IsHotWaterAppliance = ApplianceDetails.ApplianceType == "WaterHeater" ||
                                      ApplianceDetails.ApplianceType == "ASHW Cylinder";
            }
            // Because both reads share one try block, a failure on the appliance skips this step
            // and leaves HubId unset.
            if (parameters.ContainsKey("hubId"))
            {
                HubId = parameters.GetValue<string>("hubId");
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            parameters.Clear();
        }
    }

    /// <summary>
    /// This is async void, so exceptions cannot reach the caller and are logged here. CanNavigate
    /// is restored in finally so the buttons work again after a failure.
    /// </summary>
    private async void ExecuteCloseCommand(object obj)
    {
        // Logging comes before the guard, so taps ignored by the guard are still recorded.
        Logger.LogEvent($"User has pressed the close button. Appliance Id: {ApplianceDetails?.ApplianceId} Hub Id: {HubId}");
        if (!CanNavigate) return;
        CanNavigate = false;
        try
        {
            // The cached request is dropped before navigating, so the next add starts without it.
            await BlobCache.InMemory.InvalidateObject<AddApplianceRequest>("AddApplianceRequest");
            Logger.LogEvent("Going back to root");
            await NavigationService.GoBackToRootAsync(new Dictionary<string, object>
            {
                { "selectedTab", 0 }
            });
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

    private async void ExecuteAddApplianceCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the add appliance button. Appliance Id: {ApplianceDetails?.ApplianceId} Hub Id: {HubId}");
        if (!CanNavigate) return;
        CanNavigate = false;
        try
        {
            await BlobCache.InMemory.InvalidateObject<AddApplianceRequest>("AddApplianceRequest");
            // HubId is forwarded as is and may be null when the query had no "hubId" key.
            var navigationParameters = new Dictionary<string, object>
            {
                { "displayInfo", false },
                { "hubId", HubId }
            };
            await NavigationService.NavigateAsync("../AddApplianceVerifyPage", navigationParameters, true);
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

    #endregion Methods
}
