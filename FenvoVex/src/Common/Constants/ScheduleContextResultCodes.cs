/*
 * Schedule context menu choices: Edit 0, CopyScheduleTo 1.
 */
namespace FenvoVex.Common.Constants
{
	public enum ScheduleContextResultCodes
    {
		Edit = 0x0,
		CopyScheduleTo = 0x1
	}
}
