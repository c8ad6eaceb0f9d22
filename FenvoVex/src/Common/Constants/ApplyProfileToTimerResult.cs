/*
 * Outcome of applying a profile to a timer; Successful is 0, the default.
 */
namespace FenvoVex.Common.Constants
{
	public enum ApplyProfileToTimerResult
    {
		Successful = 0,
		ProfileDoesNotExist = 1,
		Error = 2
	}
}
