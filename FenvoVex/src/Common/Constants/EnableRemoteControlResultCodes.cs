/*
 * Remote control enabling outcome; OK is 0, other values name rejection reasons.
 */
namespace FenvoVex.Common.Constants
{
    public enum EnableRemoteControlResultCodes
    {
        OK = 0x0,
        InvalidUserType = 0x1,
        Unauthorised = 0x2,
        HubUserDoesNotExist = 0x3
    }
}
