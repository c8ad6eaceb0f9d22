/*
 * Landing screen connection states with explicit values; Unknown is 0 and the default.
 */
namespace FenvoVex.Common.Constants
{
	public enum ELandingConnectionStatus
	{
		Unknown = 0,
		Connecting=1,
        Connected=2,
        NotConnected=3
	}
}
