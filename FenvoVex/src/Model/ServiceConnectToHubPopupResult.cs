using FenvoVex.Common.Constants;

namespace FenvoVex.Model;

/// <summary>
/// Outcome of the service engineer's connect-to-hub popup. Hub is the hub the server gave control
/// of (null on error).
/// </summary>
public class ServiceConnectToHubPopupResult
{
    public EnableRemoteControlDialogResultCodes Result { get; set; }

    public Hub Hub { get; set; }
}
