// Stand-in for Syncfusion.Licensing (not served here): every key is refused; controls keep working and say once that they are unlicensed.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        private static int noticeWritten;

        /// <summary>Always false: the stand-in knows no valid key.</summary>
        public static bool IsLicensed => false;

        /// <summary>True once a key was offered (and refused).</summary>
        public static bool KeyRefused { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            KeyRefused = true;
        }

        /// <summary>Called by every control when it is created; the first call writes the notice to stderr.</summary>
        public static bool ValidateLicense()
        {
            if (Interlocked.Exchange(ref noticeWritten, 1) == 0)
            {
                Console.Error.WriteLine("Syncfusion stand-in: no valid licence; controls work unlicensed.");
            }
            return IsLicensed;
        }
    }
}
