/*
 * Carries the hub id for an energy usage report request; the ordinal comparison means a change in
 * letter case alone still counts and raises HubId.
 */
using FenvoVex.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;

namespace FenvoVex.Model;

public class EnergyUsageReportRequest : ValidatableBase
{
    private string _hubId;

    public string HubId
    {
        get => _hubId;
        set
        {
            if (string.Equals(_hubId, value, StringComparison.Ordinal))
                return;

            _hubId = value;
            OnPropertyChanged(nameof(HubId));
        }
    }
}
