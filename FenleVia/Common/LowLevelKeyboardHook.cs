using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenleVia.Common
{
    /// <summary>
    /// Global keyboard hook (WH_KEYBOARD_LL). The events are raised on the thread that called
    /// HookKeyboard, which needs a message loop.
    /// </summary>
    public class LowLevelKeyboardHook
    {
        const int WH_KEYBOARD_LL = 13;
        const int WM_KEYDOWN = 0x0100;
        const int WM_KEYUP = 0x0101;
        const int WM_SYSKEYDOWN = 0x0104;
        const int WM_SYSKEYUP = 0x0105;

        delegate IntPtr LowLevelKeyboardProc(int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll", SetLastError = true)]
        static extern IntPtr SetWindowsHookEx(int idHook, LowLevelKeyboardProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr GetModuleHandle(string lpModuleName);

        public event EventHandler<Keys> OnKeyPressed;
        public event EventHandler<Keys> OnKeyUnpressed;

        // Kept in a field so the delegate handed to Windows is not collected.
        LowLevelKeyboardProc proc;
        IntPtr hookId = IntPtr.Zero;

        public void HookKeyboard()
        {
            proc = HookCallback;
            hookId = SetWindowsHookEx(WH_KEYBOARD_LL, proc, GetModuleHandle(Process.GetCurrentProcess().MainModule.ModuleName), 0);
        }

        IntPtr HookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                // lParam points to a KBDLLHOOKSTRUCT, whose first field is the virtual-key code.
                var key = (Keys)Marshal.ReadInt32(lParam);
                var msg = wParam.ToInt32();
                if (msg == WM_KEYDOWN || msg == WM_SYSKEYDOWN)
                {
                    OnKeyPressed?.Invoke(this, key);
                }
                else if (msg == WM_KEYUP || msg == WM_SYSKEYUP)
                {
                    OnKeyUnpressed?.Invoke(this, key);
                }
            }
            return CallNextHookEx(hookId, nCode, wParam, lParam);
        }
    }
}
