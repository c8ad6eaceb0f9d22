/*
 * Time picker purpose: one time, or the start or end of a range.
 */
namespace FenvoVex.Common.Constants
{
	public enum ETimePickerType
    {
		OneTime = 0,
		StartTime = 1,
		EndTime = 2
	}
}
