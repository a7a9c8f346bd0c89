using System.Runtime.InteropServices;

namespace RenraNix.AutoTracker
{
    /// <summary>
    /// Reads from Windows when the user last used the keyboard or the mouse.
    /// </summary>
    public static partial class WinIdleDetector
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [LibraryImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static partial bool GetLastInputInfo(ref LASTINPUTINFO lastInputInfo);

        /// <summary>
        /// The system tick count, in milliseconds, of the last input; 0 when it cannot be read.
        /// </summary>
        public static long GetLastInputTime()
        {
            return TryGetLastInputInfo(out var lastInputInfo) ? lastInputInfo.dwTime : 0;
        }

        /// <summary>
        /// Whole seconds since the last input, or int.MinValue when it cannot be read.
        /// </summary>
        public static int IdleTime()
        {
            if (!TryGetLastInputInfo(out var lastInputInfo))
            {
                return int.MinValue;
            }

            // Both are 32-bit tick counts, so the difference stays right when the count wraps.
            var idleMilliseconds = unchecked((uint)Environment.TickCount - lastInputInfo.dwTime);
            return (int)(idleMilliseconds / 1000);
        }

        private static bool TryGetLastInputInfo(out LASTINPUTINFO lastInputInfo)
        {
            lastInputInfo = new LASTINPUTINFO { cbSize = (uint)Marshal.SizeOf<LASTINPUTINFO>() };
            return GetLastInputInfo(ref lastInputInfo);
        }
    }
}
