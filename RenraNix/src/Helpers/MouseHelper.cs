using System.Runtime.InteropServices;
using System.Windows;

namespace RenraNix.Helpers
{
    public static class MouseHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetCursorPos(out POINT point);

        /// <summary>
        /// The cursor's screen position in device pixels. It reads no WPF state, so timer
        /// callbacks off the interface thread may call it.
        /// </summary>
        public static Point GetCursorPosition()
        {
            GetCursorPos(out var point);
            return new Point(point.X, point.Y);
        }
    }
}
