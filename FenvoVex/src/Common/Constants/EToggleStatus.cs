/*
 * Toggle states; Unknown takes 0, so Inactive is 2, not 0.
 */
namespace FenvoVex.Common.Constants
{
    public enum EToggleStatus
    {
        Unknown = 0,
        Active = 1,
        Inactive = 2
    }
}
