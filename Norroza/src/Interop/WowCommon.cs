using System;

namespace Norroza.Interop
{
    /// <summary>
    /// Tells a 64-bit Windows apart from a 32-bit one, whatever the bitness of this process.
    /// </summary>
    public static class WowCommon
    {
        public static bool Is64BitOperatingSystem
        {
            get { return Environment.Is64BitOperatingSystem; }
        }
    }
}
