/*
 * Declares kernel32 and winspool entry points for P/Invoke. The two profile calls read values from
 * an INI file by section and key. The Global calls lock, unlock and free movable memory handles.
 * DocumentProperties reads or changes a printer's DEVMODE.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Norroza.Interop
{
    /// <summary>
    /// Declarations of the Windows calls that the capture reader and the client make.
    /// </summary>
    public static class Win32Common
    {
        /// <summary>
        /// Returns the count of characters copied, not counting the ending null. nSize must match
        /// the capacity already set on lpReturnedString, and lpDefault is copied when the key is
        /// missing.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileStringA(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        [DllImport("kernel32", CharSet = CharSet.Ansi)]
        public static extern int GetPrivateProfileInt(string lpAppName, string lpKeyName, int nDefault, string lpFileName);

        [DllImport("kernel32")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32")]
        public static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32")]
        public static extern IntPtr GlobalFree(IntPtr hMem);

        [DllImport("winspool.drv", CharSet = CharSet.Auto)]
        public static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, string pDeviceName, IntPtr pDevModeOutput, ref IntPtr pDevModeInput, int fMode);
    }
}
