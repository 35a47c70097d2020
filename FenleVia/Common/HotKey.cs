using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenleVia
{
    /// <summary>
    /// A system-wide hotkey registered on a form. The form's WndProc passes WM_HOTKEY to
    /// HotKeyHookForWinForm, which raises OnHotKey of the hotkey whose id is in wParam.
    /// </summary>
    public class HotKey
    {
        [Flags]
        public enum KeyFlags
        {
            MOD_None = 0x0,
            MOD_ALT = 0x1,
            MOD_CONTROL = 0x2,
            MOD_SHIFT = 0x4
        }

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool RegisterHotKey(IntPtr hWnd, int id, KeyFlags fsModifiers, Keys vk);

        [DllImport("user32.dll")]
        static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        static Dictionary<int, HotKey> hotKeys = new Dictionary<int, HotKey>();
        static int lastId = 0;

        IntPtr handle;
        int id;

        public event Action OnHotKey;

        public HotKey(Form form, KeyFlags keyFlags, Keys key)
        {
            handle = form.Handle;
            id = ++lastId;
            // Fails when another program already holds the same combination.
            if (!RegisterHotKey(handle, id, keyFlags, key))
            {
                throw new Exception("RegisterHotKey failed: " + Marshal.GetLastWin32Error());
            }
            hotKeys.Add(id, this);
        }

        public void Close()
        {
            hotKeys.Remove(id);
            UnregisterHotKey(handle, id);
        }

        public static void HotKeyHookForWinForm(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            if (hotKeys.TryGetValue(wParam.ToInt32(), out var hotKey))
            {
                hotKey.OnHotKey?.Invoke();
            }
        }
    }
}
