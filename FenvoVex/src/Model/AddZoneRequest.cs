/*
 * Wraps an AddUpdateZoneRequest with a retry count on a ValidatableBase. The details are held by
 * reference, so edits to the inner object's own properties notify on that object rather than
 * through ZoneDetails.
 */
namespace FenvoVex.Model;

using FenvoVex.Common.Validation;
using System.Diagnostics;

public class AddZoneRequest : ValidatableBase
{
    #region Private Members

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private AddUpdateZoneRequest zoneDetails;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int retryCount;

    #endregion

    #region Properties

    public AddUpdateZoneRequest ZoneDetails
    {
        get => zoneDetails;
        set
        {
            // Reassigning the same instance is skipped, and replacing null with null raises
            // nothing.
            if (Equals(zoneDetails, value))
            {
                return;
            }

            zoneDetails = value;
            OnPropertyChanged(nameof(ZoneDetails));
        }
    }

    public int RetryCount
    {
        get => retryCount;
        set
        {
            if (retryCount == value)
            {
                return;
            }

            retryCount = value;
            OnPropertyChanged(nameof(RetryCount));
        }
    }

    #endregion
}
