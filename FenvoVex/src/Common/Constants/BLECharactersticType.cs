/*
 * Value type tags numbered by declaration order, not by width, so Uint16 is 2.
 */
namespace FenvoVex.Common.Constants
{
	public enum BLECharactersticType
    {		
		Uint8,
		Uint32,
		Uint16,
		Utf8S32,
		Boolean		
	}
}
