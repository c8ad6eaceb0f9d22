/*
 * Test state; WaitingTest is 0 and the default, Passed 1, Failed 2.
 */
namespace FenvoVex.Common.Constants
{
	public enum TestResult
    {
		WaitingTest = 0,
		Passed = 1,
		Failed = 2
	}
}
