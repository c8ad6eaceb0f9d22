/*
 * Bundles the values picked in a hot water cylinder schedule period popup: a time in minutes, a
 * day, a mode, the period being worked on and the popup's own mode. Like the other models, each
 * setter leaves the state untouched when given an equal value and otherwise stores it and raises
 * its change notification. None of these values depend on one another, so each setter announces
 * only its own property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using FenvoVex.Common.Validation;
using FenvoVex.Common;
using FenvoVex.Common.Constants;
using FenvoVex.Model;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace FenvoVex.Model;

public class HeatPumpHwcSchedulePeriodPopupResult : ValidatableBase
{
    private short _timeSelectedInMinutes;
    private short _selectedDay;
    private HeatPumpHwcScheduleMode _selectedMode;
    private HeatPumpHwcPeriod _selectedSchedulePeriod;
    private SchedulePeriodTimePopupMode _schedulePeriodTimePopupMode;

    /// <summary>
    /// A short holds up to 32767, which covers the 1440 minutes of a day; the setter does no range
    /// check.
    /// </summary>
    public short TimeSelectedInMinutes
    {
        get => _timeSelectedInMinutes;
        set
        {
            if (_timeSelectedInMinutes == value)
                return;

            _timeSelectedInMinutes = value;
            OnPropertyChanged(nameof(TimeSelectedInMinutes));
        }
    }

    /// <summary>
    /// Stored as a short rather than a DayOfWeek, so any number is accepted without a range check.
    /// </summary>
    public short SelectedDay
    {
        get => _selectedDay;
        set
        {
            if (_selectedDay == value)
                return;

            _selectedDay = value;
            OnPropertyChanged(nameof(SelectedDay));
        }
    }

    public HeatPumpHwcScheduleMode SelectedMode
    {
        get => _selectedMode;
        set
        {
            if (_selectedMode == value)
                return;

            _selectedMode = value;
            OnPropertyChanged(nameof(SelectedMode));
        }
    }

    public HeatPumpHwcPeriod SelectedSchedulePeriod
    {
        get => _selectedSchedulePeriod;
        set
        {
            // Compared with object.Equals, so whether a different instance counts as a change
            // depends on HeatPumpHwcPeriod's equality, and null to null is no change.
            if (Equals(_selectedSchedulePeriod, value))
                return;

            _selectedSchedulePeriod = value;
            OnPropertyChanged(nameof(SelectedSchedulePeriod));
        }
    }

    public SchedulePeriodTimePopupMode SchedulePeriodTimePopupMode
    {
        get => _schedulePeriodTimePopupMode;
        set
        {
            if (_schedulePeriodTimePopupMode == value)
                return;

            _schedulePeriodTimePopupMode = value;
            OnPropertyChanged(nameof(SchedulePeriodTimePopupMode));
        }
    }
}
