using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Garlelio.Shared.Model;
using RenraNix.Extensions;

namespace RenraNix.Helpers
{
    /// <summary>
    /// A system-wide hot key for one shortcut. Windows posts WM_HOTKEY to the thread that
    /// registered it, so it is registered on the application's dispatcher, whatever thread calls
    /// it, and runs the handler there.
    /// </summary>
    public class HotKey : IDisposable
    {
        private const int WM_HOTKEY = 0x0312;

        private static int _lastId;

        private readonly int _id;
        private readonly Action<HotKey> _handlerAction;
        private bool _isRegistered;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hwnd, int id, uint modifiers, uint virtualKey);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hwnd, int id);

        public HotKey(ShortcutModel shortcut, Action<HotKey> handlerAction, bool register = true)
        {
            Shortcut = shortcut;
            _handlerAction = handlerAction;
            _id = Interlocked.Increment(ref _lastId);

            if (register)
            {
                Register();
            }
        }

        public ShortcutModel Shortcut { get; }

        /// <summary>
        /// Registers the shortcut's current text; false when it has no key or Windows refuses it,
        /// for example because another program holds the same combination.
        /// </summary>
        public bool Register() => App.DispatcherWrapper.Invoke(Application.Current, RegisterOnInterfaceThread);

        public void Unregister() => App.DispatcherWrapper.Invoke(Application.Current, UnregisterOnInterfaceThread);

        private bool RegisterOnInterfaceThread()
        {
            if (_isRegistered)
            {
                return true;
            }

            if (!Shortcut.TryParseShortcut(out var key, out var keyModifier) || key == Key.None)
            {
                return false;
            }

            // KeyModifier's flags have the values of the Windows modifier flags.
            _isRegistered = RegisterHotKey(IntPtr.Zero, _id, (uint)keyModifier, (uint)KeyInterop.VirtualKeyFromKey(key));
            if (_isRegistered)
            {
                ComponentDispatcher.ThreadFilterMessage += ComponentDispatcher_ThreadFilterMessage;
            }

            return _isRegistered;
        }

        private void UnregisterOnInterfaceThread()
        {
            if (!_isRegistered)
            {
                return;
            }

            ComponentDispatcher.ThreadFilterMessage -= ComponentDispatcher_ThreadFilterMessage;
            UnregisterHotKey(IntPtr.Zero, _id);
            _isRegistered = false;
        }

        public void Dispose()
        {
            Unregister();
        }

        private void ComponentDispatcher_ThreadFilterMessage(ref MSG msg, ref bool handled)
        {
            if (handled || msg.message != WM_HOTKEY || (int)msg.wParam != _id)
            {
                return;
            }

            _handlerAction?.Invoke(this);
            handled = true;
        }
    }
}
