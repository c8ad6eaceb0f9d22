/*
 * User account state; Blocked is 0, so it is the default value.
 */
namespace FenvoVex.Common.Constants
{
    public enum UserStatus
    {
        Blocked = 0x0,
        Active = 0x1,
        Deleted = 0x2
    }
}
