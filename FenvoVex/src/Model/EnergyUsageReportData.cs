/*
 * Holds one energy usage record: an appliance and zone, a timestamp, and six readings split into a
 * current group (CT1, CT2, CS) and a previous group (PT1, PT2, PS). Each setter ignores a value
 * equal to the stored one; otherwise it stores the value and raises change notifications through
 * the inherited OnPropertyChanged. Derived values have no fields of their own, so the setters
 * their inputs go through also announce them. Two totals and a local-time view are read-only and
 * are recomputed from these inputs on every read.
 */
using System;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using FenvoVex.Model;
using FenvoVex.Views;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace FenvoVex.Model;

public class EnergyUsageReportData : ValidatableBase
{
    private string _applianceId;
    private string _zoneId;
    private DateTime _datapoint;
    private double _ct1;
    private double _ct2;
    private double _cs;
    private double _pt1;
    private double _pt2;
    private double _ps;

    public string ApplianceId
    {
        get => _applianceId;
        set
        {
            if (string.Equals(_applianceId, value, StringComparison.Ordinal))
                return;

            _applianceId = value;
            OnPropertyChanged(nameof(ApplianceId));
        }
    }

    public string ZoneId
    {
        get => _zoneId;
        set
        {
            if (string.Equals(_zoneId, value, StringComparison.Ordinal))
                return;

            _zoneId = value;
            OnPropertyChanged(nameof(ZoneId));
        }
    }

    public DateTime Datapoint
    {
        get => _datapoint;
        set
        {
            // DateTime equality compares ticks only, so assigning the same instant with a
            // different Kind is ignored and the old Kind is kept.
            if (_datapoint == value)
                return;

            _datapoint = value;
            // DataPointLocalTime is computed from Datapoint, so it is announced here; without
            // this, bound views would keep showing the stale local time.
            OnPropertyChanged(nameof(DataPointLocalTime));
            OnPropertyChanged(nameof(Datapoint));
        }
    }

    /// <summary>
    /// Converts on every read; a Local value comes back unchanged and an Unspecified one is treated
    /// as UTC.
    /// </summary>
    public DateTime DataPointLocalTime => Datapoint.ToLocalTime();

    public double CT1
    {
        get => _ct1;
        set
        {
            // Exact double comparison: NaN never equals itself, so assigning NaN raises both
            // notifications every time, even if NaN is already stored.
            if (_ct1 == value)
                return;

            _ct1 = value;
            // The total depends on this reading, so it is announced with it; PT1, PT2 and PS do
            // the same for TotalPreviousUsage.
            OnPropertyChanged(nameof(TotalCurrentUsage));
            OnPropertyChanged(nameof(CT1));
        }
    }

    public double CT2
    {
        get => _ct2;
        set
        {
            if (_ct2 == value)
                return;

            _ct2 = value;
            OnPropertyChanged(nameof(TotalCurrentUsage));
            OnPropertyChanged(nameof(CT2));
        }
    }

    public double CS
    {
        get => _cs;
        set
        {
            if (_cs == value)
                return;

            _cs = value;
            OnPropertyChanged(nameof(TotalCurrentUsage));
            OnPropertyChanged(nameof(CS));
        }
    }

    public double PT1
    {
        get => _pt1;
        set
        {
            if (_pt1 == value)
                return;

            _pt1 = value;
            OnPropertyChanged(nameof(TotalPreviousUsage));
            OnPropertyChanged(nameof(PT1));
        }
    }

    public double PT2
    {
        get => _pt2;
        set
        {
            if (_pt2 == value)
                return;

            _pt2 = value;
            OnPropertyChanged(nameof(TotalPreviousUsage));
            OnPropertyChanged(nameof(PT2));
        }
    }

    public double PS
    {
        get => _ps;
        set
        {
            if (_ps == value)
                return;

            _ps = value;
            OnPropertyChanged(nameof(TotalPreviousUsage));
            OnPropertyChanged(nameof(PS));
        }
    }

    /// <summary>
    /// Sums are taken on each read, e.g. CT1 1.5, CT2 2 and CS 0.5 give 4.0; a NaN in any part
    /// makes its total NaN.
    /// </summary>
    public double TotalCurrentUsage => CT1 + CT2 + CS;
    public double TotalPreviousUsage => PT1 + PT2 + PS;
}
