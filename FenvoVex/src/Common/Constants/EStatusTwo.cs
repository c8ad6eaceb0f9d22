/*
 * Second status field with explicit values 0 to 2; UserTimer is the default.
 */
namespace FenvoVex.Common.Constants
{
	public enum EStatusTwo
	{
		UserTimer = 0,
		HomeAllDay = 1,
		OutAllDay = 2
	}
}
