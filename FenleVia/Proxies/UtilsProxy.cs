/*
 * Exposes a set of desktop-automation helpers that find windows and UI elements, read or write
 * their text, take OCR readings of screen regions, match template images and drive the clipboard.
 * Window lookups store a handle plus a current element, and later path-based calls start from that
 * element. There are two parallel element families: methods ending in 0 use the managed
 * System.Windows.Automation element ele0, and the others use the FlaUI UIA3 element ele. Most
 * lookups first reset lastRect and fill it only on success, so GetLastRect reports the bounds of
 * the last element found, or an empty rectangle. OCR calls go to a local service on 64-bit systems
 * unless forced, and otherwise to a remote service fed with a screenshot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows; // WPF
using System.Windows.Automation; // Windows UIAutomation
using FlaUI.UIA3;
using FlaUI.UIA3.Converters;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using OpenCvSharp;
using FenleVia.Common;
using FenleVia.Communication;
using FenleVia.Model;
using RayLoader.Common;
using ScreenCapturer;
using static FlaUI.Core.AutomationElements.AutomationElementExtensions;
using AppContext = FenleVia.AppContext;
using Bitmap = System.Drawing.Bitmap;
using ControlType = FlaUI.Core.Definitions.ControlType;
using MessageBox = System.Windows.MessageBox;
using Rect = System.Windows.Rect;

namespace FenleVia.Proxies
{
    /// <summary>
    /// 提供UII业务方法
    /// </summary>
    public partial class UtilsProxy
    {
        #region fields
        /// <summary>
        /// FlaUI automation instance shared by every FlaUI lookup here, including FromHandle,
        /// FromPoint and the raw-view tree walker used for sibling stepping.
        /// </summary>
        private UIA3Automation automation = new UIA3Automation();

		/// <summary>
		/// Native handle of the window chosen by the last GetWindow, GetWindow0, GetWindowEx or
		/// SwitchWindow call; reset to zero at the start of each.
		/// </summary>
		private IntPtr hwnd;
        /// <summary>
        /// Bounds of the last element or window found; callers read it through GetLastRect after a
        /// lookup.
        /// </summary>
        public Rect lastRect;
        /// <summary>
        /// Handles collected by GetWindows or GetWindowsByWords; SwitchWindow and SwitchWindow0
        /// index into it using one-based positions.
        /// </summary>
        private List<IntPtr> hwndList = new List<IntPtr>();
        /// <summary>
        /// Root element for the managed-UIA family (GetWindow0, SwitchWindow0 and the methods
        /// ending in 0).
        /// </summary>
        private AutomationElement ele0;
        /// <summary>
        /// Current FlaUI element and the starting point for GetEle paths; GetEle with nav "1" and
        /// GetEleById can move it.
        /// </summary>
        private FlaUI.Core.AutomationElements.AutomationElement ele;
        /// <summary>
        /// Number of handles found by the last window enumeration, kept equal to hwndList.Count
        /// after each enumeration.
        /// </summary>
        public int WinCount;
        /// <summary>
        /// Named slots for saving and restoring the current FlaUI element, keyed "ele" plus an id.
        /// </summary>
        private Dictionary<string, FlaUI.Core.AutomationElements.AutomationElement> dicEle = new Dictionary<string, FlaUI.Core.AutomationElements.AutomationElement>();
        /// <summary>
        /// When this file is missing and no rectangle is given, ReqOCRSvc asks the user to pick a
        /// region; when present it holds a JSON Rectangle to capture.
        /// </summary>
        private string recordPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocrPath.cfg");
        /// <summary>
        /// The mere presence of this file makes ReqOCRSvc save each captured image for inspection.
        /// </summary>
        private string debugPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rdebug.txt");
        #endregion

        #region ctor
        public UtilsProxy()
        {
            // Pre-creates keys ele1 to ele10 with null so GetEleById finds these ids before any
            // SetEleId; ids outside this range exist only after being set.
            for (var i = 0; i < 10; i++)
            {
                dicEle.Add($"ele{i+1}",null);
            }
        }
        #endregion

        #region public

        public void ShowMainWin()
        {
		    WindowManager.MainWindow.InvokeShow();
        }

        public void ShowReportWin()
        {
		    WindowManager.ReportWindow.InvokeShow();
        }

        public void HiddenMainWin()
        {
		    WindowManager.MainWindow.InvokeHidden();
        }

        public void HiddenReportWin()
        {
		    WindowManager.ReportWindow.InvokeHidden();
        }

        /// <summary>
        /// Returns true and sets ele0 and lastRect when GetHwnd finds a window for the process and
        /// title; otherwise lastRect and hwnd stay empty.
        /// </summary>
        public bool GetWindow0(string procName, string titleName)
        {
            var result = false;
            lastRect = new Rect();
            hwnd = new IntPtr();
            if (GetHwnd(procName, titleName, out hwnd))
            {
                ele0 = AutomationElement.FromHandle(hwnd);
                lastRect = ele0.Current.BoundingRectangle;
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Follows a space-separated one-based child path from ele0 and sends WM_SETTEXT with str
        /// to the native window of the element reached.
        /// </summary>
        public bool SetEleText0(string order, string str)
        {
            var result = false;
            AutomationElement tmp = ele0;
            var orderList = GetOrder(order);
            var done = true;
            // Each step lists only non-password children, so password fields are not counted in
            // the path positions.
            for (var i = 0; i < orderList.Count; i++)
            {
                var list = tmp.FindAll(TreeScope.Children,
                    new PropertyCondition(AutomationElement.IsPasswordProperty, false));

                if (list.Count > orderList[i])
                {
                    tmp = list[orderList[i]];
                }
                else
                {
                    // An out-of-range step marks the path as failed while the loop keeps going
                    // from the last element reached; the method then returns false without sending
                    // text.
                    done = false;
                }
            }

            if (done && tmp != null)
            {
                const int WM_SETTEXT = 0x000C;

                // WM_SETTEXT goes directly to the element's native window handle.
                Win32.SendMessage(tmp.Current.NativeWindowHandle, WM_SETTEXT, 0, str);
                result = true;
            }

            return result;
        }

        public string GetLastRect()
        {
            // Serializes the WPF Rect with Newtonsoft and strips every double quote from the
            // resulting text.
            return JsonConvert.SerializeObject(lastRect).Replace("\"","");
        }

        /// <summary>
        /// Resolves a child path from ele0, like SetEleText0, and returns the element's current
        /// properties as JSON, or an empty string when any step is out of range.
        /// </summary>
        public string GetEle0(string order)
        {
            lastRect = new Rect();
            AutomationElement tmp = ele0;
            var orderList = GetOrder(order);
            var done = true;
            for (var i = 0; i < orderList.Count; i++)
            {
                var list = tmp.FindAll(TreeScope.Children,
                    new PropertyCondition(AutomationElement.IsPasswordProperty, false));

                if (list.Count > orderList[i])
                {
                    tmp = list[orderList[i]];
                }
                else
                {
                    done = false;
                }
            }

            if (done && tmp != null)
            {
                lastRect = tmp.Current.BoundingRectangle;
                return JsonConvert.SerializeObject(tmp.Current);
            }

            return "";
        }

        /// <summary>
        /// Resolves a child path from ele0 and reads its text, setting lastRect to the element's
        /// bounds when found.
        /// </summary>
        public string GetEleText0(string order)
        {
            string result = "";
            lastRect = new Rect();
            AutomationElement tmp = ele0;
            var orderList = GetOrder(order);
            var done = true;
            for (var i = 0; i < orderList.Count; i++)
            {
                var list = tmp.FindAll(TreeScope.Children,
                    new PropertyCondition(AutomationElement.IsPasswordProperty, false));

                if (list.Count > orderList[i])
                {
                    tmp = list[orderList[i]];
                }
                else
                {
                    done = false;
                }
            }

            if (done && tmp != null)
            {
                // Document elements such as rich text boxes expose their content through
                // TextPattern rather than Name.
                if (tmp.Current.ControlType == System.Windows.Automation.ControlType.Document) //RictBox
                {
                    TextPattern textPattern = (TextPattern)tmp.GetCurrentPattern(TextPattern.Pattern);
                    // A maxLength of -1 asks for the whole document range with no length limit.
                    result = textPattern.DocumentRange.GetText(-1);
                }
                else
                {
                    result = tmp.Current.Name;
                }

                lastRect = tmp.Current.BoundingRectangle;
            }

            return result;
        }

        /// <summary>
        /// Same path walk as GetEleText0, but reads the element's ValuePattern value, so it suits
        /// elements that support that pattern.
        /// </summary>
        public string GetEleText0_0(string order)
        {
            string result = "";
            lastRect = new Rect();
            AutomationElement tmp = ele0;
            var orderList = GetOrder(order);
            var done = true;
            for (var i = 0; i < orderList.Count; i++)
            {
                var list = tmp.FindAll(TreeScope.Children,
                    new PropertyCondition(AutomationElement.IsPasswordProperty, false));

                if (list.Count > orderList[i])
                {
                    tmp = list[orderList[i]];
                }
                else
                {
                    done = false;
                }
            }

            if (done && tmp != null)
            {
                var pattern = (ValuePattern)tmp.GetCurrentPattern(ValuePattern.Pattern);
                result = pattern.Current.Value;
                lastRect = tmp.Current.BoundingRectangle;
            }

            return result;

        }

        public void Delay(string str)
        {
            // A non-numeric string parses to 0, and any value below 1 becomes 100 ms; "abc" and
            // "0" therefore both sleep 100 ms, while "250" sleeps 250 ms.
            int.TryParse(str, out var delay);
            if (delay < 1)
            {
                delay = 100;
            }
            Thread.Sleep(delay);
        }

        /// <summary>
        /// Adds one handle per running process with that name, using each process's
        /// MainWindowHandle, which can be zero for processes without a main window.
        /// </summary>
        public bool GetWindows(string procName)
        {
            hwndList.Clear();
            WinCount = 0;
            // 获取进程名称
            Process[] process = Process.GetProcessesByName(procName);
            foreach (Process t in process)
            {
                hwndList.Add(t.MainWindowHandle);
            }

            WinCount = hwndList.Count;
            return hwndList.Count > 0;
        }

        /// <summary>
        /// Every top-level window whose title contains words is added. firstOnly is not read here.
        /// </summary>
        public bool GetWindowsByWords(string words, bool firstOnly)
        {
            hwndList.Clear();
            WinCount = 0;
            // EnumWindows calls the callback below once for each top-level window, passing words
            // through as the title filter.
            Win32.EnumWindows(EnumWindows, words);
            WinCount = hwndList.Count;
            return hwndList.Count > 0;
        }

        /// <summary>
        /// Enumeration callback: reads at most 100 characters of the title, adds the handle when it
        /// contains the filter text, and returns true so enumeration continues.
        /// </summary>
        private bool EnumWindows(IntPtr hWnd, string title)
        {
            var winTitle = new System.Text.StringBuilder(100);
            Win32.GetWindowText(hWnd, winTitle, winTitle.Capacity);

            if (winTitle.ToString().Contains(title))
            {
                hwndList.Add(hWnd);
            }
            return true;
        }

        /// <summary>
        /// Enumeration callback for GetWindowEx: on the first title containing the text it sets ele
        /// and returns false, which stops EnumWindows.
        /// </summary>
        private bool EnumWindowsFirst(IntPtr hWnd, string title)
        {
            var winTitle = new System.Text.StringBuilder(100);
            Win32.GetWindowText(hWnd, winTitle, winTitle.Capacity);

            if (winTitle.ToString().Contains(title))
            {
                ele = automation.FromHandle(hWnd);
                return false;
            }
            return true;
        }

        public int GetWinCount()
        {
            return WinCount;
        }

        /// <summary>
        /// Makes the index-th collected window current for the FlaUI family; index is one-based, so
        /// 1 selects hwndList[0], and an index above the count returns false.
        /// </summary>
        public bool SwitchWindow(int index)
        {
            lastRect = new Rect();
            hwnd = new IntPtr();
            if (index> hwndList.Count)
            {
                return false;
            }
            hwnd = hwndList[index - 1];
            ele = automation.FromHandle(hwndList[index - 1]);
            // Copies the System.Drawing bounding rectangle into a WPF Rect so lastRect has one
            // type for both element families.
            lastRect = new Rect(ele.BoundingRectangle.X, ele.BoundingRectangle.Y, ele.BoundingRectangle.Width, ele.BoundingRectangle.Height);
            return ele != null;
        }

        /// <summary>
        /// Same one-based selection as SwitchWindow, but fills ele0 and uses the managed UIA bounds
        /// directly.
        /// </summary>
        public bool SwitchWindow0(int index)
        {
            lastRect = new Rect();
            hwnd = new IntPtr();
            if (index > hwndList.Count)
            {
                return false;
            }
            hwnd = hwndList[index - 1];
            ele0 = AutomationElement.FromHandle(hwndList[index - 1]);
            lastRect = ele0.Current.BoundingRectangle;
            return ele0 != null;
        }

        /// <summary>
        /// Chooses the text source by control type: Edit and Document read the text-box Text, Tab
        /// returns the selected tab item's name, and other types use Name; a null element gives an
        /// empty string.
        /// </summary>
        public  string GetElementText(FlaUI.Core.AutomationElements.AutomationElement tEle)
        {
            string str = "";
            if (tEle != null)
            {
                var ct = tEle.ControlType;
                if (ct == ControlType.Button)
                {
                    str = tEle.AsButton().Name;
                }
                else if (ct == ControlType.Label)
                {
                    str = tEle.AsLabel().Name;
                }
                else if (ct == ControlType.Edit || ct == ControlType.Document)
                {
                    str = tEle.AsTextBox().Text;
                }
                else if (ct == ControlType.Window)
                {
                    str = tEle.AsWindow().Name;
                }
                else if (ct == ControlType.Tab)
                {
                    str = tEle.AsTab().SelectedTabItem.Name;
                }
                else
                {
                    str = tEle.Name;
                }
            }
            return str; 
        }

        /// <summary>
        /// Finds the first top-level window whose title contains title and makes it the current
        /// FlaUI element; proc is not read. hwnd is taken from the element's native handle.
        /// </summary>
        public bool GetWindowEx(string title, string proc)
        {
            ele = null;
            hwnd = new IntPtr();
            Win32.EnumWindows(EnumWindowsFirst, title);
            if (ele!=null)
            {
                hwnd = ele.ToNative().CurrentNativeWindowHandle;
            }
            return ele != null;
        }


        /// <summary>
        /// FlaUI counterpart of GetWindow0: on success it sets ele and lastRect from the window
        /// found by GetHwnd.
        /// </summary>
        public bool GetWindow(string procName, string titleName)
        {
            var result = false;
            lastRect = new Rect();
            hwnd = new IntPtr();
            if (GetHwnd(procName, titleName, out hwnd))
            {
                ele = automation.FromHandle(hwnd);
                lastRect = new Rect(ele.BoundingRectangle.X, ele.BoundingRectangle.Y, ele.BoundingRectangle.Width, ele.BoundingRectangle.Height);
                result = true;

            }
            else
            {
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Turns a space-separated list of one-based positions into zero-based indices, so "2 1 3"
        /// gives [1, 0, 2]. Extra spaces are ignored, an empty string gives an empty path, and a
        /// non-numeric token makes int.Parse throw.
        /// </summary>
        public List<int> GetOrder(string str)
        {
            var orderStrList = str.Split(new []{" "},StringSplitOptions.RemoveEmptyEntries);
            List<int> order = new List<int>();
            foreach (var s in orderStrList)
            {
                order.Add(int.Parse(s) - 1);
            }
            return order;
        }

        public void SetEleId(string id)
        {
            // Stores the current element under "ele" plus id; the indexer adds the key when it is
            // new.
            dicEle["ele" + id] = ele;
        }

        public void GetEleById(string id)
        {
            // Restores a saved element as current; an id never stored and outside 1 to 10 makes
            // the dictionary indexer throw KeyNotFoundException.
            ele = dicEle["ele" + id];
        }

        /// <summary>
        /// Walks a child path from the current element one index at a time through GetEleByIndex
        /// and returns null as soon as a step has no such child.
        /// </summary>
        public FlaUI.Core.AutomationElements.AutomationElement GetEle(string order, string nav = null)
        {
            var done = true;
            var orderList = GetOrder(order);
            FlaUI.Core.AutomationElements.AutomationElement  tEle = ele;

            for (var i = 0; i < orderList.Count; i++)
            {
                tEle = GetEleByIndex(orderList[i], tEle);
                if (tEle == null)
                {
                    done = false;
                    break;
                }
            }
            // With nav "1" a successful walk also moves the current element, so later paths are
            // relative to the element just found.
            if (done && nav == "1")
            {
                ele = tEle;    
            }

            if (!done)
            {
                return null;
            }

            return tEle;
        }

        /// <summary>
        /// pos is "x,y" in screen pixels; the element under that point is read with the same
        /// control-type rules as GetElementText, and lastRect is set to its bounds.
        /// </summary>
        public string GetEleTextByPos(string pos)
        {
            string str = "";
            lastRect = new Rect();
            var poss = pos.Split(",");
            var point = new System.Drawing.Point(int.Parse(poss[0]),int.Parse(poss[1]));
            var tEle = automation.FromPoint(point);
            
            if (tEle != null)
            {
                lastRect = new Rect(tEle.BoundingRectangle.X, tEle.BoundingRectangle.Y, tEle.BoundingRectangle.Width, tEle.BoundingRectangle.Height);
                var ct = tEle.ControlType;
                if (ct == ControlType.Button)
                {
                    str = tEle.AsButton().Name;
                }
                else if (ct == ControlType.Label)
                {
                    str = tEle.AsLabel().Name;
                }
                else if (ct == ControlType.Edit || ct == ControlType.Document)
                {
                    str = tEle.AsTextBox().Text;
                }
                else if (ct == ControlType.Window)
                {
                    str = tEle.AsWindow().Name;
                }
                else if (ct == ControlType.Tab)
                {
                    str = tEle.AsTab().SelectedTabItem.Name;
                }
                else
                {
                    str = tEle.Name;
                }
            }

            return str;
        }
        
        /// <summary>
        /// Resolves the path with GetEle without moving the current element, then reads the text by
        /// control type and records the bounds in lastRect.
        /// </summary>
        public string GetEleText(string order)
        {
            string str = "";
            lastRect = new Rect();
            var tEle = GetEle(order);
            if (tEle != null)
            {
                lastRect = new Rect(tEle.BoundingRectangle.X, tEle.BoundingRectangle.Y, tEle.BoundingRectangle.Width,
                    tEle.BoundingRectangle.Height);
                var ct = tEle.ControlType;
                if (ct == ControlType.Button)
                {
                    str = tEle.AsButton().Name;
                }
                else if (ct == ControlType.Label)
                {
                    str = tEle.AsLabel().Name;
                }
                else if (ct == ControlType.Edit || ct == ControlType.Document)
                {
                    str = tEle.AsTextBox().Text;
                }
                else if (ct == ControlType.Window)
                {
                    str = tEle.AsWindow().Name;
                }
                else if (ct == ControlType.Tab)
                {
                    str = tEle.AsTab().SelectedTabItem.Name;
                }
                else
                {
                    str = tEle.Name;
                }
            }

            return str;
        }

        /// <summary>
        /// Returns the zero-based index-th child of parent by taking the first child and stepping
        /// through next siblings with the raw-view walker; index 2 takes two sibling steps.
        /// </summary>
        public FlaUI.Core.AutomationElements.AutomationElement GetEleByIndex(int index, FlaUI.Core.AutomationElements.AutomationElement parent)
        {
            var n = 0;
            var tmp = parent.FindFirstChild();
            
            if (index == 0)
            {
                return tmp;
            }
            var walker = automation.TreeWalkerFactory.GetRawViewWalker();
            while (tmp != null && index > n)
            {
                tmp = walker.GetNextSibling(tmp);
                n++;
            }

            // The walk stops early when siblings run out, so n equal to index is what confirms the
            // child exists; otherwise null is returned.
            if (tmp != null && n == index)
            {
                return tmp;
            }

            return null;
        }

        public void Print(string s)
        {

        }

        /// <summary>
        /// Encodes the image as PNG in memory and returns the bytes as Base64 for the JSON OCR
        /// request.
        /// </summary>
        private string ConvertImgToBase64(Image image)
        {
            using var m = new MemoryStream();
            image.Save(m, ImageFormat.Png);
            return Convert.ToBase64String(m.ToArray());
        }

        /// <summary>
        /// Posts {"image": base64 PNG} to the OCR host on port 8082, blocking on the task results;
        /// a non-success status returns an empty string.
        /// </summary>
        private string RequestOCRSvc(Image img, int rowHeight)
        {
            var result = "";
            using var httpClient = new HttpClient();
            var content = new StringContent("{\"image\":\"" + ConvertImgToBase64(img) + "\"}", Encoding.UTF8, "application/json");
            var response = httpClient.PostAsync(AppContext.OcrHost + ":8082/ocr", content);
            if (response.Result.IsSuccessStatusCode)
            {
                var ocrData = response.Result.Content.ReadAsStringAsync().Result;
                result = HandleOcrData(ocrData, rowHeight);
            }
                
            return result;
        }

        /// <summary>
        /// Orders OCR blocks into reading order. Each block's Y snaps to the first earlier row
        /// anchor within rowHeight, or starts a new anchor. The sort key is X + anchor * 1000000,
        /// so rows sort by anchor and then by X.
        /// </summary>
        private List<string> OptimizeResult(List<TextBlockInfo> blocks, int rowHeight)
        {
            var result = new List<string>();
            var dict = new Dictionary<int, string>();
            var keys = new List<int>();

            var rowIndexList = new List<int>();
            foreach (var textBlockInfo in blocks)
            {
                var rowIndex = textBlockInfo.Y;
                var rIndex = from x in rowIndexList where Math.Abs(x - rowIndex) < rowHeight select x;
                if (rIndex.Count() > 0)
                {
                    rowIndex = rIndex.First();
                }
                else
                {
                    rowIndexList.Add(rowIndex);
                }

                // Example with rowHeight 16: blocks (50,100), (10,108), (20,130) get anchors 100,
                // 100, 130 and keys 100000050, 100000010, 130000020, so the output order is the
                // second block, the first block, then the third.
                var key = textBlockInfo.X + rowIndex * 1000000;
                // Two blocks with the same X in the same row give the same key, and Dictionary.Add
                // then throws ArgumentException.
                dict.Add(key, textBlockInfo.Text); 
                keys.Add(key);
            }

            keys.Sort();

            foreach (var i in keys)
            {
                result.Add(dict[i]);
            }

            return result;
        }

        /// <summary>
        /// Replies shorter than 10 characters are treated as containing no text.
        /// </summary>
        private string HandleOcrData(string txt, int rowHeight)
        {
            if (txt.Length < 10)
            {
                return "";
            }
            var arr = JsonConvert.DeserializeObject<dynamic>(txt);
            var result = new List<TextBlockInfo>();

            // For each entry in arr[0], data[0][0] is read as the first corner point [x, y] and
            // data[1][0] as the recognised text.
            foreach (var data in arr[0])
            {
                var t = new TextBlockInfo();
                t.Text = data[1][0];
                t.X = (int)data[0][0][0];
                t.Y = data[0][0][1];
                result.Add(t);
            }
            // Lines are returned in row-then-column order joined with CRLF.
            var strList = OptimizeResult(result, rowHeight);
            return string.Join("\r\n", strList);
            
        }

        /// <summary>
        /// sRect is "x,y,w,h" in screen pixels; rowHeight is the tolerance in pixels for grouping
        /// text into rows.
        /// </summary>
        public string ReqOCRSvc(string sRect, string rowHeight)
        {
            Rectangle rect;

            var isExist = File.Exists(recordPath);
            if (string.IsNullOrEmpty(sRect))
            {
                // With no rectangle, the user selects a region interactively when no saved region
                // file exists or when OcrNewFlag is set; cancelling the dialog returns an empty
                // string.
                if (!isExist || AppContext.OcrNewFlag)
                {
                    using var toolBox = new ScreenCapturerTool();
                    toolBox.TopMost = true;
                    toolBox.ShowToolBar = false;
                    toolBox.RecordLast = true;
                    toolBox.ReActive = true;
                    if (toolBox.ShowDialog() == System.Windows.Forms.DialogResult.OK  )
                    {
                        return RequestOCRSvc(toolBox.Image, int.Parse(rowHeight));
                    }
                    return "";
                }
            }

            if (!string.IsNullOrEmpty(sRect))
            {
                var ss = sRect.Split(",");
                rect = new Rectangle(int.Parse(ss[0]), int.Parse(ss[1]), int.Parse(ss[2]), int.Parse(ss[3]));
            }
            else
            {
                // Otherwise the saved region is read as a System.Drawing.Rectangle in
                // System.Text.Json format from ocrPath.cfg.
                rect = System.Text.Json.JsonSerializer.Deserialize<Rectangle>(File.ReadAllText(recordPath));
            }

            //创建一个与选中区域一样大小的图片,然后通过Graphics截图.
            using System.Drawing.Image myImage  = new Bitmap(rect.Width, rect.Height);
            using Graphics g = Graphics.FromImage(myImage);
            // Copies the screen area at the rectangle's top-left into the bitmap origin, so the
            // image is exactly Width by Height.
            g.CopyFromScreen(rect.Left, rect.Top, 0, 0, new System.Drawing.Size(rect.Width, rect.Height));

            if (System.IO.File.Exists(debugPath))
            {
                // The relative file name resolves against the current working directory, not the
                // application base directory.
                myImage.Save("dimg.png", ImageFormat.Png);
            }

            return RequestOCRSvc(myImage, int.Parse(rowHeight));
        }

        /// <summary>
        /// Asks the local OCR service on port 18668 with pos=1, passing rect and height unchanged
        /// in the query string; when ForceOcrSvr is set or the OS is 32-bit it falls back to
        /// ReqOCRSvc.
        /// </summary>
        public string ReqOCRHasPos(string rect, string height)
        {
            if (AppContext.ForceOcrSvr == false && Environment.Is64BitOperatingSystem)
            {
                string line = "";
                WebRequest request = WebRequest.Create( $"http://localhost:18668/api/?pos=1&rect="+rect+"&h="+height);

                try
                {
                    // GetResponse throws on error statuses and on connection failures; the catch
                    // below turns those into an empty string.
                    var response = (HttpWebResponse)request.GetResponse();

                    // 获取响应状态码
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream stream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                        line = reader.ReadToEnd();

                        reader.Close();
                        stream.Close();
                    }

                    response.Close();

                    //返回已读取流中的字符串行DATA数据
                    return line;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return ReqOCRSvc(rect,height);
            }
            return "";
        }

        /// <summary>
        /// Same local-service flow as ReqOCRHasPos, but the query has no pos parameter.
        /// </summary>
        public string ReqOCRWithRect(string rect,string height)
        {
            if (AppContext.ForceOcrSvr == false && Environment.Is64BitOperatingSystem)
            {
                string line = "";
                WebRequest request = WebRequest.Create( $"http://localhost:18668/api/?rect="+rect+"&h="+height);

                try
                {
                    var response = (HttpWebResponse)request.GetResponse();

                    // 获取响应状态码
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream stream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                        line = reader.ReadToEnd();

                        reader.Close();
                        stream.Close();
                    }

                    response.Close();

                    //返回已读取流中的字符串行DATA数据
                    return line;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                return ReqOCRSvc(rect,height);
            }
            return "";
        }

        /// <summary>
        /// Local-service OCR with only a height; flag is "n" when OcrNewFlag is set and "o"
        /// otherwise.
        /// </summary>
        public string ReqOCRH(string height)
        {
            if (AppContext.ForceOcrSvr == false && Environment.Is64BitOperatingSystem)
            {
                var nflag = "n";
                if (AppContext.OcrNewFlag == false)
                {
                    nflag = "o";
                }
                string line = "";
                WebRequest request = WebRequest.Create( $"http://localhost:18668/api/?flag="+ nflag +"&h="+height);

                try
                {
                    var response = (HttpWebResponse)request.GetResponse();

                    // 获取响应状态码
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        Stream stream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(stream);
                        line = reader.ReadToEnd();

                        reader.Close();
                        stream.Close();
                    }

                    response.Close();

                    //返回已读取流中的字符串行DATA数据
                    return line;
                }
                catch (Exception)
                {
                }
                return "";
            }
            else
            {
                // The fallback passes an empty rectangle, so ReqOCRSvc uses the saved region or
                // the interactive picker.
                return ReqOCRSvc("",height);
            }
        }

        public string ReqOCR()
        {
            // Uses a row height of 16 pixels.
            return ReqOCRH("16");

        }


        public void Log(string s)
        {
            // Appends a CRLF-terminated line to rlog.txt in the current working directory.
            System.IO.File.AppendAllText("rlog.txt", s + "\r\n");
        }

        public void SetDfe(string dfe)
        {
            AppContext.Dfe = dfe;
        }
        /// <summary>
        /// Restarting the hook reads both AppContext.Dfe and Dce, so SetDfe must be called before
        /// SetDce for a new Dfe to take effect.
        /// </summary>
        public void SetDce(string dce)
        {
            AppContext.Dce = dce;

            ProxyManager.TreeTipProxy.CvHook.Stop();

            ProxyManager.TreeTipProxy.CvHook.Start(AppContext.Dfe, AppContext.Dce);
        }

        public string GetClipboardText()
        {
            // Clipboard access needs an STA thread; the reader runs on its own STA thread, and
            // Join blocks until _getText is filled.
            var ca = new ClipboardAsync();
            var thClipboard = new Thread(ca.ThGetText);
            thClipboard.SetApartmentState(ApartmentState.STA);
            thClipboard.Start();
            thClipboard.Join();
            return ca._getText;
        }

        public void ClearClipboard()
        {
            // Runs on a dedicated STA thread and swallows clipboard errors, so a busy clipboard is
            // left unchanged with no error reported.
            var thread = new Thread(() =>
            {
                try
                {
                    System.Windows.Forms.Clipboard.Clear();
                }
                catch
                {

                }

            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        public void SetClipboardText(string str)
        {
            // Same STA-thread pattern as ClearClipboard; Join makes the call finish before
            // returning, and failures are ignored.
            var thread = new Thread(() =>
            {
                try
                {
                    System.Windows.Forms.Clipboard.SetText(str);
                }
                catch
                {

                }

            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        /// <summary>
        /// Posts sData as UTF-8 JSON and returns the response body whatever the status code;
        /// exceptions return an empty string.
        /// </summary>
        public string Post(string url, string sData)
        {
            var data = "";

            try
            {
                using HttpClient httpClient = new HttpClient();
                var content = new StringContent(sData, Encoding.UTF8, "application/json");
                var response = httpClient.PostAsync(url, content);
                data = response.Result.Content.ReadAsStringAsync().Result;
            }
            catch (Exception)
            {
            }


            return data;
        }

        /// <summary>
        /// Captures the screen region rc ("x,y,w,h") and looks for the template image
        /// destImg/destPath in it at a 0.8 threshold.
        /// </summary>
        public string FindImg(string destPath, string rc)
        {
            string res = "";
            var rr = rc.Split(",");
            var grect= new System.Drawing.Rectangle(int.Parse(rr[0]),int.Parse(rr[1]),int.Parse(rr[2]),int.Parse(rr[3]));
            System.Drawing.Bitmap img = new System.Drawing.Bitmap(grect.Width, grect.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img);
            g.CopyFromScreen(grect.Left, grect.Top, 0, 0, new System.Drawing.Size(grect.Width, grect.Height));
            g.Dispose();
            var imageBytes = ImgFind.ImageToBytes(img);
            if (imageBytes != null)
            {
                var orgMat = OpenCvSharp.Mat.FromImageData(imageBytes, ImreadModes.AnyColor);
                var pattern = OpenCvSharp.Cv2.ImRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"destImg", destPath));
                var mp = ImgFind.Find(orgMat, pattern, 0.8);
                // A match counts only when X is above zero; the result is the position from
                // ImgFind.Find with the template's width and height, serialized like GetLastRect.
                if (mp.X>0)
                {
                    res = JsonConvert.SerializeObject(new Rect(mp.X, mp.Y, pattern.Width, pattern.Height)).Replace("\"", "");
                }

                orgMat.Dispose();
                pattern.Dispose();

            }

            img.Dispose();

            return res;
        }

        /// <summary>
        /// Same capture and template loading as FindImg, but matching goes through
        /// ImgFind.MatchImgBySurf, whose returned rectangle supplies position and size.
        /// </summary>
        public string FindImgBySurf(string destPath, string rc)
        {
            string res = "";
            var rr = rc.Split(",");
            var grect = new System.Drawing.Rectangle(int.Parse(rr[0]), int.Parse(rr[1]), int.Parse(rr[2]), int.Parse(rr[3]));
            System.Drawing.Bitmap img = new System.Drawing.Bitmap(grect.Width, grect.Height);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(img);
            g.CopyFromScreen(grect.Left, grect.Top, 0, 0, new System.Drawing.Size(grect.Width, grect.Height));
            g.Dispose();
            var imageBytes = ImgFind.ImageToBytes(img);
            if (imageBytes != null)
            {
                var orgMat = OpenCvSharp.Mat.FromImageData(imageBytes, ImreadModes.AnyColor);
                var pattern = OpenCvSharp.Cv2.ImRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "destImg", destPath));
                var found = ImgFind.MatchImgBySurf(orgMat, pattern, 400d);
                // As in FindImg, only an X above zero produces a result; otherwise the empty
                // string is returned.
                if (found.X > 0)
                {
                    res = JsonConvert.SerializeObject(new Rect(found.X, found.Y, found.Width, found.Height)).Replace("\"", "");
                }

                orgMat.Dispose();
                pattern.Dispose();

            }

            img.Dispose();

            return res;
        }
        #endregion
    }
}
