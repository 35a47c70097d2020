using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FenleVia.Common
{
    public class Win32
    {
        /// <summary>
        /// Insert-after handles for SetWindowPos: TOPMOST puts the window above all non-topmost
        /// windows.
        /// </summary>
        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        /// <summary>
        /// Drops the window back behind topmost windows.
        /// </summary>
        public static readonly IntPtr HWND_NOTOPMOST = new IntPtr(-2);
        /// <summary>
        /// With NOSIZE and NOMOVE, X, Y, cx and cy are ignored and only the z-order changes.
        /// </summary>
        public const uint SWP_NOSIZE = 0x0001;
        public const uint SWP_NOMOVE = 0x0002;

        // The string given to EnumWindows comes back to every callback as lParam.
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate bool EnumWindowsProc(IntPtr hWnd, string lParam);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// nint keeps pointer-sized parameters correct in both 32- and 64-bit processes.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern nint SendMessage(nint hWnd, int Msg, nint wParam, string lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, string lParam);

        /// <summary>
        /// nMaxCount includes the terminating null, so text longer than capacity minus one is
        /// truncated.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);
    }
}
