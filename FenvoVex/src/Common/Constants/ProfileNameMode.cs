/*
 * Profile name entry mode: Rename 0, New 1.
 */
namespace FenvoVex.Common.Constants
{
	public enum ProfileNameMode
    {
		Rename = 0x0,
		New = 0x1
	}
}
