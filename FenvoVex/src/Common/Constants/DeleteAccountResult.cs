/*
 * Account deletion outcome; value 2 names the case where only the B2C step succeeded.
 */
namespace FenvoVex.Common.Constants
{
    public enum DeleteAccountResult
    {
        Successfull = 0,
        DeleteFromB2CFailed = 1,
        DeleteFromDBFailedButB2CRemoved = 2
    }
}
