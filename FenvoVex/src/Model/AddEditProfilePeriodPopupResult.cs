/*
 * Carries the values chosen when adding or editing a heating profile period: start and end times,
 * a temperature, a day, the period being edited and a popup mode. Each public property wraps a
 * private field. Its setter returns early when the new value equals the stored one. Otherwise it
 * stores the value and passes the property's name to the inherited OnPropertyChanged. No property
 * checks ranges or relations, so an end time before the start time is kept as given.
 */
namespace FenvoVex.Model;

using FenvoVex.Common.Constants;
using FenvoVex.Common.Validation;
using System;
using System.Diagnostics;

public class AddEditProfilePeriodPopupResult : ValidatableBase
{
    #region Private Members

    /// <summary>
    /// Backing fields are hidden from debugger variable views, so each value shows up only once,
    /// through its property.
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
    private UserHeatingProfilePeriod selectedProfilePeriod;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ProfilePeriodTimePopupMode profilePeriodTimePopupMode;

    #endregion

    #region Properties

    public TimeSpan SelectedStartTime
    {
        get => selectedStartTime;
        set
        {
            // TimeSpan.Equals compares tick counts, so assigning 01:30 twice raises only one
            // notification; a new instance starts at TimeSpan.Zero, so a first assignment of 00:00
            // raises none.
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
            // Stored as a whole number with no bounds; setting 0 on a fresh object is a no-op
            // because the field already defaults to 0.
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
            if (selectedDay == value)
            {
                return;
            }

            selectedDay = value;
            OnPropertyChanged(nameof(SelectedDay));
        }
    }

    public UserHeatingProfilePeriod SelectedProfilePeriod
    {
        get => selectedProfilePeriod;
        set
        {
            // Static Equals treats two nulls or the same reference as equal and otherwise calls
            // the period's own Equals, so an equal but distinct instance leaves the old reference
            // in place.
            if (Equals(selectedProfilePeriod, value))
            {
                return;
            }

            selectedProfilePeriod = value;
            OnPropertyChanged(nameof(SelectedProfilePeriod));
        }
    }

    public ProfilePeriodTimePopupMode ProfilePeriodTimePopupMode
    {
        get => profilePeriodTimePopupMode;
        set
        {
            // Enum values compare by their underlying number, and the field starts at the enum's
            // zero value.
            if (profilePeriodTimePopupMode == value)
            {
                return;
            }

            profilePeriodTimePopupMode = value;
            OnPropertyChanged(nameof(ProfilePeriodTimePopupMode));
        }
    }

    #endregion
}
