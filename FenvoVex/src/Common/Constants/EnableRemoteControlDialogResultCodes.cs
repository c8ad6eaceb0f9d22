/*
 * Dialog outcome by declaration order: OK 0, Error 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum EnableRemoteControlDialogResultCodes
    {
        OK,
        Error
    }
}
