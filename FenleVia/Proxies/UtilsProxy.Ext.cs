using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Windows.Automation; // Windows UIAutomation
using Newtonsoft.Json;
using FenleVia.Common;
using static FlaUI.Core.AutomationElements.AutomationElementExtensions;
using ControlType = FlaUI.Core.Definitions.ControlType;
using Rect = System.Windows.Rect;

namespace FenleVia.Proxies
{
    public partial class UtilsProxy
    {
        #region window

        /// <summary>
        /// The main window of the first process with this name whose title contains titleName.
        /// </summary>
        private bool GetHwnd(string procName, string titleName, out IntPtr handle)
        {
            handle = IntPtr.Zero;
            Process[] process = Process.GetProcessesByName(procName);
            foreach (Process t in process)
            {
                if (t.MainWindowTitle.Contains(titleName))
                {
                    handle = t.MainWindowHandle;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Like GetWindowsByWords, but only windows whose whole title equals title are added.
        /// </summary>
        public bool GetWindowsByTitle(string title)
        {
            hwndList.Clear();
            WinCount = 0;
            Win32.EnumWindows(EnumWindowsByTitle, title);
            WinCount = hwndList.Count;
            return hwndList.Count > 0;
        }

        private bool EnumWindowsByTitle(IntPtr hWnd, string title)
        {
            var winTitle = new System.Text.StringBuilder(100);
            Win32.GetWindowText(hWnd, winTitle, winTitle.Capacity);

            if (winTitle.ToString() == title)
            {
                hwndList.Add(hWnd);
            }
            return true;
        }

        #endregion

        #region element text

        public void SetEleText(string order, string str)
        {
            var tEle = GetEle(order);
            if (tEle != null)
            {
                tEle.AsTextBox().Text = str;
            }
        }

        /// <summary>
        /// pos is "x,y" in screen pixels, as in GetEleTextByPos.
        /// </summary>
        public void SetEleTextByPos(string pos, string str)
        {
            var poss = pos.Split(",");
            var point = new System.Drawing.Point(int.Parse(poss[0]), int.Parse(poss[1]));
            var tEle = automation.FromPoint(point);
            if (tEle != null)
            {
                tEle.AsTextBox().Text = str;
            }
        }

        /// <summary>
        /// Reads the element through the clipboard: it is clicked to take the focus, then all of
        /// its text is selected and copied. For controls that expose no text of their own.
        /// </summary>
        public string GetEleText2(string order)
        {
            string str = "";
            lastRect = new Rect();
            var tEle = GetEle(order);
            if (tEle != null)
            {
                lastRect = new Rect(tEle.BoundingRectangle.X, tEle.BoundingRectangle.Y, tEle.BoundingRectangle.Width,
                    tEle.BoundingRectangle.Height);
                ClearClipboard();
                tEle.Click();
                str = CopyFocused();
            }

            return str;
        }

        public string GetEleText0_2(string order)
        {
            string str = "";
            lastRect = new Rect();
            var tmp = GetEle0ByOrder(order);
            if (tmp != null)
            {
                lastRect = tmp.Current.BoundingRectangle;
                ClearClipboard();
                tmp.SetFocus();
                str = CopyFocused();
            }

            return str;
        }

        /// <summary>
        /// Writes through the clipboard: the text is put on it, the element is clicked, all of its
        /// text is selected and replaced by a paste.
        /// </summary>
        public void SetEleText2(string order, string str)
        {
            var tEle = GetEle(order);
            if (tEle != null)
            {
                SetClipboardText(str);
                tEle.Click();
                PasteFocused();
            }
        }

        public void SetEleText0_2(string order, string str)
        {
            var tmp = GetEle0ByOrder(order);
            if (tmp != null)
            {
                SetClipboardText(str);
                tmp.SetFocus();
                PasteFocused();
            }
        }

        /// <summary>
        /// Walks from ele0 like GetEleText0 does, and returns null when the path leaves the tree.
        /// </summary>
        private AutomationElement GetEle0ByOrder(string order)
        {
            AutomationElement tmp = ele0;
            foreach (var index in GetOrder(order))
            {
                var list = tmp.FindAll(TreeScope.Children,
                    new PropertyCondition(AutomationElement.IsPasswordProperty, false));

                if (list.Count <= index)
                {
                    return null;
                }
                tmp = list[index];
            }
            return tmp;
        }

        private string CopyFocused()
        {
            System.Windows.Forms.SendKeys.SendWait("^a");
            System.Windows.Forms.SendKeys.SendWait("^c");
            // The target program fills the clipboard on its own time.
            Thread.Sleep(100);
            return GetClipboardText();
        }

        private void PasteFocused()
        {
            System.Windows.Forms.SendKeys.SendWait("^a");
            System.Windows.Forms.SendKeys.SendWait("^v");
            Thread.Sleep(100);
        }

        #endregion

        #region one call by window title

        /// <summary>
        /// Finds the window by title as GetWindowEx does, then reads the element at order as
        /// GetEleText does. Empty when either is missing.
        /// </summary>
        public string GetText(string title, string order)
        {
            if (!GetWindowEx(title, ""))
            {
                return "";
            }
            return GetEleText(order);
        }

        /// <summary>
        /// Buttons are invoked, other elements are clicked. Returns the element's text, or an empty
        /// string when nothing was clicked.
        /// </summary>
        public string Click(string title, string order)
        {
            if (!GetWindowEx(title, ""))
            {
                return "";
            }
            var tEle = GetEle(order);
            if (tEle == null)
            {
                return "";
            }
            var str = GetElementText(tEle);
            if (tEle.ControlType == ControlType.Button)
            {
                tEle.AsButton().Invoke();
            }
            else
            {
                tEle.Click();
            }
            return str;
        }

        public bool SetText(string title, string order, string str)
        {
            if (!GetWindowEx(title, ""))
            {
                return false;
            }
            var tEle = GetEle(order);
            if (tEle == null)
            {
                return false;
            }
            tEle.AsTextBox().Text = str;
            return true;
        }

        /// <summary>
        /// Reads three elements of one window and returns them as a JSON array of strings, or an
        /// empty string when the window is missing.
        /// </summary>
        public string GetTextAll(string title, string order1, string order2, string order3)
        {
            if (!GetWindowEx(title, ""))
            {
                return "";
            }
            var list = new List<string> { GetEleText(order1), GetEleText(order2), GetEleText(order3) };
            return JsonConvert.SerializeObject(list);
        }

        public void SetTextAll(string title, string order1, string str1, string order2, string str2, string order3, string str3)
        {
            if (GetWindowEx(title, ""))
            {
                SetEleText(order1, str1);
                SetEleText(order2, str2);
                SetEleText(order3, str3);
            }
        }

        #endregion
    }
}
