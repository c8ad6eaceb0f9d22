/*
 * Profile details page opened to add, 0, or edit, 1.
 */
namespace FenvoVex.Common.Constants
{
    public enum ProfileDetailsPageMode
    {
        AddProfile = 0x0,
        EditProfile = 0x1
    }
}
