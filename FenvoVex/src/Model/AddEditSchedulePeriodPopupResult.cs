/*
 * Carries the values chosen when adding or editing a schedule period: start and end times, a
 * temperature, a day, the Period being edited and a popup mode. Every setter compares the new
 * value with its field and returns when they match. On a change it stores the value and names the
 * property to OnPropertyChanged, so a repeated assignment raises nothing. Times, temperature and
 * day are accepted without any range or ordering check.
 */
namespace FenvoVex.Model;

using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using System;
using System.Diagnostics;

public class AddEditSchedulePeriodPopupResult : ValidatableBase
{
    #region Private Members

    /// <summary>
    /// Hidden from debugger displays so that inspection goes through the property rather than its
    /// field.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TimeSpan selectedStartTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TimeSpan selectedEndTime;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int selectedTemperature;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private short selectedDay;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Period selectedSchedulePeriod;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SchedulePeriodTimePopupMode schedulePeriodTimePopupMode;

    #endregion

    #region Properties

    public TimeSpan SelectedStartTime
    {
        get => selectedStartTime;
        set
        {
            // Equal tick counts count as no change; 08:00 set over 08:00 stops here without
            // notifying.
            if (TimeSpan.Equals(selectedStartTime, value))
            {
                return;
            }

            selectedStartTime = value;
            OnPropertyChanged(nameof(SelectedStartTime));
        }
    }

    public TimeSpan SelectedEndTime
    {
        get => selectedEndTime;
        set
        {
            if (TimeSpan.Equals(selectedEndTime, value))
            {
                return;
            }

            selectedEndTime = value;
            OnPropertyChanged(nameof(SelectedEndTime));
        }
    }

    public int SelectedTemperature
    {
        get => selectedTemperature;
        set
        {
            // Any int is accepted, negatives included; only a change from the stored number
            // notifies.
            if (selectedTemperature == value)
            {
                return;
            }

            selectedTemperature = value;
            OnPropertyChanged(nameof(SelectedTemperature));
        }
    }

    public short SelectedDay
    {
        get => selectedDay;
        set
        {
            // The day is stored as a short with no range check, and it starts at 0, so assigning 0
            // first raises nothing.
            if (selectedDay == value)
            {
                return;
            }

            selectedDay = value;
            OnPropertyChanged(nameof(SelectedDay));
        }
    }

    public Period SelectedSchedulePeriod
    {
        get => selectedSchedulePeriod;
        set
        {
            // Two nulls, or the same reference, match here; otherwise the Period's Equals decides
            // whether the value is replaced.
            if (Equals(selectedSchedulePeriod, value))
            {
                return;
            }

            selectedSchedulePeriod = value;
            OnPropertyChanged(nameof(SelectedSchedulePeriod));
        }
    }

    public SchedulePeriodTimePopupMode SchedulePeriodTimePopupMode
    {
        get => schedulePeriodTimePopupMode;
        set
        {
            // The mode field starts at the enum's zero value, so assigning that member first does
            // not notify.
            if (schedulePeriodTimePopupMode == value)
            {
                return;
            }

            schedulePeriodTimePopupMode = value;
            OnPropertyChanged(nameof(SchedulePeriodTimePopupMode));
        }
    }

    #endregion
}
