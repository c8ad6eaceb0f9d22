/*
 * Network connection service UUID, in the same base form as its characteristics.
 */
namespace FenvoVex.Common.Constants
{
    public static class EBLEService
    {
        public const string ServiceNetworkConnection = "00005000-0000-1000-8000-00805F9B34FB";
    }
}
