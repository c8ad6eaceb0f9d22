/*
 * Returns the root-owner window of the current process's console through the Win32
 * GetConsoleWindow and GetAncestor calls.
 */
using System.Runtime.InteropServices;

namespace FenvoVex.MsalClient
{
    public static class WindowsHelper
    {
        private enum GetAncestorFlags
        {
            GetParent = 1,
            GetRoot = 2,
            /// <summary>
            /// GetRootOwner walks up through both parent and owner windows to the top-level window.
            /// </summary>
            GetRootOwner = 3
        }

        [DllImport("user32.dll", ExactSpelling = true)]
        private static extern IntPtr GetAncestor(IntPtr hwnd, GetAncestorFlags flags);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        public static IntPtr GetConsoleOrTerminalWindow()
        {
            // This handle is zero when the process has no console attached.
            IntPtr consoleHandle = GetConsoleWindow();
            IntPtr handle = GetAncestor(consoleHandle, GetAncestorFlags.GetRootOwner);

            return handle;
        }
    }
}
