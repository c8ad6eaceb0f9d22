/*
 * View model for the confirmation screen shown after a zone is added. Navigation hands it the new
 * zone and an optional "fromAddAppliance" flag through ApplyQueryAttributes, which derives the
 * large icon name and the button label from them. NextCommand then navigates back, telling the
 * previous page it came from zone success and may load from cache. ApplyQueryAttributes should run
 * before the command is used; until then ZoneDetails is null and the log lines print empty ids.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Model;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.Controls;
using INavigationService = FenvoVex.Services.Interfaces.INavigationService;

namespace FenvoVex.ViewModels;

public class AddZoneSuccessViewModel : BaseViewModel
{
    private readonly IFeatureTogglesService _featureTogglesService;
    private bool _fromAddAppliance;
    private ICommand _nextCommand;
    private Zone _zoneDetails;
    private string _icon;
    private bool _redesignFeatureEnabled;
    /// <summary>
    /// Stays "Done" unless a true "fromAddAppliance" flag arrives.
    /// </summary>
    private string _nextButtonText = LanguageResources.DoneUppercase;
    
    public AddZoneSuccessViewModel(INavigationService navigationService, IPopupService popupService,
        IFeatureTogglesService featureTogglesService) :
        base(navigationService, popupService)
    {
        _featureTogglesService = featureTogglesService;
        NextCommand = new Command(ExecuteNextCommand);
        // Read once at construction, so later changes to the app's flag are not picked up here.
        RedesignFeatureEnabled = (Application.Current as App).RedesignFeatureEnabled;
    }

    public ICommand NextCommand
    {
        get => _nextCommand;
        set
        {
            // Each setter returns early on an equal value, so bindings are notified only on real
            // changes.
            if (Equals(_nextCommand, value)) return;
            _nextCommand = value;
            OnPropertyChanged(nameof(NextCommand));
        }
    }
    
        
    public string NextButtonText
    {
        get => _nextButtonText;
        set
        {
            if (string.Equals(_nextButtonText, value, StringComparison.Ordinal)) return;
            _nextButtonText = value;
            OnPropertyChanged(nameof(NextButtonText));
        }
    }
    
    public Zone ZoneDetails
    {
        get => _zoneDetails;
        set
        {
            if (Equals(_zoneDetails, value)) return;
            _zoneDetails = value;
            OnPropertyChanged(nameof(ZoneDetails));
        }
    }
    
    public string Icon
    {
        get => _icon;
        set
        {
            if (string.Equals(_icon, value, StringComparison.Ordinal)) return;
            _icon = value;
            OnPropertyChanged(nameof(Icon));
        }
    }

    public bool RedesignFeatureEnabled
    {
        get => _redesignFeatureEnabled;
        set
        {
            if (_redesignFeatureEnabled == value) return;
            _redesignFeatureEnabled = value;
            OnPropertyChanged(nameof(RedesignFeatureEnabled));
        }
    }
    
    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);
        try
        {
            if (parameters.ContainsKey("zoneAdded"))
            {
                ZoneDetails = parameters.GetValue<Zone>("zoneAdded");
                // Inserts "big_" at index 3, so "ic_sofa" becomes "ic_big_sofa"; an icon shorter
                // than three characters throws, and the catch below logs it after ZoneDetails has
                // already been set.
                Icon = ZoneDetails.Icon.Insert(3, "big_");
            }
                
            if (parameters.ContainsKey("fromAddAppliance"))
            {
                _fromAddAppliance = parameters.GetValue<bool>("fromAddAppliance");
                NextButtonText = _fromAddAppliance ? LanguageResources.NextUppercase : LanguageResources.DoneUppercase;
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex);
        }
        finally
        {
            // Empties the caller's dictionary on every path, including after a caught exception.
            parameters.Clear();
        }
    }
    
    async void ExecuteNextCommand(object obj)
    {
        Logger.LogEvent(
            $"User has pressed the next button. Hub Id: {ZoneDetails?.HubId} Zone Id: {ZoneDetails?.ZoneId}");
        
        // Drops repeated presses while a navigation is still in progress.
        if (CanNavigate == false) return;
        
        CanNavigate = false;
        try
        {
            // Both flags go to the page being returned to.
            var param = new Dictionary<string, object>() {{"fromZoneSuccess", true}, {"loadFromCache", true}}; 
            Logger.LogEvent(
                $"Navigating back from {nameof(AddZoneSuccessViewModel)}. Hub Id: {ZoneDetails?.HubId} Zone Id: {ZoneDetails?.ZoneId}");

            await NavigationService.GoBackAsync(param);
        }
        catch (Exception e)
        {
            Logger.LogException(e);
        }
        finally
        {
            // Re-enables navigation even when going back failed.
            CanNavigate = true;
        }
    }
}
