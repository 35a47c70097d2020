/*
 * Base for the app's borderless windows. It fills the client area with a light panel inset by 2
 * pixels, so the darker back colour shows as a frame. WndProc turns pointer positions near the
 * edges into resize hit-test codes and turns clicks on empty client area into title-bar drags, but
 * only while ManualResize holds. It also drops WM_ACTIVATE messages that arrive within a second of
 * the previous one. AppContext.Profile must be set before any derived form is built.
 */
using FenleVia.Common;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FenleVia
{
    public class BaseForm : Form
    {
        public const int WM_SYSCOMMAND = 0x112;
        public const int SC_MOVE = 0xF010;
        public const int HTCAPTION = 0x0002;

        /// <summary>
        /// These imports are used by derived forms, for example the logo drag in AgentWindow.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "ReleaseCapture")]
        public static extern bool ReleaseCapture();

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern bool SendMessage(nint hwnd, int wMsg, int wParam, int lParam);

        public SolidBrush titleBrush;

        public BaseForm()
        {
            this.DoubleBuffered = true;
            this.BackColor = ColorTranslator.FromHtml("#94A3B8");
            titleBrush = new SolidBrush(ColorTranslator.FromHtml("#e5f1ee"));
            // The brush lives as long as the form and is disposed with it.
            this.Disposed += (s, e) => titleBrush.Dispose();

            this.Paint += BaseForm_Paint;

            this.SizeChanged += BaseForm_SizeChanged;

              //显示最前
            this.TopMost = AppContext.Profile.IsTopMost;
        }

        private void BaseForm_SizeChanged(object sender, EventArgs e)
        {
            // Invalidating on resize repaints the inset panel at the new size instead of leaving
            // old edges.
            this.Invalidate();
        }
         
        private void BaseForm_Paint(object sender, PaintEventArgs e)
        {
            // With Width 600, the fill covers x from 2 to 597, and the back colour shows in the
            // 2-pixel margin.
            e.Graphics.FillRectangle(titleBrush, new Rectangle(2, 2, this.Width - 4, this.Height - 4));
        }
         
        #region 自绘边框 
        const int HTLEFT = 10;
        const int HTRIGHT = 11;
        const int HTTOP = 12;
        const int HTTOPLEFT = 13;
        const int HTTOPRIGHT = 14;
        const int HTBOTTOM = 15;
        const int HTBOTTOMLEFT = 16;
        const int HTBOTTOMRIGHT = 17;
        /// <summary>
        /// BORDER is the width, in client pixels, of the edge band that counts as a resize handle.
        /// </summary>
        const int BORDER = 3;
       
        public bool ManualResize
        {
            get { return FormBorderStyle == FormBorderStyle.None && WindowState == FormWindowState.Normal; }
        }
        #endregion
        DateTime dtLastActive;
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case 0x0006: //WM_ACTIVATE = 0x0006;
                    // The timestamp is refreshed even when a message is dropped, so activations
                    // that keep arriving less than a second apart are all swallowed.
                    TimeSpan ts = DateTime.Now - dtLastActive;
                    if (ts.TotalSeconds < 1)
                    {
                        dtLastActive = DateTime.Now;
                        return;
                    }
                    dtLastActive = DateTime.Now;
                    break;
                case 0x84: //WM_NCHITTEST
                    // The base call runs first to get the default hit-test result, and that result
                    // is replaced only inside the edge bands.
                    base.WndProc(ref m);

                    if (ManualResize)
                    {
                        // LParam packs screen x and y as signed 16-bit values. Casting to short
                        // keeps negative coordinates on monitors to the left of or above the
                        // primary one. With ClientSize 600x560, the point (598, 2) yields
                        // HTTOPRIGHT.
                        Point vPoint = new Point((short)((int)m.LParam & 0xFFFF),
                            (short)((int)m.LParam >> 16 & 0xFFFF));
                        vPoint = PointToClient(vPoint);
                        if (vPoint.X <= BORDER)
                            if (vPoint.Y <= BORDER)
                                m.Result = (IntPtr)HTTOPLEFT;
                            else if (vPoint.Y >= ClientSize.Height - BORDER)
                                m.Result = (IntPtr)HTBOTTOMLEFT;
                            else m.Result = (IntPtr)HTLEFT;
                        else if (vPoint.X >= ClientSize.Width - BORDER)
                            if (vPoint.Y <= BORDER)
                                m.Result = (IntPtr)HTTOPRIGHT;
                            else if (vPoint.Y >= ClientSize.Height - BORDER)
                                m.Result = (IntPtr)HTBOTTOMRIGHT;
                            else m.Result = (IntPtr)HTRIGHT;
                        else if (vPoint.Y <= BORDER)
                            m.Result = (IntPtr)HTTOP;
                        else if (vPoint.Y >= ClientSize.Height - BORDER)
                            m.Result = (IntPtr)HTBOTTOM;
                    }
                    // The method returns here because the base procedure has already handled this
                    // message.
                    return;

                case 0x201://WM_LBUTTONDOWN
                    if (ManualResize)
                    {
                        // Only clicks on the form's own client area arrive here, since child
                        // controls receive their own messages. Rewriting the click as a non-client
                        // caption press lets the default procedure start moving the window.
                        m.Msg = 0xA1;//WM_NCLBUTTONDOWN
                        m.LParam = IntPtr.Zero;
                        m.WParam = new IntPtr(HTCAPTION);
                    }
                    break;
            }


            base.WndProc(ref m);
        }
    }
}
