/*
 * Shows two known lines of text in a topmost borderless 640x200 window on its own message-loop
 * thread. Because the form is static, the window is created once per process. Xdotool runs mouse
 * and key actions and waits for each to finish.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    /// <summary>Shows text in a window at a known place on the (Xvfb) screen, and drives the mouse with xdotool.</summary>
    public static class Screen
    {
        /// <summary>
        /// The same rectangle the OCR tests send as rect=0,0,640,200.
        /// </summary>
        public static readonly Rectangle TextArea = new Rectangle(0, 0, 640, 200);
        static Form form;

        public static void ShowText()
        {
            if (form != null) return;
            var shown = new ManualResetEvent(false);
            // The form runs its own loop on this thread so it keeps painting while test threads
            // block. As a background thread it does not keep the process alive.
            var thread = new Thread(() =>
            {
                form = new Form
                {
                    FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual,
                    Bounds = TextArea, BackColor = Color.White, TopMost = true,
                };
                form.Paint += (s, e) =>
                {
                    using var font = new Font(FontFamily.GenericSansSerif, 28);
                    e.Graphics.DrawString("HELLO WORLD", font, Brushes.Black, 20, 20);
                    // The two lines are 90 pixels apart, so OCR reads them as separate lines.
                    e.Graphics.DrawString("OCR 2026", font, Brushes.Black, 20, 110);
                };
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            // Waits up to 10 seconds for Shown, then a further second for the first paint; the
            // wait result is not checked.
            shown.WaitOne(10000);
            Thread.Sleep(1000);
        }

        public static void Xdotool(string args)
        {
            using var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false });
            p.WaitForExit();
        }
    }
}
