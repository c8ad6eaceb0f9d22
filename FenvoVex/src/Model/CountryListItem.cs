/*
 * Bindable country entry with a code, a required name, a display name and a selection flag, each
 * setter raising a change notice only when the value differs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using FenvoVex.Common.Validation;

namespace FenvoVex.Model;

public class CountryListItem : ValidatableBase
{
    private string _code;
    public string Code
    {
        get => _code;
        set
        {
            // The two-argument string.Equals is ordinal and case-sensitive, so "gb" replacing "GB"
            // counts as a change.
            if (string.Equals(_code, value))
                return;
            _code = value;
            OnPropertyChanged(nameof(Code));
        }
    }

    private string _name;
    [Required]
    public string Name
    {
        get => _name;
        set
        {
            if (string.Equals(_name, value))
                return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    private string _displayName;
    public string DisplayName
    {
        get => _displayName;
        set
        {
            if (string.Equals(_displayName, value))
                return;
            _displayName = value;
            // TrimmedDisplayName is computed from DisplayName, so its notice goes out along with
            // DisplayName's to keep bound views in step.
            OnPropertyChanged(nameof(TrimmedDisplayName));
            OnPropertyChanged(nameof(DisplayName));
        }
    }

    private bool _selected;
    public bool Selected
    {
        get => _selected;
        set
        {
            if (_selected == value)
                return;
            _selected = value;
            OnPropertyChanged(nameof(Selected));
        }
    }

    /// <summary>
    /// Returns DisplayName as is, with no trimming applied by this getter.
    /// </summary>
    public string TrimmedDisplayName
    {
        get
        {
            return DisplayName;
        }
    }
}
