/*
 * Handles string commands, several carrying JSON, by forwarding them to the application's windows,
 * saved profile, clipboard hook and report driver, and answers yes/no queries with "1" or "0".
 * Setting changes are written to AppContext.Profile and saved through ProfileHelper at once. The
 * tree tip popup runs on two DispatcherTimers: ShowTreeTip restarts a 200 ms show timer, and
 * ClosePop starts a 300 ms close timer that hides the tip only after the cursor has left it. A
 * pinned ("fix") tip bypasses both timers until a forced close. AppContext.IsFix and
 * lastCloseForce coordinate pinning with forced closes.
 */
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using FenleVia.Common;
using FenleVia.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Threading;

namespace FenleVia.Proxies
{
    public class TreeTipProxy
    {
        // 当前树的位置
        int curTop;
        /// <summary>
        /// Height and width from the last ShowTreeTip call, in page units; ShowPop scales them by
        /// AppContext.Dpi.
        /// </summary>
        int curHeight;
        int curWidth;
        // 图片添加路径
        string imgPath;
        /// <summary>
        /// Field initializers run before this body, so the timers and spans set here already exist.
        /// Both timers start disabled, and the image folder under the base directory is created if
        /// it is missing.
        /// </summary>
        public TreeTipProxy()
        {
            timerClose.Interval = timeSpanClose;
            timerClose.Tick += TimerClose_Tick;
            timerClose.IsEnabled = false;
            timerShow.Interval = timeSpanShow;
            timerShow.Tick += TimerShow_Tick;
            timerShow.IsEnabled = false;
            imgPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RayPacs", "images");
            if (!Directory.Exists(imgPath))
            {
                Directory.CreateDirectory(imgPath);
            }
        }

        /// <summary>
        /// Hook restarted with the current Dfe and Dce text by SendReport and CopyDfe, and stopped
        /// by StopHook and CopyDce.
        /// </summary>
        public CVKeyboardHook CvHook = new CVKeyboardHook();

        /// <summary>
        /// lastContent is the serialized data of the tip pinned most recently; ShowTreeTip compares
        /// it to curContent so that an identical pin request is not pinned again.
        /// </summary>
        string lastTreeType = "";
        string lastContent = "";
        string curTreeType = "";
        string curContent = "";
        /// <summary>
        /// DispatcherTimer ticks on the dispatcher of the thread that created it, which here is the
        /// thread that constructed this object.
        /// </summary>
        DispatcherTimer timerClose = new DispatcherTimer();
        DispatcherTimer timerShow = new DispatcherTimer();
        TimeSpan timeSpanShow = TimeSpan.FromMilliseconds(200);
        TimeSpan timeSpanClose = TimeSpan.FromMilliseconds(300);
        /// <summary>
        /// Interval both timers take while a tip is pinned; each Tick handler and a forced close
        /// put the normal span back.
        /// </summary>
        TimeSpan timeSpanFix = TimeSpan.FromMilliseconds(2000);

        /// <summary>
        /// Set at construction and stamped again on every forced close; FixMainPop compares it with
        /// its own start time.
        /// </summary>
        DateTime lastCloseForce = DateTime.Now;

        #region Initial
        /// <summary>
        /// 获取加入快捷工具条状态
        /// </summary>
        /// <returns></returns>
        public string GetToolBarMode()
        {
            if (!AppContext.HasToolBar)
            {
                return "0";
            }
            return "1";
        }
        /// <summary>
        /// 获取检验结果传输方式
        /// </summary>
        /// <returns></returns>
        public string GetComType()
        {
            return AppContext.ComType;
        }
        /// <summary>
        /// 获取报告插件启用状态
        /// </summary>
        /// <returns></returns>
        public string GetReportFlag()
        {
            if (!WindowManager.ReportWindow.Visible)
            {
                return "0";
            }
            return "1";
        }

        /// <summary>
        /// 设置开机自启动
        /// </summary>
        /// <param name="autoStart"></param>
        public void SetAutoStart(string autoStart)
        {
            // The value is trimmed, so " 1 " also enables auto start; any other text disables it.
            bool flag = autoStart.Trim() == "1";
            AppContext.Profile.IsAutoStart = flag;
            ProfileHelper.SaveProfile(AppContext.Profile);
            ProfileHelper.SetAutoStart(flag);
        }

        /// <summary>
        /// 设置更新确认
        /// </summary>
        /// <param name="isUpdateConfirm"></param>
        public void SetUpdateConfirm(string isUpdateConfirm)
        {
            // Unlike SetAutoStart this compares without trimming, so only the exact text "1" turns
            // confirmation on.
            AppContext.Profile.IsUpdateConfirm = isUpdateConfirm == "1";
            ProfileHelper.SaveProfile(AppContext.Profile);
        }

        /// <summary>
        /// 设置添加报告热键
        /// </summary>
        /// <param name="hotKey"></param>
        public string SetAddReportHotKey(string hotKey)
        {
            // The hotkey is saved to the profile before MainWindow tries to register it, so the
            // returned "0" reports only the registration result.
            AppContext.Profile.AddReportHotKey = hotKey;
            ProfileHelper.SaveProfile(AppContext.Profile);
            if (!WindowManager.MainWindow.SetAddReportHotKey(hotKey))
            {
                return "0";
            }
            return "1";
        }

        /// <summary>
        /// 设置添加新的报告热键
        /// </summary>
        /// <param name="hotKey"></param>
        public string SetAddReportNewHotKey(string hotKey)
        {
            AppContext.Profile.AddReportNewHotKey = hotKey;
            ProfileHelper.SaveProfile(AppContext.Profile);
            if (!WindowManager.MainWindow.SetAddReportNewHotKey(hotKey))
            {
                return "0";
            }
            return "1";
        }

        /// <summary>
        /// 设置显示主页窗口热键
        /// </summary>
        /// <param name="hotKey"></param>
        public string SetShowAppHotKey(string hotKey)
        {
            AppContext.Profile.ShowWindowHotKey = hotKey;
            ProfileHelper.SaveProfile(AppContext.Profile);
            if (!WindowManager.MainWindow.SetShowAppHotKey(hotKey))
            {
                return "0";
            }
            return "1";
        }
        #endregion

        #region Main Function
        /// <summary>
        /// 预览TNM模板文件
        /// </summary>
        /// <param name="tnmId"></param>
        /// <param name="title"></param>
        public void ShowTnmRef(string tnmId, string title)
        {
            WindowManager.MainWindow.ShowTnmRef(tnmId, title);
        }

        /// <summary>
        /// TNM模板当前打开内容
        /// </summary>
        /// <param name="tnmId"></param>
        /// <returns></returns>
        public void ShowTnm(string tnmId)
        {
            WindowManager.MainWindow.ShowTnm(tnmId);
        }

        /// <summary>
        /// 设置窗口
        /// </summary>
        public void ShowSetting()
        {
            // Invoke runs the call on MainWindow's UI thread and blocks until it finishes.
            WindowManager.MainWindow.Invoke(new Action(() =>
            {
                WindowManager.MainWindow.ShowSetting();
            }));
        }

        /// <summary>
        /// 词库管理窗口
        /// </summary>
        public void ShowReference()
        {
            WindowManager.MainWindow.Invoke(new Action(() =>
            {
                WindowManager.MainWindow.ShowReference();
            }));
        }

        /// <summary>
        /// 模板工具窗口（新）
        /// </summary>
        public void ShowEditorWindow()
        {
            // With no editor window yet, MainWindow opens one; otherwise the existing window is
            // shown again.
            if (WindowManager.EditorWindow == null)
            {
                WindowManager.MainWindow.ShowEditorWindow();
                return;
            }
            WindowManager.EditorWindow.InvokeShow();
        }

        /// <summary>
        /// 智能体测试窗口
        /// </summary>
        public void ShowAgentWindow()
        {
            if(WindowManager.AgentWindow == null)
            {
                WindowManager.MainWindow.ShowAgentWindow();
                return;
            }
            WindowManager.AgentWindow.InvokeShow();
        }

        /// <summary>
        /// 退出设置窗口
        /// </summary>
        public void CloseSetting()
        {
            WindowManager.MainWindow.Invoke(new Action(() =>
            {
                WindowManager.MainWindow.CloseSetting();
            }));
        }

        /// <summary>
        /// 关闭监听，停止复制
        /// </summary>
        public void StopHook()
        {
            CvHook.Stop();
        }

        /// <summary>
        /// 复制检验结果
        /// </summary>
        public void CopyDfe()
        {
            if (AppContext.HasToolBar)
            {
                // Stopping first makes this a restart, so the hook always runs with the current
                // Dfe and Dce values.
                CvHook.Stop();
                CvHook.Start(AppContext.Dfe, AppContext.Dce);
            }
        }

        /// <summary>
        /// 复制检查结果
        /// </summary>
        public void CopyDce()
        {
            if (AppContext.HasToolBar)
            {
                // The hook is stopped and only the Dce text goes onto the clipboard.
                CvHook.Stop();
                SafeClipBoard.SetText(AppContext.Dce);
            }
        }


        /// <summary>
        /// 接收报告对象
        /// </summary>
        /// <param name="info"></param>
        public void SendReport(string info)
        {
            // The report window is hidden whether or not the toolbar is enabled.
            WindowManager.ReportWindow.InvokeHidden();
            if (AppContext.HasToolBar)
            {
                // Both values are cleared first, so a payload that lacks dfe or dce, or that is
                // JSON null, leaves an empty string rather than the previous report's text.
                AppContext.Dfe = "";
                AppContext.Dce = "";
                dynamic data = JsonConvert.DeserializeObject<dynamic>(info);
                if (data != null)
                {
                    if (data.dfe != null)
                    {
                        AppContext.Dfe = (string)data.dfe;
                    }
                    if (data.dce != null)
                    {
                        AppContext.Dce = (string)data.dce;
                    }
                }
                CvHook.Start(AppContext.Dfe, AppContext.Dce);
            }

            // The raw JSON goes to the driver unchanged in every case, including when the toolbar
            // is off.
            AppContext.PacsDriver.SetReport(info);
        }

        /// <summary>
        /// 添加报告
        /// </summary>
        public async void AddReport()
        {
            // The flag is set before the lookup, so it stays false even when no entries come back.
            AppContext.OcrNewFlag = false;
            List<PacsInfo> listPacsInfo = await AppContext.PacsDriver.GetPacsInfoAsync();
            if (listPacsInfo == null || listPacsInfo.Count == 0)
                return;
            // With exactly one entry the report window opens at once; with several, only the list
            // goes to MainWindow.
            if (listPacsInfo.Count == 1)
            {
                WindowManager.ReportWindow.InvokeShow();
            }
            WindowManager.MainWindow.SetPacsInfoList(listPacsInfo);
        }

        /// <summary>
        /// 添加新报告
        /// </summary>
        public async void AddReportNew()
        {
            // Same flow as AddReport with the flag set to true, and a single entry is also passed
            // to MainWindow.SetPacsInfo.
            AppContext.OcrNewFlag = true;
            List<PacsInfo> listPacsInfo = await AppContext.PacsDriver.GetPacsInfoAsync();
            if (listPacsInfo == null || listPacsInfo.Count == 0)
                return;
            if (listPacsInfo.Count == 1)
            {
                WindowManager.ReportWindow.InvokeShow();
                WindowManager.MainWindow.SetPacsInfo(listPacsInfo[0]);
            }
            WindowManager.MainWindow.SetPacsInfoList(listPacsInfo);
        }

        /// <summary>
        /// 快速截图
        /// </summary>
        public void CaptureScreen()
        {
            // The capture dialog runs on the report window's UI thread through Invoke.
            WindowManager.ReportWindow.Invoke(new Action(() =>
            {
                using ScreenCapturer.ScreenCapturerTool screenCapturer = new ScreenCapturer.ScreenCapturerTool();
                DialogResult result = screenCapturer.ShowDialog();
                if (result == DialogResult.OK)
                {
                    using Image image = screenCapturer.Image;
                    // The file name is the current time down to milliseconds plus ".png"; the same
                    // name is put into the loopback URL handed to the page's addImg function.
                    String fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".png";
                    image.Save(Path.Combine(imgPath, fileName), ImageFormat.Png);
                    BrowserManager.ReportBrowser.ExecuteScriptAsync("addImg(\"http://127.0.0.1:8666/images/" + fileName + "\")");
                }
            }));
        }

        /// <summary>
        /// 刷新检查信息
        /// </summary>
        public async void RefreshPacsInfo()
        {
            // The result goes straight to the report window, even when it is null or empty.
            List<PacsInfo> listPacsInfo = await AppContext.PacsDriver.GetPacsInfoAsync();
            WindowManager.ReportWindow.SetPacsInfoList(listPacsInfo);
        }

        /// <summary>
        /// 发送检查信息到主界面
        /// </summary>
        /// <param name="msg"></param>
        public void SendCheckInfoToMainWindow(string msg)
        {
            // Only ExamDesc is filled; every other PacsInfo field keeps its default.
            WindowManager.MainWindow.SetPacsInfo(new PacsInfo { ExamDesc = msg });
        }

        /// <summary>
        /// 通知报告界面关闭
        /// </summary>
        public void NotifyReportWindow(string info)
        {
            // The report window receives the parsed info and is then shown.
            PacsInfo pacsInfo = JsonConvert.DeserializeObject<PacsInfo>(info);
            WindowManager.ReportWindow.SetPacsInfo(pacsInfo);
            WindowManager.ReportWindow.InvokeShow();
        }

        /// <summary>
        /// 插入报告
        /// </summary>
        public void InsertReport()
        {
            WindowManager.ReportWindow.InsertReport();
        }

        /// <summary>
        /// 关闭程序
        /// </summary>
        public void CloseApp()
        {
            WindowManager.MainWindow.InvokeClose();
        }

        /// <summary>
        /// 最小化主窗口
        /// </summary>
        public void MinimizeMainWindow()
        {
            WindowManager.MainWindow.InvokeMinimize();
        }

        /// <summary>
        /// 最小化报告窗口
        /// </summary>
        public void MinimizeReportWindow()
        {
            WindowManager.ReportWindow.InvokeMinimize();
        }

        /// <summary>
        /// 隐藏报告窗口
        /// </summary>
        public void HiddenReportWindow()
        {
            WindowManager.ReportWindow.InvokeHidden();
        }

        /// <summary>
        /// 显示报告窗口
        /// </summary>
        public void ShowReportWindow()
        {
            WindowManager.ReportWindow.InvokeShow();
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        public string CheckUpdate()
        {
            // Returns "1" when AutoUpdate.CheckVersion reports true, otherwise "0".
            if (!AutoUpdate.CheckVersion())
            {
                return "0";
            }
            return "1";
        }

        /// <summary>
        /// 在线升级
        /// </summary>
        public void UpdateApp()
        {
            try
            {
                AutoUpdate.Update();
            }
            catch (Exception ex)
            {
                // Update failures are shown to the user in a message box and not rethrown.
                MessageBox.Show("升级失败！错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 获取版本号
        /// </summary>
        public string GetVer()
        {
            // This reports the version of the assembly that contains AutoUpdate.
            return typeof(AutoUpdate).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// 打开Url
        /// </summary>
        /// <param name="url"></param>
        public void OpenUrl(string url)
        {
            WindowManager.MainWindow.BrowserUrl(url);
        }

        /// <summary>
        /// 当前树显示
        /// </summary>
        /// <param name="cmd"></param>
        public void ShowTreeTip(string cmd)
        {
            dynamic mData = JsonConvert.DeserializeObject<dynamic>(cmd);
            // A command without win.h or win.w is ignored before any state changes.
            if (mData.win.h == null || mData.win.w == null)
            {
                return;
            }
            // The current fields are overwritten before the pin check below, so a request ignored
            // while pinned still replaces curContent and curTreeType.
            curHeight = (int)mData.win.h;
            curWidth = (int)mData.win.w;
            curTop = (int)mData.win.y;
            curTreeType = (string)mData.treeType;
            curContent = JsonConvert.SerializeObject(mData.data);
            // While a tip is pinned, only further pin requests are acted on.
            if (AppContext.IsFix)
            {
                if((bool)mData.fix != true)
                {
                    return;
                }
            }
            if((bool)mData.fix == true)
            {
                // A pin request re-pins when nothing is pinned yet or the data changed; an
                // identical request while pinned does nothing.
                if (!AppContext.IsFix || lastContent != curContent)
                {
                    FixMainPop();
                    lastContent = curContent;
                }
            }
            else 
            {
                // Restarting the show timer debounces requests: the tip appears only 200 ms after
                // the last one, and a pending close is cancelled.
                timerShow.Stop();
                timerShow.Start();
                timerClose.Stop();
            }
        }

        /// <summary>
        /// 隐藏当前树
        /// </summary>
        /// <param name="cmd"></param>
        public void CloseTreeTip(string cmd)
        {
            dynamic mData = JsonConvert.DeserializeObject<dynamic>(cmd);
            ClosePop((bool)mData.force);
        }

        #endregion

        #region Event
        /// <summary>
        /// Polls every close interval and keeps the tip open while the cursor is over it. Hiding
        /// resets the show interval, undoing the longer span a pin sets.
        /// </summary>
        private void TimerClose_Tick(object sender, EventArgs e)
        {
            timerClose.Interval = timeSpanClose;
            if (!WindowManager.TreeTipWindow.Bounds.Contains(Cursor.Position))
            {
                WindowManager.TreeTipWindow.InvokeHide(false);
                timerShow.Interval = timeSpanShow;
                timerClose.Stop();
            }
        }
        /// <summary>
        /// Fires once per scheduled show; stopping first keeps it from repeating every 200 ms.
        /// </summary>
        private void TimerShow_Tick(object sender, EventArgs e)
        {
            timerShow.Stop();
            timerShow.Interval = timeSpanShow;
            ShowPop();
        }
        #endregion

        #region 
        /// <summary>
        /// Window metrics from the page arrive in page units and are scaled by AppContext.Dpi
        /// before use. For example, a width of 300 at a Dpi of 1.5 becomes 450; the fraction is
        /// kept until the final truncation to int.
        /// </summary>
        void ShowPop(bool isFix = false)
        {
            WindowManager.TreeTipWindow.InvokeShow(curContent, (int)(curWidth * AppContext.Dpi),
                (int)(curHeight * AppContext.Dpi), (int)(curTop * AppContext.Dpi), isFix, curTreeType);
        }
        /// <summary>
        /// A non-forced close is ignored while a tip is pinned; otherwise it schedules the close
        /// timer, which hides the tip after the cursor leaves. A forced close hides at once, resets
        /// both intervals and unpins.
        /// </summary>
        void ClosePop(bool force)
        {
            if(AppContext.IsFix && !force)
            {
                return;
            }
            if (force)
            {
                lastCloseForce = DateTime.Now;
                timerShow.Stop();
                timerClose.Stop();
                timerClose.Interval = timeSpanClose;
                timerShow.Interval = timeSpanShow;
                WindowManager.TreeTipWindow.InvokeHide(true);
                AppContext.IsFix = false;
            }
            else
            {
                timerShow.Stop();
                timerClose.Start();
            }
        }

        /// <summary>
        /// IsFix is set before the wait, so non-forced closes arriving during the 300 ms are
        /// already ignored.
        /// </summary>
        async void FixMainPop()
        {
            AppContext.IsFix = true;
            timerClose.Stop();
            timerShow.Stop();
            // Both timers take the 2000 ms span while pinned; each Tick handler puts its normal
            // span back.
            timerClose.Interval = timeSpanFix;
            timerShow.Interval = timeSpanFix;
            DateTime curFixTime = DateTime.Now;
            await Task.Delay(300);
            // A forced close stamps lastCloseForce. If that close lands during the 300 ms wait,
            // the stamp is later than curFixTime and the pinned tip is not shown, so a close that
            // arrives just after a pin request still wins.
            if(lastCloseForce > curFixTime)
            {
                return;
            }
            ShowPop(true);
        }

        #endregion

        #region 死按钮处理
        /// <summary>
        /// Restarts the close timer at twice its normal span, 2 × 300 = 600 ms. TimerClose_Tick
        /// resets the interval to 300 ms on its first tick, so only that one wait is longer.
        /// </summary>
        public void ResetCloseTimerUpper()
        {
            timerClose.Stop();
            timerClose.Interval = TimeSpan.FromTicks(2 * timeSpanClose.Ticks);
            timerClose.Start();
        }

        public void Logout()
        {
            WindowManager.MainWindow.Logout();
        }

        #endregion
    }
}
