/*
 * Bindable schedule period for one weekday, with a start time, an end time, a temperature byte and
 * formatted strings for display. Each setter for a raw value also notifies its formatted
 * counterpart so bound labels refresh with it.
 */
using System.Runtime.CompilerServices;
using System.Security.Principal;
using FenvoVex.Common.Validation;
using Microsoft.Maui.Graphics;

namespace FenvoVex.Model;

public class Period : ValidatableBase
{
    private System.DayOfWeek _dayOfWeek;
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

    private System.TimeSpan _startTime;
    [System.ComponentModel.DataAnnotations.Required]
    public System.TimeSpan StartTime
    {
        get { return _startTime; }
        set
        {
            if (System.TimeSpan.Equals(_startTime, value))
                return;
            // After SetProperty handles the value, the extra notice covers FormattedStartTime,
            // which is computed and has no field.
            SetProperty(ref _startTime, value);
            OnPropertyChanged(nameof(FormattedStartTime));
        }
    }

    public string FormattedStartTime
    {
        get
        {
            // Uses only the Hours and Minutes components, so 7 h 5 min gives "07:05", and a span
            // of 1 day 2 h gives "02:00" because days are dropped.
            return $"{StartTime.Hours.ToString("00")}:{StartTime.Minutes.ToString("00")}";
        }
        set
        {
            if (string.Equals(FormattedStartTime, value))
                return;
            OnPropertyChanged(nameof(FormattedStartTime));
        }
    }

    private System.TimeSpan _endTime;
    [System.ComponentModel.DataAnnotations.Required]
    public System.TimeSpan EndTime
    {
        get { return _endTime; }
        set
        {
            if (System.TimeSpan.Equals(_endTime, value))
                return;
            SetProperty(ref _endTime, value);
            OnPropertyChanged(nameof(FormattedEndTime));
        }
    }

    public string FormattedEndTime
    {
        get
        {
            return $"{EndTime.Hours.ToString("00")}:{EndTime.Minutes.ToString("00")}";
        }
    }

    /// <summary>
    /// Stored as a byte, so it holds only whole numbers from 0 to 255.
    /// </summary>
    private byte _temperature;
    [System.ComponentModel.DataAnnotations.Required]
    public byte Temperature
    {
        get
        {
            return _temperature;
        }
        set
        {
            if (_temperature == value)
                return;
            SetProperty(ref _temperature, value);
            OnPropertyChanged(nameof(FormattedTemperatureString));
        }
    }

    public string FormattedTemperatureString
    {
        get
        {
            // A value of 21 renders as "21°".
            return $"{Temperature}{"°"}";
        }
    }
}
