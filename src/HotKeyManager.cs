/*
 * Registers system-wide keyboard shortcuts against a WPF window's native handle and raises
 * HotKeyPressed with a shortcut's id when Windows reports it. The constructor hooks the window's
 * message loop. Register hands out increasing ids starting at 9001. Dispose unregisters every id
 * from 9001 up to the last one handed out, then removes the hook.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Input;

namespace Dradetix
{
    public class HotKeyManager : IDisposable
    {
        private readonly IntPtr _hwnd;
        private readonly HwndSource _source;
        /// <summary>
        /// Last id handed out. Register pre-increments, so the first id is 9001, and Dispose walks
        /// 9001 up to this value.
        /// </summary>
        private int _currentId = 9000;

        public event Action<int>? HotKeyPressed;

        public const uint MOD_ALT = 0x0001;
        public const uint MOD_CONTROL = 0x0002;
        public const uint MOD_SHIFT = 0x0004;
        public const uint MOD_WIN = 0x0008;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        public HotKeyManager(Window window)
        {
            // EnsureHandle creates the native window if it does not exist yet, so shortcuts can be
            // registered before the window is shown.
            _hwnd = new WindowInteropHelper(window).EnsureHandle();
            _source = HwndSource.FromHwnd(_hwnd);
            _source.AddHook(HwndHook);
        }

        public int Register(uint modifiers, Key key)
        {
            // The id is used up even when registration fails, so ids stay unique and Dispose also
            // tries to unregister the failed ones.
            int id = ++_currentId;
            uint virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            // 0 when another program already holds the combination
            return RegisterHotKey(_hwnd, id, modifiers, virtualKey) ? id : 0;
        }

        private IntPtr HwndHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_HOTKEY = 0x0312;
            if (msg == WM_HOTKEY)
            {
                // For WM_HOTKEY, wParam carries the id that was passed to RegisterHotKey.
                int id = wParam.ToInt32();
                HotKeyPressed?.Invoke(id);
                handled = true;
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            for (int i = 9000 + 1; i <= _currentId; i++)
            {
                UnregisterHotKey(_hwnd, i);
            }
            _source.RemoveHook(HwndHook);
        }
    }
}
