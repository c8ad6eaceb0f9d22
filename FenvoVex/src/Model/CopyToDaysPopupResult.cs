/*
 * Holds the day a schedule is copied from and the days it is copied to, raising a change notice
 * whenever either is replaced.
 */
using System;
using System.Collections.Generic;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

public class CopyToDaysPopupResult : ValidatableBase
{
    private List<short> _toDays;
    public List<short> ToDays 
    { 
        get => _toDays;
        set
        {
            // Compares references, so adding items to the same list raises no notice; only
            // assigning a different list does.
            if (object.Equals(_toDays, value))
                return;
            _toDays = value;
            OnPropertyChanged(nameof(ToDays));
        }
    }

    private short _fromDay;
    public short FromDay
    {
        get => _fromDay;
        set
        {
            if (_fromDay == value)
                return;
            _fromDay = value;
            OnPropertyChanged(nameof(FromDay));
        }
    }
}
