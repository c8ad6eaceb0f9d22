/*
 * Pairs a user heating profile with a retry count as change-notifying properties on a
 * ValidatableBase. A setter stores a value only when it differs from the current one, then reports
 * the property's name through OnPropertyChanged.
 */
namespace FenvoVex.Model;

using FenvoVex.Common.Validation;
using System.Diagnostics;

public class AddEditProfileRequest : ValidatableBase
{
    #region Private Members

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private UserHeatingProfile userHeatingProfile;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int retryCount;

    #endregion

    #region Properties

    public UserHeatingProfile UserHeatingProfile
    {
        get => userHeatingProfile;
        set
        {
            // A distinct instance that the profile's Equals reports as equal is ignored, so the
            // stored reference stays the older object.
            if (Equals(userHeatingProfile, value))
            {
                return;
            }

            userHeatingProfile = value;
            OnPropertyChanged(nameof(UserHeatingProfile));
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
