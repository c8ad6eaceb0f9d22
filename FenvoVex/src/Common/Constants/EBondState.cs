/*
 * Bonding progress 0 to 2; None, being 0, is the default.
 */
namespace FenvoVex.Common.Constants
{
	public enum EBondState
    {
		None,
		Bonding,
		Bonded
	}
}
