using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

/// <summary>
/// Timer schedule of one appliance on a hub, as a list of periods that may be null when unset.
/// </summary>
public class HeatPumpHwcTimerModeDetails
{
    public string HubId { get; set; }
    public string ApplianceId { get; set; }
    public List<HeatPumpHwcPeriod> TimerPeriods { get; set; }
}

/// <summary>
/// Represents a time period during which a hot water cylinder operates in a particular mode.
/// </summary>
public class HeatPumpHwcPeriod : ValidatableBase
{
    private System.DayOfWeek _dayOfWeek;
    private short _mode;
    private string _formattedTimeUntilNextPeriod;
    private bool _allowDelete;

    public System.DayOfWeek DayOfWeek
    {
        get => _dayOfWeek;
        set
        {
            if (_dayOfWeek == value)
                return;

            _dayOfWeek = value;
            OnPropertyChanged(nameof(DayOfWeek));
        }
    }

    private short _startTime;

    /// <summary>
    /// Minutes after midnight at which the period starts.
    /// </summary>
    [Required]
    public short StartTime
    {
        get => _startTime;
        set
        {
            // SetProperty already skips equal values; this early return also stops
            // FormattedStartTime being raised when nothing changed.
            if (_startTime == value)
                return;

            SetProperty(ref _startTime, value);
            // FormattedStartTime is derived from StartTime, so it must be announced after every
            // start time change.
            OnPropertyChanged(nameof(FormattedStartTime));
        }
    }

    [Required]
    public short Mode
    {
        get => _mode;
        set
        {
            if (_mode == value)
                return;

            _mode = value;
            OnPropertyChanged(nameof(Mode));
        }
    }

    public string FormattedStartTime
    {
        get
        {
            // Only Hours and Minutes are used, so 1500 minutes shows as 01:00 rather than 25:00;
            // e.g. 390 gives 06:30.
            var ts = TimeSpan.FromMinutes(StartTime);
            return $"{ts.Hours:00}:{ts.Minutes:00}";
        }
    }

    /// <summary>
    /// A formatted version of the elapsed time between the start time of this period and the start time of the following
    /// period.
    /// </summary>
    [Required]
    public string FormattedTimeUntilNextPeriod
    {
        get => _formattedTimeUntilNextPeriod;
        set
        {
            if (string.Equals(_formattedTimeUntilNextPeriod, value, StringComparison.Ordinal)) 
                return;

            _formattedTimeUntilNextPeriod = value;
            OnPropertyChanged(nameof(FormattedTimeUntilNextPeriod));
        }
    }

    // Gets or sets a value indicating whether this period can be deleted
    public bool AllowDelete
    {
        get => _allowDelete;
        set
        {
            if (_allowDelete == value)
                return;

            _allowDelete = value;
            OnPropertyChanged(nameof(AllowDelete));
        }
    }
}
