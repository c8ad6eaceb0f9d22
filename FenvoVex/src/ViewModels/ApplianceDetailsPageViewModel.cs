/*
 * Backs a page that shows one appliance's details for a hub. Navigation query parameters supply
 * the hub id, the appliance and previously loaded info. When info is passed in, it is refreshed
 * from the API, copied onto the existing ApplianceInfo object, and saved into a locally cached
 * list keyed by nameof(ApplianceInfo). GetApplianceInfo reads _hubId and SelectedAppliance, so
 * ApplyQueryAttributes has to set them first. Setters return early when the value is unchanged,
 * and a back command uses CanNavigate to ignore repeated presses.
 */
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Services.Interfaces;

namespace FenvoVex.ViewModels;

public class ApplianceDetailsPageViewModel : BaseViewModel
{
    private readonly IAPIService _apiService;
    private readonly IFeatureTogglesService _featureTogglesService;
    private ApplianceInfo _applianceInfo;
    private string _hubId;
    private bool _isRefreshing;
    private bool _isStandaloneDetailsDisplayed;
    private string _lastTelemDate;
    private Appliance _selectedAppliance;
    private string _serverTime;
    private ObservableCollection<ServiceTestSummary> _testSummary;
    private ICommand _navigateBackToApplianceSettingsCommand;

    public ApplianceDetailsPageViewModel(INavigationService navigationService, IPopupService popupService, 
        IAPIService apiService, IFeatureTogglesService featureTogglesService) : base(navigationService, popupService)
    {
        _apiService = apiService;
        _featureTogglesService = featureTogglesService;
        NavigateBackToApplianceSettingsCommand = new Command(BackToApplianceSettingsPage);
    }

    public ICommand NavigateBackToApplianceSettingsCommand
    {
        get => _navigateBackToApplianceSettingsCommand;

        set
        {
            if (Equals(_navigateBackToApplianceSettingsCommand, value)) return;
            _navigateBackToApplianceSettingsCommand = value;
            OnPropertyChanged(nameof(NavigateBackToApplianceSettingsCommand));
        }
    }

    public Appliance SelectedAppliance
    {
        get => _selectedAppliance;
        set
        {
            if (Equals(_selectedAppliance, value)) return;
            SetProperty(ref _selectedAppliance, value);
        }
    }

    public ApplianceInfo ApplianceInfo
    {
        get => _applianceInfo;
        set
        {
            if (Equals(_applianceInfo, value)) return;
            SetProperty(ref _applianceInfo, value);
        }
    }

    public string LastTelemDate
    {
        get => _lastTelemDate;
        set
        {
            if (string.Equals(_lastTelemDate, value, StringComparison.Ordinal)) return;
            SetProperty(ref _lastTelemDate, value);
        }
    }

    public string ServerTime
    {
        get => _serverTime;
        set
        {
            if (string.Equals(_serverTime, value, StringComparison.Ordinal)) return;
            SetProperty(ref _serverTime, value);
            // HasServerTime is computed from ServerTime and has no setter of its own, so its
            // change is raised here for bindings to re-evaluate.
            OnPropertyChanged(nameof(HasServerTime));
        }
    }

    public ObservableCollection<ServiceTestSummary> TestSummary
    {
        get => _testSummary;
        set
        {
            if (Equals(_testSummary, value)) return;
            SetProperty(ref _testSummary, value);
        }
    }

    public bool IsRefreshing
    {
        get => _isRefreshing;
        set
        {
            if (_isRefreshing == value) return;
            SetProperty(ref _isRefreshing, value);
        }
    }

    public bool IsStandaloneDetailsDisplayed
    {
        get => _isStandaloneDetailsDisplayed;
        set
        {
            if (_isStandaloneDetailsDisplayed == value) return;
            SetProperty(ref _isStandaloneDetailsDisplayed, value);
        }
    }

    /// <summary>
    /// Being async void, this cannot report failures to its caller. Every exception is therefore
    /// caught and logged here, and the parameter dictionary is emptied in finally whether or not
    /// loading succeeded.
    /// </summary>
    public override async void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            // Each key is optional. A missing key leaves the earlier value of that field in place.
            if (parameters.ContainsKey("hubId")) _hubId = parameters.GetValue<string>("hubId");
            if (parameters.ContainsKey("appliance")) SelectedAppliance = parameters.GetValue<Appliance>("appliance");
            if (parameters.ContainsKey("applianceInfo"))
            {
                ApplianceInfo = parameters.GetValue<ApplianceInfo>("applianceInfo");
                // The passed-in values are shown straight away, before the API refresh below
                // replaces them.
                LastTelemDate = ApplianceInfo?.LastTelemDateString;
                ServerTime = ApplianceInfo?.ServerTime;
                // The toggle can only switch the standalone details on here. Nothing in this
                // method sets the flag back to false.
                EToggleStatus status = await _featureTogglesService.GetStatusAsync("ShowStandaloneChargeProfiles");
                if (status == EToggleStatus.Active)
                {
                    IsStandaloneDetailsDisplayed = true;
                }
                // The API refresh runs only when an applianceInfo parameter was supplied. Passing
                // just hubId and appliance shows no refreshed data.
                await GetApplianceInfo();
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

    public async Task GetApplianceInfo()
    {
        try
        {
            IsRefreshing = true;
            Logger.LogEvent(
                $"Calling API to get applianceInfo. Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId}");
            // If SelectedAppliance is null, a null appliance id is sent.
            ApplianceInfo data = await _apiService.GetApplianceInfo(_hubId, SelectedAppliance?.ApplianceId);
            Logger.LogEvent(
                $"API returned applianceInfo. Appliance Id: {SelectedAppliance?.ApplianceId} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId}");
            // Fields are copied onto the existing object instead of replacing it, so the
            // ApplianceInfo property raises no change notification. The refreshed LastTelemDate
            // and ServerTime reach the view through their own properties further down.
            ApplianceInfo ??= new ApplianceInfo();
            if (data != null)
            {
                ApplianceInfo.ApplianceId = data.ApplianceId;
                ApplianceInfo.UIVersion = data.UIVersion;
                ApplianceInfo.CCVersion = data.CCVersion;
                ApplianceInfo.LastTelemDate = data.LastTelemDate;
                ApplianceInfo.ServerTime = data.ServerTime;
                // Catch swaps a failed read, for example a key that was never stored, for an empty
                // list. The first save therefore creates the list.
                List<ApplianceInfo> allUIVersions = await Observable.Catch(
                    BlobCache.LocalMachine.GetObject<List<ApplianceInfo>>(nameof(ApplianceInfo)),
                    Observable.Return(new List<ApplianceInfo>()));
                if (allUIVersions != null)
                {
                    // This drops any earlier entry for this appliance and then appends the
                    // refreshed one. For example, a cache [A, B] with B selected becomes [A, B′];
                    // other appliances' entries are kept.
                    allUIVersions = allUIVersions.Where(x => x.ApplianceId != SelectedAppliance.ApplianceId).ToList();
                    allUIVersions.Add(ApplianceInfo);
                    await BlobCache.LocalMachine.InsertObject(nameof(ApplianceInfo), allUIVersions);
                    Logger.LogEvent(
                        $"Appliance info saved to local storage. Appliance Id: {ApplianceInfo?.ApplianceId} Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId}");
                }

                LastTelemDate = ApplianceInfo.LastTelemDateString;
                ServerTime = ApplianceInfo.ServerTime;
                // An empty summary from the API keeps the previously shown TestSummary instead of
                // clearing it.
                if (data.TestSummary.Any())
                    TestSummary = new ObservableCollection<ServiceTestSummary>(data.TestSummary);
            }
        }
        catch (Exception ex)
        {
            // API, cache and copy failures all end here. The finally block still turns
            // IsRefreshing off so the refresh indicator stops.
            HandleError(ex, nameof(GetApplianceInfo), nameof(ApplianceDetailsPageViewModel));
        }
        finally
        {
            IsRefreshing = false;
        }
    }

    public bool HasServerTime
    {
        get
        {
            // Returns false for both null and empty, so a missing server time hides whatever binds
            // to this.
            if (string.IsNullOrEmpty(ServerTime))
                return false;

            return true;
        }
    }

    /// <summary>
    /// CanNavigate is cleared before the awaited navigation, so a second press made while it runs
    /// returns early. It is restored in finally, so a failed navigation does not block later
    /// presses.
    /// </summary>
    private async void BackToApplianceSettingsPage(object obj)
    {
        Logger.LogEvent($"User pressed the back button. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId}");
        if (CanNavigate == false)
            return;

        CanNavigate = false;
        try
        {
            Logger.LogEvent(
                $"Navigating back from {nameof(ApplianceDetailsPageViewModel)}. Hub Id: {_hubId} Zone Id: {SelectedAppliance?.ZoneId}");
            // Goes back with no parameters, so the previous page receives nothing from this one.
            await NavigationService.GoBackAsync(null);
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
