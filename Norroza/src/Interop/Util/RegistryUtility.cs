using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace Norroza.Interop.Util
{
    /// <summary>
    /// Handle-based access to HKEY_LOCAL_MACHINE's 64-bit view, which a 32-bit process cannot
    /// reach through RegistryKey. Every handle returned here must be closed with RegCloseKey; a
    /// failed call throws Win32Exception.
    /// </summary>
    public static class RegistryUtility
    {
        private static readonly UIntPtr HKEY_LOCAL_MACHINE = unchecked((nuint)(nint)(int)0x80000002);
        private const int KEY_ALL_ACCESS = 0xF003F;
        private const int KEY_WOW64_64KEY = 0x0100;

        /// <summary>
        /// Opens a key under HKEY_LOCAL_MACHINE, such as "Software".
        /// </summary>
        public static UIntPtr RegGetKeyHandle(string subKey)
        {
            UIntPtr handle;
            Check(RegOpenKeyExA(HKEY_LOCAL_MACHINE, subKey, 0, KEY_ALL_ACCESS | KEY_WOW64_64KEY, out handle));
            return handle;
        }

        /// <summary>
        /// Opens the subkey, or creates it if it is missing.
        /// </summary>
        public static UIntPtr RegCreateSubKeyHandle(UIntPtr key, string subKey)
        {
            UIntPtr handle;
            int disposition;
            Check(RegCreateKeyExA(key, subKey, 0, null, 0, KEY_ALL_ACCESS | KEY_WOW64_64KEY, IntPtr.Zero, out handle, out disposition));
            return handle;
        }

        public static void RegSetKeyValue(UIntPtr key, string name, int value, RegistryValueKind kind)
        {
            byte[] data = BitConverter.GetBytes(value);
            Check(RegSetValueExA(key, name, 0, (int)kind, data, data.Length));
        }

        public static void RegSetKeyValue(UIntPtr key, string name, string value, RegistryValueKind kind)
        {
            byte[] data = Encoding.Default.GetBytes(value + "\0");
            Check(RegSetValueExA(key, name, 0, (int)kind, data, data.Length));
        }

        public static void RegCloseKey(UIntPtr key)
        {
            Check(NativeRegCloseKey(key));
        }

        /// <summary>
        /// Deletes a subkey that has no subkeys of its own, with its values.
        /// </summary>
        public static void RegDeleteSubKey(UIntPtr key, string subKey)
        {
            Check(RegDeleteKeyExA(key, subKey, KEY_WOW64_64KEY, 0));
        }

        private static void Check(int error)
        {
            if (error != 0)
            {
                throw new Win32Exception(error);
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int RegOpenKeyExA(UIntPtr hKey, string lpSubKey, int ulOptions, int samDesired, out UIntPtr phkResult);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int RegCreateKeyExA(UIntPtr hKey, string lpSubKey, int reserved, string lpClass, int dwOptions, int samDesired, IntPtr lpSecurityAttributes, out UIntPtr phkResult, out int lpdwDisposition);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int RegSetValueExA(UIntPtr hKey, string lpValueName, int reserved, int dwType, byte[] lpData, int cbData);

        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey")]
        private static extern int NativeRegCloseKey(UIntPtr hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Ansi)]
        private static extern int RegDeleteKeyExA(UIntPtr hKey, string lpSubKey, int samDesired, int reserved);
    }
}
