/*
 * Holds the text fields describing a zone: name, id, type, hub id, icon and icon colour. The same
 * rule runs in every setter. It does an ordinal comparison with the stored string and returns on a
 * match. On a mismatch it stores the value and passes the property's name to the inherited
 * OnPropertyChanged. Fields start as null, and no value is trimmed, parsed or validated here.
 */
namespace FenvoVex.Model;

using FenvoVex.Common.Validation;
using System;
using System.Diagnostics;

public class AddUpdateZoneRequest : ValidatableBase
{
    #region Private Members

    /// <summary>
    /// A string field stays null until its property is assigned.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string zoneName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string zoneId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string zoneType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string hubId;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string icon;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string iconColor;

    #endregion

    #region Properties

    public string ZoneName
    {
        get => zoneName;
        set
        {
            // Ordinal comparison is case-sensitive, so changing "Kitchen" to "kitchen" notifies,
            // while null over null does not.
            if (string.Equals(zoneName, value, StringComparison.Ordinal))
            {
                return;
            }

            zoneName = value;
            OnPropertyChanged(nameof(ZoneName));
        }
    }

    public string ZoneId
    {
        get => zoneId;
        set
        {
            // The id is compared character by character, with no trimming, so a trailing space
            // counts as a different id.
            if (string.Equals(zoneId, value, StringComparison.Ordinal))
            {
                return;
            }

            zoneId = value;
            OnPropertyChanged(nameof(ZoneId));
        }
    }

    public string ZoneType
    {
        get => zoneType;
        set
        {
            if (string.Equals(zoneType, value, StringComparison.Ordinal))
            {
                return;
            }

            zoneType = value;
            OnPropertyChanged(nameof(ZoneType));
        }
    }

    public string HubId
    {
        get => hubId;
        set
        {
            // Same ordinal rule as the other ids; two nulls match and skip the notification.
            if (string.Equals(hubId, value, StringComparison.Ordinal))
            {
                return;
            }

            hubId = value;
            OnPropertyChanged(nameof(HubId));
        }
    }

    public string Icon
    {
        get => icon;
        set
        {
            if (string.Equals(icon, value, StringComparison.Ordinal))
            {
                return;
            }

            icon = value;
            OnPropertyChanged(nameof(Icon));
        }
    }

    public string IconColor
    {
        get => iconColor;
        set
        {
            // No parsing or normalising is done, so only an exact character match skips the
            // update.
            if (string.Equals(iconColor, value, StringComparison.Ordinal))
            {
                return;
            }

            iconColor = value;
            OnPropertyChanged(nameof(IconColor));
        }
    }

    #endregion
}
