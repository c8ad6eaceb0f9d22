/*
 * Error extent over a zone: none, partial or all, numbered 0 to 2.
 */
namespace FenvoVex.Common.Constants
{
	public enum ZoneError
    {
		None,
		Partial,
		All
	}
}
