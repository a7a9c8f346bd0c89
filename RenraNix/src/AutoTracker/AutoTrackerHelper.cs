using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Garlelio.Shared.Model;

namespace RenraNix.AutoTracker
{
    /// <summary>
    /// Reads title, program, name and icon of the window the auto tracker looks at.
    /// </summary>
    public static partial class AutoTrackerHelper
    {
        private const uint WM_GETICON = 0x007F;
        private const int ICON_BIG = 1;
        private const int GCLP_HICON = -14;
        private const uint SMTO_ABORTIFHUNG = 0x0002;
        private const uint ICON_MESSAGE_TIMEOUT_MILLISECONDS = 100;

        [LibraryImport("user32.dll", EntryPoint = "GetWindowTextLengthW")]
        private static partial int GetWindowTextLength(nint hWnd);

        [LibraryImport("user32.dll", EntryPoint = "GetWindowTextW")]
        private static unsafe partial int GetWindowText(nint hWnd, char* text, int maxCount);

        [LibraryImport("user32.dll", EntryPoint = "SendMessageTimeoutW")]
        private static partial nint SendMessageTimeout(nint hWnd, uint msg, nint wParam, nint lParam, uint flags, uint timeout, out nint result);

        [LibraryImport("user32.dll", EntryPoint = "GetClassLongPtrW")]
        private static partial nint GetClassLongPtr(nint hWnd, int index);

        public static string GetActiveWindowTitle(nint handle)
        {
            var length = GetWindowTextLength(handle);
            if (length <= 0)
            {
                return string.Empty;
            }

            var buffer = new char[length + 1];
            unsafe
            {
                fixed (char* text = buffer)
                {
                    length = GetWindowText(handle, text, buffer.Length);
                }
            }

            return new string(buffer, 0, length);
        }

        /// <summary>
        /// The window's icon as PNG; empty when the window has none. A window that does not answer
        /// within a moment counts as having none.
        /// </summary>
        public static byte[] GetAppIcon(nint handle)
        {
            SendMessageTimeout(handle, WM_GETICON, ICON_BIG, 0, SMTO_ABORTIFHUNG, ICON_MESSAGE_TIMEOUT_MILLISECONDS, out var iconHandle);
            if (iconHandle == 0)
            {
                iconHandle = GetClassLongPtr(handle, GCLP_HICON);
            }

            if (iconHandle == 0)
            {
                return Array.Empty<byte>();
            }

            var icon = Imaging.CreateBitmapSourceFromHIcon(iconHandle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(icon));

            using var stream = new MemoryStream();
            encoder.Save(stream);
            return stream.ToArray();
        }

        /// <summary>
        /// The program's description from its file, else the process name, else the window title.
        /// </summary>
        public static string GetCurrentAppName(AutoTrackerModel autoTrackerModel, uint processId)
        {
            if (!string.IsNullOrWhiteSpace(autoTrackerModel.AppExePath))
            {
                var description = FileVersionInfo.GetVersionInfo(autoTrackerModel.AppExePath).FileDescription;
                if (!string.IsNullOrWhiteSpace(description))
                {
                    return description;
                }
            }

            try
            {
                using var process = Process.GetProcessById((int)processId);
                return process.ProcessName;
            }
            catch (ArgumentException)
            {
                // The process has ended since the window was read.
                return autoTrackerModel.AppTitle;
            }
        }

        /// <summary>
        /// The path of the process's program; empty when it cannot be read, e.g. for a process
        /// that runs with higher rights or has ended.
        /// </summary>
        public static string GetExePath(uint processId)
        {
            try
            {
                using var process = Process.GetProcessById((int)processId);
                return process.MainModule?.FileName ?? string.Empty;
            }
            catch (Exception ex) when (ex is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
            {
                return string.Empty;
            }
        }

        public static BrowserUrlReader GetUrlReader(BrowserType browser)
        {
            return new BrowserUrlReader(browser);
        }
    }
}
