/*
 * Carries hub details with an ownership-takeover flag, a connection type, a retry count and an
 * optional hub to replace. Each setter returns early on an equal value, otherwise stores it and
 * passes the property name to OnPropertyChanged. Hub values compare through static Equals, while
 * the flag, count and enum compare with ==.
 */
namespace FenvoVex.Model;

using FenvoVex.Common.Validation;
using System.Diagnostics;

public class AddHubRequest : ValidatableBase
{
    #region Private Members

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Hub hubDetails;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool takeOwnershipFromCurrentPrimaryUser;

    /// <summary>
    /// The enum is written with its full namespace because this file has no using for
    /// FenvoVex.Common.Constants and the property below is also named ConnectionType.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FenvoVex.Common.Constants.ConnectionType connectionType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int retryCount;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Hub hubToReplace;

    #endregion

    #region Properties

    public Hub HubDetails
    {
        get => hubDetails;
        set
        {
            if (Equals(hubDetails, value))
            {
                return;
            }

            hubDetails = value;
            OnPropertyChanged(nameof(HubDetails));
        }
    }

    public bool TakeOwnershipFromCurrentPrimaryUser
    {
        get => takeOwnershipFromCurrentPrimaryUser;
        set
        {
            // The flag starts false, so only a switch to true, or back to false, notifies.
            if (takeOwnershipFromCurrentPrimaryUser == value)
            {
                return;
            }

            takeOwnershipFromCurrentPrimaryUser = value;
            OnPropertyChanged(nameof(TakeOwnershipFromCurrentPrimaryUser));
        }
    }

    public FenvoVex.Common.Constants.ConnectionType ConnectionType
    {
        get => connectionType;
        set
        {
            if (connectionType == value)
            {
                return;
            }

            connectionType = value;
            OnPropertyChanged(nameof(ConnectionType));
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

    public Hub HubToReplace
    {
        get => hubToReplace;
        set
        {
            // Setting null on a fresh instance does nothing, since static Equals treats two nulls
            // as equal.
            if (Equals(hubToReplace, value))
            {
                return;
            }

            hubToReplace = value;
            OnPropertyChanged(nameof(HubToReplace));
        }
    }

    #endregion
}
