/*
 * Throws a new TException carrying the message whenever the supplied predicate returns true.
 */
namespace FenvoVex.MsalClient
{
    public static class Exception<TException> where TException : System.Exception, new()
    {
        public static void ThrowOn(Func<bool> predicate, string message = null)
        {
            if (predicate())
            {
                // Requires TException to have a constructor accepting one string.
                var exception = Activator.CreateInstance(typeof(TException), message) as TException;
                throw exception;
            }
        }
    }
}
