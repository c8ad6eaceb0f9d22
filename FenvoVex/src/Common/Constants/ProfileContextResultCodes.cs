/*
 * Profile context menu choices with explicit values 0 to 3.
 */
namespace FenvoVex.Common.Constants
{
	public enum ProfileContextResultCodes
    {
		EditProfile = 0x0,
		ApplyProfileTo = 0x1,
		DeleteProfile = 0x2,
		RenameProfile = 0x3
	}
}
