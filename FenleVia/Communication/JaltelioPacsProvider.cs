/*
 * Delivers the two text parts of a report to the user through the clipboard, and reads or writes
 * other windows' controls through UI Automation. SetReport parses a JSON string, puts the indented
 * dfe text on the clipboard from an STA thread and arms a small state machine held in txtIndex.
 * The global keyboard hook set up in the constructor watches left Ctrl plus V, and at the second
 * such combo it swaps the clipboard to the stored dce text. GetElement walks the automation tree
 * by a list of child indexes for GetText and SetText, and ClipboardAsync reads the clipboard on a
 * blocking STA thread.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenleVia.Common;
using FenleVia.ICommunication;
using FenleVia.Model;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Security.Cryptography;
using System.Windows.Automation;
using System.Windows.Forms;

namespace FenleVia.Communication
{
    public class JaltelioPacsProvider : DataProviderBase
    {
        /// <summary>
        /// Window message code passed to Win32.SendMessage so that SetText replaces a native
        /// control's whole text.
        /// </summary>
        private const int WM_SETTEXT = 0xC;
        /// <summary>
        /// 左 ctrl 键是否被按下
        /// </summary>
        bool lctrlKeyPressed = false;
        /// <summary>
        /// V 键是否被按下
        /// </summary>
        bool vKeyPressed = false;

        /// <summary>
        /// Holds one placeholder PacsInfo entry, built in the constructor.
        /// </summary>
        List<PacsInfo> m_DefaultList = new List<PacsInfo>();

        /// <summary>
        /// Installed once in the constructor, so every instance starts reporting global key presses
        /// and releases as soon as it is created.
        /// </summary>
        LowLevelKeyboardHook kbh = new LowLevelKeyboardHook();

        /// <summary>
        /// State of the paste sequence: -1 means idle, 0 means SetReport has just put dfe on the
        /// clipboard, and 1 means the first Ctrl+V has been seen.
        /// </summary>
        int txtIndex = -1;

        /// <summary>
        /// Second text from the last SetReport, kept so the key hook can put it on the clipboard
        /// later.
        /// </summary>
        string mDce = "";

        public JaltelioPacsProvider()
        {
            m_DefaultList.Add(new PacsInfo { Name = "无信息", Gender = "男", ExamDesc = "颅脑CT平扫", ExamId = "DFT00001", PatientId = "DFT00001", Age = "" });
            kbh.OnKeyPressed += new EventHandler<System.Windows.Forms.Keys>(kbh_OnKeyPressed);
            kbh.OnKeyUnpressed += new EventHandler<System.Windows.Forms.Keys>(kbh_OnKeyUnpressed);
            kbh.HookKeyboard();
        }

        void kbh_OnKeyUnpressed(object sender, System.Windows.Forms.Keys e)
        {
            if (e == System.Windows.Forms.Keys.LControlKey)
            {
                lctrlKeyPressed = false;
            }
            else if(e == System.Windows.Forms.Keys.V)
            {
                vKeyPressed = false;
            }
        }

        /// <summary>
        /// 检查是否两个组合按键都已经按下
        /// </summary>
        void CheckKeyCombo()
        {
            // Both flags are set on key down and cleared on key up, so the check passes only while
            // left Ctrl and V are held together.
            if (lctrlKeyPressed && vKeyPressed)
            {
                // The first combo after SetReport only advances the state, so that paste uses dfe,
                // which is still on the clipboard.
                if (txtIndex == 0)
                {
                    txtIndex = 1;
                    return;
                }
                if (txtIndex == 1)
                {
                    txtIndex = -1;
                    // At the second combo the state returns to -1, so later combos do nothing
                    // until SetReport runs again.
                    if(!string.IsNullOrEmpty(mDce)&&AppContext.IsAutoCopying)
                        Clipboard.SetText(mDce);
                }
            }
        }

        void kbh_OnKeyPressed(object sender, System.Windows.Forms.Keys e)
        {
            if (e == System.Windows.Forms.Keys.LControlKey)
            {
                lctrlKeyPressed = true;
            }
            else if(e == System.Windows.Forms.Keys.V)
            {
                vKeyPressed = true;
            }
            CheckKeyCombo();
        }

        public override void SetReport(string info)
        {
            string dfe = "";
            string dce = "";
            // The JSON is read dynamically and needs fields dfe and dce, with optional sn, txtFmt
            // and hasIndent.
            dynamic jsonObj = JsonConvert.DeserializeObject<dynamic>(info);

            dfe = (string)jsonObj.dfe;
            dce = (string)jsonObj.dce;

            string sn = (string)jsonObj.sn;

            if (jsonObj.txtFmt != null)
            {
                int.TryParse((string)jsonObj.txtFmt, out int txtFmt);
            }
            int hasIndent = 0;
            if (jsonObj.hasIndent != null)
            {
                int.TryParse((string)jsonObj.hasIndent, out hasIndent);
            }

            // Indents every line by four spaces; for example "a\nb" becomes "    a\n    b".
            dfe = "    "+dfe.Replace("\n", "\n    ");

            AppContext.Dfe = dfe;
            AppContext.Dce = dce;

            // Resets the sequence so the key hook starts again from its first combo.
            AppContext.IsAutoCopying = true;
            txtIndex = 0;

            mDce = dce;

            // Clipboard access needs an STA thread; this thread is not joined, so SetReport can
            // return before the clipboard holds dfe.
            Thread thread = new Thread(() => {

                Clipboard.SetText(dfe);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>
        /// Turns space-separated one-based positions into zero-based indexes for GetElement; for
        /// example "1 3 2" gives [0, 2, 1]. int.Parse throws on any entry that is not a number.
        /// </summary>
        public List<int> GetOrder(string str)
        {
            string[] strs = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            List<int> result = new List<int>();

            foreach (var item in strs)
            {
                result.Add(int.Parse(item)-1);
            }
            return result;
        }

        public static string GetText()
        {
            ClipboardAsync ca = new ClipboardAsync();
            Thread t = new Thread(ca.ThGetText);
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            return ca._getText;
        }

        /// <summary>
        /// Res and Success keep their defaults, null and false, when no element matches the path
        /// and control type.
        /// </summary>
        public ResInfo GetText(AutomationElement root, List<int> list, ControlType controlType = null)
        {
            ResInfo resInfo = new ResInfo();
            AutomationElement au = GetElement(root, list, controlType);
            if (au != null)
            {
                if (au.Current.ControlType == ControlType.Document)
                {
                    TextPattern txtPatt = au.GetCurrentPattern(TextPattern.Pattern) as TextPattern;
                    // Passing -1 reads the whole document range with no length limit.
                    resInfo.Res=txtPatt.DocumentRange.GetText(-1);
                    resInfo.Success = true;
                }
                else
                {
                    // For controls that are not documents, the element's Name property stands in
                    // for its text.
                    resInfo.Res = au.Current.Name;
                    resInfo.Success = true;
                }
            }
            return resInfo;
        }

        public void SetText(AutomationElement root, List<int> list, string txt)
        {
            // Only Document elements are written; any other element type, or a path that matches
            // nothing, leaves the target unchanged and gives no signal.
            AutomationElement au = GetElement(root, list);
            if (au != null)
            {
                if (au.Current.ControlType == ControlType.Document)
                {
                    Win32.SendMessage(au.Current.NativeWindowHandle, WM_SETTEXT, 0, txt);
                }
            }
        }

        /// <summary>
        /// At each level, list[i] picks a child by its position among non-password children, so the
        /// indexes count only those children.
        /// </summary>
        AutomationElement GetElement(AutomationElement root, List<int> list, ControlType controlType = null)
        {
            bool isSuc = true;
            try
            {
                AutomationElement au = root;
                for (int i = 0; i < list.Count; i++)
                {
                    var condition = new PropertyCondition(AutomationElement.IsPasswordProperty, false);

                    AutomationElementCollection auCol = au.FindAll(TreeScope.Children, condition);
                    // An index past the end ends the walk, and the method returns null.
                    if (auCol.Count > list[i])
                    {
                        au = auCol[list[i]];
                    }
                    else
                    {
                        isSuc = false;
                        break;
                    }
                }
                if (isSuc && au != null)
                {
                    // A null controlType accepts any element at the end of the path.
                    if ((controlType != null && controlType == au.Current.ControlType) || controlType == null)
                    {
                        return au;
                    }
                }
            }
            catch
            { }
            return null;
        }
    }

    public class ResInfo
    {
        public string Res { get; set; }
        public bool Success { get; set; }
    }

    public class ClipboardAsync
    {
        public string _getText;

        /// <summary>
        /// Runs as the body of an STA thread; the optional argument arrives as an object and is
        /// cast to TextDataFormat.
        /// </summary>
        public void ThGetText(object format)
        {
            try
            {
                if (format == null)
                    _getText = Clipboard.GetText();
                else
                    _getText = Clipboard.GetText((TextDataFormat)format);
            }
            catch
            {
                // A failed read leaves null, so callers cannot tell an error apart from an empty
                // clipboard.
                _getText = null;
            }
        }

        public static string GetText()
        {
            ClipboardAsync ca = new ClipboardAsync();
            Thread t = new Thread(ca.ThGetText);
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            // Join blocks the caller until the STA thread has finished, so _getText is set before
            // it is returned.
            t.Join();
            return ca._getText;
        }

        public static string GetText(TextDataFormat format)
        {
            ClipboardAsync ca = new ClipboardAsync();
            Thread t = new Thread(ca.ThGetText);
            t.SetApartmentState(ApartmentState.STA);
            // The format is passed through Thread.Start to ThGetText, which selects the typed
            // Clipboard.GetText overload.
            t.Start(format);
            t.Join();
            return ca._getText;
        }
    }
}
