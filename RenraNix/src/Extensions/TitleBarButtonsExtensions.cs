/*
 * Changes native behavior of a WPF window through its window handle. A message hook blocks moving,
 * the WS_MAXIMIZEBOX style bit is set or cleared, and a WindowChrome with zero caption height
 * removes the title bar. The handle-based methods need the native window, which WPF creates when
 * the window is first shown.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace RenraNix.Extensions;

public static class TitleBarButtonsExtensions
{
    private const int GWL_STYLE = -16;
    private const int WS_MAXIMIZEBOX = 0x10000;
    private const int WM_SYSCOMMAND = 0x112;
    private const int SC_MOVE = 0xf010;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(nint hwnd, int index);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(nint hwnd, int index, int value);

    /// <summary>
    /// Adds WndProc as a hook on the window's HwndSource. When no source is found the call does
    /// nothing.
    /// </summary>
    internal static void DisableWindowMoving(this Window window)
    {
        var windowInteropHelper = new WindowInteropHelper(window);
        var hWndSource = HwndSource.FromHwnd(windowInteropHelper.Handle);
        hWndSource?.AddHook(WndProc);
    }

    /// <summary>
    /// Reads the style with GWL_STYLE and writes it back with only the maximize-box bit changed,
    /// leaving every other style bit as it was.
    /// </summary>
    internal static void EnableDisableMaximizeFunctionality(this Window window, bool enable)
    {
        var hwnd = new WindowInteropHelper(window).Handle;
        var trackClockValue = GetWindowLong(hwnd, GWL_STYLE);

        if(enable)
        {
            SetWindowLong(hwnd, GWL_STYLE, trackClockValue | WS_MAXIMIZEBOX);
        }
        else
        {
            SetWindowLong(hwnd, GWL_STYLE, trackClockValue & ~WS_MAXIMIZEBOX);
        }
    }

    internal static void HideTitleBar(this Window window)
    {
        // A caption height of zero leaves no area that drags the window. The glass frame is 1 when
        // desktop composition is enabled, else 0.
        WindowChrome.SetWindowChrome(window, new WindowChrome
        {
            GlassFrameThickness = new Thickness(SystemParameters.IsGlassEnabled ? 1 : 0),
            CaptionHeight = 0,
            UseAeroCaptionButtons = false, /*This is the important aspect, it makes the Aero(Minimize,Close) buttons disappear*/
        });
    }

    /// <summary>
    /// The low four bits of wParam are masked off because the system uses them internally. Every
    /// SC_MOVE variant, whether from the system menu, the keyboard or a caption drag, is therefore
    /// marked handled and skips default processing.
    /// </summary>
    private static nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg == WM_SYSCOMMAND && (wParam.ToInt32() & 0xfff0) == SC_MOVE)
        {
            handled = true;
        }

        return nint.Zero;
    }
}
