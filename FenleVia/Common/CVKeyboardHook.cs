using System.Windows.Forms;

namespace FenleVia.Common
{
    /// <summary>
    /// Ctrl+V copy helper for the toolbar. Start puts the findings on the clipboard; once the user
    /// pastes them with Ctrl+V, the conclusion takes their place for the next paste and the helper
    /// stops. The keyboard is hooked at the first Start, on the main window's (UI) thread.
    /// </summary>
    public class CVKeyboardHook
    {
        LowLevelKeyboardHook kbh = new LowLevelKeyboardHook();
        bool ctrlKeyPressed = false;
        bool pasted = false;
        // null while stopped
        string mDce = null;
        bool hooked = false;

        public CVKeyboardHook()
        {
            kbh.OnKeyPressed += Kbh_OnKeyPressed;
            kbh.OnKeyUnpressed += Kbh_OnKeyUnpressed;
        }

        public void Start(string dfe, string dce)
        {
            if (!hooked)
            {
                WindowManager.MainWindow.Invoke(new System.Action(kbh.HookKeyboard));
                hooked = true;
            }
            // As in JaltelioPacsProvider.SetReport; the toolbar's manual copy buttons switch it off.
            AppContext.IsAutoCopying = true;
            mDce = dce;
            pasted = false;
            SafeClipBoard.SetText(dfe);
        }

        public void Stop()
        {
            mDce = null;
            pasted = false;
        }

        void Kbh_OnKeyPressed(object sender, Keys e)
        {
            if (e == Keys.LControlKey || e == Keys.RControlKey)
            {
                ctrlKeyPressed = true;
            }
            else if (e == Keys.V && ctrlKeyPressed && mDce != null)
            {
                pasted = true;
            }
        }

        void Kbh_OnKeyUnpressed(object sender, Keys e)
        {
            if (e == Keys.LControlKey || e == Keys.RControlKey)
            {
                ctrlKeyPressed = false;
            }
            else if (e == Keys.V && pasted)
            {
                // The findings were pasted on key-down, so the conclusion is set only on release.
                if (AppContext.IsAutoCopying)
                {
                    SafeClipBoard.SetText(mDce);
                }
                Stop();
            }
        }
    }
}
