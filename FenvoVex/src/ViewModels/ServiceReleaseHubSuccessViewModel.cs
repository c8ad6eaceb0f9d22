/*
 * Shows the confirmation screen after a hub is released. ApplyQueryAttributes takes the hub id
 * from the navigation parameters, formats it into the localized HubReleasedDetail text for
 * display, and then empties the parameter dictionary. CloseCommand logs the hub id and, when
 * CanNavigate allows, schedules GoBackToRootOrOverview on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using FenvoVex.Common.Util;
using FenvoVex.Resx;
using FenvoVex.Services.Interfaces;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace FenvoVex.ViewModels;

public class ServiceReleaseHubSuccessViewModel : BaseViewModel
{
    ICommand _closeCommand;
    public ICommand CloseCommand
    {
        get => _closeCommand;
        set
        {
            if (Equals(_closeCommand, value))
                return;
            _closeCommand = value;
            OnPropertyChanged(nameof(CloseCommand));
        }
    }

    string _hubReleasedDetail;

    public string HubReleasedDetail
    {
        get => _hubReleasedDetail;
        set
        {
            if (string.Equals(_hubReleasedDetail, value, StringComparison.Ordinal))
                return;
            _hubReleasedDetail = value;
            OnPropertyChanged(nameof(HubReleasedDetail));
        }
    }

    string _hubId;

    /// <summary>
    /// Private property whose setter skips values that are equal by ordinal comparison and
    /// otherwise raises PropertyChanged under the name _HubId.
    /// </summary>
    string _HubId
    {
        get => _hubId;
        set
        {
            if (string.Equals(_hubId, value, StringComparison.Ordinal))
                return;
            _hubId = value;
            OnPropertyChanged(nameof(_HubId));
        }
    }

    public ServiceReleaseHubSuccessViewModel(INavigationService navigationService, IPopupService popupService) : base(navigationService, popupService)
    {
        CloseCommand = new Command(ExecuteCloseCommand);
    }

    public override void ApplyQueryAttributes(IDictionary<string, object> parameters)
    {
        base.ApplyQueryAttributes(parameters);

        try
        {
            // When the key is absent, both the hub id and HubReleasedDetail keep their previous
            // values. For a hubId of "H7", string.Format places "H7" wherever the resource string
            // has {0}.
            if (parameters.ContainsKey("hubId"))
            {
                _HubId = parameters.GetValue<string>("hubId");
                HubReleasedDetail = string.Format(LanguageResources.HubReleasedDetail, _HubId);
            }
        }
        catch (Exception ex)
        {
            Logger.LogException(ex, this);
        }
        finally
        {
            // Runs even after a logged exception, so the dictionary is emptied in every case.
            parameters.Clear();
        }
    }

    void ExecuteCloseCommand(object obj)
    {
        Logger.LogEvent($"User has pressed the close button. Hub Id: {_HubId}", this);

        if (CanNavigate)
        {
            // CanNavigate is cleared while the navigation is being scheduled, so a second press
            // during that call skips the block.
            CanNavigate = false;
            try
            {
                MainThread.BeginInvokeOnMainThread(async () => await GoBackToRootOrOverview(string.Empty, false, true));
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
}
